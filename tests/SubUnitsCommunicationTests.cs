/*
 * Drives SubUnitController with shell scripts that act as a sub-unit and checks which handler
 * calls each protocol line causes. It then gives BetterToolsManager fake unit folders and zips, to
 * check how project extensions and zip contents map to sub-unit executables. A Recorder stands in
 * for both handler interfaces and logs each call as text, so a whole exchange is compared as one
 * list. The manager tests rescan a fresh folder first, because the manager's units sit in a static
 * dictionary that a scan adds to.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ImportExportMainUnitGui.SubUnitsCommunication;
using Xunit;

namespace Tests
{
    public class SubUnitsCommunicationTests
    {
        /// <summary>
        /// Records every handler call; answers the second device and "Keep".
        /// </summary>
        private class Recorder : GenericSubUnitMessageHandler, GenericUserInterractionHandler
        {
            /// <summary>
            /// Calls in arrival order, compared whole by the tests.
            /// </summary>
            public List<string> Calls = new List<string>();

            public void NewSubUnitInternalState(string state) { this.Calls.Add("ST " + state); }
            public void SubUnitJobDone() { this.Calls.Add("done"); }
            public void ProjectAvailable(string path) { this.Calls.Add("project " + path); }
            public void InformationnalMessageReceived(string message) { this.Calls.Add("I " + message); }
            public void MainProcessfailed(string message) { this.Calls.Add("FE " + message); }
            public void NewProcessProgressionIndication(string indication = null, byte percent = 255) { this.Calls.Add("PI " + indication + " " + percent); }

            public int DeviceSelectionRequired(string[] devicesNames)
            {
                this.Calls.Add("devices " + string.Join(",", devicesNames));
                // Zero-based, so this picks the second device; the script then reads "1" back.
                return 1;
            }

            public string GenericSelectionRequired(string[] itemsNames, string description, string title, bool forceOther, StreamWriter Commander)
            {
                this.Calls.Add("choice " + title + "|" + description + "|" + string.Join(",", itemsNames) + "|" + forceOther);
                // The script reads this string back and echoes it as I:got Keep.
                return "Keep";
            }
        }

        /// <summary>
        /// Runs a shell script that speaks the sub-unit protocol, then sleeps as a sub-unit waits.
        /// </summary>
        private static List<string> RunScript(string protocol)
        {
            string script = Path.Combine(TestSupport.NewFolder(), "unit.sh");
            // The trailing sleep keeps the process alive, so the controller has to end the run
            // itself; the 30-second bound shows it did not wait for the script to exit.
            File.WriteAllText(script, "#!/bin/sh\n" + protocol + "\nsleep 60\n");
            // The script is made executable so the controller can start it directly.
            Process.Start("chmod", "+x " + script).WaitForExit();
            Recorder recorder = new Recorder();
            bool ended = false;
            // The last argument is the end callback; ended is set only when it fires.
            SubUnitController controller = new SubUnitController(script, "", recorder, recorder, null, (sender, e) => ended = true);
            Stopwatch watch = Stopwatch.StartNew();
            controller.Run();
            controller.Join();
            Assert.True(watch.ElapsedMilliseconds < 30000 && ended);
            return recorder.Calls;
        }

        [Fact]
        public void ControllerSpeaksTheProtocolAndEndsAtAnEarlyFatalError()
        {
            List<string> calls = RunScript(
                "echo 'PI:Step: with colon:42'; echo 'PI:No percent:x'; echo 'ST:Export_Location'; echo 'I:/tmp/x.zip'; echo 'I:more'\n" +
                "echo 'ST:Project_Choice_Required'; echo 'SA:['; echo 'A'; echo 'B'; echo ']'; read answer; echo \"I:got $answer\"\n" +
                "echo 'ST:Generic_Choice_Required:title:T:description:D'; echo 'SA:['; echo 'Replace'; echo 'Other'; echo ']'; read answer; echo \"I:got $answer\"\n" +
                "echo 'RT:value'; echo 'FE:broken'; echo 'I:never read'");

            Assert.Equal(new[]
            {
                "PI Step: with colon 42", "PI No percent 255", "ST Export_Location", "project /tmp/x.zip", "I more",
                "ST Project_Choice_Required", "devices A,B", "I got 1",
                "ST Generic_Choice_Required:title:T:description:D", "choice T|D|Replace,Other|True", "I got Keep",
                "I RT:value", "FE broken"
            }, calls);
        }

        [Fact]
        public void AFatalErrorAfterDevicesFindingGoesOnUntilJobDone()
        {
            // After ST:Devices_Finding an FE line no longer ends the reading: it goes on until
            // ST:Job_Done, which also raises SubUnitJobDone, and nothing after that is read.
            List<string> calls = RunScript("echo 'ST:Devices_Finding'; echo 'FE:late'; echo 'ST:Job_Done'; echo 'I:never read'");

            Assert.Equal(new[] { "ST Devices_Finding", "FE late", "ST Job_Done", "done" }, calls);
            // A missing executable is refused when the controller is built.
            Assert.Throws<InvalidOperationException>(() => new SubUnitController("/missing/unit.exe", "", null, null, null, null));
        }

        /// <summary>
        /// Makes a unit folder holding an empty executable and, optionally, a unit.xml beside it,
        /// and returns the executable's path.
        /// </summary>
        private static string Unit(string folder, string name, string executable, string unitXml = null)
        {
            Directory.CreateDirectory(Path.Combine(folder, name));
            File.WriteAllText(Path.Combine(folder, name, executable), "");
            if (unitXml != null)
            {
                File.WriteAllText(Path.Combine(folder, name, "unit.xml"), unitXml);
            }
            return Path.Combine(folder, name, executable);
        }

        /// <summary>
        /// Writes a zip holding only codeHierarchy.xml, which wraps the given portal markup in a
        /// Device element; the random name lets several zips share one folder.
        /// </summary>
        private static string Zip(string folder, string portal)
        {
            string zip = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry("codeHierarchy.xml").Open()))
            {
                writer.Write("<Device name=\"D\">" + portal + "</Device>");
            }
            return zip;
        }

        [Fact]
        public void ManagerReadsUnitXmlAndLegacyNames()
        {
            string folder = TestSupport.NewFolder();
            // Two brands, two extensions, both types and two dependencies, each element on its own
            // line.
            string described = Unit(folder, "described", "run.exe", string.Join("\n", "<unit>", "<plcbrand>Brand A</plcbrand>", "<plcbrand>Brand B</plcbrand>", "<extension>apX</extension>", "<extension>apY</extension>",
                "<type>importer</type>", "<type>exporter</type>", "<entrypoint>run.exe</entrypoint>", "<dependancies>", "<Openness />", "<Net />", "</dependancies>", "</unit>"));
            string exporter = Unit(folder, "legacy", "V15SP1Exporter.exe");
            Unit(folder, "ambiguous", "V16ExporterImporter.exe");
            Unit(folder, "named", "VxxImporter.exe");
            // No whitespace between the elements, and an empty dependancies element first.
            string compact = Unit(folder, "compact", "run.exe", "<unit><dependancies /><plcbrand>Brand C</plcbrand><extension>apZ</extension><type>importer</type><entrypoint>run.exe</entrypoint></unit>");
            // A unit.xml cut off mid-element.
            Unit(folder, "broken", "run.exe", "<unit><plcbrand>Brand D");
            TestSupport.Scanner.Rescan(folder);

            Dictionary<string, BetterTools> units = BetterToolsManager.ExtensionToUnit;
            // Keys are lower-cased: apX becomes apx and apZ apz. Only the first extension of
            // described is a key (apY is not), and of the file-name units only V15SP1Exporter.exe
            // adds one, ap15; the ambiguous, Vxx and broken units add none.
            Assert.Equal(new[] { "ap15", "apx", "apz" }, units.Keys.OrderBy(key => key));
            // compact lists only importer, so its executable is the importer path, and its empty
            // dependancies element gives no requirements.
            Assert.Equal(new object[] { "Brand C", compact, 0 }, new object[] { units["apz"].TargetPLC, units["apz"].ImporterPath, units["apz"].ImporterRequirements.Count });
            // For described only the exporter path is filled, the first brand is kept, and the
            // requirements come out lower-case as net and openness.
            Assert.Equal(new object[] { "Brand A", described, null, "net openness" }, new object[] { units["apx"].TargetPLC, units["apx"].ExporterPath, units["apx"].ImporterPath, string.Join(" ", units["apx"].ExporterRequirements) });
            Assert.Equal(new[] { "TIA Portal V15", exporter }, new[] { units["ap15"].TargetPLC, units["ap15"].ExporterPath });
            Assert.Equal("ap15", BetterToolsManager.GetProjectExtensionByUnitPath(exporter));
            // The reverse lookup gives null for a path that belongs to no unit.
            Assert.Null(BetterToolsManager.GetProjectExtensionByUnitPath(folder + "/other.exe"));
        }

        [Fact]
        public void ManagerFindsTheSubUnitOfAProjectOrZip()
        {
            string folder = TestSupport.NewFolder();
            string exporter = Unit(folder, "exporter", "V15Exporter.exe");
            string importer = Unit(folder, "importer", "V15Importer.exe");
            TestSupport.Scanner.Rescan(folder);

            // The extension attribute is used when present; without it, the identifier V13 gives
            // ap13.
            Assert.Equal("apX", BetterToolsManager.GetZipTargetProjectExtension(Zip(folder, "<Portal identifier=\"V15\" tooltarget=\"V15SP1\" extension=\"apX\" />")));
            Assert.Equal("ap13", BetterToolsManager.GetZipTargetProjectExtension(Zip(folder, "<Portal identifier=\"V13\" />")));
            // A file that is not a zip and a zip whose hierarchy has no Portal both throw.
            Assert.Throws<InvalidOperationException>(() => BetterToolsManager.GetZipTargetProjectExtension(folder + "/notes.txt"));
            Assert.Throws<InvalidOperationException>(() => BetterToolsManager.GetZipTargetProjectExtension(Zip(folder, "")));
            // A project picks the exporter, and the upper-case AP15 still matches ap15; a zip
            // picks the importer for its target.
            Assert.Equal(exporter, BetterToolsManager.GetSubUnitExecutablePathFromProject(folder + "/plant.AP15"));
            Assert.Equal(importer, BetterToolsManager.GetSubUnitExecutablePathFromProject(Zip(folder, "<Portal identifier=\"V15\" tooltarget=\"V15SP1\" />")));
            // A file that maps to no unit throws, and the message names the missing plugin.
            Assert.Contains("missing plugin", Assert.Throws<InvalidOperationException>(() => BetterToolsManager.GetSubUnitExecutablePathFromProject(folder + "/notes.txt")).Message);
        }
    }
}
