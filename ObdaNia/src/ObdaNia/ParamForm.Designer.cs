namespace ObdaNia
{
    partial class ParamForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.paramValue_textBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.paramCancel_button = new System.Windows.Forms.Button();
            this.paramOK_button = new System.Windows.Forms.Button();
            this.ParameterName_ComboBox = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // paramValue_textBox
            // 
            this.paramValue_textBox.Location = new System.Drawing.Point(122, 36);
            this.paramValue_textBox.Name = "paramValue_textBox";
            this.paramValue_textBox.Size = new System.Drawing.Size(134, 20);
            this.paramValue_textBox.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(89, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Parameter Name:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 36);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Parameter Value:";
            // 
            // paramCancel_button
            // 
            this.paramCancel_button.Location = new System.Drawing.Point(153, 77);
            this.paramCancel_button.Name = "paramCancel_button";
            this.paramCancel_button.Size = new System.Drawing.Size(75, 23);
            this.paramCancel_button.TabIndex = 4;
            this.paramCancel_button.Text = "Cancel";
            this.paramCancel_button.UseVisualStyleBackColor = true;
            this.paramCancel_button.Click += new System.EventHandler(this.paramCancel_button_Click);
            // 
            // paramOK_button
            // 
            this.paramOK_button.Location = new System.Drawing.Point(43, 77);
            this.paramOK_button.Name = "paramOK_button";
            this.paramOK_button.Size = new System.Drawing.Size(75, 23);
            this.paramOK_button.TabIndex = 3;
            this.paramOK_button.Text = "OK";
            this.paramOK_button.UseVisualStyleBackColor = true;
            // 
            // ParameterName_ComboBox
            // 
            this.ParameterName_ComboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.ParameterName_ComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.ParameterName_ComboBox.Enabled = false;
            this.ParameterName_ComboBox.FormattingEnabled = true;
            this.ParameterName_ComboBox.Items.AddRange(new object[] {
            "IN_FOCUS",
            "LANGUAGE_ID",
            "LIGHTS_ON",
            "ON_RIGHT",
            "PATIENTSFOLDER",
            "REQUEST_PRIORS",
            "USE_CURTAIN",
            "WEBDX",
            "ON_CDP"});
            this.ParameterName_ComboBox.Location = new System.Drawing.Point(122, 9);
            this.ParameterName_ComboBox.Name = "ParameterName_ComboBox";
            this.ParameterName_ComboBox.Size = new System.Drawing.Size(134, 21);
            this.ParameterName_ComboBox.Sorted = true;
            this.ParameterName_ComboBox.TabIndex = 1;
            // 
            // ParamForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(268, 113);
            this.Controls.Add(this.ParameterName_ComboBox);
            this.Controls.Add(this.paramOK_button);
            this.Controls.Add(this.paramCancel_button);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.paramValue_textBox);
            this.Name = "ParamForm";
            this.Text = "Edit Parameter";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.TextBox paramValue_textBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button paramCancel_button;
        private System.Windows.Forms.Button paramOK_button;
        private System.Windows.Forms.ComboBox ParameterName_ComboBox;
    }
}
