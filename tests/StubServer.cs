/*
 * Starts the StubServices.exe child process on a free loopback port and waits until it accepts TCP
 * connections. It gives the process a fresh temporary SQLite database and an updates file inside a
 * fresh temporary folder. Tests read and write that database directly through Execute and Scalar,
 * and write the updates file to choose what the update endpoint reports. Dispose stops the process
 * first and only then deletes the database and folder.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the stand-in services (stubs/Services) on a free loopback port for one test collection.
    /// </summary>
    public class StubServer : IDisposable
    {
        /// <summary>
        /// Assigned once in the constructor from the port the operating system gave the probe
        /// listener.
        /// </summary>
        public readonly int Port;
        /// <summary>
        /// The GUID makes each instance's database and folder paths unique, so separate runs do not
        /// share files.
        /// </summary>
        public readonly string Database = Path.Combine(Path.GetTempPath(), "stub-server-" + Guid.NewGuid() + ".db");
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "stub-files-" + Guid.NewGuid());
        private readonly Process process;

        public string SyncUrl => "http://127.0.0.1:" + Port + "/sync";
        public string UpdateUrl => "http://127.0.0.1:" + Port + "/update";
        public string UpdatesFile => Path.Combine(Folder, "updates.txt");

        public StubServer()
        {
            Directory.CreateDirectory(Folder);
            // The updates file exists and is empty before the process starts; tests overwrite it
            // later.
            File.WriteAllText(UpdatesFile, "");
            // Binding to port 0 lets the operating system choose an unused port. The probe is
            // stopped at once so the child process can bind that same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StubServices.exe");
            process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" --port {1} --db \"{2}\" --updates \"{3}\"", exe, Port, Database, UpdatesFile))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Redirected output is read asynchronously and discarded, so the child never blocks on
            // a full output pipe.
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            // Tries up to 200 connections 50 ms apart, about 10 seconds in all. The first
            // connection that succeeds ends the constructor.
            for (int i = 0; i < 200; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(50);
                }
            }
            throw new Exception("stand-in services did not start");
        }

        /// <summary>
        /// Runs SQL on the service's own database, for a test's server-side rows.
        /// </summary>
        public void Execute(string sql)
        {
            // Each call opens and closes its own connection, so every statement is committed
            // before the service or a later call reads the file.
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Database))
            {
                connection.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, connection)) cmd.ExecuteNonQuery();
            }
        }

        public object Scalar(string sql)
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Database))
            {
                connection.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, connection)) return cmd.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited. Ignoring
            // it lets the wait and the file cleanup still run.
            try { process.Kill(); } catch (InvalidOperationException) { }
            // Waiting for exit, up to 5 seconds, lets the process release the database file before
            // it is deleted.
            process.WaitForExit(5000);
            File.Delete(Database);
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// xUnit creates one StubServer for all classes marked [Collection("server")], passes it to
    /// their constructors and disposes it after the last of them has run.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<StubServer> { }
}
