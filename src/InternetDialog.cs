namespace LicenseManager
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The dialog in which the proxy settings are entered and saved to InternetInfos.
    /// </summary>
    public partial class InternetDialog : Form
    {
        /// <summary>
        /// The settings that the dialog shows and saves.
        /// </summary>
        public InternetInfos InternetInfos;

        private static System.Drawing.Font defaultFont = null;
        private static System.Drawing.SizeF autoScaleDimensions = new System.Drawing.SizeF();

        /// <summary>
        /// Creates the dialog.
        /// </summary>
        public InternetDialog()
        {
            // Becomes true only after setup finishes. If InitializeComponent or SetupDefaultFont
            // throws, the finally block disposes the half-built form before the exception
            // propagates.
            bool disposeFlg = false;
            try
            {
                InitializeComponent();

                LanguageText.SetupDefaultFont(this);

                disposeFlg = true;
            }
            finally
			{
                if (!disposeFlg)
				{
                    Dispose();
                }
            }
        }

        #region Dispose
        /// <summary>
        /// Releases the resources that the dialog uses.
        /// </summary>
        /// <param name="disposing">true to release managed resources as well; false to release only unmanaged ones.</param>
        protected override void Dispose(bool disposing)
        {
            // base.Dispose sits in finally so the form's own resources are still released if
            // disposing the component container throws.
            if (disposing)
            {
                try
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }

        #endregion

        #region Button & Form Events
        
        /// <summary>
        /// Copies the entered settings to InternetInfos and saves them when [OK] is clicked.
        /// </summary>
        /// <param name="sender">The control that raised the event.</param>
        /// <param name="e">The event data.</param>
        void buttonOK_Click(object sender, EventArgs e)
        {
            this.InternetInfos.IsProxy = this.checkBoxProxy.Checked;
            // If no radio button is checked, ProxyType keeps the value it had when loaded.
            if (radioButtonType0.Checked)
			{
                this.InternetInfos.ProxyType = "0";
            }
            else if (radioButtonType1.Checked)
			{
                this.InternetInfos.ProxyType = "1";
            }
            else if (radioButtonType2.Checked)
			{
                this.InternetInfos.ProxyType = "2";
            }
            this.InternetInfos.ProxyAddress = this.textBoxAddress.Text;
            this.InternetInfos.ProxyPort = this.textBoxPort.Text;
            this.InternetInfos.ProxyUserName = this.textBoxUser.Text;
            this.InternetInfos.ProxyUserPswd = this.textBoxPswd.Text;
            this.InternetInfos.ProxyScript = this.textBoxUrl.Text;

            // Every field is copied before Save so all settings are stored together. The dialog
            // then closes with OK through the button's DialogResult.
            this.InternetInfos.Save();
        }

        /// <summary>
        /// Shows the saved settings when the form is loaded.
        /// </summary>
        /// <param name="sender">The control that raised the event.</param>
        /// <param name="e">The event data.</param>
        void InternetDialog_Load(object sender, EventArgs e)
        {
            this.InternetInfos.Load();

            this.checkBoxProxy.Checked = this.InternetInfos.IsProxy;
            // Type0 is checked first as the default. A stored "1" or "2" then checks its own
            // button, which clears Type0 because the three share a container. Any other stored
            // value leaves Type0 checked.
            this.radioButtonType0.Checked = true;
            this.radioButtonType1.Checked = this.InternetInfos.ProxyType == "1";
            this.radioButtonType2.Checked = this.InternetInfos.ProxyType == "2";
            this.textBoxAddress.Text = this.InternetInfos.ProxyAddress;
            this.textBoxPort.Text = this.InternetInfos.ProxyPort;
            this.textBoxUser.Text = this.InternetInfos.ProxyUserName;
            this.textBoxPswd.Text = this.InternetInfos.ProxyUserPswd;
            this.textBoxUrl.Text = this.InternetInfos.ProxyScript;

            // Called directly because setting Checked to the value it already has raises no
            // CheckedChanged event. It also overrides the field states that the radio handlers set
            // while the values above were loaded.
            checkBoxProxy_CheckedChanged(null, null);
        }

        /// <summary>
        /// Enables the fields that the chosen proxy type uses.
        /// </summary>
        /// <param name="sender">The control that raised the event.</param>
        /// <param name="e">The event data.</param>
        void radioButtonType_CheckedChanged(object sender, EventArgs e)
        {
            // This runs for the button being cleared and for the button being set, so the type is
            // read from the current state rather than from sender.
            int type = 0;

            if (radioButtonType0.Checked)
            {
                type = 0;
            }
            else if (radioButtonType1.Checked)
            {
                type = 1;
            }
            else if (radioButtonType2.Checked)
            {
                type = 2;
            }

            // Address, port and credentials are enabled only for type 1. The script URL is enabled
            // only for type 2. Type 0 leaves all of them disabled.
            this.labelAddress.Enabled = (type == 1);
            this.textBoxAddress.Enabled = (type == 1);
            this.labelPort.Enabled = (type == 1);
            this.textBoxPort.Enabled = (type == 1);
            this.labelMsg.Enabled = (type == 1);
            this.labelUser.Enabled = (type == 1);
            this.textBoxUser.Enabled = (type == 1);
            this.labelPswd.Enabled = (type == 1);
            this.textBoxPswd.Enabled = (type == 1);
            this.labelUrl.Enabled = (type == 2);
            this.textBoxUrl.Enabled = (type == 2);
        }

        /// <summary>
        /// Enables or disables the proxy fields with the proxy check box.
        /// </summary>
        /// <param name="sender">The control that raised the event.</param>
        /// <param name="e">The event data.</param>
        void checkBoxProxy_CheckedChanged(object sender, EventArgs e)
        {
            bool check = this.checkBoxProxy.Checked;

            this.radioButtonType0.Enabled = check;
            this.radioButtonType1.Enabled = check;
            this.labelAddress.Enabled = check;
            this.textBoxAddress.Enabled = check;
            this.labelPort.Enabled = check;
            this.textBoxPort.Enabled = check;
            this.labelMsg.Enabled = check;
            this.labelUser.Enabled = check;
            this.textBoxUser.Enabled = check;
            this.labelPswd.Enabled = check;
            this.textBoxPswd.Enabled = check;
            this.radioButtonType2.Enabled = check;
            this.labelUrl.Enabled = check;
            this.textBoxUrl.Enabled = check;

            // When the checkbox is on, the current proxy type narrows which of the fields just
            // enabled stay enabled. When it is off, everything stays disabled.
            if (check)
			{
                radioButtonType_CheckedChanged(null, null);
            }
        }

        #endregion
    }
}
