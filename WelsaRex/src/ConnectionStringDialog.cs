/*
 * Builds a storage connection string from the dialog's controls and, in reverse, parses one back
 * into them. The ConnectionString getter reads the provider, credential, container, timeout and
 * region controls and emits provider-specific key='value' pairs. The setter runs
 * ConnectionStringParser, fills the controls, then calls SetDialogOptionsFromSelectedProvider,
 * which refills the region list before a region is selected. Provider and test-storage changes
 * relabel and enable controls through event handlers. The Test button sends a freshly built string
 * to DataContainer.Verify.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Amazon;
using Amazon.S3;


namespace WelsaRex
{
    internal partial class ConnectionStringDialog : Form
    {
        public ConnectionStringDialog()
        {
            InitializeComponent();

            // The provider combo starts as "Disk" from InitializeComponent, so labels and the
            // region list must be set up here before the dialog is shown.
            SetDialogOptionsFromSelectedProvider();
            SetEncryptedOptions();
        }

        public bool EncryptResponse
        {
            get { return encryptcheckBox.Checked; }
            // CheckedChanged does not fire when the value is unchanged, so the passphrase enabled
            // state is resynced explicitly here.
            set { encryptcheckBox.Checked = value; SetEncryptedOptions(); }
        }

        /// <summary>
        /// Fallback region used by the ConnectionString setter when an AmazonS3 string has no
        /// Region key.
        /// </summary>
        public String DefaultAmazonRegion { get { return RegionEndpoint.USEast1.SystemName; } }

        /// <summary>
        /// Adds RegionEndpoint objects themselves, so SelectedItem can be cast back to
        /// RegionEndpoint in the getter. It does not clear the list;
        /// SetDialogOptionsFromSelectedProvider clears it first. USEast1 ends up selected.
        /// </summary>
        protected void LoadAmazonS3RegionsIntoComboBox(ComboBox Control)
        {
            Control.DisplayMember = "DisplayName";
            Control.ValueMember = "SystemName";

            foreach (var region in RegionEndpoint.EnumerableAllRegions)
            {
                Control.Items.Add(region);
            }

            Control.SelectedItem = RegionEndpoint.USEast1;
        }

        public string EncryptionPassphrase
        {
            get { return encryptionPassphrase.Text; }
            set { encryptionPassphrase.Text = value; }
        }

        public string ConnectionString
        {
            get
            {
                string Provider = ProviderComboBox.Text.Trim();
                string Account = AccountTextBox.Text.Trim();
                string Password = PasswordTextBox.Text.Trim();
                string Container = ContainerTextBox.Text.Trim();
                // The timeout comes from the numeric control as decimal text, e.g. 10000 gives
                // "10000".
                string Timeout = timeoutUpDown.Value.ToString();

                // Falls back to USEast1 when nothing is selected, which is the case for Azure and
                // Disk, whose region list is empty. The region is written only for AmazonS3.
                RegionEndpoint amazonRegion = RegionEndpoint.USEast1;
                if (RegionComboBox.SelectedItem != null)
                {                    
                    amazonRegion = (RegionEndpoint)RegionComboBox.SelectedItem;
                }
                string systemName = amazonRegion.SystemName;
                
                string connectionString = String.Empty;
                // A provider text other than the three handled below returns an empty string.
                if (Provider == "Azure")
                {
                    if (UseTestStorageCheckBox.Checked)
                    {
                        // With development storage, Account and AccessKey are left out even if the
                        // boxes hold text.
                        connectionString = "Provider='Azure';Timeout='" + Timeout + "';" +
                                           "UseDevelopmentStorage='true';" +
                                           "Container='" + Container + "';";
                    }
                    else
                    {
                        connectionString = "Provider='Azure';Timeout='" + Timeout + "';" +
                                          "Account='" + Account + "';" +
                                          "AccessKey='" + Password + "';" +
                                          "Container='" + Container + "';";
                    }
                }
                else if (Provider == "Disk")
                {
                    // Account is appended only when non-blank, and Password only when Account is
                    // too. For example, Account "" and Password "x" give only Provider, Timeout
                    // and Container.
                    connectionString = "Provider='Disk';Timeout='" + Timeout + "';" +
                                          "Container='" + Container + "';";
                    if (!String.IsNullOrWhiteSpace(Account))
                    {
                        connectionString += "Account='" + Account + "';";
                        if (!String.IsNullOrWhiteSpace(Password))
                        {
                            connectionString += "Password='" + Password + "';";
                        }
                    }

                }
                else if (Provider == "AmazonS3")
                {
                    // The account box maps to AccessKey and the password box to SecretKey for this
                    // provider.
                    connectionString = "Provider='AmazonS3';Timeout='" + Timeout + "';"+
                                        "Region='" + systemName + "';" +
                                        "AccessKey='" + Account + "';" +
                                        "SecretKey='" + Password + "';" +
                                        "Container='" + Container + "';";
                }
                
                return connectionString;
            }

            set
            {
                // Null or empty input leaves these defaults, so the dialog resets to Azure with
                // empty fields.
                var provider = "Azure";
                var account = "";
                var password = "";
                var container = "";
                var region = "";
                var useTestStorage = false;

                if (!String.IsNullOrEmpty(value))
                {
                    try
                    {
                        var valueOfParameter = "";
                        // Provider, Container and Timeout are read by indexer, not TryGetValue, so
                        // they are treated as required. Any exception while parsing or reading
                        // them is rewrapped by the catch below.
                        var result = ConnectionStringParser.Parse(value);
                        provider = result["Provider"];
                        container = result["Container"];
                        var timeOut = result["Timeout"];
                        if (provider == "Azure")
                        {
                            // The comparison ignores case, so "TRUE" also selects development
                            // storage, and then Account and AccessKey are not read.
                            if (result.TryGetValue("UseDevelopmentStorage", out valueOfParameter) &&
                                String.Compare(valueOfParameter, "true", true) == 0)
                            {
                                useTestStorage = true;
                            }
                            if (!useTestStorage)
                            {
                                if (result.TryGetValue("Account", out valueOfParameter))
                                {
                                    account = valueOfParameter;
                                }

                                if (result.TryGetValue("AccessKey", out valueOfParameter))
                                {
                                    password = valueOfParameter;
                                }
                            }
                        }
                        else if (provider == "Disk")
                        {
                            if (result.TryGetValue("Account", out valueOfParameter))
                            {
                                account = valueOfParameter;
                            }

                            if (result.TryGetValue("Password", out valueOfParameter))
                            {
                                password = valueOfParameter;
                            }

                        }
                        else if (provider == "AmazonS3")
                        {
                            if (result.TryGetValue("AccessKey", out valueOfParameter))
                            {
                                account = valueOfParameter;
                            }

                            if (result.TryGetValue("SecretKey", out valueOfParameter))
                            {
                                password = valueOfParameter;
                            }

                            // region stays "" for Azure and Disk, since only this branch sets it.
                            if (result.TryGetValue("Region", out valueOfParameter))
                            {
                                region = valueOfParameter;
                            }
                            else
                            {
                                region = DefaultAmazonRegion;
                            }

                        }
  

                        if (!String.IsNullOrEmpty(timeOut))
                        {
                            int iTimeout = -1;
                            // Only values that parse as Int32 are applied. Assigning a value
                            // outside the control's range of 0 to 1000000000 throws, and the catch
                            // rewraps it.
                            if (Int32.TryParse(timeOut, out iTimeout))
                            {
                                timeoutUpDown.Value = iTimeout;
                            }
                        }
                    }
                    catch (Exception exception)
                    {

                        throw new Exception("Invalid connection string passed!", exception);
                    }
                }

                // The controls are written only after parsing succeeds, so an invalid string
                // leaves the dialog unchanged.
                ProviderComboBox.Text = provider;
                AccountTextBox.Text = account;
                PasswordTextBox.Text = password;
                ContainerTextBox.Text = container;
                UseTestStorageCheckBox.Checked = useTestStorage;
                // This must precede the region selection because it clears and, for AmazonS3,
                // reloads the region list.
                SetDialogOptionsFromSelectedProvider();
                try
                {
                    // Any exception from the lookup is swallowed. The selection made by
                    // LoadAmazonS3RegionsIntoComboBox, or none for other providers, stays in
                    // place.
                    this.RegionComboBox.SelectedItem = RegionEndpoint.GetBySystemName(region);                    
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Called with no argument, it enables the credential inputs. Passing false greys the
        /// labels and disables both boxes and the show checkbox.
        /// </summary>
        private void EnableAccountInput(bool Enable = true)
        {
            LabelAccount.ForeColor = Enable ? System.Drawing.SystemColors.ControlText : Color.Gray;
            LabelPassword.ForeColor = Enable ? System.Drawing.SystemColors.ControlText : Color.Gray;

            AccountTextBox.Enabled = Enable;
            PasswordTextBox.Enabled = Enable;
            ShowPasswordCheckBox.Enabled = Enable;
        }

        /// <summary>
        /// Every call disables and empties the region list, and only AmazonS3 refills it. An
        /// unrecognised provider text keeps the previous labels. Credential inputs are re-enabled
        /// at the end regardless of the test-storage box.
        /// </summary>
        private void SetDialogOptionsFromSelectedProvider()
        {
            RegionComboBox.Enabled = false;
            RegionComboBox.Items.Clear();
            if (ProviderComboBox.Text == "Azure")
            {
                LabelAccount.Text = "Account";
                LabelPassword.Text = "Access Key";
                ShowPasswordCheckBox.Text = "Show Access Key";
                LabelContainer.Text = "Container Name";
                UseTestStorageCheckBox.Enabled = true;
            }
            else if (ProviderComboBox.Text == "AmazonS3")
            {
                LoadAmazonS3RegionsIntoComboBox(RegionComboBox);
                RegionComboBox.Enabled = true;
                LabelAccount.Text = "Access Key";
                LabelPassword.Text = "Secret Key";
                ShowPasswordCheckBox.Text = "Show Secret Key";
                LabelContainer.Text = "Container Name";
                // Unchecking here fires UseTestStorageCheckBox_CheckedChanged when the box was
                // checked. EnableAccountInput below re-enables the inputs either way.
                UseTestStorageCheckBox.Checked = false;
                UseTestStorageCheckBox.Enabled = false;

            }
            else if (ProviderComboBox.Text == "Disk")
            {
                LabelAccount.Text = "User Name";
                LabelPassword.Text = "Password";
                ShowPasswordCheckBox.Text = "Show Password";
                LabelContainer.Text = "Parent Path";
                UseTestStorageCheckBox.Checked = false;
                UseTestStorageCheckBox.Enabled = false;
            }
            EnableAccountInput();
        }

        private void SetEncryptedOptions()
        {
            encryptionPassphraseLabel.Enabled = encryptcheckBox.Checked;
            encryptionPassphrase.Enabled = encryptcheckBox.Checked;
                
        }

        private void ProviderComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetDialogOptionsFromSelectedProvider();
        }

        private void UseTestStorageCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // A checked box disables the credential inputs, because development storage needs no
            // account.
            EnableAccountInput(!UseTestStorageCheckBox.Checked);
        }

        private void ShowPasswordCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The password text is masked unless the checkbox is checked.
            PasswordTextBox.UseSystemPasswordChar = !ShowPasswordCheckBox.Checked;
        }

        private void TestButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The string is rebuilt from the current controls, so untested edits are what gets
                // verified.
                var cr = DataContainer.Verify(this.ConnectionString, ContainerMustExistCheckBox.Checked, "");
                if (cr.Success)
                {
                    MessageBox.Show("Success", "Test Connection");
                }
                else
                {
                    // For result code 1146 the native text is shown instead of the generic text.
                    string msg = "Error opening connection - " + ((cr.Code == 1146) ? cr.NativeText : cr.Text);
                    MessageBox.Show(msg, "Test Connection");
                }
            }
            catch (Exception exception)
            {
                // Exceptions from building or verifying the string are reported in a message box
                // rather than propagated.
                MessageBox.Show("Error opening connection - " + exception.Message, "Test Connection");
            }
        }

        private void ShowButton_Click(object sender, EventArgs e)
        {
            // The displayed string includes the password or key text in plain form.
            MessageBox.Show(this.ConnectionString, "Connection String");
        }

        private void encryptcheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SetEncryptedOptions();
        }

        private void ConnectionStringDialog_Load(object sender, EventArgs e)
        {

        }
    }
}
