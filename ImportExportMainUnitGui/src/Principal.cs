using System;
using System.IO;
using System.Windows.Forms;
using ImportExportMainUnitGui.SubUnitsCommunication;
using ImportExportMainUnitGui.TIAPortalCommunication;

namespace ImportExportMainUnitGui
{
    /// <summary>
    /// The main window: exports a project, or imports a ZIP into a project, through the sub-unit
    /// that handles the file, and shows the job's progress and messages.
    /// </summary>
    public partial class Principal : Form, GenericSubUnitMessageHandler, GenericUserInterractionHandler
    {
        private SubUnitController Controller;

        public Principal()
        {
            this.InitializeComponent();
        }

        private void buttonExport_Click(object sender, EventArgs e)
        {
            string project = this.AskFile("Project to export", "Projects (*.ap*)|*.ap*");
            if (project != null)
            {
                this.StartJob(project, null);
            }
        }

        private void buttonImport_Click(object sender, EventArgs e)
        {
            string zip = this.AskFile("Export to import", "Exports (*.zip)|*.zip");
            string project = zip == null ? null : this.AskFile("Project to import into", "Projects (*.ap*)|*.ap*");
            if (project != null)
            {
                this.StartJob(zip, project);
            }
        }

        /// <summary>
        /// Returns the chosen file, or null when the user cancels.
        /// </summary>
        private string AskFile(string title, string filter)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = title;
                dialog.Filter = filter + "|All files (*.*)|*.*";
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : null;
            }
        }

        /// <summary>
        /// Runs the sub-unit that handles the input file: an export of a project, or, when a
        /// project is given, the import of the input ZIP into it. The job starts only once the
        /// sub-unit's Openness licence files are in place.
        /// </summary>
        public void StartJob(string input, string project)
        {
            string args = Quote(input);
            if (project != null)
            {
                args = Quote(project) + " " + args;
            }
            SubUnitController controller;
            try
            {
                controller = new SubUnitController(BetterToolsManager.GetSubUnitExecutablePathFromProject(input), args, this, this, this, this.JobEnded);
                if (!this.InstallLicenceFiles(new OpennessAuthFile(controller)))
                {
                    return;
                }
            }
            catch (InvalidOperationException e)
            {
                MessageBox.Show(this, e.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            this.listBoxMessages.Items.Clear();
            this.textBoxResult.Text = "";
            this.progressBar.Value = 0;
            this.buttonExport.Enabled = false;
            this.buttonImport.Enabled = false;
            this.Controller = controller;
            this.Controller.Run();
        }

        /// <summary>
        /// Where the sub-unit has an Openness folder, asks the user for the licence files that are
        /// missing and installs them. Returns whether Openness is ready, or not needed.
        /// </summary>
        private bool InstallLicenceFiles(OpennessAuthFile licence)
        {
            if (!licence.OpennessSetup || licence.OpennessReady)
            {
                return true;
            }
            if (!licence.EnablerFileSetup)
            {
                string enabler = this.AskFile("Openness enabler file", "XML files (*.xml)|*.xml");
                if (enabler == null || !licence.SetupEnablerFile(enabler))
                {
                    return false;
                }
            }
            if (!licence.CustomerIDFileSetup)
            {
                string customerID = this.AskFile("Openness customer ID file", "XML files (*.xml)|*.xml");
                if (customerID == null || !licence.SetupCustomerIDFile(customerID))
                {
                    return false;
                }
            }
            return licence.OpennessReady;
        }

        /// <summary>
        /// Quotes a path as one argument, as the command line does.
        /// </summary>
        private static string Quote(string path)
        {
            return "\"" + path.Replace("\"", "\\\"") + "\"";
        }

        private void JobEnded(object sender, EventArgs e)
        {
            this.Controller = null;
            this.buttonExport.Enabled = true;
            this.buttonImport.Enabled = true;
        }

        private void Principal_FormClosed(object sender, FormClosedEventArgs e)
        {
            // A sub-unit never exits by itself.
            if (this.Controller != null)
            {
                this.Controller.Stop();
            }
        }

        public void NewSubUnitInternalState(string state) { }

        public void SubUnitJobDone() { }

        public void ProjectAvailable(string path)
        {
            this.textBoxResult.Text = path;
        }

        public void InformationnalMessageReceived(string message)
        {
            this.listBoxMessages.Items.Add(message);
        }

        public void MainProcessfailed(string message)
        {
            MessageBox.Show(this, message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void NewProcessProgressionIndication(string indication = null, byte percent = 255)
        {
            if (percent <= 100)
            {
                this.progressBar.Value = percent;
            }
            if (!string.IsNullOrEmpty(indication))
            {
                this.labelStatus.Text = indication;
            }
        }

        public int DeviceSelectionRequired(string[] devicesNames)
        {
            using (ProjectChooser chooser = new ProjectChooser(devicesNames))
            {
                chooser.ShowDialog(this);
                return chooser.SelectedIndex;
            }
        }

        public string GenericSelectionRequired(string[] itemsNames, string description, string title, bool forceOther, StreamWriter Commander)
        {
            using (ProjectChooser chooser = new ProjectChooser(itemsNames, description, title, forceOther, Commander))
            {
                chooser.ShowDialog(this);
                return chooser.SelectedValue;
            }
        }
    }
}
