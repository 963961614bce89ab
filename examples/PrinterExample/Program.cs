/*
 * Runs a fixed sequence of PrinterLibNet.Api calls, from open and initialise through width, text,
 * barcode and decode to close, and prints each call's numeric result code. The calls after PRNOpen
 * expect the printer to be open, so the order matters.
 */
using System;
using Obbetia;

// Drives the receipt printer through PrinterLibNet.Api and prints each result code.
class PrinterExample
{
    /// <summary>
    /// {0,-22} left-aligns the call name in a 22-character column so the codes line up.
    /// </summary>
    static void Show(string call, int code) => Console.WriteLine("{0,-22} -> {1}", call, code);

    static void Main()
    {
        Show("PRNOpen", PrinterLibNet.Api.PRNOpen());
        Show("PRNInitializePrinter", PrinterLibNet.Api.PRNInitializePrinter());
        Show("PRNSetPaperWidth(384)", PrinterLibNet.Api.PRNSetPaperWidth(384));
        int width = 0;
        Show("PRNGetPaperWidth", PrinterLibNet.Api.PRNGetPaperWidth(ref width));
        Console.WriteLine("  paper width = {0}", width);
        string text = "Receipt 0001: 2 x coffee";
        // The length argument is taken from the string itself, so the two always agree.
        Show("PRNTextOut", PrinterLibNet.Api.PRNTextOut(text.Length, text));
        string barcode = "5012345678900";
        Show("PRNBarcodeOut", PrinterLibNet.Api.PRNBarcodeOut(2, 60, 1, 0, 10, 0, barcode.Length, barcode));
        Show("PRNResetDecoder", PrinterLibNet.Api.PRNResetDecoder());
        string decoded;
        Show("PRNDecodeBarcode", PrinterLibNet.Api.PRNDecodeBarcode(out decoded));
        // The decoded string can carry trailing NUL characters, which are removed before printing.
        Console.WriteLine("  decoded = {0}", decoded.TrimEnd('\0'));
        Show("PRNCheckMarker", PrinterLibNet.Api.PRNCheckMarker());
        Show("PRNGetStatus", PrinterLibNet.Api.PRNGetStatus());
        Show("PRNClose", PrinterLibNet.Api.PRNClose());
    }
}
