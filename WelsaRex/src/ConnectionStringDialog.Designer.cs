namespace WelsaRex
{
    partial class ConnectionStringDialog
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
            this.ProviderComboBox = new System.Windows.Forms.ComboBox();
            this.LabelProvider = new System.Windows.Forms.Label();
            this.LabelAccount = new System.Windows.Forms.Label();
            this.AccountTextBox = new System.Windows.Forms.TextBox();
            this.LabelPassword = new System.Windows.Forms.Label();
            this.PasswordTextBox = new System.Windows.Forms.TextBox();
            this.UseTestStorageCheckBox = new System.Windows.Forms.CheckBox();
            this.ContainerTextBox = new System.Windows.Forms.TextBox();
            this.LabelContainer = new System.Windows.Forms.Label();
            this.ShowPasswordCheckBox = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.CancelButon = new System.Windows.Forms.Button();
            this.TestButton = new System.Windows.Forms.Button();
            this.ShowButton = new System.Windows.Forms.Button();
            this.ContainerMustExistCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.encryptcheckBox = new System.Windows.Forms.CheckBox();
            this.labelTimeout = new System.Windows.Forms.Label();
            this.timeoutUpDown = new System.Windows.Forms.NumericUpDown();
            this.encryptionPassphraseLabel = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.encryptionPassphrase = new System.Windows.Forms.TextBox();
            this.RegionLabel = new System.Windows.Forms.Label();
            this.RegionComboBox = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.timeoutUpDown)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // ProviderComboBox
            // 
            this.ProviderComboBox.FormattingEnabled = true;
            this.ProviderComboBox.Items.AddRange(new object[] {
            "AmazonS3",
            "Azure",
            "Disk"});
            this.ProviderComboBox.Location = new System.Drawing.Point(15, 28);
            this.ProviderComboBox.Name = "ProviderComboBox";
            this.ProviderComboBox.Size = new System.Drawing.Size(371, 21);
            this.ProviderComboBox.Sorted = true;
            this.ProviderComboBox.TabIndex = 0;
            this.ProviderComboBox.Text = "Disk";
            this.ProviderComboBox.SelectedIndexChanged += new System.EventHandler(this.ProviderComboBox_SelectedIndexChanged);
            // 
            // LabelProvider
            // 
            this.LabelProvider.AutoSize = true;
            this.LabelProvider.Location = new System.Drawing.Point(12, 11);
            this.LabelProvider.Name = "LabelProvider";
            this.LabelProvider.Size = new System.Drawing.Size(86, 13);
            this.LabelProvider.TabIndex = 1;
            this.LabelProvider.Text = "Storage Provider";
            // 
            // LabelAccount
            // 
            this.LabelAccount.AutoSize = true;
            this.LabelAccount.Location = new System.Drawing.Point(13, 117);
            this.LabelAccount.Name = "LabelAccount";
            this.LabelAccount.Size = new System.Drawing.Size(108, 13);
            this.LabelAccount.TabIndex = 2;
            this.LabelAccount.Text = "Account/Access Key";
            // 
            // AccountTextBox
            // 
            this.AccountTextBox.Location = new System.Drawing.Point(15, 132);
            this.AccountTextBox.Name = "AccountTextBox";
            this.AccountTextBox.Size = new System.Drawing.Size(371, 20);
            this.AccountTextBox.TabIndex = 3;
            // 
            // LabelPassword
            // 
            this.LabelPassword.AutoSize = true;
            this.LabelPassword.Location = new System.Drawing.Point(13, 160);
            this.LabelPassword.Name = "LabelPassword";
            this.LabelPassword.Size = new System.Drawing.Size(110, 13);
            this.LabelPassword.TabIndex = 4;
            this.LabelPassword.Text = "Password/Secret Key";
            // 
            // PasswordTextBox
            // 
            this.PasswordTextBox.Location = new System.Drawing.Point(15, 176);
            this.PasswordTextBox.Name = "PasswordTextBox";
            this.PasswordTextBox.Size = new System.Drawing.Size(371, 20);
            this.PasswordTextBox.TabIndex = 5;
            this.PasswordTextBox.UseSystemPasswordChar = true;
            // 
            // UseTestStorageCheckBox
            // 
            this.UseTestStorageCheckBox.AutoSize = true;
            this.UseTestStorageCheckBox.Location = new System.Drawing.Point(15, 52);
            this.UseTestStorageCheckBox.Name = "UseTestStorageCheckBox";
            this.UseTestStorageCheckBox.Size = new System.Drawing.Size(109, 17);
            this.UseTestStorageCheckBox.TabIndex = 6;
            this.UseTestStorageCheckBox.Text = "Use Test Storage";
            this.UseTestStorageCheckBox.UseVisualStyleBackColor = true;
            this.UseTestStorageCheckBox.CheckedChanged += new System.EventHandler(this.UseTestStorageCheckBox_CheckedChanged);
            // 
            // ContainerTextBox
            // 
            this.ContainerTextBox.Location = new System.Drawing.Point(15, 244);
            this.ContainerTextBox.Name = "ContainerTextBox";
            this.ContainerTextBox.Size = new System.Drawing.Size(371, 20);
            this.ContainerTextBox.TabIndex = 7;
            // 
            // LabelContainer
            // 
            this.LabelContainer.AutoSize = true;
            this.LabelContainer.Location = new System.Drawing.Point(15, 227);
            this.LabelContainer.Name = "LabelContainer";
            this.LabelContainer.Size = new System.Drawing.Size(79, 13);
            this.LabelContainer.TabIndex = 8;
            this.LabelContainer.Text = "Container/Path";
            // 
            // ShowPasswordCheckBox
            // 
            this.ShowPasswordCheckBox.AutoSize = true;
            this.ShowPasswordCheckBox.Location = new System.Drawing.Point(15, 199);
            this.ShowPasswordCheckBox.Name = "ShowPasswordCheckBox";
            this.ShowPasswordCheckBox.Size = new System.Drawing.Size(125, 17);
            this.ShowPasswordCheckBox.TabIndex = 9;
            this.ShowPasswordCheckBox.Text = "Show Password/Key";
            this.ShowPasswordCheckBox.UseVisualStyleBackColor = true;
            this.ShowPasswordCheckBox.CheckedChanged += new System.EventHandler(this.ShowPasswordCheckBox_CheckedChanged);
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(222, 398);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 10;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // CancelButon
            // 
            this.CancelButon.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelButon.Location = new System.Drawing.Point(310, 398);
            this.CancelButon.Name = "CancelButon";
            this.CancelButon.Size = new System.Drawing.Size(75, 23);
            this.CancelButon.TabIndex = 11;
            this.CancelButon.Text = "Cancel";
            this.CancelButon.UseVisualStyleBackColor = true;
            // 
            // TestButton
            // 
            this.TestButton.Location = new System.Drawing.Point(234, 290);
            this.TestButton.Name = "TestButton";
            this.TestButton.Size = new System.Drawing.Size(141, 23);
            this.TestButton.TabIndex = 12;
            this.TestButton.Text = "Test Connection";
            this.TestButton.UseVisualStyleBackColor = true;
            this.TestButton.Click += new System.EventHandler(this.TestButton_Click);
            // 
            // ShowButton
            // 
            this.ShowButton.Location = new System.Drawing.Point(17, 399);
            this.ShowButton.Name = "ShowButton";
            this.ShowButton.Size = new System.Drawing.Size(172, 23);
            this.ShowButton.TabIndex = 13;
            this.ShowButton.Text = "Show Connection String";
            this.ShowButton.UseVisualStyleBackColor = true;
            this.ShowButton.Click += new System.EventHandler(this.ShowButton_Click);
            // 
            // ContainerMustExistCheckBox
            // 
            this.ContainerMustExistCheckBox.AutoSize = true;
            this.ContainerMustExistCheckBox.Location = new System.Drawing.Point(245, 321);
            this.ContainerMustExistCheckBox.Name = "ContainerMustExistCheckBox";
            this.ContainerMustExistCheckBox.Size = new System.Drawing.Size(122, 17);
            this.ContainerMustExistCheckBox.TabIndex = 14;
            this.ContainerMustExistCheckBox.Text = "Container Must Exist";
            this.ContainerMustExistCheckBox.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Location = new System.Drawing.Point(224, 271);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(164, 83);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            // 
            // encryptcheckBox
            // 
            this.encryptcheckBox.AutoSize = true;
            this.encryptcheckBox.Location = new System.Drawing.Point(21, 281);
            this.encryptcheckBox.Name = "encryptcheckBox";
            this.encryptcheckBox.Size = new System.Drawing.Size(149, 17);
            this.encryptcheckBox.TabIndex = 16;
            this.encryptcheckBox.Text = "Encrypt Connection String";
            this.encryptcheckBox.UseVisualStyleBackColor = true;
            this.encryptcheckBox.CheckedChanged += new System.EventHandler(this.encryptcheckBox_CheckedChanged);
            // 
            // labelTimeout
            // 
            this.labelTimeout.AutoSize = true;
            this.labelTimeout.Location = new System.Drawing.Point(11, 368);
            this.labelTimeout.Name = "labelTimeout";
            this.labelTimeout.Size = new System.Drawing.Size(156, 13);
            this.labelTimeout.TabIndex = 17;
            this.labelTimeout.Text = "Request Timeout (milli-seconds)";
            // 
            // timeoutUpDown
            // 
            this.timeoutUpDown.Increment = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.timeoutUpDown.Location = new System.Drawing.Point(182, 364);
            this.timeoutUpDown.Maximum = new decimal(new int[] {
            1000000000,
            0,
            0,
            0});
            this.timeoutUpDown.Name = "timeoutUpDown";
            this.timeoutUpDown.Size = new System.Drawing.Size(82, 20);
            this.timeoutUpDown.TabIndex = 18;
            this.timeoutUpDown.Value = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            // 
            // encryptionPassphraseLabel
            // 
            this.encryptionPassphraseLabel.AutoSize = true;
            this.encryptionPassphraseLabel.Location = new System.Drawing.Point(18, 302);
            this.encryptionPassphraseLabel.Name = "encryptionPassphraseLabel";
            this.encryptionPassphraseLabel.Size = new System.Drawing.Size(115, 13);
            this.encryptionPassphraseLabel.TabIndex = 19;
            this.encryptionPassphraseLabel.Text = "Encryption Passphrase";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.encryptionPassphrase);
            this.groupBox2.Location = new System.Drawing.Point(12, 271);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(206, 83);
            this.groupBox2.TabIndex = 20;
            this.groupBox2.TabStop = false;
            // 
            // encryptionPassphrase
            // 
            this.encryptionPassphrase.Location = new System.Drawing.Point(8, 48);
            this.encryptionPassphrase.Name = "encryptionPassphrase";
            this.encryptionPassphrase.Size = new System.Drawing.Size(189, 20);
            this.encryptionPassphrase.TabIndex = 0;
            this.encryptionPassphrase.UseSystemPasswordChar = true;
            // 
            // RegionLabel
            // 
            this.RegionLabel.AutoSize = true;
            this.RegionLabel.Location = new System.Drawing.Point(11, 77);
            this.RegionLabel.Name = "RegionLabel";
            this.RegionLabel.Size = new System.Drawing.Size(41, 13);
            this.RegionLabel.TabIndex = 21;
            this.RegionLabel.Text = "Region";
            // 
            // RegionComboBox
            // 
            this.RegionComboBox.FormattingEnabled = true;
            this.RegionComboBox.Location = new System.Drawing.Point(14, 91);
            this.RegionComboBox.Name = "RegionComboBox";
            this.RegionComboBox.Size = new System.Drawing.Size(372, 21);
            this.RegionComboBox.TabIndex = 22;
            // 
            // ConnectionStringDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(407, 433);
            this.Controls.Add(this.RegionComboBox);
            this.Controls.Add(this.RegionLabel);
            this.Controls.Add(this.encryptionPassphraseLabel);
            this.Controls.Add(this.timeoutUpDown);
            this.Controls.Add(this.labelTimeout);
            this.Controls.Add(this.encryptcheckBox);
            this.Controls.Add(this.ContainerMustExistCheckBox);
            this.Controls.Add(this.ShowButton);
            this.Controls.Add(this.TestButton);
            this.Controls.Add(this.CancelButon);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.ShowPasswordCheckBox);
            this.Controls.Add(this.LabelContainer);
            this.Controls.Add(this.ContainerTextBox);
            this.Controls.Add(this.UseTestStorageCheckBox);
            this.Controls.Add(this.PasswordTextBox);
            this.Controls.Add(this.LabelPassword);
            this.Controls.Add(this.AccountTextBox);
            this.Controls.Add(this.LabelAccount);
            this.Controls.Add(this.LabelProvider);
            this.Controls.Add(this.ProviderComboBox);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox2);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(415, 460);
            this.MinimumSize = new System.Drawing.Size(415, 460);
            this.Name = "ConnectionStringDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Storage Connection String Builder";
            this.Load += new System.EventHandler(this.ConnectionStringDialog_Load);
            ((System.ComponentModel.ISupportInitialize)(this.timeoutUpDown)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox ProviderComboBox;
        private System.Windows.Forms.Label LabelProvider;
        private System.Windows.Forms.Label LabelAccount;
        private System.Windows.Forms.TextBox AccountTextBox;
        private System.Windows.Forms.Label LabelPassword;
        private System.Windows.Forms.TextBox PasswordTextBox;
        private System.Windows.Forms.CheckBox UseTestStorageCheckBox;
        private System.Windows.Forms.TextBox ContainerTextBox;
        private System.Windows.Forms.Label LabelContainer;
        private System.Windows.Forms.CheckBox ShowPasswordCheckBox;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button CancelButon;
        private System.Windows.Forms.Button TestButton;
        private System.Windows.Forms.Button ShowButton;
        private System.Windows.Forms.CheckBox ContainerMustExistCheckBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox encryptcheckBox;
        private System.Windows.Forms.Label labelTimeout;
        private System.Windows.Forms.NumericUpDown timeoutUpDown;
        private System.Windows.Forms.Label encryptionPassphraseLabel;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox encryptionPassphrase;
        private System.Windows.Forms.Label RegionLabel;
        private System.Windows.Forms.ComboBox RegionComboBox;
    }
}
