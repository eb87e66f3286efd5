/*
 * Fills shared ClsData state from the dialog's inputs, connects, lists mailboxes and writes the
 * login files, then closes. The constructor reads the target from ClsData.OFFICE365_LIVEEXCHANGE
 * to pick the title and which fields apply, and btnConnect_Click reads it again. The bConnected
 * flag carries the outcome from the click handler to FormClosing, which runs on every close path.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ObleZo
{
    /// <summary>
    /// Sign-in to the Office 365 or live Exchange target (ClsData.OFFICE365_LIVEEXCHANGE "365" or
    /// "LIVE"). Connect connects, lists the target mailboxes into ClsData.LST_365_EXCH_MAILBOX and
    /// saves the login .dat files ObleZoPST.exe reads (ClsData.ExchangeConnect there). A failed
    /// connect shows its error and stays open; Cancel or closing clears OFFICE365_LIVEEXCHANGE, which
    /// ends the export.
    /// </summary>
    public class frmExchangeLogin : Form
    {
        /// <summary>
        /// Set only after a full connect, listing and file write, so FormClosing can tell a
        /// successful close from Cancel, Esc or the window's close box.
        /// </summary>
        private bool bConnected = false;

        public frmExchangeLogin()
        {
            InitializeComponent();
            bool bOffice365 = (ClsData.OFFICE365_LIVEEXCHANGE == "365");
            lblTitle.Text = bOffice365 ? "Connect to Office 365" : "Connect to Live Exchange Server";
            // Index 4 is "Exchange2013", the last of the five designer items, so a live Exchange
            // sign-in starts on the newest listed version.
            cmbExchVersion.SelectedIndex = 4;
            // Office 365 ignores the version and domain (they are saved as empty strings), so both
            // inputs are disabled for it.
            cmbExchVersion.Enabled = !bOffice365;
            txtDomain.Enabled = !bOffice365;
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            bool bOffice365 = (ClsData.OFFICE365_LIVEEXCHANGE == "365");
            // The password is checked untrimmed, so spaces count as a password. The domain is
            // required only for live Exchange.
            if (txtUserName.Text.Trim() == "" || txtPassword.Text == "" || (!bOffice365 && txtDomain.Text.Trim() == ""))
            {
                MessageBox.Show(this, bOffice365 ? "Enter the user name and the password." : "Enter the user name, the password and the Exchange Server domain name.", "ObleZo");
                return;
            }
            Cursor.Current = Cursors.WaitCursor;
            ClsData.OFFICE365_USER_NAME = txtUserName.Text.Trim();
            ClsData.OFFICE365_DOMAIN_PSD = txtPassword.Text;
            ClsData.OFFICE365_EXCH_VER = bOffice365 ? "" : cmbExchVersion.Text;
            ClsData.OFFICE365_EXCH_DOMAIN = bOffice365 ? "" : Util.VerifyDomainName(txtDomain.Text.Trim());
            // The default radio is PowerShell, so "1" is written unless EWS was picked.
            ClsData.OFFICE365_LISTING_METHOD = radListEWS.Checked ? "2" : "1";

            string sError = "";
            List<string> lstMailboxes = new List<string>();
            // Errors come back through sError rather than exceptions. The service and group
            // mailbox handles are stored straight into ClsData for later use.
            Office365.ConnectExchangeServer(ClsData.OFFICE365_USER_NAME, ClsData.OFFICE365_DOMAIN_PSD, ClsData.OFFICE365_USER_NAME, ref ClsData.OFFICE365_SERVICE, ref ClsData.OFFICE365_GPMAILBOX, ref sError, ClsData.OFFICE365_EXCH_DOMAIN);
            // The listing runs only if the connect left sError empty. Listing errors reuse the
            // same variable, so one check below covers both steps.
            if (string.IsNullOrEmpty(sError))
            {
                if (ClsData.OFFICE365_LISTING_METHOD == "2")
                    lstMailboxes = Office365.ListMailboxes(ref ClsData.OFFICE365_SERVICE, ref sError);
                else
                    lstMailboxes = Office365.ListMailboxesNew(ref sError, bOffice365, ClsData.OFFICE365_EXCH_DOMAIN);
            }
            Cursor.Current = Cursors.Default;
            if (!string.IsNullOrEmpty(sError))
            {
                MessageBox.Show(this, "Unable to connect. Reason: " + sError, "ObleZo");
                return;
            }
            // The shared list is replaced only on success, so a failed attempt leaves any earlier
            // list unchanged.
            ClsData.LST_365_EXCH_MAILBOX = lstMailboxes;

            // ObleZoPST.exe reads these from the folder above the app-data folder: the password and
            // the profile (Office 365: the user; live Exchange: user##@@##version##@@##domain), and
            // the listing method ("2": EWS name resolution, else remote PowerShell).
            string sFilePath = Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", ""));
            if (bOffice365)
                Util.WriteLoginData(sFilePath, "Office365.dat", ClsData.OFFICE365_DOMAIN_PSD, ClsData.OFFICE365_USER_NAME);
            else
                Util.WriteLoginData(sFilePath, "LiveExch.dat", ClsData.OFFICE365_DOMAIN_PSD, ClsData.OFFICE365_USER_NAME + "##@@##" + ClsData.OFFICE365_EXCH_VER + "##@@##" + ClsData.OFFICE365_EXCH_DOMAIN);
            Util.WriteTxtFile(sFilePath + "ListMethod.dat", ClsData.OFFICE365_LISTING_METHOD);
            // This must be set before Close. Otherwise FormClosing would clear the target that was
            // just connected.
            bConnected = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Cancel, Esc (CancelButton) and the close box all end here without bConnected. Clearing
        /// the target signals the export not to proceed.
        /// </summary>
        private void frmExchangeLogin_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!bConnected)
                ClsData.OFFICE365_LIVEEXCHANGE = "";
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblUserName = new System.Windows.Forms.Label();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblExchVersion = new System.Windows.Forms.Label();
            this.cmbExchVersion = new System.Windows.Forms.ComboBox();
            this.lblDomain = new System.Windows.Forms.Label();
            this.txtDomain = new System.Windows.Forms.TextBox();
            this.radListPowerShell = new System.Windows.Forms.RadioButton();
            this.radListEWS = new System.Windows.Forms.RadioButton();
            this.btnConnect = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblTitle.ForeColor = System.Drawing.Color.Indigo;
            this.lblTitle.Location = new System.Drawing.Point(22, 18);
            this.lblTitle.Name = "lblTitle";
            // 
            // lblUserName
            // 
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new System.Drawing.Point(22, 58);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Text = "User name (e-mail address)";
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new System.Drawing.Point(200, 55);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(230, 22);
            this.txtUserName.TabIndex = 0;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(22, 90);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Text = "Password";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(200, 87);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(230, 22);
            this.txtPassword.TabIndex = 1;
            // 
            // lblExchVersion
            // 
            this.lblExchVersion.AutoSize = true;
            this.lblExchVersion.Location = new System.Drawing.Point(22, 122);
            this.lblExchVersion.Name = "lblExchVersion";
            this.lblExchVersion.Text = "Exchange Server version";
            // 
            // cmbExchVersion
            // 
            this.cmbExchVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbExchVersion.Items.AddRange(new object[] { "Exchange2007_SP1", "Exchange2010", "Exchange2010_SP1", "Exchange2010_SP2", "Exchange2013" });
            this.cmbExchVersion.Location = new System.Drawing.Point(200, 119);
            this.cmbExchVersion.Name = "cmbExchVersion";
            this.cmbExchVersion.Size = new System.Drawing.Size(230, 22);
            this.cmbExchVersion.TabIndex = 2;
            // 
            // lblDomain
            // 
            this.lblDomain.AutoSize = true;
            this.lblDomain.Location = new System.Drawing.Point(22, 154);
            this.lblDomain.Name = "lblDomain";
            this.lblDomain.Text = "Exchange Server domain";
            // 
            // txtDomain
            // 
            this.txtDomain.Location = new System.Drawing.Point(200, 151);
            this.txtDomain.Name = "txtDomain";
            this.txtDomain.Size = new System.Drawing.Size(230, 22);
            this.txtDomain.TabIndex = 3;
            // 
            // radListPowerShell
            // 
            this.radListPowerShell.AutoSize = true;
            this.radListPowerShell.Checked = true;
            this.radListPowerShell.Location = new System.Drawing.Point(25, 188);
            this.radListPowerShell.Name = "radListPowerShell";
            this.radListPowerShell.TabIndex = 4;
            this.radListPowerShell.TabStop = true;
            this.radListPowerShell.Text = "List the mailboxes through remote PowerShell";
            // 
            // radListEWS
            // 
            this.radListEWS.AutoSize = true;
            this.radListEWS.Location = new System.Drawing.Point(25, 212);
            this.radListEWS.Name = "radListEWS";
            this.radListEWS.TabIndex = 5;
            this.radListEWS.Text = "List the mailboxes through Exchange Web Services";
            // 
            // btnConnect
            // 
            this.btnConnect.BackColor = System.Drawing.Color.Azure;
            this.btnConnect.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnConnect.ForeColor = System.Drawing.Color.Navy;
            this.btnConnect.Location = new System.Drawing.Point(220, 250);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(100, 30);
            this.btnConnect.TabIndex = 6;
            this.btnConnect.Text = "Connect";
            this.btnConnect.UseVisualStyleBackColor = false;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.Azure;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.ForeColor = System.Drawing.Color.Navy;
            this.btnCancel.Location = new System.Drawing.Point(330, 250);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 30);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // frmExchangeLogin
            // 
            this.AcceptButton = this.btnConnect;
            this.BackColor = System.Drawing.Color.AliceBlue;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(452, 296);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblUserName);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblExchVersion);
            this.Controls.Add(this.cmbExchVersion);
            this.Controls.Add(this.lblDomain);
            this.Controls.Add(this.txtDomain);
            this.Controls.Add(this.radListPowerShell);
            this.Controls.Add(this.radListEWS);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.btnCancel);
            this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmExchangeLogin";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ObleZo - Exchange Login";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmExchangeLogin_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label lblExchVersion;
        private System.Windows.Forms.ComboBox cmbExchVersion;
        private System.Windows.Forms.Label lblDomain;
        private System.Windows.Forms.TextBox txtDomain;
        private System.Windows.Forms.RadioButton radListPowerShell;
        private System.Windows.Forms.RadioButton radListEWS;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.Button btnCancel;

        #endregion
    }
}
