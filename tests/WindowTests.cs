using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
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
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Answers the first visible form of type T, once it shows.
        /// </summary>
        private static void WhenShown<T>(Action<T> answer) where T : Form
        {
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(open => open.Visible);
                if (form != null)
                {
                    timer.Stop();
                    answer(form);
                }
            };
            timer.Start();
        }

        [Fact]
        public void ExportRunsFromTheWindowWithTheChosenDevice()
        {
            string folder = TestSupport.NewFolder("sample.ap15");
            TestSupport.Scanner.Rescan(TestSupport.Bin);
            using (Principal principal = new Principal())
            {
                WhenShown<ProjectChooser>(chooser =>
                {
                    Find<ComboBox>(chooser, "comboBoxProjectChoice").SelectedIndex = 1;
                    Find<Button>(chooser, "buttonValidate").PerformClick();
                });
                Timer done = new Timer { Interval = 200 };
                DateTime start = DateTime.Now;
                string shownPath = null;
                int progress = 0;
                done.Tick += (sender, e) =>
                {
                    if (Find<Button>(principal, "buttonExport").Enabled || DateTime.Now - start > TimeSpan.FromSeconds(60))
                    {
                        done.Stop();
                        shownPath = Find<TextBox>(principal, "textBoxResult").Text;
                        progress = Find<ProgressBar>(principal, "progressBar").Value;
                        principal.Close();
                    }
                };
                principal.Shown += (sender, e) =>
                {
                    principal.StartJob(folder + "/sample.ap15", null);
                    done.Start();
                };
                Application.Run(principal);

                Assert.Equal(folder + "/sample_Conveyor.zip", shownPath);
                Assert.Equal(100, progress);
                Assert.True(File.Exists(folder + "/sample_Conveyor.zip"));
            }
        }

        [Fact]
        public void ChooserSendsTheIndexOfOtherAndTakesTheTypedName()
        {
            StringWriter sent = new StringWriter();
            using (StreamWriter commander = new StreamWriter(new MemoryStream()))
            using (ProjectChooser chooser = new ProjectChooser(new[] { "Replace", "Keep", "Other" }, "The unit is there", "Unit", true, commander))
            {
                MemoryStream written = (MemoryStream)commander.BaseStream;
                WhenShown<InputDialog>(dialog =>
                {
                    Find<TextBox>(dialog, "textBoxInput").Text = "Renamed";
                    Find<Button>(dialog, "buttonOK").PerformClick();
                });
                WhenShown<ProjectChooser>(shown =>
                {
                    Find<ComboBox>(shown, "comboBoxProjectChoice").SelectedIndex = 2;
                    Find<Button>(shown, "buttonValidate").PerformClick();
                });
                chooser.ShowDialog();
                commander.Flush();

                Assert.Equal("2", System.Text.Encoding.UTF8.GetString(written.ToArray()).Trim());
                Assert.Equal("Renamed", chooser.SelectedValue);
            }
        }

        [Fact]
        public void LicenceFilesAreInstalledOnlyWhereOpennessIsSetUp()
        {
            SubUnitController controller = new SubUnitController(TestSupport.Exporter, "", null, null, null, null);
            OpennessAuthFile refused = new OpennessAuthFile(controller);
            Assert.False(refused.OpennessSetup);
            Assert.Throws<InvalidOperationException>(() => refused.SetupEnablerFile("/tmp/usage.xml"));
            Assert.Throws<InvalidOperationException>(() => refused.SetupCustomerIDFile("/tmp/customer.xml"));

            string folder = TestSupport.NewFolder();
            File.WriteAllText(folder + "/usage.xml", "<Usage />");
            File.WriteAllText(folder + "/customer.xml", "<Customer />");
            Directory.CreateDirectory(folder + "/V15");
            Environment.SetEnvironmentVariable("WORKBENCH_OPENNESS_DIR", folder + "/V15");
            OpennessAuthFile licence = new OpennessAuthFile(controller);
            try
            {
                Assert.True(licence.OpennessSetup && !licence.OpennessReady);
                Assert.True(licence.SetupEnablerFile(folder + "/usage.xml"));
                Assert.False(licence.OpennessReady);
                Assert.True(licence.SetupCustomerIDFile(folder + "/customer.xml"));
                Assert.True(licence.OpennessReady);
                Assert.Equal("<Usage />", File.ReadAllText(folder + "/V15/SiemensTIAOpennessUsage.xml"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("WORKBENCH_OPENNESS_DIR", null);
                File.Delete(licence.CustomerIDFileLocation);
            }
        }
    }
}
