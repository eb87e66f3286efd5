/*
 * Gathers a reporter's name, reply e-mail and free-text account in a fixed dialog and mails them
 * on Send. Send will not go on until all three fields hold non-blank text, and it closes the
 * dialog once the report call returns. Cancel closes without sending; it is also the form's
 * CancelButton, so Esc does the same.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ObleZo
{
    /// <summary>
    /// The error report: who reports, the reply e-mail and what happened, mailed with the system
    /// information to the support address (Util.SendReport, as ClsDatabase does) from the reply e-mail.
    /// </summary>
    public class ErrorReport : Form
    {
        public ErrorReport()
        {
            InitializeComponent();
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            // Trim makes a field that holds only spaces count as empty.
            if (txtName.Text.Trim() == "" || txtEmail.Text.Trim() == "" || txtDescription.Text.Trim() == "")
            {
                MessageBox.Show(this, "Enter your name, your e-mail address and what happened.", "ObleZo");
                return;
            }
            Cursor.Current = Cursors.WaitCursor;
            // FileInfo.Length throws for a missing file, so a missing database reports its size as
            // "0" instead.
            string sFileSize = File.Exists(ClsData.sEDBPath) ? new FileInfo(ClsData.sEDBPath).Length.ToString() : "0";
            // The first argument joins the trimmed fields as "name : e-mail :".
            string sSystemInfo = Util.RetrieveSystemInformation(txtName.Text.Trim() + " : " + txtEmail.Text.Trim() + " :", sFileSize, "");
            // The description goes in untrimmed, after the system information and a newline, and
            // the subject ends with the trimmed name.
            Util.SendReport("support@mailexport.example", "Error Report : " + txtName.Text.Trim(), sSystemInfo + "\n" + txtDescription.Text, txtEmail.Text.Trim());
            Cursor.Current = Cursors.Default;
            MessageBox.Show(this, "Thank you. Your error report has been sent.", "ObleZo");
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
            this.lblName = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.lblEmail = new System.Windows.Forms.Label();
            this.txtEmail = new System.Windows.Forms.TextBox();
            this.lblDescription = new System.Windows.Forms.Label();
            this.txtDescription = new System.Windows.Forms.TextBox();
            this.btnSend = new System.Windows.Forms.Button();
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
            this.lblTitle.Text = "Report an error";
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(22, 56);
            this.lblName.Name = "lblName";
            this.lblName.Text = "Your name";
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(160, 53);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(270, 22);
            this.txtName.TabIndex = 0;
            // 
            // lblEmail
            // 
            this.lblEmail.AutoSize = true;
            this.lblEmail.Location = new System.Drawing.Point(22, 88);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Text = "Your e-mail address";
            // 
            // txtEmail
            // 
            this.txtEmail.Location = new System.Drawing.Point(160, 85);
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Size = new System.Drawing.Size(270, 22);
            this.txtEmail.TabIndex = 1;
            // 
            // lblDescription
            // 
            this.lblDescription.AutoSize = true;
            this.lblDescription.Location = new System.Drawing.Point(22, 120);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Text = "What happened?";
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new System.Drawing.Point(25, 140);
            this.txtDescription.Multiline = true;
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDescription.Size = new System.Drawing.Size(405, 130);
            this.txtDescription.TabIndex = 2;
            // 
            // btnSend
            // 
            this.btnSend.BackColor = System.Drawing.Color.Azure;
            this.btnSend.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSend.ForeColor = System.Drawing.Color.Navy;
            this.btnSend.Location = new System.Drawing.Point(220, 286);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(100, 30);
            this.btnSend.TabIndex = 3;
            this.btnSend.Text = "Send";
            this.btnSend.UseVisualStyleBackColor = false;
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.Azure;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.ForeColor = System.Drawing.Color.Navy;
            this.btnCancel.Location = new System.Drawing.Point(330, 286);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 30);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // ErrorReport
            // 
            this.BackColor = System.Drawing.Color.AliceBlue;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(452, 332);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblEmail);
            this.Controls.Add(this.txtEmail);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.txtDescription);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.btnCancel);
            this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorReport";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ObleZo - Report Error";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.Label lblEmail;
        private System.Windows.Forms.TextBox txtEmail;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.TextBox txtDescription;
        private System.Windows.Forms.Button btnSend;
        private System.Windows.Forms.Button btnCancel;

        #endregion
    }
}
