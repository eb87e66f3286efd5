/*
 * Implements the main form's single-message export menu, its self-drawn window frame and the entry
 * point for exporting checked mailboxes. Each format menu handler warns when a dependency check
 * fails, stores a numeric format code in ClsData and calls SaveAsEMLMHT. SaveAsEMLMHT writes the
 * selected message into a chosen folder, copying a prepared EML or MHT file and converting from
 * EML where the format needs it. The window code paints the background and border and answers hit
 * tests so the edges resize the form. It also moves the form and toggles a self-managed maximized
 * state kept in m_WindowMaximized and m_prvFormPosition. The mailbox export first checks the
 * tree's checked nodes, then asks for a target, lists the chosen folders, runs
 * ExportMailboxAndShowProgress and resets working folders afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Web;

namespace ObleZo
{
    public partial class frmMainEDB : Form
    {
        #region DEFAULT_FUNCTIONS

        /// <summary>
        /// Saves the single selected message as sFileSaveAsType ("EML", "MHT", "MSG", "HTML", "TXT"
        /// or "RTF", as passed by the menu handlers) into the folder found in
        /// sEmlMHTFileNameSubject after InitialMsgBeforeExport. That field is then cleared and
        /// reused for the file's base name, so the folder must be copied into sParentDir before
        /// listMailView_ClickEvent runs. The running-operation return, the two folder checks and
        /// the normal end reset ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf to 0. The returns on a wrong
        /// selection count leave it as the caller set it.
        /// </summary>
        private void SaveAsEMLMHT(string sFileSaveAsType)
        {            
            // While another operation is running, the call only clears the cancel flag and the
            // format code and does nothing else.
            if (OPER_START)
            {
                ClsData.CANCEL_OPERATION = false;
                ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf = 0;
                return;
            }
            InitialMsgBeforeExport(sFileSaveAsType);

            // An empty or missing folder stops the export with a message naming the format, such
            // as "TXT location cannot be empty."
            if (string.IsNullOrEmpty(sEmlMHTFileNameSubject))
            {
                MessageBox.Show(this, "Unable to continue the export operation. Reason: " + sFileSaveAsType + " location cannot be empty.", "ObleZo");
                ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf = 0;
                return;
            }
            
            if (!System.IO.Directory.Exists(sEmlMHTFileNameSubject))
            {
                MessageBox.Show(this, "Unable to continue the export operation. Reason: " + sFileSaveAsType + " location '" + sEmlMHTFileNameSubject + "' does not exists.", "ObleZo");
                ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf = 0;
                return;
            }
            
            // The folder is kept here because from this point sEmlMHTFileNameSubject stands for
            // the file's base name, not the folder.
            string sParentDir = sEmlMHTFileNameSubject; 
            sEmlMHTFileNameSubject = string.Empty;
            // Exactly one selected row is required; zero or several selected rows end the method
            // without a message.
            int iSelectRows = listMailView.SelectedRows.Count;
            if (iSelectRows == 0 || iSelectRows > 1)
            {
                return;
            }

            DataGridViewRow currentRow = listMailView.SelectedRows[0];
            if (currentRow == null)
            {
                return;
            }

            //Get Unique ID
            string sUniqueId = currentRow.Tag.ToString();
            // The row's Tag holds the message's unique ID. After listMailView_ClickEvent loads
            // that message, the code below reads sEmlMHTFileNameSubject and the files named by
            // ClsData.EMLFILENAME and MHTFILENAME as belonging to it.
            listMailView_ClickEvent(sUniqueId);

            //Prevent empty file creation name
            if (string.IsNullOrEmpty(sEmlMHTFileNameSubject))
            {
                // A message with no usable name still gets a file name, a GUID string of 36
                // characters.
                sEmlMHTFileNameSubject = Guid.NewGuid().ToString();
            }
                        
            sEmlMHTFileNameSubject = Util.RemoveWindowsFilePathSepcialChars(sEmlMHTFileNameSubject, false);

            string sExtn = string.Empty;

            //Get file names            
            string sSaveDir, sNewDir;
            // sSaveDir receives the copied source file and sNewDir is the final file. For a mail
            // item saved as "TXT", the first ends in ".EML" and the second in ".TXT". For "EML" or
            // "MHT", both hold the same name.
            sExtn = AssignFileToSave(sFileSaveAsType, sParentDir, sExtn, out sSaveDir, out sNewDir);

            string sCopyFrom = string.Empty;
            // The source is the prepared EML file for every format except MHT, and the prepared
            // MHT file for MHT. If the needed file does not exist, sCopyFrom stays empty and
            // nothing is copied further down.
            if (System.IO.File.Exists(ClsData.EMLFILENAME) && sFileSaveAsType.ToLower() != "mht")
            {
                sCopyFrom = ClsData.EMLFILENAME;
            }
            else if ((sFileSaveAsType.ToLower() == "mht") && System.IO.File.Exists(ClsData.MHTFILENAME))
            {
                sCopyFrom = ClsData.MHTFILENAME;
            }

            System.IO.StreamWriter file = null;
            try
            {
                // Creating sNewDir and deleting it at once tests whether the name can be written
                // at all. Any exception from File.CreateText, such as PathTooLongException for an
                // overlong path, sends control to the catch block.
                file = System.IO.File.CreateText(sNewDir);
                if (file != null)
                {
                    file.Dispose();
                    file.Close();
                }
                Util.DeleteFile(sNewDir);
            }
            catch
            {
                // On failure the base name becomes a GUID and both paths are built again, so the
                // export goes on under a generated name instead of stopping.
                sEmlMHTFileNameSubject = Guid.NewGuid().ToString();
                sSaveDir = string.Empty;
                sNewDir = string.Empty;
                sExtn = AssignFileToSave(sFileSaveAsType, sParentDir, sExtn, out sSaveDir, out sNewDir);
                if (file != null)
                {
                    file.Dispose();
                    file.Close();
                }
                Util.DeleteFile(sNewDir);
            }

            // Any file already at sSaveDir is removed first, because File.Copy without the
            // overwrite flag throws when the target exists.
            Util.DeleteFile(sSaveDir);

            if (System.IO.File.Exists(sCopyFrom))
            {                
                System.IO.File.Copy(sCopyFrom, sSaveDir);
            }

            // For mail items, formats other than EML and MHT are produced by converting the copied
            // EML file at sSaveDir into sNewDir. Afterwards every "EML" in sSaveDir, folder names
            // included, is replaced by the format, so "...\Note.EML" becomes "...\Note.TXT".
            if (ClsData.SaveAsEmlMhtMsgConCal == "mail" && sFileSaveAsType != "EML" && sFileSaveAsType != "MHT")
            {
                SaveAsFromEml(sNewDir, sSaveDir, sFileSaveAsType);
                sSaveDir = sSaveDir.Replace("EML", sFileSaveAsType);                               
            }

            // Success is reported if the final name, its EML counterpart or sNewDir exists. When
            // none of them exists, no message is shown at all.
            if ((System.IO.File.Exists(sSaveDir)) || System.IO.File.Exists(sSaveDir.Replace(sFileSaveAsType, "EML")) || System.IO.File.Exists(sNewDir))
            {
                MessageBox.Show(sFileSaveAsType + " file saved successfully!", "ObleZo");
            }

            ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf = 0;
        }

        /// <summary>
        /// Builds both target paths from sDirPath, the base name in sEmlMHTFileNameSubject and an
        /// extension, and returns the first path's extension; the incoming extn value is ignored.
        /// When the first extension is ".EML" but the format differs, the second path is built
        /// separately with the format's own extension; otherwise both outs get the same path. The
        /// first path is deleted before returning, so any file already there is removed.
        /// </summary>
        private string AssignFileToSave(string sFileSaveAsType, string sDirPath, string extn, out string sEmlFileName, out string sSaveAsFileName)
        {
            if (ClsData.SaveAsEmlMhtMsgConCal == "mail" && sFileSaveAsType != "EML" && sFileSaveAsType != "MHT")
            {
                extn = ".EML";
            }
            else
            {
                extn = "." + sFileSaveAsType;                
            }
            // Both outs start as folder plus base name. Util.AssignPSTFileName then receives each
            // by ref, together with the folder, base name and extension, to produce the full name.
            sEmlFileName = Util.FormatFolderPath(sDirPath) + sEmlMHTFileNameSubject;
            sSaveAsFileName = Util.FormatFolderPath(sDirPath) + sEmlMHTFileNameSubject;
            Util.AssignPSTFileName(Util.FormatFolderPath(sDirPath), sEmlMHTFileNameSubject, extn, ref sEmlFileName);
            if (extn != "." + sFileSaveAsType)
            {
                Util.AssignPSTFileName(Util.FormatFolderPath(sDirPath), sEmlMHTFileNameSubject, "." + sFileSaveAsType, ref sSaveAsFileName);
            }
            else
            {
                sSaveAsFileName = sEmlFileName;
            }
            Util.DeleteFile(sEmlFileName);
            return extn;
        }

        /// <summary>
        /// Shows a warning when Util.IsOutlookInstalled returns false and redmpoutlook.dat in the
        /// install folder does not read as "1", but the export goes on either way. Code 1 marks
        /// EML; the five handlers below repeat this pattern with codes 2 to 6 for MHT, MSG, HTML,
        /// TXT and RTF. SaveAsEMLMHT sets the code back to 0 on most of its exits.
        /// </summary>
        private void eMLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string sInstallDir = Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221",""));
            string sCheckOutlook = Util.ReadTxtFile(Util.FormatFolderPath(sInstallDir) + "redmpoutlook.dat", Encoding.UTF8);
            if (!Util.IsOutlookInstalled() && sCheckOutlook != "1")
            {
                MessageBox.Show("Outlook dependency check has failed. Email display may not be complete if Outlook is not installed on your computer.\n\nEnsure that you have Outlook installed on your computer.\n\nNote: ObleZo requires Microsoft Outlook for extracting mail items from your Exchange database (EDB) file to PST.", "Outlook Dependency Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf = 1;
            SaveAsEMLMHT("EML");
        }

        /// <summary>
        /// Same dependency warning as the EML handler, then format code 2 with type "MHT".
        /// </summary>
        private void mHTToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string sInstallDir = Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221",""));
            string sCheckOutlook = Util.ReadTxtFile(Util.FormatFolderPath(sInstallDir) + "redmpoutlook.dat", Encoding.UTF8);
            if (!Util.IsOutlookInstalled() && sCheckOutlook != "1")
            {
                MessageBox.Show("Outlook dependency check has failed. Email display may not be complete if Outlook is not installed on your computer.\n\nEnsure that you have Outlook installed on your computer.\n\nNote: ObleZo requires Microsoft Outlook for extracting mail items from your Exchange database (EDB) file to PST.", "Outlook Dependency Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf = 2;
            SaveAsEMLMHT("MHT");
        }

        /// <summary>
        /// Same dependency warning, then format code 3 with type "MSG".
        /// </summary>
        private void messagesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string sInstallDir = Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", ""));
            string sCheckOutlook = Util.ReadTxtFile(Util.FormatFolderPath(sInstallDir) + "redmpoutlook.dat", Encoding.UTF8);
            if (!Util.IsOutlookInstalled() && sCheckOutlook != "1")
            {
                MessageBox.Show("Outlook dependency check has failed. Email display may not be complete if Outlook is not installed on your computer.\n\nEnsure that you have Outlook installed on your computer.\n\nNote: ObleZo requires Microsoft Outlook for extracting mail items from your Exchange database (EDB) file to PST.", "Outlook Dependency Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf = 3;
            SaveAsEMLMHT("MSG");
        }

        /// <summary>
        /// Same dependency warning, then format code 4 with type "HTML".
        /// </summary>
        private void hTMLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string sInstallDir = Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", ""));
            string sCheckOutlook = Util.ReadTxtFile(Util.FormatFolderPath(sInstallDir) + "redmpoutlook.dat", Encoding.UTF8);
            if (!Util.IsOutlookInstalled() && sCheckOutlook != "1")
            {
                MessageBox.Show("Outlook dependency check has failed. Email display may not be complete if Outlook is not installed on your computer.\n\nEnsure that you have Outlook installed on your computer.\n\nNote: ObleZo requires Microsoft Outlook for extracting mail items from your Exchange database (EDB) file to PST.", "Outlook Dependency Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf = 4;
            SaveAsEMLMHT("HTML");
        }

        /// <summary>
        /// Same dependency warning, then format code 5 with type "TXT".
        /// </summary>
        private void tXTToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string sInstallDir = Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", ""));
            string sCheckOutlook = Util.ReadTxtFile(Util.FormatFolderPath(sInstallDir) + "redmpoutlook.dat", Encoding.UTF8);
            if (!Util.IsOutlookInstalled() && sCheckOutlook != "1")
            {
                MessageBox.Show("Outlook dependency check has failed. Email display may not be complete if Outlook is not installed on your computer.\n\nEnsure that you have Outlook installed on your computer.\n\nNote: ObleZo requires Microsoft Outlook for extracting mail items from your Exchange database (EDB) file to PST.", "Outlook Dependency Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf = 5;
            SaveAsEMLMHT("TXT");
        }

        /// <summary>
        /// Same dependency warning, then format code 6 with type "RTF".
        /// </summary>
        private void rTFToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string sInstallDir = Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", ""));
            string sCheckOutlook = Util.ReadTxtFile(Util.FormatFolderPath(sInstallDir) + "redmpoutlook.dat", Encoding.UTF8);
            if (!Util.IsOutlookInstalled() && sCheckOutlook != "1")
            {
                MessageBox.Show("Outlook dependency check has failed. Email display may not be complete if Outlook is not installed on your computer.\n\nEnsure that you have Outlook installed on your computer.\n\nNote: ObleZo requires Microsoft Outlook for extracting mail items from your Exchange database (EDB) file to PST.", "Outlook Dependency Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf = 6;
            SaveAsEMLMHT("RTF");
        }

        /// <summary>
        /// A press of the right mouse button disposes the RichTextBox's ContextMenu; presses of
        /// other buttons are ignored.
        /// </summary>
        private void RichTextBox_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                RichTextBox.ContextMenu.Dispose();
            }
        }

        /// <summary>
        /// Shows the error report dialog modally and disposes it after it closes. Any exception
        /// from creating or showing the dialog is swallowed.
        /// </summary>
        private void btnReportError_Click(object sender, EventArgs e)
        {
            try
            {
                ErrorReport frmErrorReport = new ErrorReport();
                frmErrorReport.ShowDialog();
                // Under Mono, finalizing an undisposed dialog that owned a message box crashes (freed font).
                frmErrorReport.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Paints the client area AliceBlue, then draws a one-pixel black line on each outer edge,
        /// measured from Width and Height rather than the client size. The bottom strip starts at
        /// Height - 1 and is 4 pixels tall, so only its top row falls inside the form. Both brushes
        /// are disposed after use, and exceptions are swallowed.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            try
            {
                //Fill the client area of the form                
                Rectangle rect = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height);
                SolidBrush br;
                // A client area with zero width or height gets no fill, so the brush is only
                // created when there is something to paint.
                if (rect.Width > 0 && rect.Height > 0)
                {
                    br = new SolidBrush(Color.AliceBlue);
                    e.Graphics.FillRectangle(br, rect);
                    br.Dispose();
                }   

                //Border for the whole form                
                SolidBrush brBorder = new SolidBrush(Color.Black);
                Rectangle rectBottom = new Rectangle(0, this.Height - 1, this.Width, 4);	//Bottom border
                Rectangle rectLeft = new Rectangle(0, 0, 1, this.Height);	//left border
                Rectangle rectTop = new Rectangle(0, 0, this.Width, 1);	//Top border
                Rectangle rectRight = new Rectangle(this.Width - 1, 0, 1, this.Height);	//Right border
                e.Graphics.FillRectangle(brBorder, rectBottom);
                e.Graphics.FillRectangle(brBorder, rectLeft);
                e.Graphics.FillRectangle(brBorder, rectTop);
                e.Graphics.FillRectangle(brBorder, rectRight);
                brBorder.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Minimizes the form; any exception is ignored.
        /// </summary>
        private void pic_Minimize_Click(object sender, EventArgs e)
        {
            try
            {
                WindowState = FormWindowState.Minimized;
            }
            catch
            {                
            }
        }

        private void pic_Maximize_Click(object sender, EventArgs e)
        {
            MaxMinWindow();            
        }

        /// <summary>
        /// Double-clicking the title label toggles the maximized state like the button does, then
        /// Application.DoEvents processes pending messages at once.
        /// </summary>
        private void lbl_Maximize_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            MaxMinWindow();
            Application.DoEvents();
        }

        /// <summary>
        /// Toggles the form's own maximized state instead of using WindowState.Maximized. The
        /// maximized form is a Normal window at (0, 0) sized to the primary screen's working area,
        /// and m_WindowMaximized records which state is current. This method writes
        /// m_prvFormPosition only when maximizing.
        /// </summary>
        private void MaxMinWindow()
        {
            try
            {
                if (m_WindowMaximized)
                {
                    this.pic_Maximize.Image = ObleZo.Properties.Resources.pic_Maximize_nor;
                    this.Bounds = m_prvFormPosition;
                    m_WindowMaximized = false;
                    WindowState = FormWindowState.Normal;
                    // Restoring keeps the saved size but centres the form on the primary working
                    // area. With a 1920 x 1040 area and a 957 x 587 form, integer division gives
                    // the location (481, 226).
                    Location = new Point((Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2, (Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2);
                }
                else
                {
                    m_prvFormPosition = this.Bounds;
                    // The form is sized to the working area before its state is checked, so this
                    // happens in both branches below.
                    Height = Screen.PrimaryScreen.WorkingArea.Height;
                    Width = Screen.PrimaryScreen.WorkingArea.Width;

                    if (WindowState == FormWindowState.Normal)
                    {
                        this.pic_Maximize.Image = ObleZo.Properties.Resources.ico_fitsize_nor;
                        m_WindowMaximized = true;
                        Location = new Point(0, 0);
                        Left = Top = 0;
                        Width = Screen.PrimaryScreen.WorkingArea.Width;
                        Height = Screen.PrimaryScreen.WorkingArea.Height;
                    }
                    else
                    {
                        // When the window is not Normal, for example minimized, this branch
                        // returns it to Normal and leaves m_WindowMaximized false instead of
                        // maximizing.
                        WindowState = FormWindowState.Normal;
                        this.pic_Maximize.Image = ObleZo.Properties.Resources.pic_Maximize_nor;
                        StartPosition = FormStartPosition.CenterScreen;
                        m_WindowMaximized = false;
                    }
                }
            }
            catch
            {                
            }
        }

        /// <summary>
        /// Shuts the app down in a fixed order. It disconnects the database and clears the TCP
        /// flag, then passes both helper executable names to Util.IsExeRunning with true. It then
        /// releases the login form's mutex and ends the message loop, waits 100 ms and deletes the
        /// sAppDataPath folder. Finally it calls Application.Exit and kills the current process. An
        /// exception in any outer step silently skips all the steps after it.
        /// </summary>
        private void CloseMainGUI()
        {
            try
            {
                Application.DoEvents();
                objClsdb.dbDisconnect();
                ClsData.bTcpConnected = false;
                Util.IsExeRunning("ObleZoPST.exe", true);
                Util.IsExeRunning("ObleZoPST64.exe", true);
                string StartupPath64 = Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", ""));
                // ReleaseMutex throws when the calling thread does not own the mutex; that case is
                // caught so the shutdown continues.
                if (frmLogin.m_AppMutex != null)
                {
                    try
                    {
                        frmLogin.m_AppMutex.ReleaseMutex();
                    }
                    catch { }
                }

                Application.ExitThread();
                Thread.Sleep(100);
                Util.DeleteFolder(this.sAppDataPath);
                
                try
                {
                    Application.Exit();
                    // Kill ends the process even if threads are still running after
                    // Application.Exit.
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                catch { }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Closes the app only after the user answers Yes; No leaves it running.
        /// </summary>
        private void pic_Close_Click(object sender, EventArgs e)
        {
            try
            {
                System.Windows.Forms.DialogResult answer = System.Windows.Forms.MessageBox.Show(this, "Are you sure you want to close the application?", "ObleZo", System.Windows.Forms.MessageBoxButtons.YesNo);
                if (answer == System.Windows.Forms.DialogResult.Yes)
                {
                    this.CloseMainGUI();
                }
            }
            catch
            {
            }
        }

        private void frmMainEDB_Resize(object sender, EventArgs e)
        {
            //These are used to make sure the label covers from end of the logo to the start of the buttons.
            this.lbl_Maximize.Left = this.picLogo.Right;
            // The label runs from the logo's right edge to 3 pixels before the top-right panel.
            // With picLogo.Right at 200 and pnl_TopRight.Left at 1800, the label is 1800 - 3 - 200
            // = 1597 pixels wide.
            this.lbl_Maximize.Width = this.pnl_TopRight.Left - 3;
            this.lbl_Maximize.Width = this.lbl_Maximize.Width - picLogo.Right;
            this.lbl_Maximize.Height = pnl_TopRight.Bottom - 3;

            if (WindowState != FormWindowState.Maximized)
            {
                if (WindowState != FormWindowState.Minimized)
                {
                    // The minimum size of 957 x 587 applies only in the Normal state; a minimized
                    // or maximized form is left alone. StartPosition only affects where the form
                    // appears the next time it is shown.
                    if (Height < 587)
                        Height = 587;

                    if (Width < 957)
                        Width = 957;

                    this.StartPosition = FormStartPosition.CenterScreen;
                }
            }

            // Invalidate repaints the whole form so the border drawn in OnPaintBackground follows
            // the new size.
            this.Invalidate();
            Application.DoEvents();
        }

        /// <summary>
        /// Records where the press happened so that a later drag can move the form.
        /// </summary>
        private void frmMainEDB_MouseDown(object sender, MouseEventArgs e)
        {
            this.FormMouseDown(e);
            Application.DoEvents();
        }

        /// <summary>
        /// Dragging with the left button moves the form by the pointer's movement since
        /// FormMouseDown. The new location is the old one, minus the stored press offset, plus the
        /// current pointer position. A press at (100, 10) followed by a move to (130, 15) shifts
        /// the form 30 pixels right and 5 down. Dragging is blocked in the custom maximized state.
        /// </summary>
        private void frmMainEDB_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (!m_WindowMaximized)
                {
                    bMoveFlag = true;
                    this.Location = new Point((this.Location.X - m_iWindowPosX) + e.X, (this.Location.Y - m_iWindowPosY) + e.Y);
                }
            }
        }

        /// <summary>
        /// Ends a drag by restoring the arrow cursor and clearing bMoveFlag.
        /// </summary>
        private void FormMouseUp()
        {
            this.Cursor = System.Windows.Forms.Cursors.Arrow;
            bMoveFlag = false;
        }

        /// <summary>
        /// Stores the pointer offset inside the pressed control. Nothing is stored while maximized
        /// or for other buttons, so the previous offset stays. Mouse coordinates are relative to
        /// the control that raised the event, which is why the form and the label each pair their
        /// own down and move handlers.
        /// </summary>
        private void FormMouseDown(MouseEventArgs e)
        {
            if (!m_WindowMaximized)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    m_iWindowPosX = e.X;
                    m_iWindowPosY = e.Y;
                }
            }
        }

        private void lbl_Maximize_MouseDown(object sender, MouseEventArgs e)
        {
            this.FormMouseDown(e);
        }

        private void lbl_Maximize_MouseUp(object sender, MouseEventArgs e)
        {
            this.FormMouseUp();
        }

        /// <summary>
        /// Shows the move cursor while bMoveFlag marks a drag in progress; FormMouseUp sets the
        /// arrow back.
        /// </summary>
        private void FormMove()
        {
            try
            {
                if (bMoveFlag)
                {
                    this.Cursor = System.Windows.Forms.Cursors.SizeAll;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses the same drag rule as frmMainEDB_MouseMove, with the offset taken from the label's
        /// own MouseDown. It then updates the cursor through FormMove.
        /// </summary>
        private void lbl_Maximize_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (!m_WindowMaximized)
                {
                    bMoveFlag = true;
                    this.Location = new Point((this.Location.X - m_iWindowPosX) + e.X, (this.Location.Y - m_iWindowPosY) + e.Y);
                }
            }

            this.FormMove();
        }

        private void frmMainEDB_MouseUp(object sender, MouseEventArgs e)
        {
            this.FormMouseUp();
        }

        /// <summary>
        /// Adds the minimize-box window style and the 0x0008 class style to the parameters used
        /// when the window is created.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.Style |= WS_MINIMIZEBOX;
                cp.ClassStyle |= 0x0008;//CS_DROPSHADOW;
                return cp;
            }
        }

        /// <summary>
        /// Gives the form resizable edges while it is not in the custom maximized state.
        /// WM_NCHITTEST points within 8 pixels of a side or corner are answered with the matching
        /// resize hit code instead of going to the base handler. In the maximized state every
        /// message goes straight to the base handler, so the edges do not resize. Exceptions are
        /// swallowed.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                if (this.m_WindowMaximized)
                {
                    base.WndProc(ref m);
                    return;
                }

                if (m.Msg == WM_NCHITTEST)
                {
                    // LParam packs the screen point, with X in the low 16 bits and Y in the high
                    // bits. The short cast keeps negative X values, and the arithmetic shift keeps
                    // a negative Y.
                    Point p = new Point((short)(m.LParam.ToInt32() & 0xffff), m.LParam.ToInt32() >> 16);
                    p = PointToClient(p);

                    // Corners are tested before sides, so a point near both counts as a corner.
                    // With a 1000 x 600 client area, (995, 3) has X >= 992 and Y <= 8 and returns
                    // the top-right code, while (995, 300) falls through to the right-side code.
                    if (p.X >= this.ClientSize.Width - 8 && p.Y >= this.ClientSize.Height - 8)
                    {
                        m.Result = new IntPtr(0x11); // HTBOTTOMRIGHT
                        return;
                    }

                    if (p.X >= this.ClientSize.Width - 8 && p.Y <= 8)
                    {
                        m.Result = new IntPtr(0xE); // HTTOPRIGHT
                        return;
                    }

                    if (p.X <= 8 && p.Y <= 8)
                    {
                        m.Result = new IntPtr(0xD); // HTTOPLEFT
                        return;
                    }

                    if (p.X <= 8 && p.Y >= this.ClientSize.Height - 8)
                    {
                        m.Result = new IntPtr(0x10); // HTBOTTOMLEFT
                        return;
                    }

                    if (p.X >= this.ClientSize.Width - 8)
                    {
                        m.Result = new IntPtr(0xB);// HTRIGHT
                        return;
                    }

                    if (p.X <= 8)
                    {
                        m.Result = new IntPtr(0xA);// HTLEFT
                        return;
                    }

                    if (p.Y <= 8)
                    {
                        m.Result = new IntPtr(0xC); // HTTOP
                        return;
                    }

                    if (p.Y >= this.ClientSize.Height - 8)
                    {
                        m.Result = new IntPtr(0xF); //HTBOTTOM
                        return;
                    }
                }
                // Points away from the edges, and all other messages, get the default handling.
                base.WndProc(ref m);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The form opens in the custom maximized state, covering the primary screen's working area
        /// from (0, 0), with the restore image on the button.
        /// </summary>
        private void frmMainEDB_Load(object sender, EventArgs e)
        {
            Left = Top = 0;
            Width = Screen.PrimaryScreen.WorkingArea.Width;
            Height = Screen.PrimaryScreen.WorkingArea.Height;
            this.pic_Maximize.Image = ObleZo.Properties.Resources.ico_fitsize_nor;
            m_WindowMaximized = true;
            
        }

        /// <summary>
        /// Opens the pricing page through the shell's default handler; any failure is ignored.
        /// </summary>
        private void btnUpgrade_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://www.vendor.example/pages/pricing.html");
            }
            catch
            {
            }
        }
        #endregion

        #region Mail Export functions
        /// <summary>
        /// Runs the multi-mailbox export in two passes over the tree. The first pass,
        /// getAllMailboxes(true), only checks that a qualifying node is checked and reports this
        /// through ClsData.TreeItemSelected. The user then picks a target in frmExportType, logging
        /// in first for the "365" and "LIVE" targets. The second pass shows frmMultipleMailbox with
        /// the checked folders. Only the "365", "LIVE" and "PST" targets go on to the export.
        /// </summary>
        public void mnuExportAllMailboxes_Click(object sender, EventArgs e)
        {            
            // While an operation is running, the menu only clears the cancel flag and returns.
            if (frmMainEDB.OPER_START)
            {
                ClsData.CANCEL_OPERATION = false;
                return;
            }

            sEmlMHTFileNameSubject = "";
            ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf = 0;
            // The export is refused while lblMailLoading is visible, which marks the mail list as
            // still loading.
            if (lblMailLoading.Visible)
            {
                MessageBox.Show("Mail display operation is underway. Please wait...", "ObleZo - Mail Display Notification");
                return;
            }
            //get all mailboxes data
            ClsData.TreeItemSelected = false;
            ClsData.PrvMailboxname = string.Empty;
            ClsData.OutPSTFileName = string.Empty;
            ClsData.HASH_ONLY_TREE_PARENT.Clear();
            ClsData.sMultipleMailboxes.Remove(0, ClsData.sMultipleMailboxes.Length);
            this.getAllMailboxes(true);
            ClsData.sMultipleMailboxes.Remove(0, ClsData.sMultipleMailboxes.Length);
            // In check mode getAllMailboxes always returns false, so the selection is judged by
            // ClsData.TreeItemSelected instead. GetAllCheckedNodes sets that flag when it finds a
            // qualifying checked node.
            if (!ClsData.TreeItemSelected)
            {
                MessageBox.Show("Select (Check) one or more Mailboxes / Folders that you wish to export.", "Select (Check) Mailboxes / Folders");
                return;
            }

            //After all mailboxes collected, show the combo box for all 3 types of Exchange Exports.
            frmExportType frmExportType = new frmExportType();
            // The dialog title names the three targets for the loaded source type: "OST", "PST",
            // or any other value, which is treated as EDB.
            if (ClsData.APPLICATION_TYPE == "OST")
            {
                frmExportType.Text = "OST To PST. OST To Office 365. OST To Live Exchange Server";
            }
            else if (ClsData.APPLICATION_TYPE == "PST")
            {
                frmExportType.Text = "PST To PST. PST To Office 365. PST To Live Exchange Server";
            }
            else
            {
                frmExportType.Text = "EDB To PST. EDB To Office 365. EDB To Live Exchange Server";
            }

            frmExportType.ShowDialog();
            //get all mailboxes data for user selection.
            ClsData.HASH_ONLY_TREE_PARENT.Clear();
            // ClsData.OFFICE365_LIVEEXCHANGE is read after the dialog closes. The two remote
            // targets also set Office365LiveExchange to 1 and show the login dialog first.
            if (ClsData.OFFICE365_LIVEEXCHANGE == "365" || ClsData.OFFICE365_LIVEEXCHANGE == "LIVE")
            {
                ClsData.Office365LiveExchange = 1;
                frmExchangeLogin fExchange = new frmExchangeLogin();
                fExchange.ShowDialog();
                fExchange.Dispose();
            }
            ClsData.CANCEL_OPERATION = false;
            // Any other target value ends the method without exporting.
            if (ClsData.OFFICE365_LIVEEXCHANGE == "365" || ClsData.OFFICE365_LIVEEXCHANGE == "LIVE" || ClsData.OFFICE365_LIVEEXCHANGE == "PST")
            {
                ClsData.sMultipleMailboxes.Remove(0, ClsData.sMultipleMailboxes.Length);
                bool bGetMailbox = this.getAllMailboxes(false);
                if (!bGetMailbox)
                {
                    MessageBox.Show("Select (Check) one or more Mailboxes / Folders that you wish to export.", "Select (Check) Mailboxes / Folders");
                    return;
                }
                // The export runs only when sMultipleMailboxes is non-empty after the second pass.
                if (ClsData.sMultipleMailboxes.Length >= 1)
                {
                    try
                    {
                        Thread.Sleep(10);
                        string StartupPath = Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", ""));
                        // Unless PSTEXE_DEBUG_APPLICATION is set, the helper executables are
                        // passed to Util.IsExeRunning with true and a TCP server connection is
                        // started from the install folder. The TCP flags and PSTEXEID are reset in
                        // either case.
                        if (!ClsData.PSTEXE_DEBUG_APPLICATION)
                        {
                            Util.IsExeRunning("ObleZoPST.exe", true);
                            Util.IsExeRunning("ObleZoPST64.exe", true);
                        }

                        ClsData.bTcpConnected = false;
                        ClsData.nTcpRetry = 0;
                        ClsData.PSTEXEID = "";
                        if (!ClsData.PSTEXE_DEBUG_APPLICATION)
                        {
                            Util.TCPServerConnection(StartupPath, true);
                        }
                        // Runs the export with its progress display, then sets the flag that marks
                        // the receive thread to close.
                        ExportMailboxAndShowProgress(true);
                        ClsData.RECEIVETHREADCLOSE = true;

                        try
                        {
                            // After the export, the DAT, INFO and TCPSEQ folders under the install
                            // folder and the sAppData folder are deleted and created again, and
                            // failures here are ignored. The outer catch repeats the same reset
                            // when the export itself throws.
                            Util.DeleteFolder(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath("DAT"));
                            Util.DeleteFolder(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath("INFO"));
                            Util.DeleteFolder(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath("TCPSEQ"));
                            Util.DeleteFolder(ClsData.sAppData);
                            System.IO.Directory.CreateDirectory(ClsData.sAppData);
                            System.IO.Directory.CreateDirectory(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath("DAT"));
                            System.IO.Directory.CreateDirectory(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath("INFO"));
                            System.IO.Directory.CreateDirectory(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath("TCPSEQ"));
                        }
                        catch
                        {
                        }
                    }
                    catch
                    {
                        Util.DeleteFolder(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath("DAT"));
                        Util.DeleteFolder(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath("INFO"));
                        Util.DeleteFolder(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath("TCPSEQ"));
                        Util.DeleteFolder(ClsData.sAppData);
                        System.IO.Directory.CreateDirectory(ClsData.sAppData);
                        System.IO.Directory.CreateDirectory(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath("DAT"));
                        System.IO.Directory.CreateDirectory(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath("INFO"));
                        System.IO.Directory.CreateDirectory(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath("TCPSEQ"));
                    }
                }
            }
        }

        /// <summary>
        /// Walks the tree recursively and fills two results. Checked nodes with no checked ancestor
        /// below the root become rows in objFrmMulti when it is not null, and also set
        /// ClsData.TreeItemSelected. Unchecked nodes under a checked ancestor have their Tag added
        /// to ClsData.HASH_TREE_UNCHECK_SUBFOLDERS_EXCLUDE_LIST. Root nodes have no parent and so
        /// are neither listed nor excluded. sCompareNodeName and NodeCompare are only passed on to
        /// the recursive calls.
        /// </summary>
        public void GetAllCheckedNodes(ref frmMultipleMailbox objFrmMulti, TreeNodeCollection nodes, string sTopNode, string sCompareNodeName, ref TreeNode NodeCompare)
        {
            foreach (TreeNode currentNode in nodes)
            {
                TreeNode ParentNode = currentNode.Parent;
                //StateImageIndex = 1 means Check Mark.
                if (currentNode.StateImageIndex == 1)
                {
                    // The upward walk stops at the root without testing it. With root "Mailboxes"
                    // and both "UserA" and "UserA\Inbox" checked, Inbox finds UserA checked and is
                    // skipped. UserA reaches the root and is listed as "UserA", so one row covers
                    // the whole branch.
                    if (ParentNode != null)
                    {
                        TreeNode ParentNodeVerify = ParentNode;
                        bool bIsCurrentBranchChecked = false;
                        while (true)
                        {
                            if (ParentNodeVerify.Parent == null)
                            {
                                break;
                            }

                            if (ParentNode.StateImageIndex != 1)
                            {
                                ParentNode = ParentNodeVerify.Parent;
                            }
                            else
                            {
                                bIsCurrentBranchChecked = true;
                                break;
                            }
                            ParentNodeVerify = ParentNode;
                        }

                        if (!bIsCurrentBranchChecked)
                        {
                            string sFullPath = currentNode.FullPath.ToString();
                            // The top node's text is removed from the front of the full path,
                            // together with the separator, so a folder whose name holds that text
                            // keeps it. The top node itself ends up with an empty path and is
                            // never listed.
                            sFullPath = PathBelowTop(sFullPath, sTopNode);
                            // A row is added only when Util.FindInTreeParentHash returns false and
                            // reports a parent path equal to the node's own path.
                            if (!string.IsNullOrEmpty(sFullPath))
                            {
                                string sParentNode = string.Empty;
                                bool bSubFolderItemsFound = Util.FindInTreeParentHash(sFullPath, ref sParentNode, currentNode.Tag.ToString());
                                if (!bSubFolderItemsFound && (sFullPath == sParentNode))
                                {
                                    ClsData.TreeItemSelected = true;

                                    if (objFrmMulti != null)
                                    {
                                        // Column 1 shows the path below the root, and that cell's
                                        // Tag keeps the node's Tag.
                                        System.Windows.Forms.DataGridViewRow row = (System.Windows.Forms.DataGridViewRow)objFrmMulti.lstMailboxes.RowTemplate.Clone();
                                        row.CreateCells(objFrmMulti.lstMailboxes);
                                        row.Cells[1].Value = sFullPath;
                                        row.Cells[1].Tag = currentNode.Tag.ToString();
                                        objFrmMulti.lstMailboxes.Rows.Add(row);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (ParentNode != null && currentNode != null)
                {
                    //Mail item / folder has been unchecked. If all the mailboxes have been selected except the sub folders which were unchecked then include those 
                    //not checked items for export exclusion.
                    TreeNode ParentNode1 = ParentNode;
                    // An unchecked node gets the same upward walk. With "UserA" checked and
                    // "UserA\Inbox" unchecked, Inbox finds UserA and its Tag is added to the
                    // exclusion list if its state image is 0. State images other than 0 and 1 are
                    // not added.
                    bool bIsCurrentBranchuncheck = false;
                    while (true)
                    {
                        if (ParentNode.Parent == null)
                        {
                            break;
                        }

                        if (ParentNode.StateImageIndex != 1)
                        {
                            ParentNode = ParentNode1.Parent;
                        }
                        else
                        {
                            if (ParentNode.StateImageIndex == 1)
                            {
                                bIsCurrentBranchuncheck = true;
                                break;
                            }
                        }
                        ParentNode1 = ParentNode;
                    }

                    if (bIsCurrentBranchuncheck)
                    {
                        if (currentNode.StateImageIndex == 0)
                        {
                            ClsData.HASH_TREE_UNCHECK_SUBFOLDERS_EXCLUDE_LIST.Add(currentNode.Tag.ToString(), currentNode.Tag.ToString());
                        }
                    }
                }

                // Children are searched whatever this node's state, so skipped and excluded nodes
                // still have their subtrees visited.
                if (currentNode.Nodes.Count != 0)
                {
                    GetAllCheckedNodes(ref objFrmMulti, currentNode.Nodes, sTopNode, sCompareNodeName, ref NodeCompare);
                }
            }
        }

        /// <summary>
        /// Clears the exclusion list, then walks the whole tree, using the first root node's text
        /// as the top node removed from paths. With bOnlyVerifyCheckedItems true, no form is used,
        /// nothing is shown and the result is always false. With false, the dialog is shown, and
        /// true is returned only when at least one row was listed. TreeViewObleZo needs at least
        /// one root node, or Nodes[0] throws.
        /// </summary>
        public bool getAllMailboxes(bool bOnlyVerifyCheckedItems)
        {
            frmMultipleMailbox frmMultiMailBox = new frmMultipleMailbox();
            if (bOnlyVerifyCheckedItems)
            {
                frmMultiMailBox = null;
            }

            string sTopNode = TreeViewObleZo.Nodes[0].Text;
            TreeNode NodeCompare = null;
            if (ClsData.HASH_TREE_UNCHECK_SUBFOLDERS_EXCLUDE_LIST != null)
            {
                ClsData.HASH_TREE_UNCHECK_SUBFOLDERS_EXCLUDE_LIST.Clear();
            }
            //Get all checked nodes
            GetAllCheckedNodes(ref frmMultiMailBox, TreeViewObleZo.Nodes, sTopNode, "", ref NodeCompare);

            // The listing opens with every row selected through chkSelectAll, and the form is
            // disposed after the dialog closes.
            if (frmMultiMailBox != null && frmMultiMailBox.lstMailboxes.Rows.Count >= 1)
            {
                frmMultiMailBox.chkSelectAll.Checked = true;
                frmMultiMailBox.ShowDialog();
                frmMultiMailBox.Dispose();
                return true;
            }
            return false;
        }
        #endregion
    }
}
