using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;

namespace PrineVio
{
    public class ProcessStarting
    {
        /// <summary>
        /// Starts Program hidden and returns the running process without waiting. Redirection
        /// requires UseShellExecute false, so the two are tied to RedirectIO.
        /// </summary>
        public static Process Start(string Program, string Args, bool RedirectIO = false)
        {
            Process StartedProcess = new Process();

            ProcessStartInfo OptionsForProcess = new ProcessStartInfo();

            OptionsForProcess.WindowStyle = ProcessWindowStyle.Hidden;
            OptionsForProcess.CreateNoWindow = true;
            OptionsForProcess.FileName = Program;
            OptionsForProcess.Arguments = Args;
            OptionsForProcess.UseShellExecute = !RedirectIO;
            OptionsForProcess.RedirectStandardInput = RedirectIO;
            OptionsForProcess.RedirectStandardError = RedirectIO;
            OptionsForProcess.RedirectStandardOutput = RedirectIO;

            StartedProcess.StartInfo = OptionsForProcess;

            StartedProcess.Start();

            return StartedProcess;
        }

        /// <summary>
        /// Each argument is quoted, its own quotes escaped with a backslash, and they are joined
        /// with single spaces, so an argument containing spaces stays one.
        /// </summary>
        public static Process Start(string Program, string[] Args, bool RedirectIO = false)
        {
            return Start(Program, Strings.ConcatWith(Args.Select(Arg => "\"" + Arg.Replace("\"", "\\\"") + "\"").ToArray()), RedirectIO);
        }

        public static Process Start(string Program, bool RedirectIO = false)
        {
            return Start(Program, "", RedirectIO);
        }

        /// <summary>
        /// True if any key with this name exists under HKEY_CLASSES_ROOT, not only a URL protocol.
        /// </summary>
        public static bool IsURLRegistered(string Slug)
        {
            return Registry.ClassesRoot.OpenSubKey(Slug) != null;
        }

        /// <summary>
        /// Creates Slug with "URL Protocol" marker and shell\open\command that runs AppPath with
        /// the quoted URL as "%1". Writing HKEY_CLASSES_ROOT usually needs elevated rights.
        /// </summary>
        public static void RegisterURL(string ProtoName, string Slug, string AppPath)
        {
            if ( Registry.ClassesRoot.OpenSubKey(Slug) != null )
            {
                throw new InvalidOperationException("The given Slug is already registered, proceed to its removal before registering one other");
            }

            Registry.ClassesRoot.CreateSubKey(Slug).Close();
            // The verbatim string keeps both backslashes; the value-name path still resolves to
            // the key created above.
            Registry.SetValue(@"HKEY_CLASSES_ROOT\\" + Slug, string.Empty, @"URL:" + ProtoName);
            Registry.SetValue(@"HKEY_CLASSES_ROOT\\" + Slug, "URL Protocol", string.Empty);

            using (RegistryKey SlugKey = Registry.ClassesRoot.OpenSubKey(Slug, true))
            using (RegistryKey ShellKey = SlugKey.CreateSubKey("shell"))
            using (RegistryKey OpenKey = ShellKey.CreateSubKey("open"))
            {
                OpenKey.CreateSubKey("command").Close();
            }
            // The URL is quoted, so that one with spaces or quotes reaches the program as one
            // argument.
            Registry.SetValue(@"HKEY_CLASSES_ROOT\\" + Slug + @"\shell\open\command", string.Empty, "\"" + AppPath + "\" \"%1\"");
        }

        public static void UnregisterURL(string Slug)
        {
            if ( Registry.ClassesRoot.OpenSubKey(Slug) == null )
            {
                throw new InvalidOperationException("The given Slug is not registered, proceed to its registration before registering one other");
            }

            // Removes the key and everything under it.
            Registry.ClassesRoot.DeleteSubKeyTree(Slug);
        }
    }
}
