/*
 * Lets the user pick one of three export sources (EDB, OST or PST) with check boxes that act as a
 * single choice, and records that choice in ClsData.APPLICATION_TYPE. For OST and PST, it collects
 * a file path through a text box that shows grey placeholder text when empty, or through a browse
 * dialog. On Continue it checks the choice and the path, copies the path into ClsData, and builds
 * frmMainEDB. Whether that form is shown, this one hidden, or the process ended depends on ClsData
 * flags read right after that construction. The form has no system border, so it paints its own
 * edge, can be dragged from anywhere on its surface, and exits the process through a confirmed
 * close picture.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Resources;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;

namespace ObleZo
{
    public partial class frmEDBOST : Form
    {
        /// <summary>
        /// Ends any mouse capture held by this thread, so the caption-drag message sent next can
        /// start a normal window move.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        /// <summary>
        /// Sends a window message straight to a handle; used here to make a click on the form body
        /// act like a click on a title bar.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd,
                         int Msg, int wParam, int lParam);

        /// <summary>
        /// Win32 message for a left button press in a window's non-client area; sending it with a
        /// caption hit-test value starts a system move of the window.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 161;
        /// <summary>
        /// Hit-test code for the caption area, passed as wParam with WM_NCLBUTTONDOWN so Windows
        /// treats the press as a title-bar drag.
        /// </summary>
        public const int HT_CAPTION = 0x2;


        /// <summary>
        /// Guard that is true while btnContinue_Click is working, so a second click arriving during
        /// that work returns at once; every exit path of that method sets it back to false.
        /// </summary>
        private bool bContinueClicked = false;


        /// <summary>
        /// Sets both path boxes to their grey placeholder state before the form is shown, so an
        /// untouched box reads as a prompt rather than a path.
        /// </summary>
        public frmEDBOST()
        {
            InitializeComponent();
            // Grey text marks the box as holding the prompt; the Enter handler clears the text and
            // switches to normal colour only when the text equals this exact prompt string.
            txtOSTPath.ForeColor = SystemColors.GrayText;
            this.txtOSTPath.Text = "Select the OST file that you wish to export";
            // Wires the Leave and Enter handlers that switch between the prompt and a typed path;
            // these handlers compare against the literal prompt text, so it must stay identical in
            // all places.
            this.txtOSTPath.Leave += new System.EventHandler(this.txtOSTPath_Leave);
            this.txtOSTPath.Enter += new System.EventHandler(this.txtOSTPath_Enter);

            txtPSTPath.ForeColor = SystemColors.GrayText;
            this.txtPSTPath.Text = "Select the PST file that you wish to export";
            this.txtPSTPath.Leave += new System.EventHandler(this.txtPSTPath_Leave);
            this.txtPSTPath.Enter += new System.EventHandler(this.txtPSTPath_Enter);
        }

        /// <summary>
        /// To draw the border in radio button form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmEDBOST_Paint(object sender, PaintEventArgs e)
        {

            //drawing border

            Rectangle rc = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height);
            // A minimized or collapsed form can report a zero client size; skipping the fill then
            // avoids painting an empty rectangle.
            if (rc.Width > 0 && rc.Height > 0)
            {
                // Repaints the whole client area in the form's background colour before the border
                // lines go on top.
                SolidBrush br = new SolidBrush(System.Drawing.Color.AliceBlue);
                e.Graphics.FillRectangle(br, rc);
                br.Dispose();
            }
            // Rectangles are built from the form's outer Width and Height; with no system border
            // these match the client size, for example 460 by 396, which puts the bottom line at y
            // = 395. The bottom band is 4 pixels tall, but only its first row falls inside the
            // form.
            Rectangle rectBottom1 = new Rectangle(0, this.Height - 1, this.Width, 4);
            Rectangle rectLeft1 = new Rectangle(0, 0, 1, this.Height);
            Rectangle rectTop1 = new Rectangle(0, 0, this.Width, 1);
            Rectangle rectRight1 = new Rectangle(this.Width - 1, 0, 1, this.Height);
            // One black brush draws all four 1-pixel edges and is disposed once they are filled.
            SolidBrush brushBorder1 = new SolidBrush(Color.Black);
            e.Graphics.FillRectangle(brushBorder1, rectBottom1);
            e.Graphics.FillRectangle(brushBorder1, rectLeft1);
            e.Graphics.FillRectangle(brushBorder1, rectTop1);
            e.Graphics.FillRectangle(brushBorder1, rectRight1);
            brushBorder1.Dispose();
        }

        /// <summary>
        /// Lets the user drag the borderless form by pressing the left button anywhere on its
        /// background.
        /// </summary>
        private void frmEDBOST_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // Only the left button starts a move; right and middle presses are ignored.
                if (e.Button == MouseButtons.Left)
                {
                    // Releasing capture first is needed, or the form would keep the mouse and the
                    // simulated caption press would not begin a move.
                    ReleaseCapture();
                    SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// To Select the EDB File Export method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkEDBExport_CheckedChanged(object sender, EventArgs e)
        {
            // Checking EDB clears the other two boxes and disables every path control, because the
            // EDB route takes no file path on this form.
            if (chkEDBExport.Checked == true)
            {
                ClsData.APPLICATION_TYPE = "EDB";
                // Unchecking a box here raises that box's own CheckedChanged. Its else branch then
                // sees EDB checked and sets APPLICATION_TYPE back to EDB, so the final state stays
                // consistent. No event is raised for a box that was already unchecked.
                chkOSTExport.Checked = false;
                chkPSTExport.Checked = false;
                this.txtOSTPath.Enabled = false;
                this.btnOSTFile.Enabled = false;
                this.txtPSTPath.Enabled = false;
                this.btnPSTFile.Enabled = false;
            }
            else
            {
                // Reached when EDB is unchecked, either by the user or by another handler clearing
                // it. The type and the enabled path controls then follow whichever box is still
                // checked, and fall back to an empty type when none is.
                if (chkOSTExport.Checked == true)
                {
                    ClsData.APPLICATION_TYPE = "OST";
                    this.txtOSTPath.Enabled = true;
                    this.btnOSTFile.Enabled = true;

                    this.txtPSTPath.Enabled = false;
                    this.btnPSTFile.Enabled = false;
                }
                else if (chkPSTExport.Checked == true)
                {
                    ClsData.APPLICATION_TYPE = "PST";
                    this.txtOSTPath.Enabled = false;
                    this.txtOSTPath.Enabled = false;
                    this.txtPSTPath.Enabled = true;
                    this.btnPSTFile.Enabled = true;
                }
                else
                {
                    // An empty type means no method is chosen; btnContinue_Click tests for this
                    // and refuses to go on.
                    ClsData.APPLICATION_TYPE = "";
                    this.txtOSTPath.Enabled = false;
                    this.btnOSTFile.Enabled = false;
                    this.txtPSTPath.Enabled = false;
                    this.btnPSTFile.Enabled = false;
                }
            }
        }

        /// <summary>
        /// To Select the OST FIle Export method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkOSTExport_CheckedChanged(object sender, EventArgs e)
        {
            // Checking OST clears EDB and PST and enables only the OST path box and its browse
            // button. Example: with PST checked, clicking OST sets the type to OST, then clearing
            // PST re-enters chkPSTExport_CheckedChanged, which sees OST checked and sets OST
            // again.
            if (chkOSTExport.Checked == true)
            {
                ClsData.APPLICATION_TYPE = "OST";
                chkEDBExport.Checked = false;
                chkPSTExport.Checked = false;
                this.txtOSTPath.Enabled = true;
                this.btnOSTFile.Enabled = true;

                this.txtPSTPath.Enabled = false;
                this.btnPSTFile.Enabled = false;
            }
            else
            {
                // The box was unchecked, so the type and the enabled controls are taken from the
                // remaining checked box, or cleared when none is checked.
                if (chkEDBExport.Checked == true)
                {
                    ClsData.APPLICATION_TYPE = "EDB";
                    this.txtOSTPath.Enabled = false;
                    this.btnOSTFile.Enabled = false;
                    this.txtPSTPath.Enabled = false;
                    this.btnPSTFile.Enabled = false;
                }
                else if (chkPSTExport.Checked == true)
                {
                    ClsData.APPLICATION_TYPE = "PST";
                    this.txtOSTPath.Enabled = false;
                    this.btnOSTFile.Enabled = false;
                    this.txtPSTPath.Enabled = true;
                    this.btnPSTFile.Enabled = true;
                }
                else
                {
                    ClsData.APPLICATION_TYPE = "";
                    this.txtOSTPath.Enabled = false;
                    this.btnOSTFile.Enabled = false;
                    this.txtPSTPath.Enabled = false;
                    this.btnPSTFile.Enabled = false;
                }
            }
        }

        /// <summary>
        /// To Select the PST File export method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkPSTExport_CheckedChanged(object sender, EventArgs e)
        {
            // Checking PST clears EDB and OST and enables only the PST path box and its browse
            // button. The cascaded handlers of the cleared boxes land on their PST branch and
            // leave this state in place.
            if (chkPSTExport.Checked == true)
            {
                ClsData.APPLICATION_TYPE = "PST";
                chkEDBExport.Checked = false;
                chkOSTExport.Checked = false;
                this.txtPSTPath.Enabled = true;
                this.btnPSTFile.Enabled = true;

                this.txtOSTPath.Enabled = false;
                this.btnOSTFile.Enabled = false;
            }
            else
            {
                // The PST box was unchecked, so the state is rebuilt from whichever other box is
                // still checked, or set empty when none is.
                if (chkEDBExport.Checked == true)
                {
                    ClsData.APPLICATION_TYPE = "EDB";
                    this.txtOSTPath.Enabled = false;
                    this.btnOSTFile.Enabled = false;
                    this.txtPSTPath.Enabled = false;
                    this.btnPSTFile.Enabled = false;
                }
                else if (chkOSTExport.Checked == true)
                {
                    ClsData.APPLICATION_TYPE = "OST";                  
                    this.txtOSTPath.Enabled = true;
                    this.btnOSTFile.Enabled = true;
                    this.txtPSTPath.Enabled = false;
                    this.btnPSTFile.Enabled = false;
                }
                else
                {
                    ClsData.APPLICATION_TYPE = "";
                    this.txtOSTPath.Enabled = false;
                    this.btnOSTFile.Enabled = false;
                    this.txtPSTPath.Enabled = false;
                    this.btnPSTFile.Enabled = false;
                }
            }
        }

        /// <summary>
        /// To choose the EDB/OST/PST file 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnContinue_Click(object sender, EventArgs e)
        {
            // Drops re-entrant clicks, such as a second click processed while the wait cursor is
            // up.
            if (bContinueClicked)
                return;

            bContinueClicked = true;
            btnContinue.Enabled = false;
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            // These flags are reset before frmMainEDB is built and read right after. Nothing
            // between reset and read touches them except that construction, so any true value seen
            // below comes from it.
            ClsData.FormChooseDBClose = false;
            ClsData.FileOpenErrorOST = false;
            ClsData.DisplayVCPlusRedistMsg = false;

            // No method chosen: the user is told, and the button, cursor and guard are restored
            // before returning.
            if (string.IsNullOrEmpty(ClsData.APPLICATION_TYPE))
            {
                MessageBox.Show("Select one of the export method (select either EDB file export or OST / PST file export method) to continue.", "ObleZo");
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                btnContinue.Enabled = true;
                bContinueClicked = false;
                return;
            }
            else
            {
                if (ClsData.APPLICATION_TYPE == "OST")
                {
                    try
                    {
                        // A box still showing its prompt is not empty, so it passes this test and
                        // fails the File.Exists check below with the invalid-path message. Only a
                        // truly blank or all-space entry gets the select-file message.
                        if (txtOSTPath.Text.Trim() == "")
                        {
                            MessageBox.Show(this, "Select the OST file that you wish to export", "ObleZo");
                            txtOSTPath.Focus();
                            btnContinue.Enabled = true;
                            bContinueClicked = false;
                            System.Windows.Forms.Cursor.Current = Cursors.Default;
                            return;
                        }
                        if (!File.Exists(txtOSTPath.Text.Trim()))
                        {
                            MessageBox.Show(this, "Invalid file path. Ensure that the OST file path is valid", "ObleZo");
                            txtOSTPath.Focus();
                            System.Windows.Forms.Cursor.Current = Cursors.Default;
                            btnContinue.Enabled = true;
                            bContinueClicked = false;
                            return;
                        }
                        // OST and PST paths both go into ClsData.sEDBPath, with sSTMPath cleared.
                        // The EDB route sets neither path on this form.
                        ClsData.sEDBPath = txtOSTPath.Text.Trim();
                        ClsData.sSTMPath = "";
                    }
                    catch
                    {
                    }
                }
                else if (ClsData.APPLICATION_TYPE == "PST")
                {
                    try
                    {
                        if (txtPSTPath.Text.Trim() == "")
                        {
                            MessageBox.Show(this, "Select the PST file that you wish to export", "ObleZo");
                            txtPSTPath.Focus();
                            System.Windows.Forms.Cursor.Current = Cursors.Default;
                            btnContinue.Enabled = true;
                            bContinueClicked = false;
                            return;
                        }
                        // File.Exists returns false for a missing file, a directory, or a path it
                        // cannot check, so each of these is reported as invalid here.
                        if (!File.Exists(txtPSTPath.Text.Trim()))
                        {
                            MessageBox.Show(this, "Invalid file path. Ensure that the PST file path is valid", "ObleZo");
                            txtPSTPath.Focus();
                            System.Windows.Forms.Cursor.Current = Cursors.Default;
                            btnContinue.Enabled = true;
                            bContinueClicked = false;
                            return;
                        }
                        ClsData.sEDBPath = txtPSTPath.Text.Trim();
                        ClsData.sSTMPath = "";
                    }
                    catch
                    {
                    }
                }
                // Constructed before any decision to show it; the ClsData flags read next decide
                // whether it is shown at all.
                frmMainEDB frmMain = new frmMainEDB();
                
                // The main form is shown only when none of the three flags was raised. The trace
                // line and window title are chosen from the same APPLICATION_TYPE value.
                if (!ClsData.FormChooseDBClose)
                {
                    if ((!ClsData.FileOpenErrorOST) && (!ClsData.DisplayVCPlusRedistMsg))
                    {

                        if (ClsData.APPLICATION_TYPE == "OST")
                        {
                            Util.WriteTrace("Recovery Method : OST : " + txtOSTPath.Text);
                        }
                        else if (ClsData.APPLICATION_TYPE == "PST")
                        {
                            Util.WriteTrace("Recovery Method : PST : " + txtPSTPath.Text);
                        }

                        if (ClsData.APPLICATION_TYPE == "OST")
                        {
                            //To set the client wise title
                            //to display the OST to PST, Office 365, Lieve Exchange Migrator in the title of EDB to PST, EDB to Office 365, EDB to Live Exchange Migrator
                            frmMain.Text = "Offline OST To PST, Office 365, Live Exchange Migrator";
                        }
                        else if (ClsData.APPLICATION_TYPE == "PST")
                        {
                            //To set the client wise title
                            //to display the OST to PST, Office 365, Lieve Exchange Migrator in the title of EDB to PST, EDB to Office 365, EDB to Live Exchange Migrator
                            frmMain.Text = "Offline PST To PST, Office 365, Live Exchange Migrator";
                        }
                        else
                        {
                            // Any type other than OST or PST reaching here is EDB, since the empty
                            // case returned earlier.
                            frmMain.Text = "Exchange Offline EDB To PST, Office 365, Live Exchange Migrator";
                        }

                        // State is restored before Show and Hide so the button works again if this
                        // form is later made visible again.
                        System.Windows.Forms.Cursor.Current = Cursors.Default;
                        btnContinue.Enabled = true;
                        bContinueClicked = false;
                        frmMain.Show();
                        this.Hide();
                    }
                }

                // An OST open failure flagged during construction ends the application.
                // Application.Exit closes the message loops, and the process is then killed so
                // that nothing still running keeps it alive.
                if (ClsData.FileOpenErrorOST)
                {
                    Application.Exit();
                    Process.GetCurrentProcess().Kill();
                }
            }
            // Common reset for every path that reaches the end, including when frmMainEDB was not
            // shown.
            System.Windows.Forms.Cursor.Current = Cursors.Default;
            btnContinue.Enabled = true;
            bContinueClicked = false;
        }

        /// <summary>
        /// To exit the form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, EventArgs e)
        {
            // Asks for confirmation and, on Yes, ends the process at once with exit code 0,
            // without the normal form closing sequence.
            try
            {
                if (MessageBox.Show(this, "Would you like to close the application?", "ObleZo", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    System.Environment.Exit(0);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Turns the four designer labels that read "Line" into 2-pixel etched separator lines.
        /// Auto-size must be off first, or the label would keep resizing to fit its text.
        /// </summary>
        private void frmEDBOST_Load(object sender, EventArgs e)
        {
            label1.AutoSize = false;
            label1.Height = 2;
            label1.Text = "";
            label1.BorderStyle = BorderStyle.Fixed3D;

            label2.AutoSize = false;
            label2.Height = 2;
            label2.Text = "";
            label2.BorderStyle = BorderStyle.Fixed3D;

            label3.AutoSize = false;
            label3.Height = 2;
            label3.Text = "";
            label3.BorderStyle = BorderStyle.Fixed3D;

            label4.AutoSize = false;
            label4.Height = 2;
            label4.Text = "";
            label4.BorderStyle = BorderStyle.Fixed3D;

            // Processes pending window messages so the reshaped labels are laid out before the
            // form finishes loading.
            Application.DoEvents();
        }

        /// <summary>
        /// Lets the user browse for the OST file. The choice is accepted only if its name ends in
        /// .ost or .nst, in any letter case.
        /// </summary>
        private void btnOSTFile_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog opf = new OpenFileDialog();
                opf.Title = "Select OST file";
                DialogResult dr = opf.ShowDialog();
                if (dr == DialogResult.OK)
                {
                    // ToLower makes the extension test case-insensitive, so "MAIL.OST" is
                    // accepted. Any other extension leaves the box unchanged and shows a message
                    // instead.
                    if ((opf.FileName.ToLower().EndsWith(".ost")) || (opf.FileName.ToLower().EndsWith(".nst")))
                    {
                        // Writing a real path here leaves the box's colour unchanged; the Leave
                        // handler switches it to normal text colour once focus moves away.
                        txtOSTPath.Text = opf.FileName.ToString();
                    }
                    else
                    {
                        MessageBox.Show(this, "Invalid OST file path. Ensure that the Outlook OST file path is valid", "ObleZo");
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Same as the OST browse, but only a .pst extension is accepted, in any letter case.
        /// </summary>
        private void btnPSTFile_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog opf = new OpenFileDialog();
                opf.Title = "Select PST file";
                DialogResult dr = opf.ShowDialog();
                if (dr == DialogResult.OK)
                {
                    if ((opf.FileName.ToLower().EndsWith(".pst")))
                    {
                        txtPSTPath.Text = opf.FileName.ToString();
                    }
                    else
                    {
                        MessageBox.Show(this, "Invalid PST file path. Ensure that the Outlook PST file path is valid", "ObleZo");
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// When focus leaves an empty box, the grey prompt is put back. Any text other than the
        /// prompt is shown in normal control colour.
        /// </summary>
        private void txtOSTPath_Leave(object sender, EventArgs e)
        {
            if (this.txtOSTPath.Text.Length == 0)
            {
                txtOSTPath.Text = "Select the OST file that you wish to export";
                txtOSTPath.ForeColor = SystemColors.GrayText;
            }
            if (txtOSTPath.Text != "Select the OST file that you wish to export")
            {
                txtOSTPath.ForeColor = SystemColors.ControlText;
            }
        }

        /// <summary>
        /// On entering the box, the prompt is cleared so the user types into an empty field. A path
        /// already present is kept and shown in normal colour.
        /// </summary>
        private void txtOSTPath_Enter(object sender, EventArgs e)
        {
            if (txtOSTPath.Text == "Select the OST file that you wish to export")
            {
                txtOSTPath.Text = "";
                txtOSTPath.ForeColor = SystemColors.WindowText;
            }
            if (txtOSTPath.Text != "Select the OST file that you wish to export")
            {
                txtOSTPath.ForeColor = SystemColors.ControlText;
            }
        }

        /// <summary>
        /// PST counterpart of txtOSTPath_Enter, keyed to the PST prompt text.
        /// </summary>
        private void txtPSTPath_Enter(object sender, EventArgs e)
        {
            if (txtPSTPath.Text == "Select the PST file that you wish to export")
            {
                txtPSTPath.Text = "";
                txtPSTPath.ForeColor = SystemColors.WindowText;
            }
            if (txtPSTPath.Text != "Select the PST file that you wish to export")
            {
                txtPSTPath.ForeColor = SystemColors.ControlText;
            }
        }

        /// <summary>
        /// PST counterpart of txtOSTPath_Leave: an empty box gets its grey prompt back.
        /// </summary>
        private void txtPSTPath_Leave(object sender, EventArgs e)
        {
            if (this.txtPSTPath.Text.Length == 0)
            {
                txtPSTPath.Text = "Select the PST file that you wish to export";
                txtPSTPath.ForeColor = SystemColors.GrayText;
            }
            if (txtPSTPath.Text != "Select the PST file that you wish to export")
            {
                txtPSTPath.ForeColor = SystemColors.ControlText;
            }
        }

        /// <summary>
        /// Handler for the close picture in the top-right panel, which stands in for a system close
        /// button. A confirmed Yes ends the whole process, not just this form.
        /// </summary>
        private void pic_Close_Click(object sender, EventArgs e)
        {
            try
            {
                if (MessageBox.Show(this, "Would you like to close the application?", "ObleZo", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    System.Environment.Exit(0);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Brings the form to the foreground and gives it focus once it first appears.
        /// </summary>
        private void frmEDBOST_Shown(object sender, EventArgs e)
        {
            this.Activate();
        }

        /// <summary>
        /// Info icons next to each check box show a fixed description of that export route; they do
        /// not change the selection.
        /// </summary>
        private void pictEDB_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, "This option will helps you to recover your corrupted EDB file and\nyou can export the mail items from the EDB file to PST, Office 365 and Live Exchange Server.", "Export Mails From EDB", MessageBoxButtons.OK);
        }

        private void pictOST_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, "This option will helps you to recover your corrupted OST file and\nyou can export the mail items from the OST file to PST, Office 365 and Live Exchange Server.", "Export Mails From OST", MessageBoxButtons.OK);
        }

        private void pictPST_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, "This option will helps you to recover your corrupted PST file and\nyou can export the mail items from the PST file to a new PST file, Office 365 and Live Exchange Server.", "Export Mails From PST", MessageBoxButtons.OK);
        }
    }
}
