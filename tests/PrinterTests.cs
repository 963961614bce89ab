/*
 * Exercises PrinterLibNet.Api against a printer whose output goes to the file named in
 * PRINTERLIB_PAPER, and checks both the result codes and what reaches that file. xUnit creates a
 * new instance for each test, so each test gets a new temp path from the constructor, and Dispose
 * closes the printer and deletes the file. The "printer" collection runs these tests one at a time
 * because they share process-wide environment and printer state.
 */
using System;
using System.IO;
using Obbetia;
using Xunit;

namespace Tests
{
    [Collection("printer")]
    public class PrinterTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance keeps each test's paper file apart.
        /// </summary>
        private readonly string paper = Path.Combine(Path.GetTempPath(), "printer-test-" + Guid.NewGuid() + ".txt");

        public PrinterTests()
        {
            Environment.SetEnvironmentVariable("PRINTERLIB_PAPER", paper);
        }

        public void Dispose()
        {
            // Closing here means a test that fails while the printer is open does not leave it
            // open for the next test. The result is not checked.
            PrinterLibNet.Api.PRNClose();
            File.Delete(paper);
        }

        [Fact]
        public void DrivesThePrinterThroughApi()
        {
            string bmp = Path.Combine(Path.GetTempPath(), "logo-" + Guid.NewGuid() + ".bmp");
            // Two bytes are enough here. The test needs the file to exist and then checks that its
            // path appears on the paper.
            File.WriteAllBytes(bmp, new byte[] { 0x42, 0x4D });
            try
            {
                Assert.Equal(PrinterLibNet.Def.PRN_NORMAL, PrinterLibNet.Api.PRNOpen());
                Assert.Equal(PrinterLibNet.Def.PRN_NORMAL, PrinterLibNet.Api.PRNInitializePrinter());
                Assert.Equal(PrinterLibNet.Def.PRN_NORMAL, PrinterLibNet.Api.PRNSetPaperWidth(384));
                int width = 0;
                Assert.Equal(PrinterLibNet.Def.PRN_NORMAL, PrinterLibNet.Api.PRNGetPaperWidth(ref width));
                Assert.Equal(384, width);
                Assert.Equal(PrinterLibNet.Def.PRN_NORMAL, PrinterLibNet.Api.PRNTextOut(5, "Hello"));
                Assert.Equal(PrinterLibNet.Def.PRN_NORMAL, PrinterLibNet.Api.PRNBarcodeOut(2, 60, 1, 0, 10, 0, 6, "123456"));
                Assert.Equal(PrinterLibNet.Def.PRN_NORMAL, PrinterLibNet.Api.PRNImageOut(8, 2, 1, new byte[2]));
                Assert.Equal(PrinterLibNet.Def.PRN_NORMAL, PrinterLibNet.Api.PRNBMPOut(bmp));
                Assert.Equal(PrinterLibNet.Def.PRN_NORMAL, PrinterLibNet.Api.PRNCheckMarker());
                Assert.Equal(PrinterLibNet.Def.PRN_NORMAL, PrinterLibNet.Api.PRNSetPrinterProperty(1, 2, 3, 4, 5, 6, 7));
                int a = 0, b = 0, c = 0, d = 0, e = 0, f = 0, g = 0;
                Assert.Equal(PrinterLibNet.Def.PRN_NORMAL, PrinterLibNet.Api.PRNGetPrinterProperty(ref a, ref b, ref c, ref d, ref e, ref f, ref g));
                // The seven values set at 555 come back in the same order.
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, new[] { a, b, c, d, e, f, g });
                Assert.Equal(PrinterLibNet.Def.PRN_NORMAL, PrinterLibNet.Api.PRNResetDecoder());
                string decoded;
                Assert.Equal(PrinterLibNet.Def.PRN_NORMAL, PrinterLibNet.Api.PRNDecodeBarcode(out decoded));
                // The decoder yields the barcode printed at 551, with trailing NULs removed before
                // the comparison.
                Assert.Equal("123456", decoded.TrimEnd('\0'));
                Assert.Equal(PrinterLibNet.Def.PRN_NORMAL, PrinterLibNet.Api.PRNGetStatus());
                Assert.Equal(PrinterLibNet.Def.PRN_NORMAL, PrinterLibNet.Api.PRNClose());

                // The paper is read only after PRNClose. Each marker below corresponds to one call
                // above: text, barcode, bitmap and PRNCheckMarker's cut.
                string printed = File.ReadAllText(paper);
                Assert.Contains("Hello", printed);
                Assert.Contains("[barcode 123456]", printed);
                Assert.Contains("[bmp " + bmp + "]", printed);
                Assert.Contains("[cut]", printed);
            }
            finally
            {
                File.Delete(bmp);
            }
        }

        [Fact]
        public void ReportsDriverErrorCodes()
        {
            // Before PRNOpen, calls return PRN_NOTOPEN, and PRNGetLastError then repeats that last
            // code.
            Assert.Equal(PrinterLibNet.Def.PRN_NOTOPEN, PrinterLibNet.Api.PRNTextOut(2, "no"));
            Assert.Equal(PrinterLibNet.Def.PRN_NOTOPEN, PrinterLibNet.Api.PRNGetLastError());

            Assert.Equal(PrinterLibNet.Def.PRN_NORMAL, PrinterLibNet.Api.PRNOpen());
            // A second PRNOpen is refused, but the printer stays open, and Dispose closes it.
            Assert.Equal(PrinterLibNet.Def.PRN_ALREADY_OPEN, PrinterLibNet.Api.PRNOpen());
            Assert.Equal(PrinterLibNet.Def.PRN_FILE_NOTEXIST, PrinterLibNet.Api.PRNBMPOut("/no/such/logo.bmp"));
            Assert.Equal(PrinterLibNet.Def.PRN_FILE_NOTEXIST, PrinterLibNet.Api.PRNGetLastError());
            // A width of 0 is rejected with PRN_PARAMETER_ERROR.
            Assert.Equal(PrinterLibNet.Def.PRN_PARAMETER_ERROR, PrinterLibNet.Api.PRNSetPaperWidth(0));
            // No call here printed anything, so the paper file has not been created.
            Assert.False(File.Exists(paper));
        }
    }
}
