/*
 * Imports the contents of a ZIP archive into a project through a GenericImporter, driven from the
 * command line. Main first lets HandleDefaultArgs answer one-argument queries. Otherwise it
 * expects two existing file paths, the project and the ZIP, and runs ImportationProcess. That
 * method extracts the ZIP into the importer's temp folder, reads codeHierarchy.xml into a tree and
 * opens the project. It then picks a device, walks the tree to collect every leaf into a resolver,
 * resolves dependencies and imports the POUs in the resolved list's order. The static abort flag,
 * set by Ctrl+C, is polled between steps, and the project is closed once it has been opened.
 */
using System;
using System.Collections.Generic;
using GenericUnits.Utils;
using System.IO;
using GenericUnits.CodeHierarchy;
using System.IO.Compression;
using System.Linq;

namespace GenericUnits.CodeImporters
{
    public class DefaultEntryPoint : GenericDefaultEntryPoint
    {
        /// <summary>
        /// Lists the project's devices and selects one. A single device is taken as index 0 without
        /// a prompt. With several devices, the user is asked for an index. A null or empty list is
        /// reported as fatal and yields false.
        /// </summary>
        private static bool SelectTheDevice(GenericImporter importer)
        {
            OutputFormatter.OutputLowlevelStep("Devices_Finding");
            OutputFormatter.OutputProgressIndication("Finding devices (may take a while)...", 10);
            var devices = importer.ListDevices();
            var selectedDeviceNum = 0;
            if (devices == null || devices.Length == 0)
            {
                OutputFormatter.OutputFatalError("There is no device inside the project, cannot proceed with exportation");
                return false;
            }

            if(devices.Length > 1)
            {
                selectedDeviceNum = ReadDeviceNumber(devices);
            }

            // ReadDeviceNumber returns -1 on abort or when the input has ended, and the
            // short-circuit then skips SetDevice. Any other value it returns is already within
            // range, so the base SetDevice will not throw on it.
            return selectedDeviceNum != -1 && importer.SetDevice(selectedDeviceNum);
        }
        /// <summary>
        /// Builds the folder path of a leaf by walking up through its parents and prepending each
        /// name, stopping below the device root. The leaf's own name comes last. For device D &gt;
        /// "Program blocks" &gt; "Sub" &gt; leaf "Main", the result is ["Program blocks", "Sub",
        /// "Main"].
        /// </summary>
        private static string[] GetVirtualLoc(AbstractedTreeLeaf leaf)
        {
            AbstractedTreeElement current = leaf;
            List<string> Elements = new List<string>();
            while (current != null && !(current is AbstractedTreeDevice))
            {
                Elements.Insert(0, current.Name);
                current = current.Parent;
                
            }
            return Elements.ToArray();
        }
        /// <summary>
        /// Maps the leaf's free-text type to a UnitType by comparing it case-insensitively with
        /// each enum name, so "udt" gives UnitType.UDT. A null, empty or unmatched type gives
        /// UNKNOWN.
        /// </summary>
        private static UnitType GetStandardUnitType(AbstractedTreeLeaf leaf)
        {
            if (string.IsNullOrEmpty(leaf.Type))
            {
                return UnitType.UNKNOWN;
            }
            foreach(UnitType possibleType in Enum.GetValues(typeof(UnitType)))
            {
                if (possibleType.ToString().ToLower().Equals(leaf.Type.ToLower()))
                {
                    return possibleType;
                }
            }
            return UnitType.UNKNOWN;
        }

        /// <summary>
        /// Recurses through trunks depth-first and hands each leaf to the resolver together with
        /// its file paths, folder path, type and flags. File names are joined to the extraction
        /// folder. A leaf whose XML file is missing is reported and not collected.
        /// </summary>
        private static void DoTheCollectionForResolution(AbstractedTreeTrunk codeHierarchy, ref GenericResolver resolver, string baseFilePath)
        {
            foreach (AbstractedTreeElement abstractelement in codeHierarchy.Children)
            {
                if (abstractelement is AbstractedTreeTrunk)
                {
                    DoTheCollectionForResolution(abstractelement as AbstractedTreeTrunk, ref resolver, baseFilePath);
                }
                else
                {
                    AbstractedTreeLeaf leaf = (AbstractedTreeLeaf)abstractelement;
                    string fxmlpath = baseFilePath + Path.DirectorySeparatorChar + leaf.XmlFilename;
                    // An SCL file is optional: a leaf with no SCL name gets a null path.
                    string fsclpath = string.IsNullOrEmpty(leaf.SclFilename) ? null : baseFilePath + Path.DirectorySeparatorChar + leaf.SclFilename;
                    string[] vloc = GetVirtualLoc(leaf);
                    UnitType type = GetStandardUnitType(leaf);
                    // Compares the grandparent's name. The device root has none, so a unit right
                    // under it is no technology object.
                    bool tech = codeHierarchy.Parent?.Name == "Technology objects";
                    if (fxmlpath != null && File.Exists(fxmlpath))
                    {
                        // A missing SCL file only drops the SCL path. The leaf is still collected
                        // with its XML file.
                        if(fsclpath != null && !File.Exists(fsclpath))
                        {
                            OutputFormatter.OutputInformation("Cannot find the file " + fsclpath + " for resolution (will not be submitted)");
                            fsclpath = null;
                        }
                        resolver.Collect(fxmlpath, vloc, leaf.Name, type ,fsclpath, tech, leaf.IsProtected);
                    }
                    else
                    {
                        OutputFormatter.OutputInformation("Cannot find the file " + fxmlpath + " for resolution");
                    }
                }
            }
        }

        /// <summary>
        /// Runs the whole import in order: reset the abort flag, extract, parse, open the project,
        /// select a device, collect, resolve, import, close. Failures before the project is opened
        /// return early with a fatal error. Once the project is open, every path reaches the
        /// closing steps, including an abort or a failed device selection.
        /// </summary>
        protected static void ImportationProcess(String APXXPath, String ZIPPath, GenericImporter importer, GenericResolver resolver = null)
        {
            ResetAbortionState();
            OutputFormatter.OutputProgressIndication("Importation starting...", 2);

            try
            {
                // The archive is unpacked into TempFolderPath. The first access to that property
                // creates the folder and passes it to EraseFolder.
                ZipFile.ExtractToDirectory(ZIPPath, importer.TempFolderPath);
            }
            catch(Exception e)
            {
                OutputFormatter.OutputException(e);
                OutputFormatter.OutputFatalError("Cannot extract the ZIP file to import its content");
                return;
            }
            
            // The archive must contain codeHierarchy.xml at its top level. A null or childless
            // tree stops the import before any project is opened.
            AbstractedTreeDevice processingTree = AbstractCodeHierarchy.FromCodeHierarchy(importer.TempFolderPath + Path.DirectorySeparatorChar + "codeHierarchy.xml");
            if (processingTree == null || processingTree.Children.Count == 0)
            {
                OutputFormatter.OutputFatalError("Cannot find any file to import");
                return;
            }

            // With no resolver supplied, DefaultResolver is used. It reports no dependencies.
            if (resolver == null)
                resolver = new DefaultResolver();

            OutputFormatter.OutputProgressIndication("Running the Workbench API", 5);

            importer.SetProject(APXXPath);
            // This abort check comes before the project is opened, so returning here needs no
            // close.
            if (IsAbortRequested())
                return;
            if (!importer.OpenProject())
            {
                OutputFormatter.OutputFatalError("Cannot open the project at " + APXXPath);
                return;
            }

            OutputFormatter.OutputProgressIndication("Project Opened", 10);
            
            int ImportationSuccessRate = 0;
            // Step 2: Device selection
            if (SelectTheDevice(importer))
            {
                OutputFormatter.OutputProgressIndication("Device selected, resolving the POUs", 12);

                // Step 3.1: Collecting POUs to be imported
                DoTheCollectionForResolution(processingTree, ref resolver, importer.TempFolderPath);
                // Resolve must run after all leaves have been collected, because it looks
                // dependency names up only among the collected POUs.
                resolver.Resolve();
                OutputFormatter.OutputProgressIndication("Resolved " + resolver.Collected.Count.ToString() + " POUs", 15);

                // Step 3.2: Do the importation
                OutputFormatter.OutputProgressIndication("Importing POUs...", 0xFF);
                int nb = 0;
                byte lastPg = 15;
                // POUs are imported in the order this list yields them. Each one is reported back
                // as handled or failed.
                ResolverPOUList pouToImport = resolver.GetResolvedPOUsList();

                foreach (var pou in pouToImport)
                {
                    // An abort leaves the loop but still falls through to closing the project.
                    if (IsAbortRequested())
                        break;
                    // Not supposed to happen but a dependancy got lost...
                    if (pou == null)
                        break;
                    OutputFormatter.OutputInformation("Try to import " + pou.POUName);
                    if (importer.Import(pou))
                    {
                        pouToImport.SucessfullyHandled(pou);
                        nb++;
                        // Progress runs from 15 toward 90 in proportion to successes, using
                        // integer arithmetic. With 4 collected POUs, the first success gives 15 +
                        // 75/4 = 15 + 18 = 33, and the fourth gives 15 + 300/4 = 90.
                        lastPg = (byte)(15 + ((nb * 75) / resolver.Collected.Count));
                        OutputFormatter.OutputProgressIndication("Imported " + pou.POUName, lastPg);
                    }
                    else
                    {
                        pouToImport.FailedToHandle(pou);
                    }    
                }
                OutputFormatter.OutputProgressIndication("Imported " + nb + " on " + resolver.Collected.Count, 0xFF);
                System.Threading.Thread.Sleep(2000);
                // This is the percentage of collected POUs that imported, truncated: 3 of 4 gives
                // 75. Zero collected POUs give 0 rather than dividing by zero.
                ImportationSuccessRate = resolver.Collected.Count == 0 ? 0 : (nb * 100 / resolver.Collected.Count);

            }

            // Step 4: Release the project
            OutputFormatter.OutputLowlevelStep("Project_Closing");
            OutputFormatter.OutputProgressIndication("Closing the project...", 90);
            // Reached whether or not a device was selected and whether or not the loop was
            // aborted.
            importer.CloseProject();
            OutputFormatter.OutputLowlevelStep("Import_Location");
            OutputFormatter.OutputInformation(APXXPath);
            OutputFormatter.OutputProgressIndication("Finished, imported " + ImportationSuccessRate.ToString() + "% of the code", 100);
            OutputFormatter.OutputLowlevelStep("Job_Done");
        }
       
        /// <summary>
        /// When HandleDefaultArgs answers the call, Main returns at once. Otherwise, only a wrong
        /// argument count returns at once. Invalid paths and completed imports both end in
        /// WaitUntilAbortRequest.
        /// </summary>
        public static void Main(string[] args, GenericImporter importer, GenericResolver resolver = null)
        {
            // Manage exceptions (windows behavior, we do not want the standard one)
            NoCrashReportOnFailure();
            // Manage CTRL + C
            HandleCTRLC();

            // A single argument that is not a known keyword falls through and is rejected by the
            // count check.
            if (!HandleDefaultArgs(args, importer))
            {
                // Step 1: Parameter retreiving
                if (args == null || args.Length != 2)
                {
                    OutputFormatter.OutputFatalError("Parameters are not provided as expected");
                    return;
                }
                else if (!File.Exists(args[0]))
                {
                    OutputFormatter.OutputFatalError("Invalid file path: " + args[0]);
                }
                else if (!File.Exists(args[1]))
                {
                    OutputFormatter.OutputFatalError("Invalid File path: " + args[1]);
                }
                else
                {
                    // Entryponint
                    ImportationProcess(args[0], args[1], importer, resolver);
                }
                // Blocks until Ctrl+C sets the abort flag. The Ctrl+C handler cancels the default
                // termination, so this wait is how the program ends.
                WaitUntilAbortRequest();
            }
            
        }
    }
    /// <summary>
    /// Default resolver, used when Main or ImportationProcess receives none. Returning null from
    /// ResolveImplementation means no dependency is linked.
    /// </summary>
    internal class DefaultResolver : GenericResolver
    {
        public DefaultResolver():base() {
        }

        public override List<string> ResolveImplementation(string filePath, string sclFilePath, UnitType type)
        {
            return null;
        }
    }
}
