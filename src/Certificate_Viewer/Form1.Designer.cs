namespace Certificate_Viewer
{
    partial class Form1
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        ///  Clean up any resources being used.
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
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.button1 = new System.Windows.Forms.Button();
            this.listView1 = new System.Windows.Forms.ListView();
            this.objName = new System.Windows.Forms.ColumnHeader();
            this.sha1 = new System.Windows.Forms.ColumnHeader();
            this.Domain = new System.Windows.Forms.ColumnHeader();
            this.notBefore = new System.Windows.Forms.ColumnHeader();
            this.notAfter = new System.Windows.Forms.ColumnHeader();
            this.cmbCertificates = new System.Windows.Forms.ComboBox();
            this.lblError = new System.Windows.Forms.Label();
            this.lblHttps = new System.Windows.Forms.Label();
            this.portLabel = new System.Windows.Forms.Label();
            this.btnexport = new System.Windows.Forms.Button();
            this.txtIP = new System.Windows.Forms.TextBox();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.chkBasicAuth = new System.Windows.Forms.CheckBox();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(268, 12);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 20);
            this.button1.TabIndex = 4;
            this.button1.Text = "View";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // listView1
            // 
            this.listView1.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.listView1.AllowColumnReorder = true;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.objName,
            this.sha1,
            this.Domain,
            this.notBefore,
            this.notAfter});
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.HideSelection = false;
            this.listView1.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.listView1.Location = new System.Drawing.Point(12, 75);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.ShowGroups = false;
            this.listView1.Size = new System.Drawing.Size(911, 531);
            this.listView1.TabIndex = 10;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // objName
            // 
            this.objName.Text = "Object Name";
            this.objName.Width = 120;
            // 
            // sha1
            // 
            this.sha1.DisplayIndex = 4;
            this.sha1.Text = "Fingerprint";
            this.sha1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.sha1.Width = 250;
            // 
            // Domain
            // 
            this.Domain.DisplayIndex = 1;
            this.Domain.Text = "Domain";
            this.Domain.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.Domain.Width = 120;
            // 
            // notBefore
            // 
            this.notBefore.DisplayIndex = 2;
            this.notBefore.Text = "Not Before";
            this.notBefore.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.notBefore.Width = 120;
            // 
            // notAfter
            // 
            this.notAfter.DisplayIndex = 3;
            this.notAfter.Text = "Not After";
            this.notAfter.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.notAfter.Width = 100;
            // 
            // cmbCertificates
            // 
            this.cmbCertificates.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCertificates.FormattingEnabled = true;
            this.cmbCertificates.Location = new System.Drawing.Point(12, 51);
            this.cmbCertificates.Name = "cmbCertificates";
            this.cmbCertificates.Size = new System.Drawing.Size(661, 21);
            this.cmbCertificates.TabIndex = 3;
            // 
            // lblError
            // 
            this.lblError.AutoSize = true;
            this.lblError.Location = new System.Drawing.Point(349, 15);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(13, 13);
            this.lblError.TabIndex = 4;
            this.lblError.Text = "?";
            // 
            // lblHttps
            // 
            this.lblHttps.AutoSize = true;
            this.lblHttps.Location = new System.Drawing.Point(11, 15);
            this.lblHttps.Name = "lblHttps";
            this.lblHttps.Size = new System.Drawing.Size(43, 13);
            this.lblHttps.TabIndex = 5;
            this.lblHttps.Text = "https://";
            // 
            // portLabel
            // 
            this.portLabel.AutoSize = true;
            this.portLabel.Location = new System.Drawing.Point(177, 15);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new System.Drawing.Size(10, 13);
            this.portLabel.TabIndex = 6;
            this.portLabel.Text = ":";
            // 
            // btnexport
            // 
            this.btnexport.Enabled = false;
            this.btnexport.Location = new System.Drawing.Point(848, 34);
            this.btnexport.Name = "btnexport";
            this.btnexport.Size = new System.Drawing.Size(75, 23);
            this.btnexport.TabIndex = 6;
            this.btnexport.Text = "Export CSV";
            this.btnexport.UseVisualStyleBackColor = true;
            this.btnexport.Click += new System.EventHandler(this.btnexport_Click);
            // 
            // txtIP
            // 
            this.txtIP.BackColor = System.Drawing.SystemColors.Window;
            this.txtIP.Location = new System.Drawing.Point(52, 12);
            this.txtIP.Name = "txtIP";
            this.txtIP.Size = new System.Drawing.Size(126, 20);
            this.txtIP.TabIndex = 1;
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(185, 12);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(80, 20);
            this.txtPort.TabIndex = 2;
            // 
            // chkBasicAuth
            // 
            this.chkBasicAuth.AutoSize = true;
            this.chkBasicAuth.Location = new System.Drawing.Point(679, 53);
            this.chkBasicAuth.Name = "chkBasicAuth";
            this.chkBasicAuth.Size = new System.Drawing.Size(77, 17);
            this.chkBasicAuth.TabIndex = 5;
            this.chkBasicAuth.Text = "Basic Auth";
            this.chkBasicAuth.UseVisualStyleBackColor = true;
            this.chkBasicAuth.CheckedChanged += new System.EventHandler(this.chkBasicAuth_CheckedChanged);
            // 
            // txtUsername
            // 
            this.txtUsername.Enabled = false;
            this.txtUsername.Location = new System.Drawing.Point(12, 51);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(163, 20);
            this.txtUsername.TabIndex = 6;
            this.txtUsername.Visible = false;
            // 
            // txtPassword
            // 
            this.txtPassword.Enabled = false;
            this.txtPassword.Location = new System.Drawing.Point(179, 51);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(163, 20);
            this.txtPassword.TabIndex = 7;
            this.txtPassword.UseSystemPasswordChar = true;
            this.txtPassword.Visible = false;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(931, 618);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.txtUsername);
            this.Controls.Add(this.chkBasicAuth);
            this.Controls.Add(this.txtPort);
            this.Controls.Add(this.txtIP);
            this.Controls.Add(this.btnexport);
            this.Controls.Add(this.portLabel);
            this.Controls.Add(this.lblHttps);
            this.Controls.Add(this.lblError);
            this.Controls.Add(this.cmbCertificates);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.button1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "Certificate Viewer";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader objName;
        private System.Windows.Forms.ColumnHeader sha1;
        private System.Windows.Forms.ColumnHeader notBefore;
        private System.Windows.Forms.ColumnHeader notAfter;
        private System.Windows.Forms.ComboBox cmbCertificates;
        private System.Windows.Forms.Label lblError;
        private System.Windows.Forms.Label lblHttps;
        private System.Windows.Forms.Label portLabel;
        private System.Windows.Forms.ColumnHeader Domain;
        private System.Windows.Forms.Button btnexport;
        private System.Windows.Forms.TextBox txtIP;
        private System.Windows.Forms.TextBox txtPort;
        private System.Windows.Forms.CheckBox chkBasicAuth;
        private System.Windows.Forms.TextBox txtUsername;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
