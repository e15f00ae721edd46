using System;
using System.Windows.Forms;

namespace ObdaNia
{
    public partial class ParamForm : Form
    {
        public ParamForm()
        {
        }

        /// <summary>
        /// The OK button has no handler here; only Cancel closes the dialog.
        /// </summary>
        private void paramCancel_button_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
