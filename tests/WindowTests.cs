/*
 * Drives the main window from start to end. Timers poll for the dialogs a job opens and answer
 * them; RunJob starts the job once the window shows and closes the window when the export button
 * is enabled again or a minute has passed, and the tests then check the result path, the progress
 * and the files. Each job test rescans the built sub-units first so the window finds the real
 * exporter and importer, and the last test checks the licence-file object against
 * WORKBENCH_OPENNESS_DIR.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ImportExportMainUnitGui;
using ImportExportMainUnitGui.SubUnitsCommunication;
using ImportExportMainUnitGui.TIAPortalCommunication;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The window's jobs, run under Xvfb; the test answers the dialogs that they open.
    /// </summary>
    public class WindowTests
    {
        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches the whole control tree and requires exactly one match.
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Answers the first visible form of type T, once it shows.
        /// </summary>
        private static void WhenShown<T>(Action<T> answer) where T : Form
        {
            // This is the Windows Forms timer, whose ticks run on the UI thread inside
            // Application.Run, so the handler can touch the forms.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(open => open.Visible);
                if (form != null)
                {
                    // Stopping before answering keeps a later tick from answering the same dialog
                    // a second time.
                    timer.Stop();
                    answer(form);
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Starts the job in a shown window and closes it once the job has ended; returns the
        /// window's result path and progress.
        /// </summary>
        private static Tuple<string, int> RunJob(string input, string project)
        {
            using (Principal principal = new Principal())
            {
                Timer done = new Timer { Interval = 200 };
                DateTime start = DateTime.Now;
                Tuple<string, int> shown = null;
                done.Tick += (sender, e) =>
                {
                    // An enabled export button is read as the end of the job; the 60-second limit
                    // keeps a stuck job from hanging the test.
                    if (Find<Button>(principal, "buttonExport").Enabled || DateTime.Now - start > TimeSpan.FromSeconds(60))
                    {
                        done.Stop();
                        // Result and progress are read before Close, while the controls still
                        // exist.
                        shown = Tuple.Create(Find<TextBox>(principal, "textBoxResult").Text, Find<ProgressBar>(principal, "progressBar").Value);
                        principal.Close();
                    }
                };
                principal.Shown += (sender, e) =>
                {
                    // The job starts only once the window is shown, inside the message loop that
                    // Application.Run runs.
                    principal.StartJob(input, project);
                    done.Start();
                };
                Application.Run(principal);
                return shown;
            }
        }

        [Fact]
        public void ExportRunsFromTheWindowWithTheChosenDevice()
        {
            string folder = TestSupport.NewFolder("sample.ap15");
            TestSupport.Scanner.Rescan(TestSupport.Bin);
            WhenShown<ProjectChooser>(chooser =>
            {
                // Index 1 picks Conveyor, the second device, as in the command-line export.
                Find<ComboBox>(chooser, "comboBoxProjectChoice").SelectedIndex = 1;
                Find<Button>(chooser, "buttonValidate").PerformClick();
            });

            Tuple<string, int> shown = RunJob(folder + "/sample.ap15", null);

            Assert.Equal(folder + "/sample_Conveyor.zip", shown.Item1);
            Assert.Equal(100, shown.Item2);
            Assert.True(File.Exists(folder + "/sample_Conveyor.zip"));
        }

        [Fact]
        public void ImportRunsFromTheWindowAndAUnitThatIsThereLandsUnderTheTypedName()
        {
            string folder = TestSupport.NewFolder("sample.ap15", "target.ap15");
            TestSupport.Run(TestSupport.Exporter, "\"" + folder + "/sample.ap15\"", "ST:Job_Done", "1");
            XDocument target = XDocument.Load(folder + "/target.ap15");
            // A Tags unit holding "old" already sits in a PLC tags folder, so the import of Tags
            // clashes and opens the InputDialog asking for a new name.
            target.Root.Element("Device").Add(new XElement("Folder", new XAttribute("name", "PLC tags"), new XElement("Unit", new XAttribute("name", "Tags"), "old")));
            target.Save(folder + "/target.ap15");
            TestSupport.Scanner.Rescan(TestSupport.Bin);
            WhenShown<InputDialog>(dialog =>
            {
                Find<TextBox>(dialog, "textBoxInput").Text = "Tags2";
                Find<Button>(dialog, "buttonOK").PerformClick();
            });
            WhenShown<ProjectChooser>(chooser =>
            {
                Find<ComboBox>(chooser, "comboBoxProjectChoice").SelectedIndex = 2;
                Find<Button>(chooser, "buttonValidate").PerformClick();
            });

            Assert.Equal(100, RunJob(folder + "/sample_Conveyor.zip", folder + "/target.ap15").Item2);

            XElement tags = XDocument.Load(folder + "/target.ap15").Descendants("Folder").Single(element => (string)element.Attribute("name") == "PLC tags");
            // The old unit is kept, and the imported one follows it under the typed name Tags2.
            Assert.Equal(new[] { "old", "StartButton : Bool %I0.0;" }, tags.Elements("Unit").Select(unit => unit.Value));
            Assert.Equal("Tags2", (string)tags.Elements("Unit").Last().Attribute("name"));
        }

        [Fact]
        public void LicenceFilesAreRefusedWithoutOpennessAndMissingWithIt()
        {
            // With WORKBENCH_OPENNESS_DIR cleared, the licence object reports no setup and refuses
            // both file setups.
            SubUnitController controller = new SubUnitController(TestSupport.Exporter, "", null, null, null, null);
            OpennessAuthFile refused = new OpennessAuthFile(controller);
            Assert.False(refused.OpennessSetup);
            Assert.Throws<InvalidOperationException>(() => refused.SetupEnablerFile("/tmp/usage.xml"));
            Assert.Throws<InvalidOperationException>(() => refused.SetupCustomerIDFile("/tmp/customer.xml"));

            // An existing but empty folder as the variable counts as set up, yet not as ready.
            Environment.SetEnvironmentVariable("WORKBENCH_OPENNESS_DIR", TestSupport.NewFolder());
            try
            {
                OpennessAuthFile licence = new OpennessAuthFile(controller);
                Assert.True(licence.OpennessSetup);
                Assert.False(licence.OpennessReady);
            }
            finally
            {
                Environment.SetEnvironmentVariable("WORKBENCH_OPENNESS_DIR", null);
            }
        }
    }
}
