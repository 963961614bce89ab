/*
 * Tests RFIDDriver against a coredll library whose answers these tests steer through the
 * COREDLL_RFID_* environment variables. Readers are registered under HKLM\SOFTWARE\IxroVex, and an
 * empty driver DLL is placed in \Windows. The constructor resets the variables and writes the file
 * before each test, and Dispose removes the file and the three device keys. As a result, a test
 * starts with no reader registered unless it calls Register. The "coredll" collection runs the
 * tests one at a time because they share the registry, that file and the process environment.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using IxroVex.RFID;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    [Collection("coredll")]
    public class RfidTests : IDisposable
    {
        private const string DllName = "rfidtest.dll";

        public RfidTests()
        {
            // Device 3 is not in this list, and ReportsNotInstalled expects a registered
            // RFIDDevice3 to count as not installed.
            Environment.SetEnvironmentVariable("COREDLL_RFID_DEVICES", "1,2");
            Environment.SetEnvironmentVariable("COREDLL_RFID_COMPORT", "7");
            // Environment variables last for the whole process, so the error code set by
            // DriverCodeWithoutNameIsReportedByNumber is cleared here before every test.
            Environment.SetEnvironmentVariable("COREDLL_RFID_ENABLE_ERROR", null);
            Directory.CreateDirectory("\\Windows");
            File.WriteAllText("\\Windows\\" + DllName, "");
        }

        public void Dispose()
        {
            File.Delete("\\Windows\\" + DllName);
            // Passing false means keys that a test never created raise no exception.
            foreach (string key in new[] { "RFIDDevice", "RFIDDevice2", "RFIDDevice3" })
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\IxroVex\" + key, false);
        }

        /// <summary>
        /// Passing null for dllVersion leaves the DllVersion value out, which
        /// MissingDllVersionIsAnInformationError relies on.
        /// </summary>
        private static void Register(string deviceKey, int connectionType, string dllVersion = "1.4.2")
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\IxroVex\" + deviceKey))
            {
                key.SetValue("Name", "Reader " + deviceKey);
                key.SetValue("FrequencyType", "HF 13.56 MHz");
                key.SetValue("Supplier", "Supplier");
                key.SetValue("Module", "Module-X");
                key.SetValue("DllName", DllName);
                if (dllVersion != null) key.SetValue("DllVersion", dllVersion);
                key.SetValue("ConnectionType", connectionType, RegistryValueKind.DWord);
            }
        }

        [DllImport("coredll")]
        private static extern int CoredllOpenSearches();

        /// <summary>
        /// Assert.Throws requires exactly RFIDDriverException, so no exception, or any other
        /// exception type, fails the test before the message is returned.
        /// </summary>
        private static RFIDDriverMessages Raised(Action action)
        {
            return Assert.Throws<RFIDDriverException>(action).RFIDDriverMessage;
        }

        [Fact]
        public void ReadsReaderInformationFromRegistry()
        {
            Register("RFIDDevice2", 2);
            // Number 2 reads the RFIDDevice2 key, while the parameterless constructor reads
            // RFIDDevice.
            RFIDDriver driver = new RFIDDriver(2);
            int searches = CoredllOpenSearches();

            Assert.True(driver.IsInstalled);
            // The count must be the same after IsInstalled, so checking installation leaves no
            // extra open search behind.
            Assert.Equal(searches, CoredllOpenSearches());
            Assert.Equal("Reader RFIDDevice2", driver.Reference);
            Assert.Equal("HF 13.56 MHz", driver.Frequency);
            Assert.Equal("Supplier", driver.Supplier);
            Assert.Equal("Module-X", driver.Module);
            Assert.Equal(new Version(1, 4, 2), driver.DriverVersion);
            // LibraryVersion is the version of the assembly that contains RFIDDriver.
            Assert.Equal(typeof(RFIDDriver).Assembly.GetName().Version, driver.LibraryVersion);
            // GetInfos lists the registry values in a fixed order without DllVersion, followed by
            // whether the registered DLL and vport.dll are present. vport.dll is never created, so
            // it shows as not installed.
            Assert.Equal(new[] { "Name: Reader RFIDDevice2", "FrequencyType: HF 13.56 MHz", "Supplier: Supplier",
                "Module: Module-X", "DllName: rfidtest.dll", "ConnectionType: 2", "rfidtest.dll: Installed",
                "vport.dll: Not installed" }, driver.GetInfos().ToArray());
        }

        [Fact]
        public void EnablesReadsPortAndDisables()
        {
            Register("RFIDDevice", 1);
            RFIDDriver driver = new RFIDDriver();

            driver.Enable();
            Assert.True(driver.IsEnabled);
            Assert.Equal(7, driver.ComPort);
            driver.Disable();
            Assert.False(driver.IsEnabled);
        }

        [Fact]
        public void ReportsNotInstalled()
        {
            RFIDDriver driver = new RFIDDriver();
            Assert.False(driver.IsInstalled);
            // Reading a property of an uninstalled driver throws rather than returning a value.
            // ToString only forces the read.
            Assert.Equal(RFIDDriverMessages.RFID_ERR_DRIVER_NOT_INSTALLED, Raised(() => driver.Reference.ToString()));

            Register("RFIDDevice3", 3);
            RFIDDriver absent = new RFIDDriver(3);
            Assert.False(absent.IsInstalled);
            // A key registered for a device that coredll does not list still counts as not
            // installed, and ComPort throws as well.
            Assert.Equal(RFIDDriverMessages.RFID_ERR_DRIVER_NOT_INSTALLED, Raised(() => absent.ComPort.ToString()));
        }

        [Fact]
        public void RejectsDriverNumbersOutsideTwoToThree()
        {
            // Only driver numbers 2 and 3 are accepted.
            Assert.Throws<ArgumentException>(() => new RFIDDriver(1));
            Assert.Throws<ArgumentException>(() => new RFIDDriver(4));
        }

        [Fact]
        public void RefusesCallsOutOfState()
        {
            Register("RFIDDevice", 1);
            RFIDDriver driver = new RFIDDriver();

            // ComPort can only be read once the driver is enabled.
            Assert.Equal(RFIDDriverMessages.RFID_ERR_DRIVER_NOT_ENABLED, Raised(() => driver.ComPort.ToString()));
            Assert.Equal(RFIDDriverMessages.RFID_ERR_ALREADY_DISABLED, Raised(driver.Disable));
            driver.Enable();
            try
            {
                Assert.Equal(RFIDDriverMessages.RFID_ERR_ALREADY_ENABLED, Raised(driver.Enable));
                // A second instance is not enabled itself, so the driver's own refusal comes back.
                Assert.Equal(RFIDDriverMessages.RFID_ERR_ALREADY_ENABLED, Raised(new RFIDDriver().Enable));
            }
            finally
            {
                // The enabled state is shared with new instances, so it must be undone here, or
                // later tests would find the driver already enabled.
                driver.Disable();
            }
        }

        [Fact]
        public void MissingDllVersionIsAnInformationError()
        {
            Register("RFIDDevice", 1, dllVersion: null);
            // A missing DllVersion only fails when DriverVersion is read, with
            // RFID_ERR_GETTING_INFORMATION.
            Assert.Equal(RFIDDriverMessages.RFID_ERR_GETTING_INFORMATION, Raised(() => new RFIDDriver().DriverVersion.ToString()));
        }

        [Fact]
        public void DriverCodeWithoutNameIsReportedByNumber()
        {
            Register("RFIDDevice", 1);
            Environment.SetEnvironmentVariable("COREDLL_RFID_ENABLE_ERROR", "42");
            RFIDDriver driver = new RFIDDriver();

            RFIDDriverException e = Assert.Throws<RFIDDriverException>(driver.Enable);
            Assert.Equal(42, e.Code);
            // A code with no named message uses its number as the message text, and a failed
            // Enable leaves IsEnabled false.
            Assert.Equal("42", e.Message);
            Assert.False(driver.IsEnabled);
        }
    }
}
