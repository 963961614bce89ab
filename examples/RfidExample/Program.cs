/*
 * Creates what RFIDDriver reads before the driver is constructed: a registry key under HKLM with
 * the reader's values, and an empty file with the DLL's name under \Windows. The finally block
 * removes both, so a run that throws also leaves nothing behind.
 */
using System;
using System.IO;
using IxroVex.RFID;
using Microsoft.Win32;

// Registers a reader as a driver installer would, reads its details, enables it, reads its COM
// port, disables it, and shows the exception that a second Disable raises. Cleans up after.
class RfidExample
{
    const string Key = @"SOFTWARE\IxroVex\RFIDDevice";
    const string DllName = "rfidreader.dll";

    static void Main()
    {
        // CreateSubKey opens the key if it already exists, so the values below overwrite any left
        // by an earlier run.
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Key))
        {
            key.SetValue("Name", "Handheld UHF reader");
            key.SetValue("FrequencyType", "UHF 865-868 MHz");
            key.SetValue("Supplier", "Example Supplier");
            key.SetValue("Module", "UHF-M1");
            key.SetValue("DllName", DllName);
            key.SetValue("DllVersion", "2.1.0");
            key.SetValue("ConnectionType", 1, RegistryValueKind.DWord);
        }
        Directory.CreateDirectory("\\Windows");
        // The file's content is empty. RfidTests uses the same kind of empty file and expects the
        // DLL to be reported as installed.
        File.WriteAllText("\\Windows\\" + DllName, "");
        try
        {
            // The parameterless constructor is the one that RfidTests pairs with the RFIDDevice
            // key written above.
            RFIDDriver driver = new RFIDDriver();
            foreach (string info in driver.GetInfos())
                Console.WriteLine(info);
            Console.WriteLine("Installed: {0}", driver.IsInstalled);
            Console.WriteLine("Reference: {0}", driver.Reference);
            Console.WriteLine("DriverVersion: {0}", driver.DriverVersion);
            driver.Enable();
            Console.WriteLine("Enabled, ComPort: COM{0}", driver.ComPort);
            driver.Disable();
            Console.WriteLine("Disabled");
            try
            {
                // The driver is already disabled at this point, so this call throws. RfidTests
                // expects RFID_ERR_ALREADY_DISABLED in this case.
                driver.Disable();
            }
            catch (RFIDDriverException e)
            {
                Console.WriteLine("Second Disable: RFIDDriverException {0} ({1})", e.Message, e.Code);
            }
        }
        finally
        {
            File.Delete("\\Windows\\" + DllName);
            // Passing false means a missing key raises no exception during cleanup.
            Registry.LocalMachine.DeleteSubKeyTree(Key, false);
        }
    }
}
