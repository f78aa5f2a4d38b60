/*
 * Tests the shared units library with small stubs instead of a workbench. RecordingImporter opens
 * nothing and keeps the root folder of its latest import. MapResolver reads dependency names from
 * a dictionary keyed by file name. Import walks a ResolverPOUList as an entry point does,
 * reporting each outcome so that failed units come back in a later round. The tests cover the code
 * hierarchy XML read-back, dependency order, retry rounds, the file-name utilities and the call
 * order an importer enforces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GenericUnits;
using GenericUnits.CodeHierarchy;
using GenericUnits.CodeImporters;
using GenericUnits.Utils;
using Xunit;

namespace Tests
{
    public class GenericUnitsTests
    {
        /// <summary>
        /// An importer over nothing, that records the root folder each unit is imported into.
        /// </summary>
        private class RecordingImporter : GenericImporter
        {
            /// <summary>
            /// Each import overwrites it, so it holds only the latest root folder.
            /// </summary>
            public object ImportedInto;

            protected override object OpenProjectImplementation(string ProjectPath) { return "project"; }
            protected override bool CloseProjectImplementation(object projectInstance) { return true; }
            protected override string[] ListDevicesImplementation(object projectInstance) { return new[] { "Device" }; }
            /// <summary>
            /// The device's own name serves as its instance.
            /// </summary>
            protected override object GetDeviceImplementation(string name, int position, object projectInstance) { return name; }
            /// <summary>
            /// A distinct string for each root lets a test see which root an import was given.
            /// </summary>
            protected override object GetCodeRootFolderImplementation(object deviceInstance) { return "code"; }
            protected override object GetTagTablesRootFolderImplementation(object deviceInstance) { return "tags"; }
            protected override object GetUDTRootFolderImplementation(object deviceInstance) { return "types"; }
            protected override object GetTechnologyObjectsRootFolderImplementation(object deviceInstance) { return "technology"; }

            public override bool ImportImplementation(object rootFolder, string[] foldersHierarchy, string xmlFilePath, string sclFilePath = null, bool isProtectrd = false)
            {
                this.ImportedInto = rootFolder;
                return true;
            }
        }

        /// <summary>
        /// Resolves a unit file "X.xml" to the names that the test gives for X.
        /// </summary>
        private class MapResolver : GenericResolver
        {
            /// <summary>
            /// Keyed by the unit's file name without extension; a file missing from the map makes
            /// the indexer throw KeyNotFoundException.
            /// </summary>
            public Dictionary<string, List<string>> Uses = new Dictionary<string, List<string>>();

            public override List<string> ResolveImplementation(string filePath, string sclFilePath, UnitType type)
            {
                return this.Uses[Path.GetFileNameWithoutExtension(filePath)];
            }
        }

        /// <summary>
        /// Each string is a unit name followed by the names it uses, space separated. For example,
        /// "Motor Data Motor Unknown" writes Motor.xml, collects it as an FB under Blocks/Motor,
        /// and maps it to Data, Motor and Unknown.
        /// </summary>
        private static MapResolver Resolver(string folder, params string[] unitsAndUses)
        {
            MapResolver resolver = new MapResolver();
            foreach (string unit in unitsAndUses)
            {
                string[] names = unit.Split(' ');
                string file = Path.Combine(folder, names[0] + ".xml");
                // The file is real, but MapResolver never reads its placeholder content.
                File.WriteAllText(file, "<Unit />");
                resolver.Collect(file, new[] { "Blocks", names[0] }, names[0], UnitType.FB);
                resolver.Uses[names[0]] = names.Skip(1).ToList();
            }
            return resolver;
        }

        /// <summary>
        /// Walks the list as the importer's entry point does, and returns the names handed out.
        /// </summary>
        private static List<string> Import(ResolverPOUList list, Func<ResolverPOU, bool> import)
        {
            List<string> handed = new List<string>();
            foreach (ResolverPOU pou in list)
            {
                // A null entry is taken as the end of the list.
                if (pou == null)
                {
                    break;
                }
                handed.Add(pou.POUName);
                // Reporting each outcome back is what lets the list hand failed units out again.
                if (import(pou))
                {
                    list.SucessfullyHandled(pou);
                }
                else
                {
                    list.FailedToHandle(pou);
                }
            }
            return handed;
        }

        [Fact]
        public void CodeHierarchyIsWrittenAndReadBack()
        {
            AbstractedTreeTrunk blocks = new AbstractedTreeTrunk("Program blocks");
            AbstractedTreeTrunk drives = blocks.CreateBranch("Drives");
            // The arguments are name, language, type, protection, XML file, SCL file and user
            // name, as the read-back check on motor shows.
            drives.AddChild(new AbstractedTreeLeaf("Motor", "SCL", "FB", true, "Motor.xml", "Motor.scl", "Motor drive"));
            // With no files given, this leaf stands for a unit whose export failed and is written
            // with exportstate="error".
            drives.AddChild(new AbstractedTreeLeaf("Broken", "LAD", "FC"));
            // The device's own header names the entry program, which the test host does not have.
            string xml = "<Device name=\"Press\" cputype=\"CPU 1511\"><Project name=\"Plant\" /><Portal identifier=\"V15\" tooltarget=\"V15\" />" +
                blocks.ToCodeHierarchy() + "<Folder name=\"PLC tags\"><TT name=\"Tags\" file=\"Tags.xml\" /></Folder></Device>";

            AbstractedTreeDevice read = AbstractCodeHierarchy.FromCodeHierarchyString(xml);

            // DeviceName and CPUType come from Device, Name from Project and WorkbenchVersion from
            // Portal.
            Assert.Equal(new[] { "Press", "Plant", "CPU 1511", "V15" }, new[] { read.DeviceName, read.Name, read.CPUType, read.WorkbenchVersion });
            // Children keep document order: the Program blocks trunk comes first and Drives is its
            // first branch.
            AbstractedTreeTrunk readDrives = (AbstractedTreeTrunk)((AbstractedTreeTrunk)read.Children[0]).Children[0];
            Assert.Equal("Drives", readDrives.Name);
            AbstractedTreeLeaf motor = (AbstractedTreeLeaf)readDrives.Children[0];
            Assert.Equal(new object[] { "FB", "SCL", "Motor.xml", "Motor.scl", "Motor drive", true }, new object[] { motor.Type, motor.Language, motor.XmlFilename, motor.SclFilename, motor.UserName, motor.IsProtected });
            AbstractedTreeLeaf broken = (AbstractedTreeLeaf)readDrives.Children[1];
            Assert.Null(broken.XmlFilename);
            Assert.Contains("exportstate=\"error\"", broken.ToCodeHierarchy());
            // The PLC tags folder is the device's second child, and its TT element reads back as a
            // leaf whose Language is "TT".
            AbstractedTreeLeaf tags = (AbstractedTreeLeaf)((AbstractedTreeTrunk)read.Children[1]).Children[0];
            Assert.Equal("TT", tags.Language);

            // A device with only its header reads back with no children.
            AbstractedTreeDevice empty = AbstractCodeHierarchy.FromCodeHierarchyString("<Device name=\"Line\" cputype=\"CPU 1511\"><Project name=\"Plant\" /><Portal identifier=\"V15\" tooltarget=\"V15\" /></Device>");
            Assert.Equal("Line", empty.DeviceName);
            Assert.Empty(empty.Children);
        }

        [Fact]
        public void ResolveOrdersDependenciesFirstIgnoresSelfReferenceAndBreaksCycles()
        {
            // Motor uses itself, Data and Unknown, and no file holds Unknown; Left and Right use
            // each other.
            MapResolver resolver = Resolver(TestSupport.NewFolder(), "Main Motor", "Motor Data Motor Unknown", "Data", "Left Right", "Right Left");

            resolver.Resolve();

            // The self-reference and the unknown name are dropped, leaving only Data.
            Assert.Equal("Data", Assert.Single(resolver.GetPOUByName("Motor").POUDependancies).POUName);
            // The cycle is broken by dropping one edge: Right keeps none and Left keeps Right.
            Assert.Empty(resolver.GetPOUByName("Right").POUDependancies);
            Assert.Single(resolver.GetPOUByName("Left").POUDependancies);
            // As the workbench, the import refuses a unit whose dependencies are not there yet.
            List<string> order = new List<string>();
            // The callback fails any unit whose dependencies are not imported yet, so a full order
            // proves dependencies are handed out first.
            Import(resolver.GetResolvedPOUsList(), pou =>
            {
                if (pou.POUDependancies.Any(dependency => !order.Contains(dependency.POUName)))
                {
                    return false;
                }
                order.Add(pou.POUName);
                return true;
            });
            // Data and Right need nothing, Motor needs Data, Left needs Right and Main needs
            // Motor.
            Assert.Equal("Data Right Motor Left Main", string.Join(" ", order));
        }

        [Fact]
        public void ResolvedListRetriesFailedUnitsAndGivesUpAfterARoundWithoutSuccess()
        {
            MapResolver resolver = Resolver(TestSupport.NewFolder(), "First", "Second");
            bool firstFailed = false;
            // The first call for First sets firstFailed and returns false; every later call, for
            // either unit, returns true.
            List<string> handed = Import(resolver.GetResolvedPOUsList(), pou => pou.POUName != "First" || firstFailed || !(firstFailed = true));
            // First fails, Second succeeds, and that success gives First another round.
            Assert.Equal(new[] { "First", "Second", "First" }, handed);

            resolver = Resolver(TestSupport.NewFolder(), "Alone");
            ResolverPOUList alone = resolver.GetResolvedPOUsList();
            // A round with no success ends the list: Alone is handed out once and MoveNext then
            // returns false.
            Assert.Equal(new[] { "Alone" }, Import(alone, pou => false));
            Assert.False(alone.MoveNext());
        }

        [Fact]
        public void UniqAndValidFileNameKeepsTheFolderCountsAndReplacesInvalidCharacters()
        {
            string folder = TestSupport.NewFolder();
            // The "<" and the space are each replaced by an underscore.
            Assert.Equal(folder + "/a_b_c.xml", FolderAndFilesUtils.UniqAndValidFileName(folder, "a<b c.xml"));
            File.WriteAllText(folder + "/a.xml", "");
            File.WriteAllText(folder + "/a0.xml", "");
            // With a.xml and a0.xml taken, the counter goes on to a1.xml; the one-argument form
            // takes folder and name as a single path.
            Assert.Equal(folder + "/a1.xml", FolderAndFilesUtils.UniqAndValidFileName(folder, "a.xml"));
            Assert.Equal(folder + "/a1.xml", FolderAndFilesUtils.UniqAndValidFileName(folder + "/a.xml"));
            // Each non-ASCII letter is replaced by one underscore.
            Assert.Equal(folder + "/Motor__.xml", FolderAndFilesUtils.UniqAndValidFileName(folder, "Motorёé.xml"));
        }

        [Fact]
        public void MoveSubFoldersFilesMovesTheFilesOfEverySubfolderDepth()
        {
            string from = TestSupport.NewFolder();
            string to = TestSupport.NewFolder();
            Directory.CreateDirectory(from + "/A/B/C");
            File.WriteAllText(from + "/top.xml", "");
            File.WriteAllText(from + "/A/a.xml", "");
            File.WriteAllText(from + "/A/B/b.xml", "");
            File.WriteAllText(from + "/A/B/C/a.xml", "");

            // The target comes first and the source second.
            FolderAndFilesUtils.MoveSubFoldersFiles(to, from);

            // Files from every depth below the source land flat in the target, and one of the two
            // a.xml files is renamed a0.xml.
            Assert.Equal(new[] { "a.xml", "a0.xml", "b.xml" }, Directory.GetFiles(to).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
            // Files at the top level of the source are left where they are.
            Assert.True(File.Exists(from + "/top.xml"));
        }

        [Fact]
        public void CodeProcessorKeepsItsCallOrder()
        {
            string folder = TestSupport.NewFolder("sample.ap15");
            string project = Path.Combine(folder, "sample.ap15");
            RecordingImporter importer = new RecordingImporter();
            importer.SetProject(project);
            // SetProject refuses a file that does not exist, and a later call with a valid path is
            // still accepted.
            Assert.Contains("does not exists", Assert.Throws<InvalidOperationException>(() => importer.SetProject(project + ".missing")).Message);
            importer.SetProject(project);
            // Listing devices before opening, setting a project after opening, and choosing a
            // device before listing devices all throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => importer.ListDevices());
            Assert.True(importer.OpenProject());
            Assert.Throws<InvalidOperationException>(() => importer.SetProject(project));
            Assert.Throws<InvalidOperationException>(() => importer.SetDevice(0));
            Assert.Equal(new[] { "Device" }, importer.ListDevices());
            // Device positions start at 0, so 1 is past the only listed device.
            Assert.Throws<InvalidOperationException>(() => importer.SetDevice(1));
            Assert.True(importer.SetDevice(0));
            Assert.True(importer.CloseProject());
        }

        [Fact]
        public void ImportChoosesTheRootFolderByType()
        {
            string folder = TestSupport.NewFolder("sample.ap15");
            RecordingImporter importer = new RecordingImporter();
            importer.SetProject(Path.Combine(folder, "sample.ap15"));
            importer.OpenProject();
            importer.ListDevices();
            importer.SetDevice(0);
            string[] roots = new string[4];
            // A UDT filed under Technology objects still goes to the types root, so here the type
            // outweighs the path.
            importer.Import(UnitType.UDT, new[] { "Technology objects", "T" }, "T.xml");
            roots[0] = (string)importer.ImportedInto;
            importer.Import(UnitType.TT, new[] { "Tags", "T" }, "T.xml");
            roots[1] = (string)importer.ImportedInto;
            // A DB under Technology objects goes to the technology objects root.
            importer.Import(UnitType.DB, new[] { "Technology objects", "T" }, "T.xml");
            roots[2] = (string)importer.ImportedInto;
            importer.Import(UnitType.FB, new[] { "Blocks", "T" }, "T.xml");
            roots[3] = (string)importer.ImportedInto;
            Assert.Equal(new[] { "types", "tags", "technology", "code" }, roots);
        }
    }
}
