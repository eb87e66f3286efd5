/*
 * The constructor sets the trial limits before the form is shown, so they hold whichever button is
 * used. Sign in checks both boxes, posts the trimmed name and key to the licence address, and
 * reports the outcome. Sign in and Continue as trial both end in ShowSourceChooser, which moves
 * the program on to the source chooser.
 */
using System;
using System.Threading;
using System.Web;
using System.Windows.Forms;

namespace ObleZo
{
    /// <summary>
    /// The start form: the licence sign-in (user name / e-mail and licence key) or going on as trial,
    /// then the source chooser frmEDBOST. It stays, hidden, the Application.Run form; closing
    /// frmEDBOST or the main window ends the program.
    /// </summary>
    public class frmLogin : Form
    {
        /// <summary>
        /// The single-instance mutex from Program.Main; frmMainEDB.CloseMainGUI releases it.
        /// </summary>
        public static Mutex m_AppMutex;

        public frmLogin(Mutex appMutex)
        {
            m_AppMutex = appMutex;
            InitializeComponent();
            SetTrialLicence();
        }

        /// <summary>
        /// The trial: at most MAX_DEMO_MAIL_CNT items from each folder, for every source and target.
        /// Nothing in this program lifts it.
        /// </summary>
        private static void SetTrialLicence()
        {
            ClsData.b100MailsAllowedEDB = true;
            ClsData.b100MailsAllowedOST = true;
            ClsData.b100MailsAllowedPST = true;
            ClsData.bPSTAllowedFull = false;
            ClsData.bPSTAllowedFullOST = false;
            ClsData.bPSTAllowedFullOutlook = false;
            ClsData.bOffice365AllowedFull = false;
            ClsData.bLiveExchangeAllowedFull = false;
            ClsData.bOSTOffice365AllowedFull = false;
            ClsData.bOSTLiveExchangeAllowedFull = false;
            ClsData.bPSTOffice365AllowedFull = false;
            ClsData.bPSTLiveExchangeAllowedFull = false;
            frmMainEDB.bAllowPSTSave = false;
            frmMainEDB.bOSTAllowPSTSave = false;
            frmMainEDB.bOutlookAllowPSTSave = false;
        }

        private void btnSignIn_Click(object sender, EventArgs e)
        {
            // Input of only whitespace counts as empty, and the method returns before any request
            // is made or ClsData is changed.
            if (txtUserName.Text.Trim() == "" || txtLicenceKey.Text.Trim() == "")
            {
                MessageBox.Show(this, "Enter your user name / e-mail address and your licence key.", "ObleZo");
                return;
            }
            Cursor.Current = Cursors.WaitCursor;
            // Stored before the post, so the name is kept even when the server cannot be reached.
            ClsData.sUserName = txtUserName.Text.Trim();
            // The licence server is named by the setting OBLEZO_LICENCE_URL (default: this machine).
            Uri uriLicence = new Uri(Environment.GetEnvironmentVariable("OBLEZO_LICENCE_URL") ?? "http://127.0.0.1:8089/licence");
            string sResponse;
            bool bAnswered = new Http().ExecutePost(uriLicence.Authority, uriLicence.PathAndQuery,
                "user=" + HttpUtility.UrlEncode(ClsData.sUserName) + "&key=" + HttpUtility.UrlEncode(txtLicenceKey.Text.Trim()),
                false, "POST", uriLicence.Scheme + "://", true, out sResponse);
            // ExecutePost returns only with its result, so the wait cursor spans the whole
            // request.
            Cursor.Current = Cursors.Default;
            // The real server's grant format is not known here, so no answer counts as a grant: the
            // program stays trial whatever the server says (SetTrialLicence).
            MessageBox.Show(this, (bAnswered ? "The licence could not be verified." : "Unable to reach the licence server.") + "\n\nObleZo continues as trial version: up to " + ClsData.MAX_DEMO_MAIL_CNT + " mails are exported from each folder.", "ObleZo");
            // Reached after either message, so a failed sign-in still goes on to the chooser.
            ShowSourceChooser();
        }

        private void btnTrial_Click(object sender, EventArgs e)
        {
            ShowSourceChooser();
        }

        private void ShowSourceChooser()
        {
            // frmEDBOST is shown modeless, and the program's flow goes on in that window from
            // here.
            new frmEDBOST().Show();
            this.Hide();
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblUserName = new System.Windows.Forms.Label();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.lblLicenceKey = new System.Windows.Forms.Label();
            this.txtLicenceKey = new System.Windows.Forms.TextBox();
            this.btnSignIn = new System.Windows.Forms.Button();
            this.btnTrial = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblTitle.ForeColor = System.Drawing.Color.Indigo;
            this.lblTitle.Location = new System.Drawing.Point(22, 18);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Text = "Sign in with your ObleZo licence";
            // 
            // lblUserName
            // 
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new System.Drawing.Point(22, 58);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Text = "User name / e-mail";
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new System.Drawing.Point(160, 55);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(250, 22);
            this.txtUserName.TabIndex = 0;
            // 
            // lblLicenceKey
            // 
            this.lblLicenceKey.AutoSize = true;
            this.lblLicenceKey.Location = new System.Drawing.Point(22, 90);
            this.lblLicenceKey.Name = "lblLicenceKey";
            this.lblLicenceKey.Text = "Licence key";
            // 
            // txtLicenceKey
            // 
            this.txtLicenceKey.Location = new System.Drawing.Point(160, 87);
            this.txtLicenceKey.Name = "txtLicenceKey";
            this.txtLicenceKey.Size = new System.Drawing.Size(250, 22);
            this.txtLicenceKey.TabIndex = 1;
            // 
            // btnSignIn
            // 
            this.btnSignIn.BackColor = System.Drawing.Color.Azure;
            this.btnSignIn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSignIn.ForeColor = System.Drawing.Color.Navy;
            this.btnSignIn.Location = new System.Drawing.Point(160, 128);
            this.btnSignIn.Name = "btnSignIn";
            this.btnSignIn.Size = new System.Drawing.Size(100, 30);
            this.btnSignIn.TabIndex = 2;
            this.btnSignIn.Text = "Sign in";
            this.btnSignIn.UseVisualStyleBackColor = false;
            this.btnSignIn.Click += new System.EventHandler(this.btnSignIn_Click);
            // 
            // btnTrial
            // 
            this.btnTrial.BackColor = System.Drawing.Color.Azure;
            this.btnTrial.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnTrial.ForeColor = System.Drawing.Color.Navy;
            this.btnTrial.Location = new System.Drawing.Point(270, 128);
            this.btnTrial.Name = "btnTrial";
            this.btnTrial.Size = new System.Drawing.Size(140, 30);
            this.btnTrial.TabIndex = 3;
            this.btnTrial.Text = "Continue as trial";
            this.btnTrial.UseVisualStyleBackColor = false;
            this.btnTrial.Click += new System.EventHandler(this.btnTrial_Click);
            // 
            // frmLogin
            // 
            this.AcceptButton = this.btnSignIn;
            this.BackColor = System.Drawing.Color.AliceBlue;
            this.ClientSize = new System.Drawing.Size(432, 176);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblUserName);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.lblLicenceKey);
            this.Controls.Add(this.txtLicenceKey);
            this.Controls.Add(this.btnSignIn);
            this.Controls.Add(this.btnTrial);
            this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "frmLogin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ObleZo - Sign in";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.Label lblLicenceKey;
        private System.Windows.Forms.TextBox txtLicenceKey;
        private System.Windows.Forms.Button btnSignIn;
        private System.Windows.Forms.Button btnTrial;

        #endregion
    }
}
