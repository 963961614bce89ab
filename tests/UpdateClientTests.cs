/*
 * Tests the software update client against the update endpoint of the shared service, and also
 * covers device type mapping and settings file rules. For each test the constructor points the
 * static settings and config paths at a fresh temporary folder and writes starting values into
 * both files. Offer builds an update archive in the service folder and writes one offer line to
 * the updates file. The install test then checks for a new version, installs it and reads the
 * marker file the installer leaves behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using PelmeDor.Mobile.Common.Device;
using PelmeDor.Mobile.Devices.Casio.Common;
using SoftwareUpdateClient;
using UpdateClient;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public class UpdateClientTests : IDisposable
    {
        private readonly StubServer server;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "update-client-" + Guid.NewGuid());

        public UpdateClientTests(StubServer server)
        {
            this.server = server;
            Directory.CreateDirectory(folder);
            // Static paths are set and the file is written before Load, so every test starts from
            // these three values and not from a previous test's settings.
            INIFileAccess.SettingsFilePath = Path.Combine(folder, "SoftwareUpdateClient.ini");
            File.WriteAllLines(INIFileAccess.SettingsFilePath, new[]
            {
                "DownloadFolder=" + Path.Combine(folder, "Download"),
                "UnzippedUpdateFolder=" + Path.Combine(folder, "Unzipped"),
                "CancelButton_HIDE_FIXEDPASSWORD_VARIABLEPASSWORD_OPEN=OPEN",
            });
            INIFileAccess.Load();
            SoftwareUpdateConfigTxt.SoftwareUpdateConfigTxtPath = Path.Combine(folder, "SoftwareUpdateConfig.txt");
            // The starting group and version are what the offered update is compared against.
            File.WriteAllLines(SoftwareUpdateConfigTxt.SoftwareUpdateConfigTxtPath, new[] { "SoftwareGroup=Starter", "Version=1.0.0" });
            Environment.SetEnvironmentVariable("COREDLL_DEVICE_ID", "TEST-HANDHELD");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private void Offer(string zipFolder)
        {
            // The archive is put in the service folder under the name the offer line gives.
            string zip = Path.Combine(server.Folder, "starter.zip");
            File.Delete(zip);
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                // The zipFolder prefix places the entries either at the archive root or inside
                // Update/; the theory runs both cases.
                archive.CreateEntryFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update.exe"), zipFolder + "Update.exe");
                using (StreamWriter writer = new StreamWriter(archive.CreateEntry(zipFolder + "Update.txt").Open()))
                    writer.Write("install retail");
            }
            // Fields are separated by '|'. The test expects 1.2.0 as the offered version and
            // Retail as the group after install.
            File.WriteAllText(server.UpdatesFile, "Starter|1.2.0|Retail|starter.zip\n");
        }

        [Theory]
        [InlineData("")]
        [InlineData("Update/")]
        public void InstallsTheOfferedUpdate(string zipFolder)
        {
            Offer(zipFolder);
            Program.Device = DeviceFactory.GetDevice(DeviceFactory.DeviceType.Casio);
            bool isNew;
            string url, description, version;
            Exception exception;
            // The offered 1.2.0 against the configured 1.0.0 gives isNew = true.
            SoftwareUpdater.NewVersionRequired(Program.Device.DeviceID, server.UpdateUrl, out isNew, out url, out description, out version, out exception);
            Assert.Null(exception);
            Assert.True(isNew);
            Assert.Equal("1.2.0", version);

            using (frmUpdateClientDriver form = new frmUpdateClientDriver())
                NewVersion.Install(Program.Device.DeviceID, server.UpdateUrl, url, null, form, description, version);

            // The marker file is expected in the unzip folder under the same subfolder the archive
            // entries used.
            string installed = Path.Combine(folder, "Unzipped", zipFolder, "installed.txt");
            Assert.Equal("Installed: install retail", File.ReadAllText(installed).Trim());
            Assert.Equal("Retail", SoftwareUpdateConfigTxt.SoftwareGroup);
            // After the install the config holds the new group and an empty version.
            Assert.Equal("", SoftwareUpdateConfigTxt.Version);
        }

        [Fact]
        public void NewVersionRequiredAnswersNoAndReportsFailures()
        {
            // The offer matches the configured 1.0.0, so no update is reported and no error is
            // returned.
            File.WriteAllText(server.UpdatesFile, "Starter|1.0.0|Starter again|starter.zip\n");
            bool isNew;
            string url, description, version;
            Exception exception;

            SoftwareUpdater.NewVersionRequired("TEST-HANDHELD", server.UpdateUrl, out isNew, out url, out description, out version, out exception);
            Assert.False(isNew);
            Assert.Null(exception);

            // A failing address returns its WebException through the out parameter instead of
            // throwing it.
            SoftwareUpdater.NewVersionRequired("TEST-HANDHELD", "http://127.0.0.1:" + server.Port + "/files/none", out isNew, out url, out description, out version, out exception);
            Assert.False(isNew);
            Assert.IsType<System.Net.WebException>(exception);
        }

        [Fact]
        public void DeviceTypesMapAndUnsupportedGetsNoDevice()
        {
            Assert.Equal(DeviceFactory.DeviceType.Psion, DeviceFactory.GetDeviceTypeFromPlatformName("Psion WAP"));
            Assert.Equal(DeviceFactory.DeviceType.Casio, DeviceFactory.GetDeviceTypeFromPlatformName("CASIO IT-G500"));
            Assert.Equal(DeviceFactory.DeviceType.Unsupported, DeviceFactory.GetDeviceTypeFromPlatformName("PocketPC"));
            // GetDevice returns null for Unsupported, while the supported type returns a device of
            // that type.
            Assert.Null(DeviceFactory.GetDevice(DeviceFactory.DeviceType.Unsupported));
            Assert.Equal(DeviceFactory.DeviceType.Psion, DeviceFactory.GetDevice(DeviceFactory.DeviceType.Psion).DeviceType);

            Environment.SetEnvironmentVariable("COREDLL_OEMINFO", "CASIO IT-G500");
            // GetDeviceType goes by the OEM environment variable set here. An unrecognised value
            // throws NotSupportedException rather than returning Unsupported.
            Assert.Equal(DeviceFactory.DeviceType.Casio, DeviceHelper.GetDeviceType());
            Environment.SetEnvironmentVariable("COREDLL_OEMINFO", "Other OEM");
            Assert.Throws<NotSupportedException>(() => DeviceHelper.GetDeviceType());
        }

        [Fact]
        public void IniFileRules()
        {
            // Assert.Throws checks the exact type, so a missing key throws a plain Exception,
            // while GetValueOrDefault returns the default and Get returns null.
            Assert.Throws<Exception>(() => INIFileAccess.GetOrThrowIfNotExists("UpdateService"));
            Assert.Equal("2000", INIFileAccess.GetValueOrDefault("CompleteSleepMilliSeconds", "2000"));
            Assert.Null(INIFileAccess.Get("UpdateService"));

            // The value holds a second '=' and is read back whole, so lines are split only at the
            // first '='. Load rereads the file and drops the Set made only in memory.
            INIFileAccess.SetAndSave("UpdateService", "http://127.0.0.1/update=x");
            INIFileAccess.Set("UpdateService", "changed in memory");
            INIFileAccess.Load();
            Assert.Equal("http://127.0.0.1/update=x", INIFileAccess.GetOrThrowIfNotExists("UpdateService"));

            string repeated = Path.Combine(folder, "repeated.ini");
            // Lines with an empty key or no '=' are skipped, and the later "a=2" replaces "a=1".
            File.WriteAllLines(repeated, new[] { "a=1", "=skipped", "no equals", "a=2" });
            Assert.Equal(new Dictionary<string, string> { { "a", "2" } }, INIFileAccess.LoadFromFile(repeated));

            // As at a program start with no settings file yet: set values are kept and saved.
            File.Delete(INIFileAccess.SettingsFilePath);
            // Clearing the private static loaded flag makes the class act as though it has not yet
            // loaded any settings.
            typeof(INIFileAccess).GetField("loaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            INIFileAccess.Set("DownloadFolder", "set first");
            Assert.Equal("set first", INIFileAccess.Get("DownloadFolder"));
            INIFileAccess.SetAndSave("UpdateService", "saved");
            Assert.Equal("saved", INIFileAccess.LoadFromFile(INIFileAccess.SettingsFilePath)["UpdateService"]);
        }
    }
}
