/*
 * Runs the command-line tool through TestSupport.Run on copies of sample projects. Each test
 * checks the files the tool writes, the text it prints and the projects it changes.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs of ImportExportMainUnitCli.exe, run over the stand-in sub-units.
    /// </summary>
    public class CommandLineTests
    {
        private static string Cli(string args)
        {
            return TestSupport.Run(TestSupport.Cli, args);
        }

        [Fact]
        public void ExportPutsTheChosenDevicesZipAtTheTarget()
        {
            string folder = TestSupport.NewFolder("sample.ap15");

            // -p counts devices from 1, so 2 picks Conveyor, and -t names where the export ZIP
            // goes.
            Cli("-s -p=2 \"-t=" + folder + "/out.zip\" \"" + folder + "/sample.ap15\"");

            using (ZipArchive zip = ZipFile.OpenRead(folder + "/out.zip"))
            {
                Assert.Contains("name=\"Conveyor\"", new StreamReader(zip.GetEntry("codeHierarchy.xml").Open()).ReadToEnd());
            }
            // With -t, nothing is written under the default name, project name plus device name.
            Assert.False(File.Exists(folder + "/sample_Conveyor.zip"));
        }

        [Fact]
        public void ImportTakesTheZipAndTheProjectInEitherOrder()
        {
            string folder = TestSupport.NewFolder("sample.ap15", "target.ap15");
            File.Copy(folder + "/target.ap15", folder + "/second.ap15");
            // Without -t the export lands beside the project as sample_Conveyor.zip, and both
            // imports below read it.
            Cli("-s -p=2 \"" + folder + "/sample.ap15\"");

            // The ZIP and the project are given in both orders, and each target must end up
            // holding the exported units.
            Cli("-s \"" + folder + "/sample_Conveyor.zip\" \"" + folder + "/target.ap15\"");
            Cli("-s \"" + folder + "/second.ap15\" \"" + folder + "/sample_Conveyor.zip\"");

            foreach (string project in new[] { "target.ap15", "second.ap15" })
            {
                Assert.Equal(4, XDocument.Load(folder + "/" + project).Descendants("Unit").Count());
            }
            // Again: "Other" with a typed name for the first unit, "Keep" for the others.
            TestSupport.Run(TestSupport.Cli, "-s \"" + folder + "/sample_Conveyor.zip\" \"" + folder + "/target.ap15\"", null, "3", "MotorData2", "2", "2", "2");
            // An answer other than Replace or Keep becomes the new unit's name, so MotorData2 is
            // added in MotorData's folder and the other four units stay as they were.
            Assert.Equal("MotorData MotorData2 Tags Motor Main", string.Join(" ", XDocument.Load(folder + "/target.ap15").Descendants("Unit").Select(unit => (string)unit.Attribute("name"))));
        }

        [Fact]
        public void QuestionMarkPrintsTheUsage()
        {
            Assert.Contains("Usage: ImportExportMainUnitCli [OPTIONS] <Input file(s)>", Cli("?"));
        }

        [Fact]
        public void InformationListsTheInstalledSubUnitsWithTheirVersions()
        {
            // The match covers the exact line breaks of the -i listing; -I gives each sub-unit
            // together with its program.
            Assert.Contains("TIA Portal V15\n - Exporter module v15.0.1\n - Importer module v15.0.1\n", Cli("-i"));
            Assert.Contains(" - Importer for TIA Portal V15: " + TestSupport.Importer, Cli("-I"));
        }

        [Fact]
        public void AnExistingTargetIsKeptWithLowerTAndReplacedWithUpperT()
        {
            string folder = TestSupport.NewFolder("sample.ap15");
            File.WriteAllText(folder + "/out.zip", "kept");

            // An existing -t target is left as it is, a message is printed, and the export still
            // goes to the default name.
            string kept = Cli("-s -p=1 \"-t=" + folder + "/out.zip\" \"" + folder + "/sample.ap15\"");
            Assert.Contains("The file " + folder + "/out.zip already exists, cannot put it where asked", kept);
            Assert.Equal("kept", File.ReadAllText(folder + "/out.zip"));
            Assert.True(File.Exists(folder + "/sample_Press.zip"));

            // Upper-case -T overwrites the same file.
            Cli("-s -p=1 \"-T=" + folder + "/out.zip\" \"" + folder + "/sample.ap15\"");
            Assert.NotEqual("kept", File.ReadAllText(folder + "/out.zip"));
        }

        [Fact]
        public void BadDeviceNumbersAndAThirdFileAreRefused()
        {
            string folder = TestSupport.NewFolder("sample.ap15");
            string project = " \"" + folder + "/sample.ap15\"";

            // -p needs a whole number from 1, only two input files are taken, and a number above
            // the device count is reported together with that count.
            Assert.StartsWith("Invalid parameter for -p argument: 0", Cli("-p=0" + project));
            Assert.StartsWith("Invalid parameter for -p argument: x", Cli("-p=x" + project));
            Assert.StartsWith("Invalid command argument: c.zip", Cli("a.ap15 b.zip c.zip"));
            Assert.Contains("Invalid device number provided for exportation: 3, there is only 2 devices", Cli("-s -p=3" + project));
            // Without input the device question ends the run instead of asking again.
            Assert.DoesNotContain("Invalid number", TestSupport.Run(TestSupport.Cli, "-s" + project, "Which one? Invalid number: "));
            // None of these runs wrote an export.
            Assert.False(File.Exists(folder + "/sample_Conveyor.zip"));
        }
    }
}
