/*
 * The constructor clears ClsData.OFFICE365_LIVEEXCHANGE. Continue writes the code of the checked
 * radio button there and closes the window. Cancel, or Esc through CancelButton, only closes it.
 * The caller reads the shared value after the window has gone.
 */
using System;
using System.Windows.Forms;

namespace ObleZo
{
    /// <summary>
    /// The choice of export target: PST, Office 365 or live Exchange, left in
    /// ClsData.OFFICE365_LIVEEXCHANGE as "PST", "365" or "LIVE". Closing the window without Continue
    /// leaves it empty, and the caller then ends the export.
    /// </summary>
    public class frmExportType : Form
    {
        public frmExportType()
        {
            InitializeComponent();
            // Cleared before the window shows, so a choice left by an earlier export cannot pass
            // for this one.
            ClsData.OFFICE365_LIVEEXCHANGE = "";
        }

        private void btnContinue_Click(object sender, EventArgs e)
        {
            // radPST starts checked, so one button is always checked and the final else stands for
            // radLive.
            if (radPST.Checked)
                ClsData.OFFICE365_LIVEEXCHANGE = "PST";
            else if (rad365.Checked)
                ClsData.OFFICE365_LIVEEXCHANGE = "365";
            else
                ClsData.OFFICE365_LIVEEXCHANGE = "LIVE";
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.radPST = new System.Windows.Forms.RadioButton();
            this.rad365 = new System.Windows.Forms.RadioButton();
            this.radLive = new System.Windows.Forms.RadioButton();
            this.btnContinue = new System.Windows.Forms.Button();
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
            this.lblTitle.Text = "Select where you wish to export the mailboxes";
            // 
            // radPST
            // 
            this.radPST.AutoSize = true;
            this.radPST.Checked = true;
            this.radPST.Location = new System.Drawing.Point(28, 54);
            this.radPST.Name = "radPST";
            this.radPST.TabIndex = 0;
            this.radPST.TabStop = true;
            this.radPST.Text = "Export to Outlook PST file";
            // 
            // rad365
            // 
            this.rad365.AutoSize = true;
            this.rad365.Location = new System.Drawing.Point(28, 82);
            this.rad365.Name = "rad365";
            this.rad365.TabIndex = 1;
            this.rad365.Text = "Export to Office 365";
            // 
            // radLive
            // 
            this.radLive.AutoSize = true;
            this.radLive.Location = new System.Drawing.Point(28, 110);
            this.radLive.Name = "radLive";
            this.radLive.TabIndex = 2;
            this.radLive.Text = "Export to Live Exchange Server";
            // 
            // btnContinue
            // 
            this.btnContinue.BackColor = System.Drawing.Color.Azure;
            this.btnContinue.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnContinue.ForeColor = System.Drawing.Color.Navy;
            this.btnContinue.Location = new System.Drawing.Point(168, 150);
            this.btnContinue.Name = "btnContinue";
            this.btnContinue.Size = new System.Drawing.Size(100, 30);
            this.btnContinue.TabIndex = 3;
            this.btnContinue.Text = "Continue";
            this.btnContinue.UseVisualStyleBackColor = false;
            this.btnContinue.Click += new System.EventHandler(this.btnContinue_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.Azure;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.ForeColor = System.Drawing.Color.Navy;
            this.btnCancel.Location = new System.Drawing.Point(278, 150);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 30);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // frmExportType
            // 
            this.AcceptButton = this.btnContinue;
            this.BackColor = System.Drawing.Color.AliceBlue;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(400, 196);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.radPST);
            this.Controls.Add(this.rad365);
            this.Controls.Add(this.radLive);
            this.Controls.Add(this.btnContinue);
            this.Controls.Add(this.btnCancel);
            this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmExportType";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ObleZo - Export Type";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.RadioButton radPST;
        private System.Windows.Forms.RadioButton rad365;
        private System.Windows.Forms.RadioButton radLive;
        private System.Windows.Forms.Button btnContinue;
        private System.Windows.Forms.Button btnCancel;

        #endregion
    }
}
