/*
 * Runs a console front end that either prints help or installation details, or parses the command
 * line into static settings and hands one import or export job to a sub-unit process. Main
 * registers a console control handler, then calls ParseArgs, ValidateState and RunProcess in that
 * order, and each later step relies on the static fields the earlier ones set. RunProcess builds
 * the single Program instance and passes it to SubUnitController as both message handler and
 * user-interaction handler, so the controller's callbacks land in the EventHandler methods. Those
 * callbacks read the same static settings to decide what to print, where to move an exported file
 * and which device or item to pick.
 */
using ImportExportMainUnitGui.SubUnitsCommunication;
using PrineVio;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace ImportExportMainUnitCli
{
    /// <summary>
    /// Implements both handler interfaces on one object, so the controller reports progress and
    /// results and asks for choices through the same instance.
    /// </summary>
    class Program : GenericSubUnitMessageHandler, GenericUserInterractionHandler
    {
        /// <summary>
        /// Matches the native console control handler routine: exitType receives the control event
        /// code and the return value reports whether the event was handled.
        /// </summary>
        public delegate bool ConsoleCtrlHandler(uint exitType);

        /// <summary>
        /// Name of the entry assembly, used as the command name in help and error messages.
        /// </summary>
        public static string APP_NAME = Assembly.GetEntryAssembly().GetName().Name;

        // Application mode
        #region ApplicationModes

        protected static int DeviceNumber;
        /// <summary>
        /// Zero-based index of the item chosen in GenericSelectionRequired, or -1 while no valid
        /// answer has been read.
        /// </summary>
        protected static int ItemNumber;
        /// <summary>
        /// Main input path; after ValidateState it holds the ZIP file for an import, and RunProcess
        /// chooses the sub-unit from it.
        /// </summary>
        protected static string InputLocation;
        /// <summary>
        /// Second input path, set only for imports; null means the job is an export.
        /// </summary>
        protected static string InputSecondaryLocation;
        protected static string OutputLocation;
        /// <summary>
        /// True only with -T, which lets ProjectAvailable replace an existing file at
        /// OutputLocation.
        /// </summary>
        protected static bool OutputLocationOverride;
        /// <summary>
        /// Hides progress and informational messages, but not the error and failure messages that
        /// are printed directly.
        /// </summary>
        protected static bool Silent;
        protected static bool Verbose;
        /// <summary>
        /// Static so that the static console control handler can reach the running controller and
        /// dispose it.
        /// </summary>
        protected static Program Processor;

        #endregion ApplicationModes
        private SubUnitController Controller;
        /// <summary>
        /// Highest percentage reported so far, from 0 to 100; it never decreases.
        /// </summary>
        private byte CurrentProgress;
        /// <summary>
        /// Keeps the handler that native code calls from being collected.
        /// </summary>
        private static ConsoleCtrlHandler CtrlHandler;
        /// <summary>
        /// Registers or removes a handler that Windows calls on console events such as Ctrl+C or
        /// closing the window.
        /// </summary>
        [DllImport("Kernel32.dll")]
        public static extern bool SetConsoleCtrlHandler(ConsoleCtrlHandler Handler, bool Add);
        /// <summary>
        /// Create the handler and launch an handling subprocess
        /// </summary>
        protected Program(string subUnitPath)
        {
            // Each path is wrapped in double quotes, with embedded quotes backslash-escaped. The
            // secondary path goes first, so an import normalised by ValidateState passes
            // "project.ap13" "code.zip".
            string args = "\"" + InputLocation.Replace("\"", "\\\"") + "\"";
            if (InputSecondaryLocation != null) args = "\"" + InputSecondaryLocation.Replace("\"", "\\\"") + "\" " + args;

            try
            {
                // If this throws, Controller stays null, only the message is printed and
                // RunProcess runs nothing.
                Controller = new SubUnitController(subUnitPath, args, this, this, null, null);
            } catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            CurrentProgress = 0;
        }

        // CLI methods
        #region CLI
        protected static void PrintHeader()
        {
            Console.WriteLine("Dramevio Import/Export Tool V" + Assembly.GetEntryAssembly().GetName().Version.ToString());
            Console.WriteLine("© 2015-2018 Dramevio Automation Square, France");
        }

        protected static void PrintHelp()
        {
            PrintHeader();
            Console.WriteLine();
            Console.WriteLine("For the sub-units that need them, please setup auhorization files manually");
            Console.WriteLine("or using the UI before using this command line interface tool");
            Console.WriteLine();
            Console.WriteLine("Usage: " + APP_NAME + " [OPTIONS] <Input file(s)>");
            Console.WriteLine("OPTIONS:");
            Console.WriteLine(" ?	Display this help");
            Console.WriteLine(" p	Required parameter to determine what program to export");
            Console.WriteLine("		Usage:	-p=<x> To export the (x+1)e program of the project");
            Console.WriteLine("			-p=? Interactive mode");
            Console.WriteLine("		Default:	Interactive mode");
            Console.WriteLine(" d	Same as -p");
            Console.WriteLine(" t	Target location (where to put the exportations (only) result)");
            Console.WriteLine(" T	Same as \"t\" but override the destination if existing");
            Console.WriteLine("		Usage:	-t=<PATH> where path is the location of a zip file");
            Console.WriteLine("			for exportation");
            Console.WriteLine("		Default:	No override");
            Console.WriteLine(" s	Disable message output");
            Console.WriteLine("		Default:	Not silent");
            Console.WriteLine(" v	Display more messages about the process (including exceptions)");
            Console.WriteLine("		Default:	Not verbose");
            Console.WriteLine(" i	Displays a summary of the current installation");
            Console.WriteLine();
            Console.WriteLine("Examples of use:");
            Console.WriteLine(" " + APP_NAME + ".exe -s project.ap13");
            Console.WriteLine("	Exports the program located at project.ap13");
            Console.WriteLine(" " + APP_NAME + ".exe -s -p=2 project.ap13");
            Console.WriteLine("	Exports the second program located at project.ap13");
            Console.WriteLine(" " + APP_NAME + ".exe -s codeFromConverter.zip project.ap13");
            Console.WriteLine("	Imports \"codeFromConverter.zip\" into project.ap13");
        }

        protected static void PrintInformation()
        {
            PrintHeader();
            Console.WriteLine();
            // Lists each registered sub-unit and prints only those of its modules that are
            // available.
            foreach (BetterTools bt in BetterToolsManager.ExtensionToUnit.Values)
            {
                Console.WriteLine(bt.TargetPLC);
                if (bt.ExporterAvailable) Console.WriteLine(" - Exporter module v" + bt.ExporterVersion);
                if (bt.ImporterAvailable) Console.WriteLine(" - Importer module v" + bt.ImporterVersion);
                Console.WriteLine("");
            }
        }

        protected static void PrintAdvancedInformation()
        {
            Console.WriteLine("\n--- Advanced information ---");
            Console.WriteLine("This information is shown because you used an upper-cased 'i' as parameter\n");

            Console.WriteLine("Windows version: " + Environment.OSVersion.ToString());
            Console.WriteLine("Processor instr. set: " + (Environment.Is64BitOperatingSystem?"64":"32") + "bits");
            Console.WriteLine("Common Lang. Runtime version: " + Environment.Version?.ToString());
            Console.WriteLine("User: " + Environment.UserName);
            Console.WriteLine("User's groups:");
            try
            {
                // Lists groups from the current Windows token. A failed lookup or name translation
                // jumps to the catch, so the groups already printed stay on screen and the rest
                // are skipped.
                WindowsIdentity identity = new WindowsIdentity(WindowsIdentity.GetCurrent().Token);
                foreach (IdentityReference group in identity.Groups)
                {
                    Console.WriteLine(" - " + group.Translate(typeof(NTAccount)).ToString());
                }
            }
            catch (Exception) { Console.WriteLine(" - Cannot retrieve (please check them manually)"); }
            Console.WriteLine("Paths:");
            Console.WriteLine(" - MainUnit: " + AppDomain.CurrentDomain.BaseDirectory);
            foreach (BetterTools bt in BetterToolsManager.ExtensionToUnit.Values)
            {
                if (bt.ExporterAvailable) Console.WriteLine(" - Exporter for " + bt.TargetPLC + ": " + bt.ExporterPath);
                if (bt.ImporterAvailable) Console.WriteLine(" - Importer for " + bt.TargetPLC + ": " + bt.ImporterPath);
                Console.WriteLine("");
            }
        }

        /// <summary>
        /// Resets every setting, then reads each argument. -p, -d and -t are matched in any case,
        /// but -T is matched exactly and is tested before -t, because a lower-cased -T would also
        /// match -t. Any other argument becomes the first input path, then the second; a third is
        /// rejected. Returns false on the first bad argument.
        /// </summary>
        protected static bool ParseArgs(string[] args)
        {
            // -1 means the device is asked for interactively later.
            DeviceNumber = -1;
            InputLocation = null;
            InputSecondaryLocation = null;
            OutputLocation = null;
            OutputLocationOverride = false;
            Silent = false;
            Verbose = false;
            foreach (String s_ in args)
            {
                string s = s_.Trim();
                string s_lower = s.ToLower();
                if (s_lower.StartsWith("-p=") || s_lower.StartsWith("-d="))
                {
                    if (s_lower.Substring(3).Equals("?")) DeviceNumber = -1;
                    else
                    {
                        string s_p = s_lower.Substring(3);
                        try
                        {
                            // Users count from 1: -p=2 parses to 2 and is stored as index 1. Zero,
                            // negative values and non-numbers are rejected.
                            DeviceNumber = int.Parse(s_p);
                            if (DeviceNumber <= 0)
                            {
                                Console.WriteLine("Invalid parameter for -p argument: " + s_p);
                                Console.WriteLine("Please type \"" + APP_NAME + " ?\" to get help");
                                return false;
                            }
                            DeviceNumber--;
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("Invalid parameter for -p argument: " + s_p);
                            Console.WriteLine("Please type \"" + APP_NAME + " ?\" to get help");
                            return false;
                        }
                    }
                }
                else if (s.StartsWith("-T=")) { OutputLocation = s.Substring(3); OutputLocationOverride = true; }
                else if (s_lower.StartsWith("-t=")) { OutputLocation = s.Substring(3); OutputLocationOverride = false; }
                else if (s_lower.Equals("-s")) Silent = true;
                else if (s_lower.Equals("-v")) Verbose = true;
                else
                {
                    // Stores the raw argument rather than the trimmed one.
                    if (InputLocation == null) InputLocation = s_;
                    else if (InputSecondaryLocation == null) InputSecondaryLocation = s_;
                    else
                    {
                        Console.WriteLine("Invalid command argument: " + s_);
                        Console.WriteLine("Please check if you have correctly escaped the parameters");
                        Console.WriteLine("Please type \"" + APP_NAME + " ?\" to get help");
                        return false;
                    }
                }

            }
            return true;
        }

        protected static void RunProcess()
        {
            // A null or empty path means no sub-unit handles this project's type.
            string SubUnitActualExecutablePath = BetterToolsManager.GetSubUnitExecutablePathFromProject(InputLocation);
            if (!string.IsNullOrEmpty(SubUnitActualExecutablePath))
            {
                // Processor is set before Run, so a console close during the job can dispose the
                // controller.
                Processor = new Program(SubUnitActualExecutablePath);
                Processor.Controller?.Run();
                Processor.Controller?.Join();
                return;
            }
            Console.WriteLine("Failed to process: no process unit available for this job");
        }

        /// <summary>
        /// Normalises the inputs so that, in an import, InputLocation holds the ZIP and
        /// InputSecondaryLocation the project, then checks that both files exist.
        /// </summary>
        protected static bool ValidateState()
        {
            // For example, "project.ap13 code.zip" lands here because the second path ends in zip,
            // and the first contains ".ap", so the two are swapped. The help's order, "code.zip
            // project.ap13", needs no swap. The test looks at the text ending in "zip", without
            // the dot.
            if (InputSecondaryLocation != null && InputSecondaryLocation.ToLower().EndsWith("zip"))
            {
                if (InputLocation.ToLower().IndexOf(".ap") != -1)
                {
                    string d = InputLocation;
                    InputLocation = InputSecondaryLocation;
                    InputSecondaryLocation = d;
                }
                else
                {
                    Console.WriteLine("Invalid files provided: For an importation process, you must provide a ZIP file and a APXX file");
                    return false;
                }
            }
            // An import has no output file to move, so the target is cleared and ProjectAvailable
            // skips the move.
            if (!string.IsNullOrEmpty(InputSecondaryLocation) && !string.IsNullOrEmpty(OutputLocation))
            {
                Console.WriteLine("Warning: -t and -T options are not valid for importation processes, they will be ignored");
                OutputLocation = null;
            }
            // Returns false without printing a reason in these cases; the input files must exist
            // before any sub-unit runs.
            if (DeviceNumber < -1 || string.IsNullOrEmpty(InputLocation) || !File.Exists(InputLocation) ||
                (!string.IsNullOrEmpty(InputSecondaryLocation) && !File.Exists(InputSecondaryLocation)))
                return false;
            return true;
        }

        #endregion

        #region EntryPoint

        /// <summary>
        /// Exactly one argument can show help or information, and no argument shows help; otherwise
        /// the three steps run only while each one succeeds.
        /// </summary>
        static void Main(string[] args)
        {
            // The delegate instance is stored, so it is not garbage-collected while native code
            // still holds it.
            SetConsoleCtrlHandler(CtrlHandler = new ConsoleCtrlHandler(ConsoleClosedEveHandler), true);
            // First, test wether we display info and quit
            if (args.Length == 1)
            {
                // "?" is matched exactly and only as the sole argument; among other arguments,
                // ParseArgs takes it as an input path.
                if (args[0].Equals("?"))
                {
                    PrintHelp();
                    return;
                }
                // -i in either case prints the summary; only the upper-case -I adds the advanced
                // part.
                if (args[0].ToLower().Equals("-i"))
                {
                    PrintInformation();
                    if (args[0].Equals("-I")) PrintAdvancedInformation();
                    return;
                }
            }
            else if (args.Length == 0)
            {
                PrintHelp();
                return;
            }

            // Else, parse the program arguments and continue
            if (ParseArgs(args))
            {
                if (ValidateState())
                {
                    // Now run
                    RunProcess();
                    // And continue with the Handler class
                }
            }
        }
        /// <summary>
        /// Disposes the running controller, if there is one, when Windows signals a console event;
        /// returning true tells Windows the event was handled.
        /// </summary>
        public static bool ConsoleClosedEveHandler(uint exitType)
        {
            if (Processor != null && Processor.Controller != null) Processor.Controller.Dispose();
            return true;
        }
        #endregion

        #region EventHandler

        /// <summary>
        /// State changes and job completion produce no output here.
        /// </summary>
        public void NewSubUnitInternalState(string state) { return; }
        public void SubUnitJobDone() { return; }

        /// <summary>
        /// Only exports move their result: for an import InputSecondaryLocation is set and nothing
        /// happens. Without -T an existing file is kept and the new one stays at path; with -T the
        /// old file is deleted before the move.
        /// </summary>
        public void ProjectAvailable(string path)
        {
            if (!string.IsNullOrEmpty(OutputLocation) && InputSecondaryLocation == null)
            {
                // If there is an output location, move the file in this location
                try
                {
                    bool move = false;
                    if (File.Exists(OutputLocation))
                    {
                        if (OutputLocationOverride)
                        {
                            move = true;
                            File.Delete(OutputLocation);
                        }
                        else
                        {
                            Console.WriteLine("The file " + OutputLocation + " already exists, cannot put it where asked");
                        }
                    }
                    else move = true;
                    if (move) File.Move(path, OutputLocation);
                }
                catch (Exception)
                {
                    Console.WriteLine("Failed to move the output file to " + OutputLocation);
                }
            }
        }
        /// <summary>
        /// Shown only with -v, and -s takes precedence over -v.
        /// </summary>
        public void InformationnalMessageReceived(string message) {
            if (Verbose && !Silent) Console.WriteLine(message);
            return;
        }

        /// <summary>
        /// Printed whatever -s or -v say.
        /// </summary>
        public void MainProcessfailed(string message)
        {
            Console.WriteLine(message);
            return;
        }

        /// <summary>
        /// A percent of 255 (the default) or anything above 100 leaves the bar's value unchanged,
        /// and a value below the one already shown is ignored, so the bar only grows. The text and
        /// the redraw still happen unless output is silent.
        /// </summary>
        public void NewProcessProgressionIndication(string indication = null, byte percent = 255)
        {
            if (percent <= 100 && CurrentProgress < percent) CurrentProgress = percent;
            if (Silent) return;

            // First, we need to guess the current length of the indication
            // and erase it to replace it by the indication even if it is shorter
            // than the previous
            int cursorTop = Console.CursorTop;
            Console.SetCursorPosition(0, cursorTop);
            Console.Write(new string(' ', Console.WindowWidth));
            Console.SetCursorPosition(0, cursorTop);
            if (!string.IsNullOrEmpty(indication))
            {
                // Text longer than the window is cut to width minus 4 characters plus "...": with
                // 80 columns, 76 + 3 = 79 characters.
                if (indication.Length > Console.WindowWidth)
                {
                    indication = indication.Substring(0, Console.WindowWidth-4)+"...";
                }
                Console.WriteLine(indication);
            }
            
            // Then display the progress bar
            int BarMaxLength = Console.WindowWidth-4-1; // 4 is the length of the text "100%"
            // Integer division truncates: progress 37 with a 75-column bar gives 37*75/100 = 27
            // cells.
            int Filled = CurrentProgress * BarMaxLength / 100;
            int NotFilled = BarMaxLength - Filled;
            // The bar, a space and the percentage take at most the full width: at 100% on 80
            // columns this is 75 + 1 + 4 = 80. Write rather than WriteLine keeps the cursor on
            // this line, so the next call redraws it in place.
            Console.Write(new string('■', Filled) + new string(' ', NotFilled) + " " + CurrentProgress.ToString() + "%");
        }
        /// <summary>
        /// Returns a zero-based device index, or -1 after the job has been stopped. Without -p or
        /// -d, a single device is picked silently and several are offered for a choice; a number
        /// from -p or -d is used if it is in range, and otherwise the job is stopped.
        /// </summary>
        public int DeviceSelectionRequired(string[] devicesNames)
        {
            if (DeviceNumber == -1)
            {
                if (devicesNames.Length == 1) return 0;

                Console.WriteLine("Your project contains more than one device, please select ");
                Console.WriteLine("the one that you want to export:");
                do
                {
                    // The list is reprinted on each try. An answer outside 1..count, such as 3
                    // with two devices, resets DeviceNumber to -1. A parse failure leaves it at
                    // -1, so continue also asks again.
                    for (int i = 0; i < devicesNames.Length; i++) Console.WriteLine("  " + (i + 1).ToString() + ": " + devicesNames[i]);
                    Console.Write("Which one? ");
                    string dn = Console.ReadLine();
                    // Without input no answer can come: the job is stopped.
                    if (dn == null) { Controller.Stop(); return -1; }
                    try
                    {
                        DeviceNumber = int.Parse(dn);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Invalid number: " + dn);
                        continue;
                    }
                    if (DeviceNumber < 1 || DeviceNumber > devicesNames.Length) DeviceNumber = -1;
                    else DeviceNumber--;
                } while (DeviceNumber == -1);
                // The hint shows the one-based number that -d expects.
                if (!Silent) Console.WriteLine("In the future, you will be able to export the device");
                if (!Silent) Console.WriteLine("number " + (DeviceNumber + 1).ToString() + " automatically by using the parameter");
                if (!Silent) Console.WriteLine("-d=" + (DeviceNumber + 1).ToString());
                return DeviceNumber;
            }
            else
            {
                // DeviceNumber is never below 0 at this point, so only the upper bound is checked.
                if (DeviceNumber >= devicesNames.Length)
                {
                    Controller.Stop();
                    Console.WriteLine("Invalid device number provided for exportation: " + (DeviceNumber + 1).ToString() + ", there is only " + devicesNames.Length.ToString() + " devices");
                }
                else
                {
                    return DeviceNumber;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the chosen name, or null after stopping the job when input ends. A single item
        /// is returned without asking. With forceOther, the last item stands for a new name: its
        /// index is written to Commander and the typed name is returned instead.
        /// </summary>
        public string GenericSelectionRequired(string[] itemsNames, string description, string title, bool forceOther, StreamWriter Commander)
        {
            if (itemsNames.Length == 1) return itemsNames[0];

            Console.WriteLine(description);
            // Reset because a parse failure jumps to the loop test with ItemNumber unchanged; a
            // valid value left over from an earlier call would end the loop without a new answer.
            ItemNumber = -1;
            do
            {
                for (int i = 0; i < itemsNames.Length; i++) Console.WriteLine("  " + (i + 1).ToString() + ": " + itemsNames[i]);
                Console.Write("Which one? ");
                string dn = Console.ReadLine();
                if (dn == null) { Controller.Stop(); return null; }
                try
                {
                    ItemNumber = int.Parse(dn);
                }
                catch (Exception)
                {
                    Console.WriteLine("Invalid number: " + dn);
                    continue;
                }
                if (ItemNumber < 1 || ItemNumber > itemsNames.Length) ItemNumber = -1;
                else ItemNumber--;
            } while (ItemNumber == -1);
            if (forceOther && ItemNumber == itemsNames.Length - 1)
            {
                // "Other" is sent as its index, as the window does, and the new name follows.
                Commander.WriteLine(ItemNumber);
                Console.Write("New name? ");
                // The reply is returned as typed, and it is null if input has ended.
                return Console.ReadLine();
            }
            return itemsNames[ItemNumber];
        }
        #endregion
    }
}
