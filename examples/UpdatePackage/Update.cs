using System;
using System.IO;

// The installer that an update package (Update.zip) carries. The update client runs it with the
// path of the package's Update.txt; it records, in installed.txt beside itself, that it ran and
// what Update.txt said.
class Update
{
    static void Main(string[] args)
    {
        string instructions = args.Length > 0 && File.Exists(args[0]) ? File.ReadAllText(args[0]).Trim() : "(no Update.txt)";
        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installed.txt"), "Installed: " + instructions + Environment.NewLine);
    }
}
