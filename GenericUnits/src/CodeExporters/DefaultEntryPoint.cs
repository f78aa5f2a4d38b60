/*
 * Exports one device of a project into a zip archive placed beside the project file. Main checks
 * the arguments and hands the project path to ExportationProcess, which opens the project through
 * the given GenericExporter, picks a device and calls ExportTheDevice. ExportTheDevice fills an
 * AbstractedTreeDevice through the recursive ExportFolders, writes the tree as codeHierarchy.xml
 * into the exporter's temporary folder, zips that folder and rates how many units got a file.
 * Abort requests are checked between steps, and StopDueToPrecedentError carries an earlier failure
 * forward so later export steps are skipped while the project still gets closed.
 */
using System;
using System.IO.Compression;
using System.Security;
using System.IO;
using GenericUnits.Utils;
using GenericUnits.CodeHierarchy;
using System.Threading;

namespace GenericUnits.CodeExporters
{
    public class DefaultEntryPoint : GenericDefaultEntryPoint
    {
        /// <summary>
        /// Static, so it is reset at the start of each run; once set, it skips the export step and
        /// the final percentage.
        /// </summary>
        private static bool StopDueToPrecedentError;

        /// <summary>
        /// Steps run in a fixed order: project set, opened, device selected, device exported,
        /// project closed. A failure to open returns at once, before anything is opened; any later
        /// failure only skips the remaining work, so CloseProject still runs.
        /// </summary>
        private static void ExportationProcess(GenericExporter exporter, string projectPath)
        {
            ResetAbortionState();
            StopDueToPrecedentError = false;
            exporter.SetProject(projectPath);

            OutputFormatter.OutputLowlevelStep("Export_Started");
            OutputFormatter.OutputProgressIndication("Exportation starting...", 5);

            if (IsAbortRequested())
            {
                return;
            }

            if (!exporter.OpenProject())
            {
                OutputFormatter.OutputFatalError("Cannot open the project at " + projectPath);
                return;
            }

            if (!SelectTheDevice(exporter))
            {
                OutputFormatter.OutputProgressIndication("Error during device selection",255);
                StopDueToPrecedentError = true;
            }

            int ExportSuccessRate = 0;
            if (!StopDueToPrecedentError && !ExportTheDevice(exporter, out ExportSuccessRate))
            {
                OutputFormatter.OutputFatalError("An error occured during the exportation of the device, the process will not produce any export file");
                OutputFormatter.OutputProgressIndication("Error during device exportation", 100);
                StopDueToPrecedentError = true;
            }

            OutputFormatter.OutputLowlevelStep("Project_Closing");
            OutputFormatter.OutputProgressIndication("Closing the project...", 90);
            exporter.CloseProject();
            OutputFormatter.OutputProgressIndication("Exportation finished", 100);
            Thread.Sleep(2000); // Sleep a bit to make sure the GUI can retrieve the output completely
            // An abort inside ExportTheDevice still makes it return true, so this abort check is
            // what keeps a partial percentage from being printed.
            if (!StopDueToPrecedentError && !IsAbortRequested())
            {
                OutputFormatter.OutputProgressIndication("Exported " + ExportSuccessRate + "% of the code", 255);
            }
            OutputFormatter.OutputLowlevelStep("Job_Done");
        }
        /// <summary>
        /// Returns true only when the project lists at least one device, an index was chosen and
        /// the exporter accepted it.
        /// </summary>
        private static bool SelectTheDevice(GenericExporter exporter)
        {
            OutputFormatter.OutputLowlevelStep("Devices_Finding");
            OutputFormatter.OutputProgressIndication("Finding devices (may take a while)...", 10);
            string[] devices = exporter.ListDevices();
            int deviceNumber = 0;

            if (devices == null || devices.Length == 0)
            {
                OutputFormatter.OutputFatalError("There is no device inside the project, cannot proceed with exportation");
                return false;
            }
            else if (devices.Length > 1)
            {
                deviceNumber = ReadDeviceNumber(devices);
            }
            // With a single device, index 0 is chosen without asking the user. No answer (-1)
            // selects none.
            return deviceNumber != -1 && exporter.SetDevice(deviceNumber);

        }

        /// <summary>
        /// Reports a fatal error and returns null when there is nothing to choose from; otherwise
        /// the choice is left to ReadItemNumber with the given texts and forceOther flag.
        /// </summary>
        public static string GenericSelectItem(string[] items,string description=null, string title=null, bool forceOther = false)
        {
            string result = null;
            if(items==null||items.Length==0)
            {
                OutputFormatter.OutputFatalError("There is no item, cannot proceed with exportation");
                return null;
            }
            else if(items.Length>=1)
            {
                result = ReadItemNumber(items,description,title, forceOther);
            }
            return result;
        }

        /// <summary>
        /// A leaf counts as one unit, and as exported when it has an XML file name; a trunk sums
        /// its children recursively. A folder with three leaves, two of them with files, gives 3
        /// and 2; an empty folder gives 0 and 0.
        /// </summary>
        private static void CountExportSuccesses(AbstractedTreeElement element,out int subUnitsAmnt,out int exportedSubUnitsAmnt)
        {
            if(element is AbstractedTreeLeaf)
            {
                AbstractedTreeLeaf leaf = element as AbstractedTreeLeaf;
                subUnitsAmnt = 1;
                exportedSubUnitsAmnt = string.IsNullOrEmpty(leaf.XmlFilename) ? 0 : 1;
            }
            else
            {
                AbstractedTreeTrunk trunk = element as AbstractedTreeTrunk;
                subUnitsAmnt = 0;
                exportedSubUnitsAmnt = 0;
                foreach(AbstractedTreeElement subElement in trunk.Children)
                {
                    int currentSubUnitsAmnt = 0, currentExportedSubUnitsAmnt = 0;
                    CountExportSuccesses(subElement, out currentSubUnitsAmnt, out currentExportedSubUnitsAmnt);
                    subUnitsAmnt += currentSubUnitsAmnt;
                    exportedSubUnitsAmnt += currentExportedSubUnitsAmnt;
                }
            }
        }

        /// <summary>
        /// percentSuccess stays 0 unless the folders were exported, no abort came and the archive
        /// was written.
        /// </summary>
        private static bool ExportTheDevice(GenericExporter exporter, out int percentSuccess)
        {
            string projectName = exporter.GetProjectName();
            string deviceName = exporter.GetDeviceName();
            string cpuType = exporter.GetDeviceCPUType().ToString().ToLower();
            string WorkbenchIdentifyer = exporter.GetWorkbenchIdentifyingString();
            percentSuccess = 0;


            AbstractedTreeDevice Device = AbstractCodeHierarchy.NewDevice(WorkbenchIdentifyer, projectName, deviceName, cpuType, null);

            // The device is itself the root trunk, so ExportFolders fills Device through
            // rootFolder.
            AbstractedTreeTrunk rootFolder = Device;
            OutputFormatter.OutputProgressIndication("Exporting device's code...", 20);
            // Aborting returns true without producing an archive; a device without folders, or
            // whose folders cannot be enumerated, returns false.
            if (ExportFolders(ref exporter, exporter.GetRootFolder(), ref rootFolder, 20, 80))
            {
                if (!IsAbortRequested())
                {
                    try
                    {
                        OutputFormatter.OutputProgressIndication("Generating Code Hierarchy descriptor...", 85);
                        string content = Device.ToCodeHierarchy();
                        // Written before zipping so the archive contains it; a failure is reported
                        // and the archive is still produced.
                        File.WriteAllText(exporter.TempFolderPath + Path.DirectorySeparatorChar + "codeHierarchy.xml", content);
                    }
                    catch (Exception exc)
                    {
                        OutputFormatter.OutputException(exc);
                        OutputFormatter.OutputProgressIndication("Failed to generate the Code Hierarchy descriptor", 255);
                    }
                    OutputFormatter.OutputProgressIndication("Generating final export", 90);

                    try
                    {
                        // For a project file Plant.proj and device PLC_1 the name is
                        // Plant_PLC_1.zip in the project's directory, passed through
                        // UniqAndValidFileName before use.
                        string FileName = Path.GetFileNameWithoutExtension(exporter.ProjectSourcePath);
                        string exportPath = Utils.FolderAndFilesUtils.UniqAndValidFileName(Path.GetDirectoryName(exporter.ProjectSourcePath), FileName + "_" + deviceName + ".zip");
                        // With false the temporary folder's own name is left out, so its files sit
                        // at the archive root.
                        ZipFile.CreateFromDirectory(exporter.TempFolderPath, exportPath, CompressionLevel.Fastest, false);
                        OutputFormatter.OutputLowlevelStep("Export_Location");
                        OutputFormatter.OutputInformation(exportPath);
                    }
                    catch (Exception exc)
                    {
                        OutputFormatter.OutputException(exc);
                        OutputFormatter.OutputFatalError("Failed to generate the final export file");
                        return false;
                    }
                    int TotalSubUnits = 0, TotalExportedSubUnits = 0;
                    CountExportSuccesses(Device, out TotalSubUnits, out TotalExportedSubUnits);
                    // Integer division truncates: 2 of 3 units gives 200 / 3 = 66; a tree without
                    // units gives 0 instead of dividing by zero.
                    percentSuccess = TotalSubUnits == 0 ? 0 : ((TotalExportedSubUnits * 100) / TotalSubUnits);
                    percentSuccess = percentSuccess > 100 ? 100 : percentSuccess;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        
        /// <summary>
        /// Mirrors the subfolders of parentFolder under abstractFolder, adding a leaf per unit and
        /// recursing into each subfolder, and shares progressMin..progressMax evenly between them.
        /// An abort returns true; a folder without subfolders, or whose enumeration throws or gives
        /// null, returns false, which matters only for the top-level call since recursive results
        /// are ignored.
        /// </summary>
        protected static bool ExportFolders(ref GenericExporter exporter,ExporterFolder parentFolder,ref AbstractedTreeTrunk abstractFolder,byte progressMin,byte progressMax)
        {
            if (IsAbortRequested())
            {
                return true;
            }
            ExporterFolder[] folders = null;
            try
            {
                folders = exporter.EnumerateFolders(parentFolder);
            }
            catch(Exception exc)
            {
                OutputFormatter.OutputException(exc);
            }
            if (folders == null || folders.Length == 0)
            {
                OutputFormatter.OutputProgressIndication("Exported content of "+parentFolder.Name,progressMax);
                return false;
            }
            byte currentFolderProgressMax = 0;
            if (folders.Length != 0)
            {
                // With 20..80 and 3 folders the slice is 20, so folder i covers 20+20i to
                // 20+20(i+1): 20-40, 40-60, 60-80. With more folders than points in the range the
                // slice is 0.
                currentFolderProgressMax = (byte)((progressMax-progressMin)/ folders.Length);
            }

            for (int i = 0; i < folders.Length && !IsAbortRequested(); i++)
            {
                OutputFormatter.OutputProgressIndication("Exporting content of folder " + folders[i], 255);
                try
                {
                    // The branch exists before units are enumerated, so a folder whose units
                    // cannot be read still appears, empty.
                    AbstractedTreeTrunk currentAbstracted = abstractFolder.CreateBranch(folders[i].ToString());


                    ExporterPOU[] currentFolderPous = null;
                    try
                    {
                        currentFolderPous = exporter.EnumeratePOUs(folders[i]);
                    }
                    catch (Exception exc)
                    {
                        OutputFormatter.OutputException(exc);
                    }
                    // Subfolders are visited only when the unit list was obtained, so a failed
                    // enumeration also skips this folder's subfolders.
                    if (currentFolderPous != null)
                    {
                        for (int j = 0; j < currentFolderPous.Length && !IsAbortRequested(); j++)
                        {
                            OutputFormatter.OutputProgressIndication("Exporting Unit " + currentFolderPous[j], 255);
                            string unitName = null;
                            UnitType type = UnitType.UNKNOWN;
                            UnitLanguage language = UnitLanguage.UNKNOWN;
                            bool knowHowProtected = false;
                            string xmlFilePath = null, sclFilePath = null;
                            bool exported = false;

                            try
                            {
                                exported = exporter.ExportPOU(currentFolderPous[j], out unitName, out type, out language, out knowHowProtected, out xmlFilePath, out sclFilePath);
                            }
                            catch (Exception exc)
                            {
                                OutputFormatter.OutputException(exc);
                            }

                            // A unit that failed to export but has a name, type and language is
                            // still kept, with no file paths, so the descriptor and the success
                            // count treat it as not exported.
                            if (!string.IsNullOrEmpty(unitName) && type != UnitType.UNKNOWN && language != UnitLanguage.UNKNOWN)
                            {
                                try
                                {
                                    // The workbench name is passed as the user name; the leaf
                                    // drops it when it equals unitName.
                                    AbstractedTreeLeaf AbstractedPOU = new AbstractedTreeLeaf(unitName, language.ToString(), type.ToString(), knowHowProtected, exported ? xmlFilePath : null, exported ? sclFilePath : null, currentFolderPous[j].Name);
                                    currentAbstracted.AddChild(AbstractedPOU);
                                }
                                catch (Exception exc)
                                {
                                    OutputFormatter.OutputException(exc);
                                }
                            }

                        }
                        // The child range is this folder's slice, and the result is ignored so a
                        // folder without subfolders does not stop its siblings.
                        ExportFolders(ref exporter, folders[i], ref currentAbstracted, (byte)(progressMin+(currentFolderProgressMax*i)), (byte)(progressMin + (currentFolderProgressMax * (i + 1))));
                    }
                }
                catch (Exception exc)
                {
                    // An exception while building this branch stops the remaining sibling folders
                    // as well.
                    OutputFormatter.OutputException(exc);
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Arguments handled by HandleDefaultArgs end the work there; otherwise exactly one
        /// argument naming an existing file is expected. Every path except a wrong argument count
        /// ends by waiting for an abort request.
        /// </summary>
        public static void Main(string[] args,GenericExporter exporter)
        {
            HandleCTRLC();
            if (!HandleDefaultArgs(args, exporter))
            {
                if (args == null || args.Length != 1)
                {
                    OutputFormatter.OutputFatalError("Parameters are not provided as expected");
                    return;
                }
                else if (!File.Exists(args[0]))
                {
                    OutputFormatter.OutputFatalError("Invalid file path: " + args[0]);
                }
                else
                {

                    ExportationProcess(exporter, args[0]);
                }
            }
            WaitUntilAbortRequest();
        }
    }
}
