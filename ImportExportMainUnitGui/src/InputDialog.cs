using System.Windows.Forms;

namespace ImportExportMainUnitGui
{
    /// <summary>
    /// Asks the user for one line of text, such as the new name behind the "Other" choice.
    /// </summary>
    public partial class InputDialog : Form
    {
        /// <summary>
        /// The text typed by the user.
        /// </summary>
        public string InputText
        {
            get
            {
                return this.textBoxInput.Text;
            }
        }

        public InputDialog()
        {
            this.InitializeComponent();
        }
    }
}
