/*
 * Provides the static services shared by the command-line entry points. It installs a native
 * unhandled-exception filter that reports the exception through OutputFormatter, plus a Ctrl+C
 * handler that raises a shared abort flag instead of ending the process. It also answers the
 * one-argument queries "opennessdir" and "about", and reads index choices from standard input.
 * Long-running loops poll the abort flag through IsAbortRequested, and WaitUntilAbortRequest
 * blocks on it. ResetAbortionState clears it before a new run.
 */
using System;
using System.Runtime.InteropServices;
using GenericUnits.Utils;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Security;
using System.Linq;

namespace GenericUnits
{
    public class GenericDefaultEntryPoint
    {
        #region SECURITY_WINDOWS_ERROR
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern int SetErrorMode(int wMode);

        // The exception is passed as an interface pointer: Mono never ends computing a native
        // layout for Exception, whose fields hold Exceptions themselves.
        public delegate bool FilterDelegate([MarshalAs(UnmanagedType.IUnknown)] Exception ex);

        [DllImport("kernel32.dll")]
        private static extern FilterDelegate SetUnhandledExceptionFilter(FilterDelegate eventFilter);
        #endregion

        /// <summary>
        /// Shared by every caller in the process. It is written by the Ctrl+C handler and
        /// ResetAbortionState, and read by the polling loops.
        /// </summary>
        private static bool AbortRequested = false;
        /// <summary>
        /// Keeps the filter that native code calls from being collected.
        /// </summary>
        private static FilterDelegate ExceptionFilter;
        /// <summary>
        /// Setting Cancel keeps the process alive after Ctrl+C. Ending the program is left to the
        /// code that watches the flag.
        /// </summary>
        public static void ConsoleClosingEvent(Object sender, ConsoleCancelEventArgs e)
        {
            AbortRequested = true;
            e.Cancel = true;
        }
        public static void HandleCTRLC()
        {
            Console.CancelKeyPress += new ConsoleCancelEventHandler(ConsoleClosingEvent);
        }

        public static void NoCrashReportOnFailure()
        {
            // The delegate is stored in the static field before it is passed, so native code can
            // still call it later. On an unhandled exception, it writes an "emergency_exit" step
            // and the exception message, and returns true.
            SetUnhandledExceptionFilter(ExceptionFilter = ex =>
            {
                OutputFormatter.OutputLowlevelStep("emergency_exit");
                OutputFormatter.OutputInformation(ex.Message);
                return true;
            });

            // SetErrorMode(0) returns the current mode. That mode is then set again with flag 2
            // added, which in Win32 is SEM_NOGPFAULTERRORBOX, so existing flags are kept.
            SetErrorMode(SetErrorMode(0) | 2);
        }

        /// <summary>
        /// Searches for the customer ID file starting in the executable's folder and moving up one
        /// parent folder at a time. A file found in the executable's own folder returns true. A
        /// file found in an ancestor is copied next to the executable, and false is returned if
        /// that copy throws. For an executable in C:\a\b, the loop checks C:\a\b and then C:\a, and
        /// ends when it reaches C:\.
        /// </summary>
        public static bool EnsurePresenceOfCustomerIDFile()
        {
            string currentDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string localDir = currentDir;

            string customerIDFileName = "SiemensTIAOpennessCustomerID.xml";

            do
            {
                string customerIDFilePath = localDir + Path.DirectorySeparatorChar + customerIDFileName;

                if (File.Exists(customerIDFilePath))
                {
                    if(currentDir.Equals(localDir))
                    {
                        return true;
                    }
                    else
                    {
                        try
                        {
                            File.Copy(customerIDFilePath, currentDir + Path.DirectorySeparatorChar + customerIDFileName);
                            return true;
                        }
                        catch (Exception) { }

                        // Cannot copy the file, exit with error
                        return false;
                    }
                }

                localDir = Path.GetFullPath(localDir + Path.DirectorySeparatorChar + "..");

            } while (!localDir.Equals(Path.GetPathRoot(currentDir)));

            return false;
        }
        /// <summary>
        /// Handles only calls with exactly one argument, and returns true when the argument was
        /// answered so that the caller skips its normal work.
        /// </summary>
        public static bool HandleDefaultArgs(string[] args, GenericCodeProcessor processor)
        {
            if (args == null || args.Length != 1) return false;

            if (args[0].Equals("opennessdir"))
            {
                string OpennessDir = processor.GetOpennessSetupFolder();
                // A null folder prints "Not_Setup". Any other value is printed as it is, including
                // "".
                if(OpennessDir == null)
                {
                    Console.WriteLine("Not_Setup");
                }
                else
                {
                    Console.WriteLine(OpennessDir);
                }
                return true;
            }
            else if (args[0].Equals("about"))
            {
                Console.WriteLine("(c) 2017-2018 Dramevio Software, Import-Export tool");
                return true;
            }

            return false;
        }
        public static void ResetAbortionState()
        {
            AbortRequested = false;
        }
        public static bool IsAbortRequested()
        {
            return AbortRequested;
        }
        /// <summary>
        /// Polls every 20 ms. Only the Ctrl+C handler, or other code setting the flag, ends the
        /// wait.
        /// </summary>
        public static void WaitUntilAbortRequest()
        {
            while (!AbortRequested)
            {
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Repeats the prompt until a valid index is entered or an abort is requested. It returns
        /// -1 on abort, or when the input has ended.
        /// </summary>
        protected static int ReadDeviceNumber(String[] devices)
        {
            OutputFormatter.OutputLowlevelStep("Project_Choice_Required");
            OutputFormatter.OutputMethodReturn(devices);
            int ret = -1;
            while (!IsAbortRequested() && ret == -1)
            {
                string res = Console.ReadLine()?.Trim();
                if (res == null) break;
                try
                {
                    ret = int.Parse(res);
                    if (ret < 0 || ret >= devices.Length)
                    {
                        OutputFormatter.OutputInformation("Invalid project selected, please try again");
                        OutputFormatter.OutputMethodReturn(devices);
                        ret = -1;
                    }
                }
                catch(Exception e)
                {
                    OutputFormatter.OutputException(e);
                    OutputFormatter.OutputMethodReturn(devices);
                    ret = -1;
                }
            }
            return ret;
        }

        /// <summary>
        /// Input that is not a number is returned as free text, XML-escaped. Choosing "Other" asks
        /// for a name, and an empty name prompts again. Returns null on abort, or when the input
        /// has ended.
        /// </summary>
        protected static string ReadItemNumber(string[] items, string description, string title, bool forceOther)
        {
            // Appending "Other" makes the last index ask for a free name.
            if (forceOther) { items =  items.Append("Other").ToArray(); }

            OutputFormatter.OutputLowlevelStep("Generic_Choice_Required:title:" + title + ":description:" + description);
            OutputFormatter.OutputMethodReturn(items);
            int ret = -1;
            while (!IsAbortRequested() && ret == -1)
            {
                string res = Console.ReadLine()?.Trim();
                if (res == null) break;
                try
                {
                    // TryParse leaves ret at 0 for non-numeric text, but that text is returned
                    // before ret is used.
                    bool isNumeric = int.TryParse(res, out ret);
                    if (isNumeric) { 
                        if (ret < 0 || ret >= items.Length)
                        {
                            OutputFormatter.OutputInformation("Invalid item selected, please try again");
                            OutputFormatter.OutputMethodReturn(items);
                            ret = -1;
                            continue;
                        }
                    }

                    if (!isNumeric)
                    {
                        // SecurityElement.Escape XML-escapes the text, so "x<y" is returned as
                        // "x&lt;y".
                        return System.Security.SecurityElement.Escape(res);
                    }
                }
                catch (Exception e)
                {
                    OutputFormatter.OutputException(e);
                    OutputFormatter.OutputMethodReturn(items);
                    ret = -1;
                }

                // The comparison ignores case, so an existing item named "other" also leads to the
                // name prompt, even without forceOther. For ["A", "B", "Other"], input "2" asks
                // for a name, and input "1" returns "B".
                if (ret != -1 && items[ret].Equals("Other", StringComparison.OrdinalIgnoreCase))
                {
                    OutputFormatter.OutputInformation("Please enter the new item name:");
                    string newName = Console.ReadLine()?.Trim();
                    if (!string.IsNullOrEmpty(newName))
                    {
                        return System.Security.SecurityElement.Escape(newName);
                    } else
                    {
                        OutputFormatter.OutputInformation("Invalid input, please try again.");
                        OutputFormatter.OutputMethodReturn(items);
                        ret = -1;
                    }
                }
            }
            // ret stays -1 only after an abort or the end of input, which gives null.
            return (ret == -1 ? null : items[ret]);
        }
    }
}
