namespace ObdaNia
{
    partial class ControlForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.studyId_label = new System.Windows.Forms.Label();
            this.studyId_textBox = new System.Windows.Forms.TextBox();
            this.open_button = new System.Windows.Forms.Button();
            this.close_button = new System.Windows.Forms.Button();
            this.searchKey_label = new System.Windows.Forms.Label();
            this.searchKey_textBox = new System.Windows.Forms.TextBox();
            this.searchType_comboBox = new System.Windows.Forms.ComboBox();
            this.search_button = new System.Windows.Forms.Button();
            this.storages_button = new System.Windows.Forms.Button();
            this.params_label = new System.Windows.Forms.Label();
            this.params_listBox = new System.Windows.Forms.ListBox();
            this.params_contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.events_label = new System.Windows.Forms.Label();
            this.events_listBox = new System.Windows.Forms.ListBox();
            this.logout_button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // studyId_label
            // 
            this.studyId_label.AutoSize = true;
            this.studyId_label.Location = new System.Drawing.Point(12, 15);
            this.studyId_label.Name = "studyId_label";
            this.studyId_label.Text = "Study ID:";
            // 
            // studyId_textBox
            // 
            this.studyId_textBox.Location = new System.Drawing.Point(90, 12);
            this.studyId_textBox.Name = "studyId_textBox";
            this.studyId_textBox.Size = new System.Drawing.Size(220, 20);
            this.studyId_textBox.TabIndex = 1;
            // 
            // open_button
            // 
            this.open_button.Location = new System.Drawing.Point(320, 10);
            this.open_button.Name = "open_button";
            this.open_button.Size = new System.Drawing.Size(75, 23);
            this.open_button.TabIndex = 2;
            this.open_button.Text = "Open";
            this.open_button.Click += new System.EventHandler(this.open_button_Click);
            // 
            // close_button
            // 
            this.close_button.Location = new System.Drawing.Point(400, 10);
            this.close_button.Name = "close_button";
            this.close_button.Size = new System.Drawing.Size(75, 23);
            this.close_button.TabIndex = 3;
            this.close_button.Text = "Close";
            this.close_button.Click += new System.EventHandler(this.close_button_Click);
            // 
            // searchKey_label
            // 
            this.searchKey_label.AutoSize = true;
            this.searchKey_label.Location = new System.Drawing.Point(12, 47);
            this.searchKey_label.Name = "searchKey_label";
            this.searchKey_label.Text = "Search key:";
            // 
            // searchKey_textBox
            // 
            this.searchKey_textBox.Location = new System.Drawing.Point(90, 44);
            this.searchKey_textBox.Name = "searchKey_textBox";
            this.searchKey_textBox.Size = new System.Drawing.Size(100, 20);
            this.searchKey_textBox.TabIndex = 4;
            // 
            // searchType_comboBox
            // 
            this.searchType_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.searchType_comboBox.Location = new System.Drawing.Point(196, 44);
            this.searchType_comboBox.Name = "searchType_comboBox";
            this.searchType_comboBox.Size = new System.Drawing.Size(114, 21);
            this.searchType_comboBox.TabIndex = 5;
            // 
            // search_button
            // 
            this.search_button.Location = new System.Drawing.Point(320, 42);
            this.search_button.Name = "search_button";
            this.search_button.Size = new System.Drawing.Size(75, 23);
            this.search_button.TabIndex = 6;
            this.search_button.Text = "Search";
            this.search_button.Click += new System.EventHandler(this.search_button_Click);
            // 
            // storages_button
            // 
            this.storages_button.Location = new System.Drawing.Point(400, 42);
            this.storages_button.Name = "storages_button";
            this.storages_button.Size = new System.Drawing.Size(75, 23);
            this.storages_button.TabIndex = 7;
            this.storages_button.Text = "Storages";
            this.storages_button.Click += new System.EventHandler(this.storages_button_Click);
            // 
            // params_label
            // 
            this.params_label.AutoSize = true;
            this.params_label.Location = new System.Drawing.Point(12, 76);
            this.params_label.Name = "params_label";
            this.params_label.Text = "Launch parameters (right click to edit):";
            // 
            // params_contextMenu
            // 
            this.params_contextMenu.Items.Add(ConstList.ContextMenu_AddItem, null, new System.EventHandler(this.add_menuItem_Click));
            this.params_contextMenu.Items.Add(ConstList.ContextMenu_EditItem, null, new System.EventHandler(this.edit_menuItem_Click));
            this.params_contextMenu.Items.Add(ConstList.ContextMenu_DeleteItem, null, new System.EventHandler(this.delete_menuItem_Click));
            this.params_contextMenu.Name = "params_contextMenu";
            // 
            // params_listBox
            // 
            this.params_listBox.ContextMenuStrip = this.params_contextMenu;
            this.params_listBox.Location = new System.Drawing.Point(12, 94);
            this.params_listBox.Name = "params_listBox";
            this.params_listBox.Size = new System.Drawing.Size(463, 69);
            this.params_listBox.TabIndex = 8;
            // 
            // events_label
            // 
            this.events_label.AutoSize = true;
            this.events_label.Location = new System.Drawing.Point(12, 172);
            this.events_label.Name = "events_label";
            this.events_label.Text = "Events:";
            // 
            // events_listBox
            // 
            this.events_listBox.HorizontalScrollbar = true;
            this.events_listBox.Location = new System.Drawing.Point(12, 190);
            this.events_listBox.Name = "events_listBox";
            this.events_listBox.Size = new System.Drawing.Size(463, 160);
            this.events_listBox.TabIndex = 9;
            // 
            // logout_button
            // 
            this.logout_button.Location = new System.Drawing.Point(400, 358);
            this.logout_button.Name = "logout_button";
            this.logout_button.Size = new System.Drawing.Size(75, 23);
            this.logout_button.TabIndex = 10;
            this.logout_button.Text = "Logout";
            this.logout_button.Click += new System.EventHandler(this.logout_button_Click);
            // 
            // ControlForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(487, 391);
            this.Controls.Add(this.studyId_label);
            this.Controls.Add(this.studyId_textBox);
            this.Controls.Add(this.open_button);
            this.Controls.Add(this.close_button);
            this.Controls.Add(this.searchKey_label);
            this.Controls.Add(this.searchKey_textBox);
            this.Controls.Add(this.searchType_comboBox);
            this.Controls.Add(this.search_button);
            this.Controls.Add(this.storages_button);
            this.Controls.Add(this.params_label);
            this.Controls.Add(this.params_listBox);
            this.Controls.Add(this.events_label);
            this.Controls.Add(this.events_listBox);
            this.Controls.Add(this.logout_button);
            this.Name = "ControlForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label studyId_label;
        private System.Windows.Forms.TextBox studyId_textBox;
        private System.Windows.Forms.Button open_button;
        private System.Windows.Forms.Button close_button;
        private System.Windows.Forms.Label searchKey_label;
        private System.Windows.Forms.TextBox searchKey_textBox;
        private System.Windows.Forms.ComboBox searchType_comboBox;
        private System.Windows.Forms.Button search_button;
        private System.Windows.Forms.Button storages_button;
        private System.Windows.Forms.Label params_label;
        private System.Windows.Forms.ListBox params_listBox;
        private System.Windows.Forms.ContextMenuStrip params_contextMenu;
        private System.Windows.Forms.Label events_label;
        private System.Windows.Forms.ListBox events_listBox;
        private System.Windows.Forms.Button logout_button;
    }
}
