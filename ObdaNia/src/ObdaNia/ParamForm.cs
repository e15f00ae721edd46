/*
 * Collects one parameter name and value in a dialog that closes with an OK result, after which the
 * caller reads both through the properties.
 */
using System;
using System.Windows.Forms;

namespace ObdaNia
{
    public partial class ParamForm : Form
    {
        public ParamForm()
        {
            InitializeComponent();
            // With this set, clicking OK ends a modal ShowDialog with OK and needs no click
            // handler; AcceptButton lets Enter do the same.
            paramOK_button.DialogResult = DialogResult.OK;
            AcceptButton = paramOK_button;
        }

        /// <summary>
        /// A new parameter (empty name) is chosen from the list; an existing one keeps its name.
        /// </summary>
        public ParamForm(string name, string value) : this()
        {
            ParameterName_ComboBox.Text = name;
            // The name must not be null, since its Length is read here.
            ParameterName_ComboBox.Enabled = name.Length == 0;
            paramValue_textBox.Text = value;
        }

        public string ParameterName
        {
            get { return ParameterName_ComboBox.Text; }
        }

        public string ParameterValue
        {
            get { return paramValue_textBox.Text; }
        }

        private void paramCancel_button_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
