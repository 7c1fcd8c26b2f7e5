namespace DRADEVIO
{
    partial class frmMain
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.lblPortNo = new System.Windows.Forms.Label();
            this.txtPortNo = new System.Windows.Forms.TextBox();
            this.lblRootDirectory = new System.Windows.Forms.Label();
            this.txtRootFolder = new System.Windows.Forms.TextBox();
            this.btnRefFolder = new System.Windows.Forms.Button();
            this.grpFTPUser = new System.Windows.Forms.GroupBox();
            this.txtFTPPassword = new System.Windows.Forms.TextBox();
            this.txtFTPUser = new System.Windows.Forms.TextBox();
            this.lblFTPPassword = new System.Windows.Forms.Label();
            this.lblFTPUser = new System.Windows.Forms.Label();
            this.chkAnonymous = new System.Windows.Forms.CheckBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblVersion = new System.Windows.Forms.Label();
            this.grpFtpSetting = new System.Windows.Forms.GroupBox();
            this.grpServiceControl = new System.Windows.Forms.GroupBox();
            this.lblSrvStatus = new System.Windows.Forms.Label();
            this.btnSrvStop = new System.Windows.Forms.Button();
            this.btnSrvStart = new System.Windows.Forms.Button();
            this.grpFTPUser.SuspendLayout();
            this.grpFtpSetting.SuspendLayout();
            this.grpServiceControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblPortNo
            // 
            this.lblPortNo.AutoSize = true;
            this.lblPortNo.Location = new System.Drawing.Point(8, 16);
            this.lblPortNo.Name = "lblPortNo";
            this.lblPortNo.Size = new System.Drawing.Size(35, 12);
            this.lblPortNo.TabIndex = 0;
            this.lblPortNo.Text = "ポート:";
            // 
            // txtPortNo
            // 
            this.txtPortNo.Location = new System.Drawing.Point(81, 13);
            this.txtPortNo.MaxLength = 5;
            this.txtPortNo.Name = "txtPortNo";
            this.txtPortNo.Size = new System.Drawing.Size(73, 19);
            this.txtPortNo.TabIndex = 1;
            this.txtPortNo.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblRootDirectory
            // 
            this.lblRootDirectory.AutoSize = true;
            this.lblRootDirectory.Location = new System.Drawing.Point(8, 38);
            this.lblRootDirectory.Name = "lblRootDirectory";
            this.lblRootDirectory.Size = new System.Drawing.Size(70, 12);
            this.lblRootDirectory.TabIndex = 2;
            this.lblRootDirectory.Text = "ルートフォルダ:";
            // 
            // txtRootFolder
            // 
            this.txtRootFolder.Location = new System.Drawing.Point(81, 35);
            this.txtRootFolder.MaxLength = 225;
            this.txtRootFolder.Name = "txtRootFolder";
            this.txtRootFolder.Size = new System.Drawing.Size(227, 19);
            this.txtRootFolder.TabIndex = 3;
            // 
            // btnRefFolder
            // 
            this.btnRefFolder.Location = new System.Drawing.Point(309, 33);
            this.btnRefFolder.Name = "btnRefFolder";
            this.btnRefFolder.Size = new System.Drawing.Size(75, 23);
            this.btnRefFolder.TabIndex = 4;
            this.btnRefFolder.Text = "参照";
            this.btnRefFolder.UseVisualStyleBackColor = true;
            this.btnRefFolder.Click += new System.EventHandler(this.btnRefFolder_Click);
            // 
            // grpFTPUser
            // 
            this.grpFTPUser.Controls.Add(this.txtFTPPassword);
            this.grpFTPUser.Controls.Add(this.txtFTPUser);
            this.grpFTPUser.Controls.Add(this.lblFTPPassword);
            this.grpFTPUser.Controls.Add(this.lblFTPUser);
            this.grpFTPUser.Controls.Add(this.chkAnonymous);
            this.grpFTPUser.Location = new System.Drawing.Point(10, 62);
            this.grpFTPUser.Name = "grpFTPUser";
            this.grpFTPUser.Size = new System.Drawing.Size(374, 95);
            this.grpFTPUser.TabIndex = 5;
            this.grpFTPUser.TabStop = false;
            this.grpFTPUser.Text = "FTPユーザー";
            // 
            // txtFTPPassword
            // 
            this.txtFTPPassword.Location = new System.Drawing.Point(71, 64);
            this.txtFTPPassword.MaxLength = 65535;
            this.txtFTPPassword.Name = "txtFTPPassword";
            this.txtFTPPassword.PasswordChar = '*';
            this.txtFTPPassword.Size = new System.Drawing.Size(289, 19);
            this.txtFTPPassword.TabIndex = 4;
            // 
            // txtFTPUser
            // 
            this.txtFTPUser.Location = new System.Drawing.Point(71, 39);
            this.txtFTPUser.MaxLength = 65535;
            this.txtFTPUser.Name = "txtFTPUser";
            this.txtFTPUser.Size = new System.Drawing.Size(289, 19);
            this.txtFTPUser.TabIndex = 2;
            // 
            // lblFTPPassword
            // 
            this.lblFTPPassword.AutoSize = true;
            this.lblFTPPassword.Location = new System.Drawing.Point(14, 64);
            this.lblFTPPassword.Name = "lblFTPPassword";
            this.lblFTPPassword.Size = new System.Drawing.Size(54, 12);
            this.lblFTPPassword.TabIndex = 3;
            this.lblFTPPassword.Text = "パスワード:";
            // 
            // lblFTPUser
            // 
            this.lblFTPUser.AutoSize = true;
            this.lblFTPUser.Location = new System.Drawing.Point(14, 42);
            this.lblFTPUser.Name = "lblFTPUser";
            this.lblFTPUser.Size = new System.Drawing.Size(47, 12);
            this.lblFTPUser.TabIndex = 1;
            this.lblFTPUser.Text = "ユーザー:";
            // 
            // chkAnonymous
            // 
            this.chkAnonymous.AutoSize = true;
            this.chkAnonymous.Location = new System.Drawing.Point(18, 18);
            this.chkAnonymous.Name = "chkAnonymous";
            this.chkAnonymous.Size = new System.Drawing.Size(83, 16);
            this.chkAnonymous.TabIndex = 0;
            this.chkAnonymous.Text = "Anonymous";
            this.chkAnonymous.UseVisualStyleBackColor = true;
            this.chkAnonymous.CheckedChanged += new System.EventHandler(this.chkAnonymous_CheckedChanged);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(321, 293);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "閉じる";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblVersion
            // 
            this.lblVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(12, 293);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(0, 12);
            this.lblVersion.TabIndex = 4;
            // 
            // grpFtpSetting
            // 
            this.grpFtpSetting.Controls.Add(this.lblPortNo);
            this.grpFtpSetting.Controls.Add(this.txtPortNo);
            this.grpFtpSetting.Controls.Add(this.lblRootDirectory);
            this.grpFtpSetting.Controls.Add(this.txtRootFolder);
            this.grpFtpSetting.Controls.Add(this.btnRefFolder);
            this.grpFtpSetting.Controls.Add(this.grpFTPUser);
            this.grpFtpSetting.Location = new System.Drawing.Point(6, 2);
            this.grpFtpSetting.Name = "grpFtpSetting";
            this.grpFtpSetting.Size = new System.Drawing.Size(390, 169);
            this.grpFtpSetting.TabIndex = 0;
            this.grpFtpSetting.TabStop = false;
            this.grpFtpSetting.Text = "FTP設定";
            // 
            // grpServiceControl
            // 
            this.grpServiceControl.Controls.Add(this.lblSrvStatus);
            this.grpServiceControl.Controls.Add(this.btnSrvStop);
            this.grpServiceControl.Controls.Add(this.btnSrvStart);
            this.grpServiceControl.Location = new System.Drawing.Point(6, 177);
            this.grpServiceControl.Name = "grpServiceControl";
            this.grpServiceControl.Size = new System.Drawing.Size(390, 110);
            this.grpServiceControl.TabIndex = 1;
            this.grpServiceControl.TabStop = false;
            this.grpServiceControl.Text = "FTPサーバー制御";
            // 
            // lblSrvStatus
            // 
            this.lblSrvStatus.AutoEllipsis = true;
            this.lblSrvStatus.Location = new System.Drawing.Point(15, 19);
            this.lblSrvStatus.Name = "lblSrvStatus";
            this.lblSrvStatus.Size = new System.Drawing.Size(358, 28);
            this.lblSrvStatus.TabIndex = 0;
            // 
            // btnSrvStop
            // 
            this.btnSrvStop.Image = global::DRADEVIO.Properties.Resources.StopService;
            this.btnSrvStop.Location = new System.Drawing.Point(198, 50);
            this.btnSrvStop.Name = "btnSrvStop";
            this.btnSrvStop.Size = new System.Drawing.Size(175, 49);
            this.btnSrvStop.TabIndex = 2;
            this.btnSrvStop.Text = "FTPサーバー停止";
            this.btnSrvStop.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnSrvStop.UseVisualStyleBackColor = true;
            this.btnSrvStop.Click += new System.EventHandler(this.btnSrvStop_Click);
            // 
            // btnSrvStart
            // 
            this.btnSrvStart.Image = global::DRADEVIO.Properties.Resources.StartService;
            this.btnSrvStart.Location = new System.Drawing.Point(17, 50);
            this.btnSrvStart.Name = "btnSrvStart";
            this.btnSrvStart.Size = new System.Drawing.Size(175, 49);
            this.btnSrvStart.TabIndex = 1;
            this.btnSrvStart.Text = "FTPサーバー開始";
            this.btnSrvStart.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnSrvStart.UseVisualStyleBackColor = true;
            this.btnSrvStart.Click += new System.EventHandler(this.btnSrvStart_Click);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(405, 322);
            this.Controls.Add(this.grpServiceControl);
            this.Controls.Add(this.grpFtpSetting);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmMain";
            this.RightToLeftLayout = true;
            this.Text = m_conStrCaptionMessage;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.grpFTPUser.ResumeLayout(false);
            this.grpFTPUser.PerformLayout();
            this.grpFtpSetting.ResumeLayout(false);
            this.grpFtpSetting.PerformLayout();
            this.grpServiceControl.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


        private const string m_conStrCaptionMessage = "FTP Utility 設定";
        private System.Windows.Forms.Label lblPortNo;
        private System.Windows.Forms.TextBox txtPortNo;
        private System.Windows.Forms.Label lblRootDirectory;
        private System.Windows.Forms.TextBox txtRootFolder;
        private System.Windows.Forms.Button btnRefFolder;
        private System.Windows.Forms.GroupBox grpFTPUser;
        private System.Windows.Forms.CheckBox chkAnonymous;
        private System.Windows.Forms.Label lblFTPUser;
        private System.Windows.Forms.TextBox txtFTPPassword;
        private System.Windows.Forms.TextBox txtFTPUser;
        private System.Windows.Forms.Label lblFTPPassword;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSrvStart;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.GroupBox grpFtpSetting;
        private System.Windows.Forms.GroupBox grpServiceControl;
        private System.Windows.Forms.Button btnSrvStop;
        private System.Windows.Forms.Label lblSrvStatus;
    }
}
