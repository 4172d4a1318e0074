namespace LicenseManager
{
    partial class InternetDialog
    {
        System.Windows.Forms.Button buttonOK;
        System.Windows.Forms.Button buttonCancel;
        System.Windows.Forms.TextBox textBoxPort;
        System.Windows.Forms.TextBox textBoxAddress;
        System.Windows.Forms.Label labelPort;
        System.Windows.Forms.Label labelAddress;
        System.Windows.Forms.CheckBox checkBoxProxy;
        System.Windows.Forms.RadioButton radioButtonType1;
        System.Windows.Forms.Label labelMsg;
        System.Windows.Forms.Label labelUser;
        System.Windows.Forms.Label labelPswd;
        System.Windows.Forms.TextBox textBoxUser;
        System.Windows.Forms.TextBox textBoxPswd;
        System.Windows.Forms.RadioButton radioButtonType2;
        System.Windows.Forms.Label labelUrl;
        System.Windows.Forms.TextBox textBoxUrl;
        System.Windows.Forms.RadioButton radioButtonType0;

        /// <summary>
        /// The container of the dialog's components.
        /// </summary>
        System.ComponentModel.Container components;

        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InternetDialog));
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.textBoxPort = new System.Windows.Forms.TextBox();
            this.textBoxAddress = new System.Windows.Forms.TextBox();
            this.labelPort = new System.Windows.Forms.Label();
            this.labelAddress = new System.Windows.Forms.Label();
            this.checkBoxProxy = new System.Windows.Forms.CheckBox();
            this.radioButtonType1 = new System.Windows.Forms.RadioButton();
            this.labelMsg = new System.Windows.Forms.Label();
            this.labelUser = new System.Windows.Forms.Label();
            this.labelPswd = new System.Windows.Forms.Label();
            this.textBoxUser = new System.Windows.Forms.TextBox();
            this.textBoxPswd = new System.Windows.Forms.TextBox();
            this.radioButtonType2 = new System.Windows.Forms.RadioButton();
            this.labelUrl = new System.Windows.Forms.Label();
            this.textBoxUrl = new System.Windows.Forms.TextBox();
            this.radioButtonType0 = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // textBoxPort
            // 
            resources.ApplyResources(this.textBoxPort, "textBoxPort");
            this.textBoxPort.Name = "textBoxPort";
            // 
            // textBoxAddress
            // 
            resources.ApplyResources(this.textBoxAddress, "textBoxAddress");
            this.textBoxAddress.Name = "textBoxAddress";
            // 
            // labelPort
            // 
            resources.ApplyResources(this.labelPort, "labelPort");
            this.labelPort.Name = "labelPort";
            // 
            // labelAddress
            // 
            resources.ApplyResources(this.labelAddress, "labelAddress");
            this.labelAddress.Name = "labelAddress";
            // 
            // checkBoxProxy
            // 
            resources.ApplyResources(this.checkBoxProxy, "checkBoxProxy");
            this.checkBoxProxy.Name = "checkBoxProxy";
            this.checkBoxProxy.UseVisualStyleBackColor = true;
            this.checkBoxProxy.CheckedChanged += new System.EventHandler(this.checkBoxProxy_CheckedChanged);
            // 
            // radioButtonType1
            // 
            resources.ApplyResources(this.radioButtonType1, "radioButtonType1");
            this.radioButtonType1.Name = "radioButtonType1";
            this.radioButtonType1.TabStop = true;
            this.radioButtonType1.UseVisualStyleBackColor = true;
            this.radioButtonType1.CheckedChanged += new System.EventHandler(this.radioButtonType_CheckedChanged);
            // 
            // labelMsg
            // 
            resources.ApplyResources(this.labelMsg, "labelMsg");
            this.labelMsg.Name = "labelMsg";
            // 
            // labelUser
            // 
            resources.ApplyResources(this.labelUser, "labelUser");
            this.labelUser.Name = "labelUser";
            // 
            // labelPswd
            // 
            resources.ApplyResources(this.labelPswd, "labelPswd");
            this.labelPswd.Name = "labelPswd";
            // 
            // textBoxUser
            // 
            resources.ApplyResources(this.textBoxUser, "textBoxUser");
            this.textBoxUser.Name = "textBoxUser";
            // 
            // textBoxPswd
            // 
            resources.ApplyResources(this.textBoxPswd, "textBoxPswd");
            this.textBoxPswd.Name = "textBoxPswd";
            this.textBoxPswd.UseSystemPasswordChar = true;
            // 
            // radioButtonType2
            // 
            resources.ApplyResources(this.radioButtonType2, "radioButtonType2");
            this.radioButtonType2.Name = "radioButtonType2";
            this.radioButtonType2.TabStop = true;
            this.radioButtonType2.UseVisualStyleBackColor = true;
            this.radioButtonType2.CheckedChanged += new System.EventHandler(this.radioButtonType_CheckedChanged);
            // 
            // labelUrl
            // 
            resources.ApplyResources(this.labelUrl, "labelUrl");
            this.labelUrl.Name = "labelUrl";
            // 
            // textBoxUrl
            // 
            resources.ApplyResources(this.textBoxUrl, "textBoxUrl");
            this.textBoxUrl.Name = "textBoxUrl";
            // 
            // radioButtonType0
            // 
            resources.ApplyResources(this.radioButtonType0, "radioButtonType0");
            this.radioButtonType0.Name = "radioButtonType0";
            this.radioButtonType0.TabStop = true;
            this.radioButtonType0.UseVisualStyleBackColor = true;
            this.radioButtonType0.CheckedChanged += new System.EventHandler(this.radioButtonType_CheckedChanged);
            // 
            // InternetDialog
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.radioButtonType2);
            this.Controls.Add(this.radioButtonType0);
            this.Controls.Add(this.radioButtonType1);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.textBoxUrl);
            this.Controls.Add(this.textBoxPswd);
            this.Controls.Add(this.textBoxPort);
            this.Controls.Add(this.textBoxUser);
            this.Controls.Add(this.labelUrl);
            this.Controls.Add(this.textBoxAddress);
            this.Controls.Add(this.labelPswd);
            this.Controls.Add(this.labelMsg);
            this.Controls.Add(this.labelUser);
            this.Controls.Add(this.labelPort);
            this.Controls.Add(this.labelAddress);
            this.Controls.Add(this.checkBoxProxy);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InternetDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.InternetDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
