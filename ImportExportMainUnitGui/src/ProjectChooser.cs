/*
 * Shows a list of choices and, when the validate button is clicked, records the picked index and
 * text, then closes. With forceOther set, picking the "Other" entry writes its index to the
 * Commander stream and opens an InputDialog. A non-empty typed text is added as a new choice and
 * selected; a cancelled or empty input falls back to the first entry. Callers read SelectedIndex
 * and SelectedValue once the form has closed.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace ImportExportMainUnitGui
{
    public partial class ProjectChooser : Form
    {
        public StreamWriter Commander;
        public int SelectedIndex { get; private set; }
        public string SelectedValue { get; private set; }

        /// <summary>
        /// devices needs at least one entry, because the constructor ends by selecting index 0. A
        /// null title or description falls back to a resource string.
        /// </summary>
        public ProjectChooser(string[] devices, string description = null, string title = null, bool forceOther = false, StreamWriter Commander = null)
        {
            this.Commander = Commander;
            // InitializeComponent must run first, because the lines below overwrite the texts the
            // designer sets.
            this.InitializeComponent();
            if (title != null)
            {
                this.Text = title;
            }
            else
            {
                this.Text = ImportExportMainUnitGUI.Properties.Resources.Res_PC_Name;
            }
            if (description != null)
            {
                this.labelDescription.Text = description;
            }
            else
            {
                this.labelDescription.Text = ImportExportMainUnitGUI.Properties.Resources.Res_PC_Description;
            }
            this.buttonValidate.Text = ImportExportMainUnitGUI.Properties.Resources.Res_PC_Validate;
            foreach (string device in devices)
            {
                this.comboBoxProjectChoice.Items.Add(device);
            }
            if (forceOther)
            {
                // The handler is attached before index 0 is selected, so a first entry named
                // "Other" opens the input dialog during construction.
                this.comboBoxProjectChoice.SelectedIndexChanged += this.comboBoxProjectChoice_SelectedIndexChanged;
            }
            this.comboBoxProjectChoice.SelectedIndex = 0;
        }

        // Tries to validate the current choice in the form
        private void buttonValidate_Click(object sender, EventArgs e)
        {
            // If the form is closed another way, SelectedIndex stays 0 and SelectedValue stays
            // null.
            this.SelectedIndex = this.comboBoxProjectChoice.SelectedIndex;
            this.SelectedValue = this.comboBoxProjectChoice.SelectedItem.ToString();
            this.Close();
        }

        // Forces the other option to ask the user for a custom choice
        private void comboBoxProjectChoice_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Program only reaches this if "Other" option is selected
            if (this.comboBoxProjectChoice.SelectedItem.ToString() == "Other")
            {
                // Commander is used only here, so it must be non-null whenever forceOther is true.
                Commander.WriteLine(this.comboBoxProjectChoice.SelectedIndex.ToString());

                using (InputDialog inputDialog = new InputDialog())
                {
                    if (inputDialog.ShowDialog() == DialogResult.OK &&
                        !string.IsNullOrEmpty(inputDialog.InputText))
                    {
                        this.comboBoxProjectChoice.Items.Add(inputDialog.InputText);
                        // Setting SelectedItem raises this handler again, and it acts only if the
                        // typed text is itself "Other".
                        this.comboBoxProjectChoice.SelectedItem = inputDialog.InputText;
                    }
                    else
                    {
                        this.comboBoxProjectChoice.SelectedIndex = 0;
                    }
                }
            }
        }
    }
}
