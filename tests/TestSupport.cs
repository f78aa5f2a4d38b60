using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using ImportExportMainUnitGui.SubUnitsCommunication;
using Xunit;

// Sub-units share one temp folder, so nothing runs in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Where the build put the programs, temp folders, and running a program to its end.
    /// </summary>
    public static class TestSupport
    {
        public static readonly string Root = FindRoot();
        public static readonly string Bin = Path.Combine(Root, "bin");
        public static readonly string Cli = Path.Combine(Bin, "ImportExportMainUnitCli.exe");
        public static readonly string Exporter = Path.Combine(Bin, "V15Exporter", "V15Exporter.exe");
        public static readonly string Importer = Path.Combine(Bin, "V15Importer", "V15Importer.exe");

        /// <summary>
        /// Reaches the sub-unit manager's own folder scan.
        /// </summary>
        public class Scanner : BetterToolsManager
        {
            /// <summary>
            /// Forgets the units found so far and registers those below the folder.
            /// </summary>
            public static void Rescan(string folder)
            {
                EnsureDictionaryAvailability(true);
                EnumerateTheUnits(folder);
            }
        }

        private static string FindRoot()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "ImportExport.slnx")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            }
            return folder;
        }

        /// <summary>
        /// A new empty folder, holding copies of the given files of stubs/.
        /// </summary>
        public static string NewFolder(params string[] stubFiles)
        {
            string folder = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string file in stubFiles)
            {
                File.Copy(Path.Combine(Root, "stubs", file), Path.Combine(folder, file));
            }
            return folder;
        }

        /// <summary>
        /// Runs a program with Mono, writes the input lines and ends its input. Returns all that it
        /// printed up to its end, or up to the line "until", where it is ended (a sub-unit waits
        /// for an abort).
        /// </summary>
        public static string Run(string program, string args, string until = null, params string[] input)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + program + "\" " + args);
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                foreach (string line in input)
                {
                    process.StandardInput.WriteLine(line);
                }
                process.StandardInput.Close();
                StringBuilder output = new StringBuilder();
                while (true)
                {
                    Task<string> read = process.StandardOutput.ReadLineAsync();
                    Assert.True(read.Wait(60000), "no end: " + program + " " + args + "\n" + output);
                    if (read.Result == null)
                    {
                        break;
                    }
                    output.AppendLine(read.Result);
                    if (read.Result == until)
                    {
                        process.Kill();
                        break;
                    }
                }
                process.WaitForExit();
                return output.ToString();
            }
        }
    }
}
