namespace ObdaNia
{
    partial class LoginForm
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
            this.login_button = new System.Windows.Forms.Button();
            this.server_textBox = new System.Windows.Forms.TextBox();
            this.institution_textBox = new System.Windows.Forms.TextBox();
            this.password_textBox = new System.Windows.Forms.TextBox();
            this.username_textBox = new System.Windows.Forms.TextBox();
            this.server_label = new System.Windows.Forms.Label();
            this.institution_label = new System.Windows.Forms.Label();
            this.password_label = new System.Windows.Forms.Label();
            this.username_label = new System.Windows.Forms.Label();
            this.webdx_check_box = new System.Windows.Forms.CheckBox();
            this.UserNamePassword_radioButton = new System.Windows.Forms.RadioButton();
            this.Token_radioButton = new System.Windows.Forms.RadioButton();
            this.Login_label = new System.Windows.Forms.Label();
            this.Token_label = new System.Windows.Forms.Label();
            this.TokenID_textBox = new System.Windows.Forms.TextBox();
            this.session_check_box = new System.Windows.Forms.CheckBox();
            this.deploy_viewer_button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // login_button
            // 
            this.login_button.Location = new System.Drawing.Point(384, 365);
            this.login_button.Margin = new System.Windows.Forms.Padding(4);
            this.login_button.Name = "login_button";
            this.login_button.Size = new System.Drawing.Size(115, 32);
            this.login_button.TabIndex = 11;
            this.login_button.Text = "Login";
            this.login_button.UseVisualStyleBackColor = true;
            this.login_button.Click += new System.EventHandler(this.login_button_Click);
            // 
            // server_textBox
            // 
            this.server_textBox.Location = new System.Drawing.Point(188, 314);
            this.server_textBox.Margin = new System.Windows.Forms.Padding(4);
            this.server_textBox.Name = "server_textBox";
            this.server_textBox.Size = new System.Drawing.Size(168, 22);
            this.server_textBox.TabIndex = 7;
            // 
            // institution_textBox
            // 
            this.institution_textBox.Location = new System.Drawing.Point(188, 260);
            this.institution_textBox.Margin = new System.Windows.Forms.Padding(4);
            this.institution_textBox.Name = "institution_textBox";
            this.institution_textBox.Size = new System.Drawing.Size(168, 22);
            this.institution_textBox.TabIndex = 6;
            this.institution_textBox.Text = "Institution 1";
            // 
            // password_textBox
            // 
            this.password_textBox.Location = new System.Drawing.Point(188, 169);
            this.password_textBox.Margin = new System.Windows.Forms.Padding(4);
            this.password_textBox.Name = "password_textBox";
            this.password_textBox.PasswordChar = '*';
            this.password_textBox.Size = new System.Drawing.Size(168, 22);
            this.password_textBox.TabIndex = 3;
            this.password_textBox.Tag = "a";
            // 
            // username_textBox
            // 
            this.username_textBox.Location = new System.Drawing.Point(188, 119);
            this.username_textBox.Margin = new System.Windows.Forms.Padding(4);
            this.username_textBox.Name = "username_textBox";
            this.username_textBox.Size = new System.Drawing.Size(168, 22);
            this.username_textBox.TabIndex = 2;
            this.username_textBox.Leave += new System.EventHandler(this.username_textBox_Leave);
            // 
            // server_label
            // 
            this.server_label.AutoSize = true;
            this.server_label.Location = new System.Drawing.Point(49, 322);
            this.server_label.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.server_label.Name = "server_label";
            this.server_label.Size = new System.Drawing.Size(74, 17);
            this.server_label.TabIndex = 29;
            this.server_label.Text = "IW Server:";
            // 
            // institution_label
            // 
            this.institution_label.AutoSize = true;
            this.institution_label.Location = new System.Drawing.Point(49, 268);
            this.institution_label.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.institution_label.Name = "institution_label";
            this.institution_label.Size = new System.Drawing.Size(72, 17);
            this.institution_label.TabIndex = 28;
            this.institution_label.Text = "Institution:";
            // 
            // password_label
            // 
            this.password_label.AutoSize = true;
            this.password_label.Location = new System.Drawing.Point(49, 177);
            this.password_label.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.password_label.Name = "password_label";
            this.password_label.Size = new System.Drawing.Size(73, 17);
            this.password_label.TabIndex = 27;
            this.password_label.Text = "Password:";
            // 
            // username_label
            // 
            this.username_label.AutoSize = true;
            this.username_label.Location = new System.Drawing.Point(49, 128);
            this.username_label.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.username_label.Name = "username_label";
            this.username_label.Size = new System.Drawing.Size(77, 17);
            this.username_label.TabIndex = 26;
            this.username_label.Text = "Username:";
            // 
            // webdx_check_box
            // 
            this.webdx_check_box.AutoSize = true;
            this.webdx_check_box.Location = new System.Drawing.Point(13, 365);
            this.webdx_check_box.Margin = new System.Windows.Forms.Padding(4);
            this.webdx_check_box.Name = "webdx_check_box";
            this.webdx_check_box.Size = new System.Drawing.Size(78, 21);
            this.webdx_check_box.TabIndex = 9;
            this.webdx_check_box.Text = "WebDX";
            this.webdx_check_box.UseVisualStyleBackColor = true;
            this.webdx_check_box.Visible = false;
            // 
            // UserNamePassword_radioButton
            // 
            this.UserNamePassword_radioButton.AutoSize = true;
            this.UserNamePassword_radioButton.Checked = true;
            this.UserNamePassword_radioButton.Location = new System.Drawing.Point(75, 58);
            this.UserNamePassword_radioButton.Margin = new System.Windows.Forms.Padding(4);
            this.UserNamePassword_radioButton.Name = "UserNamePassword_radioButton";
            this.UserNamePassword_radioButton.Size = new System.Drawing.Size(90, 21);
            this.UserNamePassword_radioButton.TabIndex = 0;
            this.UserNamePassword_radioButton.TabStop = true;
            this.UserNamePassword_radioButton.Text = "Password";
            this.UserNamePassword_radioButton.UseVisualStyleBackColor = true;
            this.UserNamePassword_radioButton.CheckedChanged += new System.EventHandler(this.UserNamePassword_radioButton_CheckedChanged);
            // 
            // Token_radioButton
            // 
            this.Token_radioButton.AutoSize = true;
            this.Token_radioButton.Location = new System.Drawing.Point(335, 58);
            this.Token_radioButton.Margin = new System.Windows.Forms.Padding(4);
            this.Token_radioButton.Name = "Token_radioButton";
            this.Token_radioButton.Size = new System.Drawing.Size(69, 21);
            this.Token_radioButton.TabIndex = 1;
            this.Token_radioButton.Text = "Token";
            this.Token_radioButton.UseVisualStyleBackColor = true;
            this.Token_radioButton.CheckedChanged += new System.EventHandler(this.Token_radioButton_CheckedChanged);
            // 
            // Login_label
            // 
            this.Login_label.AutoSize = true;
            this.Login_label.Location = new System.Drawing.Point(184, 23);
            this.Login_label.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.Login_label.Name = "Login_label";
            this.Login_label.Size = new System.Drawing.Size(141, 17);
            this.Login_label.TabIndex = 149;
            this.Login_label.Text = "Select Login Method:";
            // 
            // Token_label
            // 
            this.Token_label.AutoSize = true;
            this.Token_label.Location = new System.Drawing.Point(49, 219);
            this.Token_label.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.Token_label.Name = "Token_label";
            this.Token_label.Size = new System.Drawing.Size(65, 17);
            this.Token_label.TabIndex = 150;
            this.Token_label.Text = "TokenID:";
            // 
            // TokenID_textBox
            // 
            this.TokenID_textBox.Enabled = false;
            this.TokenID_textBox.Location = new System.Drawing.Point(188, 210);
            this.TokenID_textBox.Margin = new System.Windows.Forms.Padding(4);
            this.TokenID_textBox.Name = "TokenID_textBox";
            this.TokenID_textBox.Size = new System.Drawing.Size(168, 22);
            this.TokenID_textBox.TabIndex = 4;
            // 
            // session_check_box
            // 
            this.session_check_box.AutoSize = true;
            this.session_check_box.Location = new System.Drawing.Point(13, 389);
            this.session_check_box.Margin = new System.Windows.Forms.Padding(4);
            this.session_check_box.Name = "session_check_box";
            this.session_check_box.Size = new System.Drawing.Size(80, 21);
            this.session_check_box.TabIndex = 10;
            this.session_check_box.Text = "Session";
            this.session_check_box.UseVisualStyleBackColor = true;
            this.session_check_box.Visible = false;
            // 
            // deploy_viewer_button
            // 
            this.deploy_viewer_button.Location = new System.Drawing.Point(384, 309);
            this.deploy_viewer_button.Margin = new System.Windows.Forms.Padding(4);
            this.deploy_viewer_button.Name = "deploy_viewer_button";
            this.deploy_viewer_button.Size = new System.Drawing.Size(115, 32);
            this.deploy_viewer_button.TabIndex = 153;
            this.deploy_viewer_button.Text = "Deploy Viewer";
            this.deploy_viewer_button.UseVisualStyleBackColor = true;
            this.deploy_viewer_button.Click += new System.EventHandler(this.deploy_viewer_button_Click);
            // 
            // LoginForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(515, 444);
            this.Controls.Add(this.deploy_viewer_button);
            this.Controls.Add(this.session_check_box);
            this.Controls.Add(this.TokenID_textBox);
            this.Controls.Add(this.Token_label);
            this.Controls.Add(this.Login_label);
            this.Controls.Add(this.Token_radioButton);
            this.Controls.Add(this.UserNamePassword_radioButton);
            this.Controls.Add(this.webdx_check_box);
            this.Controls.Add(this.login_button);
            this.Controls.Add(this.server_textBox);
            this.Controls.Add(this.institution_textBox);
            this.Controls.Add(this.password_textBox);
            this.Controls.Add(this.username_textBox);
            this.Controls.Add(this.server_label);
            this.Controls.Add(this.institution_label);
            this.Controls.Add(this.password_label);
            this.Controls.Add(this.username_label);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "LoginForm";
            this.Text = "LoginForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button login_button;
        private System.Windows.Forms.TextBox server_textBox;
        private System.Windows.Forms.TextBox institution_textBox;
        private System.Windows.Forms.TextBox password_textBox;
        private System.Windows.Forms.TextBox username_textBox;
        private System.Windows.Forms.Label server_label;
        private System.Windows.Forms.Label institution_label;
        private System.Windows.Forms.Label password_label;
        private System.Windows.Forms.Label username_label;
        private System.Windows.Forms.CheckBox webdx_check_box;
        private System.Windows.Forms.RadioButton UserNamePassword_radioButton;
        private System.Windows.Forms.RadioButton Token_radioButton;
        private System.Windows.Forms.Label Login_label;
        private System.Windows.Forms.Label Token_label;
        private System.Windows.Forms.TextBox TokenID_textBox;
        private System.Windows.Forms.CheckBox session_check_box;
        private System.Windows.Forms.Button deploy_viewer_button;
    }
}
