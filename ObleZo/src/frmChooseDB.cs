/*
 * A dialog that lets the user pick an Exchange EDB file and an optional STM file, then hands both
 * paths to the caller. The browse buttons fill the text boxes. Continue validates the EDB path,
 * asks for confirmation, copies the paths into Edbpath and StmPath and hides the form; the caller
 * reads them through RecoverEDBPath and RecoverSTMPath. The close icon also hides the form but
 * sets ClsData.FormChooseDBClose, which lets a caller tell a cancel from a continue. The window is
 * borderless, so it paints its own border and handles dragging itself, and closing it outright
 * ends the process.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Threading;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Runtime.InteropServices;

using CloumnSort;
using System.Net.NetworkInformation;
using ObleZo.Properties;

namespace ObleZo
{
    public class frmChooseDB : Form
    {
        #region Forms Colors, Open and Close Events

        // For Mouse Move
        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        private static extern IntPtr FindWindowByCaption(IntPtr ZeroOnly, string lpWindowName);

        private const uint WM_CLOSE = 0x0010;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;

        private const int WS_MINIMIZEBOX = 0x00020000;
        private const int CS_DBLCLKS = 0x8;

       /// <summary>
       /// Set only when Continue is confirmed, so they stay empty if the user never confirms.
       /// </summary>
       public String Edbpath = "";
       public String StmPath = "";

       public frmMainEDB objFrmMain;
       bool OPER_START;
       bool THREAD_RECOVERY_START;
       Thread thDummy;

       public frmChooseDB()
        {
            // Reset on construction so that a close flag left over from an earlier dialog does not
            // read as a cancel.
            ClsData.FormChooseDBClose = false;
            InitializeComponent();
            
        }

        public String RecoverEDBPath()
        {
            return Edbpath;
        }
        public String RecoverSTMPath()
        {
            return StmPath;
        }
        /// <summary>
        /// Adds the minimize-box window style, which the designer settings leave off, so the
        /// borderless window can be minimized from the taskbar. Also adds the double-click class
        /// style so the window receives double-click messages.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams CP = base.CreateParams;

                CP.Style = CP.Style | WS_MINIMIZEBOX;

                CP.ClassStyle = CP.ClassStyle | CS_DBLCLKS;
                return CP;
            }
        }

        #endregion

       #region Search and Export Options

        private void btnRecoverEDB_Click(object sender, EventArgs e)
        {
            try
            {
                // Blocks re-entry while the handler runs, for example a second click processed
                // during Application.DoEvents below.
                if (OPER_START)
                    return;

                OPER_START = true;
                lblRecoveryPrgs.Visible = false;

                // The checks run in order and stop at the first failure. On an empty or missing
                // path, or a No answer, the form stays open and the stored paths are unchanged.
                if (txtEDBPath.Text.Trim() == "")
                {
                    MessageBox.Show(this, "Select Exchange Server database (EDB) file that you wish to recover", "ObleZo");
                    txtEDBPath.Focus();
                }
                else if (!File.Exists(txtEDBPath.Text.Trim()))
                {
                    MessageBox.Show(this, "Invalid file path. Ensure that the Exchange Server database (EDB) file path is valid", "ObleZo");
                    txtEDBPath.Focus();
                }
                else if (MessageBox.Show(this, "WARNING: We recommend you to take the copy of EDB file before you proceed with the recovery as the recovery operation may alter the EDB / STM file content during recovery operation. \n\nWould you like to proceed with the recovery operation?\n", "ObleZo", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {                    
                    
                    Edbpath = txtEDBPath.Text.Trim();
                    // The STM path is optional and is taken as typed, without trimming, so it may
                    // be empty.
                    StmPath = txtSTMPath.Text;
                    this.Hide();
                    // Processes pending messages so the hide takes effect before the handler
                    // returns.
                    Application.DoEvents();
                }
                

                OPER_START = false;
            }
            catch { }
        }
        delegate void dummyProgress();

        #endregion

        private void btn_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog OpenEDBFile = new OpenFileDialog();
                OpenEDBFile.Title = "Select EDB file path";
                if (OpenEDBFile.ShowDialog() == DialogResult.OK)
                {
                    // Only a .edb name, matched without regard to case, is accepted; any other
                    // selection is ignored without a message.
                    if (OpenEDBFile.FileName.ToLower().EndsWith(".edb"))
                    {
                        txtEDBPath.Text = OpenEDBFile.FileName.ToString();
                        string sStmAppend = txtEDBPath.Text;
                        // Looks for an STM file with the same name beside the EDB file:
                        // C:\data\priv1.edb gives C:\data\priv1.stm. The STM box is filled only if
                        // that file exists; otherwise the previous entry is kept.
                        sStmAppend = Path.ChangeExtension(sStmAppend, ".stm");
                        FileInfo objFileInfo = new FileInfo(sStmAppend);
                        try
                        {
                            if (objFileInfo.Exists)
                                txtSTMPath.Text = sStmAppend;
                        }
                        catch { }
                    }
                }
            }
            catch
            { }
        }
     
        private void button3_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog OpenEDBFile = new OpenFileDialog();
                OpenEDBFile.Title = "Select STM file path";
                if (OpenEDBFile.ShowDialog() == DialogResult.OK)
                {
                    // Same rule as the EDB browser: only a .stm name is accepted.
                    if (OpenEDBFile.FileName.ToLower().EndsWith(".stm"))
                    {
                        txtSTMPath.Text = OpenEDBFile.FileName.ToString();
                        FileInfo objFileInfo = new FileInfo(OpenEDBFile.FileName.ToString());
                    }
                }
            }
            catch
            { }
        }

        private void frmChooseDB_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing the form, rather than hiding it, ends the whole process with exit code 0.
            Environment.Exit(0);
        }
        private void frmChooseDB_Paint(object sender, PaintEventArgs e)
        {
            Rectangle clientRec = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height);
            SolidBrush backBrush;
            // Skips the background fill when the client area is empty, as when the form is
            // minimized.
            if (clientRec.Width > 0 && clientRec.Height > 0)
            {
                backBrush = new SolidBrush(System.Drawing.Color.AliceBlue);
                e.Graphics.FillRectangle(backBrush, clientRec);
                backBrush.Dispose();
            }

            // The borders are sized from the window. Each is one pixel wide except the bottom
            // strip, which starts on the last row.
            Rectangle fileBottom = new Rectangle(0, this.Height - 1, this.Width, 4);
            Rectangle fileLeft = new Rectangle(0, 0, 1, this.Height);
            Rectangle fileRight = new Rectangle(this.Width - 1, 0, 1, this.Height);
            Rectangle filePanelTop = new Rectangle(0, 0, this.Width, 1);

            SolidBrush fileBordercrl = new SolidBrush(System.Drawing.Color.Black);
            
            e.Graphics.FillRectangle(fileBordercrl, fileBottom);
            e.Graphics.FillRectangle(fileBordercrl, fileLeft);
            e.Graphics.FillRectangle(fileBordercrl, filePanelTop);
            e.Graphics.FillRectangle(fileBordercrl, fileRight);
            fileBordercrl.Dispose();
        }
        private void pic_Close_Click(object sender, EventArgs e)
        {
            // Hides instead of closing, because FormClosed would end the process. The flag tells
            // the caller that the user cancelled.
            ClsData.FormChooseDBClose = true;
            this.Hide();
        }

        private void frmChooseDB_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Left)
                {
                    // Releasing the mouse capture and sending a caption hit as a non-client button
                    // press makes Windows start a normal title-bar drag. This lets the borderless
                    // window be moved.
                    ReleaseCapture();
                    SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
                }
            }
            catch
            {

            }
        }
        private void frmChooseDB_Load(object sender, EventArgs e)
        {
            // Turns label2 into a 2-pixel sunken separator line.
            label2.AutoSize = false;
            label2.Height = 2;
            label2.Text = "";
            label2.BorderStyle = BorderStyle.Fixed3D;
        }
        private void frmChooseDB_Shown(object sender, EventArgs e)
        {
            // Brings the dialog to the foreground when it first appears.
            this.Activate();
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and attaches the Click, Paint, MouseDown, Load, Shown and FormClosed
        /// handlers above. The close icon is a picture box in a panel anchored to the top right.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmChooseDB));
            this.btnRecoverEDB = new System.Windows.Forms.Button();
            this.txtEDBPath = new System.Windows.Forms.TextBox();
            this.lblSelEDB = new System.Windows.Forms.Label();
            this.toolTips = new System.Windows.Forms.ToolTip(this.components);
            this.btn = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.txtSTMPath = new System.Windows.Forms.TextBox();
            this.lblSelSTM = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lblRecoveryPrgs = new System.Windows.Forms.Label();
            this.lblTitle = new System.Windows.Forms.Label();
            this.pnl_TopRight = new System.Windows.Forms.Panel();
            this.pic_Close = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.pnl_TopRight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pic_Close)).BeginInit();
            this.SuspendLayout();
            // 
            // btnRecoverEDB
            // 
            this.btnRecoverEDB.BackColor = System.Drawing.Color.Azure;
            this.btnRecoverEDB.FlatAppearance.BorderColor = System.Drawing.Color.DarkGray;
            this.btnRecoverEDB.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRecoverEDB.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnRecoverEDB.ForeColor = System.Drawing.Color.Navy;
            this.btnRecoverEDB.Location = new System.Drawing.Point(112, 232);
            this.btnRecoverEDB.Name = "btnRecoverEDB";
            this.btnRecoverEDB.Size = new System.Drawing.Size(206, 42);
            this.btnRecoverEDB.TabIndex = 0;
            this.btnRecoverEDB.Text = "Continue";
            this.btnRecoverEDB.UseVisualStyleBackColor = false;
            this.btnRecoverEDB.Click += new System.EventHandler(this.btnRecoverEDB_Click);
            // 
            // txtEDBPath
            // 
            this.txtEDBPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtEDBPath.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.txtEDBPath.Location = new System.Drawing.Point(10, 115);
            this.txtEDBPath.Name = "txtEDBPath";
            this.txtEDBPath.Size = new System.Drawing.Size(303, 22);
            this.txtEDBPath.TabIndex = 1;
            this.toolTips.SetToolTip(this.txtEDBPath, "Select the EDB file");
            // 
            // lblSelEDB
            // 
            this.lblSelEDB.AutoSize = true;
            this.lblSelEDB.BackColor = System.Drawing.Color.AliceBlue;
            this.lblSelEDB.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblSelEDB.ForeColor = System.Drawing.Color.Black;
            this.lblSelEDB.Location = new System.Drawing.Point(7, 94);
            this.lblSelEDB.Name = "lblSelEDB";
            this.lblSelEDB.Size = new System.Drawing.Size(249, 15);
            this.lblSelEDB.TabIndex = 2;
            this.lblSelEDB.Text = "Select the EDB file that you wish to recover";
            // 
            // btn
            // 
            this.btn.BackColor = System.Drawing.Color.Azure;
            this.btn.FlatAppearance.BorderColor = System.Drawing.Color.DarkGray;
            this.btn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn.ForeColor = System.Drawing.Color.Navy;
            this.btn.Location = new System.Drawing.Point(319, 112);
            this.btn.Name = "btn";
            this.btn.Size = new System.Drawing.Size(113, 27);
            this.btn.TabIndex = 3;
            this.btn.Text = "Browse for EDB";
            this.toolTips.SetToolTip(this.btn, "Browse for EDB");
            this.btn.UseVisualStyleBackColor = false;
            this.btn.Click += new System.EventHandler(this.btn_Click);
            // 
            // button3
            // 
            this.button3.BackColor = System.Drawing.Color.Azure;
            this.button3.FlatAppearance.BorderColor = System.Drawing.Color.DarkGray;
            this.button3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button3.ForeColor = System.Drawing.Color.Navy;
            this.button3.Location = new System.Drawing.Point(319, 187);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(113, 27);
            this.button3.TabIndex = 6;
            this.button3.Text = "Browse for STM";
            this.toolTips.SetToolTip(this.button3, "Browse for STM");
            this.button3.UseVisualStyleBackColor = false;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // txtSTMPath
            // 
            this.txtSTMPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtSTMPath.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.txtSTMPath.Location = new System.Drawing.Point(10, 192);
            this.txtSTMPath.Name = "txtSTMPath";
            this.txtSTMPath.Size = new System.Drawing.Size(303, 22);
            this.txtSTMPath.TabIndex = 4;
            this.toolTips.SetToolTip(this.txtSTMPath, "Select the EDB file");
            // 
            // lblSelSTM
            // 
            this.lblSelSTM.BackColor = System.Drawing.Color.AliceBlue;
            this.lblSelSTM.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblSelSTM.ForeColor = System.Drawing.SystemColors.GrayText;
            this.lblSelSTM.Location = new System.Drawing.Point(7, 157);
            this.lblSelSTM.Name = "lblSelSTM";
            this.lblSelSTM.Size = new System.Drawing.Size(306, 31);
            this.lblSelSTM.TabIndex = 5;
            this.lblSelSTM.Text = "Select the STM file (this is required for the Exchange Server 2003 and below versions)";
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.AliceBlue;
            this.label1.ForeColor = System.Drawing.SystemColors.GrayText;
            this.label1.Location = new System.Drawing.Point(25, 291);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(390, 21);
            this.label1.TabIndex = 8;
            this.label1.Text = "WARNING: We recommend you to take the copy of EDB file separately.";
            // 
            // lblRecoveryPrgs
            // 
            this.lblRecoveryPrgs.AutoSize = true;
            this.lblRecoveryPrgs.ForeColor = System.Drawing.Color.Red;
            this.lblRecoveryPrgs.Location = new System.Drawing.Point(95, 338);
            this.lblRecoveryPrgs.Name = "lblRecoveryPrgs";
            this.lblRecoveryPrgs.Size = new System.Drawing.Size(384, 15);
            this.lblRecoveryPrgs.TabIndex = 9;
            this.lblRecoveryPrgs.Text = "Recovery operation is underway. It may take some time, please wait...";
            this.lblRecoveryPrgs.Visible = false;
            // 
            // lblTitle
            // 
            this.lblTitle.BackColor = System.Drawing.Color.AliceBlue;
            this.lblTitle.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblTitle.ForeColor = System.Drawing.Color.Indigo;
            this.lblTitle.Location = new System.Drawing.Point(44, 13);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(351, 39);
            this.lblTitle.TabIndex = 10;
            this.lblTitle.Text = "Select The EDB File For Edb To PST, Edb to Office 365, Edb To Live Exchange Server Migration";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pnl_TopRight
            // 
            this.pnl_TopRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pnl_TopRight.AutoSize = true;
            this.pnl_TopRight.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnl_TopRight.BackColor = System.Drawing.Color.Transparent;
            this.pnl_TopRight.Controls.Add(this.pic_Close);
            this.pnl_TopRight.Location = new System.Drawing.Point(364, 9);
            this.pnl_TopRight.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.pnl_TopRight.Name = "pnl_TopRight";
            this.pnl_TopRight.Size = new System.Drawing.Size(65, 16);
            this.pnl_TopRight.TabIndex = 41;
            // 
            // pic_Close
            // 
            this.pic_Close.Image = global::ObleZo.Properties.Resources.pic_Close_nor;
            this.pic_Close.Location = new System.Drawing.Point(54, 4);
            this.pic_Close.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.pic_Close.Name = "pic_Close";
            this.pic_Close.Size = new System.Drawing.Size(9, 9);
            this.pic_Close.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pic_Close.TabIndex = 2;
            this.pic_Close.TabStop = false;
            this.pic_Close.Click += new System.EventHandler(this.pic_Close_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(26, 71);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(371, 13);
            this.label2.TabIndex = 42;
            this.label2.Text = "Line";
            // 
            // frmChooseDB
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.AliceBlue;
            this.ClientSize = new System.Drawing.Size(440, 334);
            this.ControlBox = false;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblRecoveryPrgs);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.lblSelSTM);
            this.Controls.Add(this.txtSTMPath);
            this.Controls.Add(this.btn);
            this.Controls.Add(this.lblSelEDB);
            this.Controls.Add(this.txtEDBPath);
            this.Controls.Add(this.btnRecoverEDB);
            this.Controls.Add(this.pnl_TopRight);
            this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmChooseDB";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ObleZo";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmChooseDB_FormClosed);
            this.Load += new System.EventHandler(this.frmChooseDB_Load);
            this.Shown += new System.EventHandler(this.frmChooseDB_Shown);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmChooseDB_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmChooseDB_MouseDown);
            this.pnl_TopRight.ResumeLayout(false);
            this.pnl_TopRight.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pic_Close)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnRecoverEDB;
        private System.Windows.Forms.TextBox txtEDBPath;
        private System.Windows.Forms.ToolTip toolTips;
        private System.Windows.Forms.Label lblSelEDB;
        private System.Windows.Forms.Button btn;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Label lblSelSTM;
        private System.Windows.Forms.TextBox txtSTMPath;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblRecoveryPrgs;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Panel pnl_TopRight;
        private System.Windows.Forms.PictureBox pic_Close;
        private System.Windows.Forms.Label label2;

        #endregion

    }
}
