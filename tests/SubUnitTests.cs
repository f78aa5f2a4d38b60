/*
 * Runs the built V15 exporter and importer against stub project files through TestSupport.Run,
 * then checks their protocol lines, the zip they write and the project they change. Input lines
 * answer the programs' questions in order, and each run is cut at ST:Job_Done because a sub-unit
 * otherwise keeps waiting. Where an import needs a zip, an export runs first, and any environment
 * variable a test sets is cleared in a finally block so later tests see none.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs of a sub-unit built on GenericUnits, run as the main units run them.
    /// </summary>
    public class SubUnitTests
    {
        [Fact]
        public void ExportWritesTheChosenDevicesUnitsAndHierarchyIntoAZip()
        {
            // The answer "1" picks the second listed device, Conveyor, so the zip is named
            // sample_Conveyor.zip.
            string folder = TestSupport.NewFolder("sample.ap15");

            string output = TestSupport.Run(TestSupport.Exporter, "\"" + folder + "/sample.ap15\"", "ST:Job_Done", "1");

            // The device list arrives as an SA:[ block, one name per line, closed by ].
            Assert.Contains("ST:Project_Choice_Required\nSA:[\nPress\nConveyor\n]\n", output);
            Assert.Contains("ST:Export_Location\nI:" + folder + "/sample_Conveyor.zip\n", output);
            // Four of the five units export while the protected Secret fails, which gives 80%; the
            // 255 after the last colon is the separate percent field.
            Assert.Contains("PI:Exported 80% of the code:255", output);
            using (ZipArchive zip = ZipFile.OpenRead(folder + "/sample_Conveyor.zip"))
            {
                // Sorting ordinally puts the capitalized names before codeHierarchy.xml.
                Assert.Equal(new[] { "Main.xml", "Motor.scl", "Motor.xml", "MotorData.xml", "Tags.xml", "codeHierarchy.xml" }, zip.Entries.Select(entry => entry.FullName).OrderBy(name => name, StringComparer.Ordinal));
                string hierarchy = new StreamReader(zip.GetEntry("codeHierarchy.xml").Open()).ReadToEnd();
                Assert.Contains("tooltarget=\"V15\"", hierarchy);
                // The protected block stays in the hierarchy with its error state even though it
                // has no file in the zip.
                Assert.Contains("<FC name=\"Secret\" language=\"STL\" exportstate=\"error\" protected=\"yes\"", hierarchy);
            }
        }

        [Fact]
        public void ExportOfADeviceWithoutFoldersOrWithoutAnAnswerEndsWithoutAZip()
        {
            string folder = TestSupport.NewFolder("sample.ap15", "target.ap15");
            // An Openness folder without the unit's version segment gives no identifier.
            Environment.SetEnvironmentVariable("WORKBENCH_OPENNESS_DIR", "/opt/workbench/PublicAPI");
            string empty;
            try
            {
                empty = TestSupport.Run(TestSupport.Exporter, "\"" + folder + "/target.ap15\"", "ST:Job_Done");
            }
            finally
            {
                Environment.SetEnvironmentVariable("WORKBENCH_OPENNESS_DIR", null);
            }

            // The device error is reported, but no progress line follows.
            Assert.Contains("FE:An error occured during the exportation of the device", empty);
            Assert.DoesNotContain("% of the code", empty);
            // The device question meets the end of the input.
            string unanswered = TestSupport.Run(TestSupport.Exporter, "\"" + folder + "/sample.ap15\"", "ST:Job_Done");
            // With no answer the unit reports the failed selection and still ends on ST:Job_Done.
            Assert.Contains("PI:Error during device selection:255\n", unanswered);
            Assert.EndsWith("ST:Job_Done\n", unanswered);
            // Neither run wrote a zip.
            Assert.Empty(Directory.GetFiles(folder, "*.zip"));
        }

        [Fact]
        public void ImportAddsEveryUnitInItsFoldersAfterTheUnitsItUses()
        {
            string folder = TestSupport.NewFolder("sample.ap15", "target.ap15");
            TestSupport.Run(TestSupport.Exporter, "\"" + folder + "/sample.ap15\"", "ST:Job_Done", "1");

            // The importer takes the target project and the zip as two quoted arguments.
            string output = TestSupport.Run(TestSupport.Importer, "\"" + folder + "/target.ap15\" \"" + folder + "/sample_Conveyor.zip\"", "ST:Job_Done");

            Assert.Contains("Finished, imported 100% of the code", output);
            XElement device = XDocument.Load(folder + "/target.ap15").Root.Element("Device");
            // Units are added in dependency order: MotorData and Tags before Motor, which uses
            // them, and Motor before Main.
            Assert.Equal(new[] { "MotorData", "Tags", "Motor", "Main" }, device.Descendants("Unit").Select(unit => (string)unit.Attribute("name")));
            // The hierarchy's folders are rebuilt, so Motor sits inside Drives.
            Assert.Equal("Drives", (string)device.Descendants("Unit").First(unit => (string)unit.Attribute("name") == "Motor").Parent.Attribute("name"));

            // Again: "Other" with an empty name asks again, "Keep" keeps the first unit, and the end
            // of the input answers none of the others.
            output = TestSupport.Run(TestSupport.Importer, "\"" + folder + "/target.ap15\" \"" + folder + "/sample_Conveyor.zip\"", "ST:Job_Done", "2", "", "1");
            Assert.Contains("I:Invalid input, please try again.", output);
            Assert.EndsWith("ST:Job_Done\n", output);
            // The second run changed nothing, so the same four names remain.
            Assert.Equal(new[] { "MotorData", "Tags", "Motor", "Main" }, XDocument.Load(folder + "/target.ap15").Descendants("Unit").Select(unit => (string)unit.Attribute("name")));
        }

        [Fact]
        public void OpennessdirAndAboutAreAnsweredWithoutARun()
        {
            // about and opennessdir are answered directly and the program exits, so no until line
            // is needed.
            Assert.Contains("Import-Export tool", TestSupport.Run(TestSupport.Importer, "about"));
            Assert.Equal("Not_Setup", TestSupport.Run(TestSupport.Importer, "opennessdir").Trim());
            Environment.SetEnvironmentVariable("WORKBENCH_OPENNESS_DIR", "/opt/workbench/V15/PublicAPI");
            try
            {
                // The third argument is the until line, which ends the run once the path has been
                // echoed.
                Assert.Equal("/opt/workbench/V15/PublicAPI", TestSupport.Run(TestSupport.Exporter, "opennessdir", "/opt/workbench/V15/PublicAPI").Trim());
            }
            finally
            {
                Environment.SetEnvironmentVariable("WORKBENCH_OPENNESS_DIR", null);
            }
        }
    }
}
