using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Forms;

namespace ObleZo
{
    public partial class frmMainEDB : Form
    {
        #region Declaration

        [DllImport("user32.dll", EntryPoint = "SetParent")]
        private static extern IntPtr NativeSetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        private const int WM_NCHITTEST = 0x84;
        private const int WS_MINIMIZEBOX = 0x20000;

        private Hashtable HashConCalTask = new Hashtable();
        private ClsDatabase objClsdb = new ClsDatabase();
        private string sEmlMHTFileNameSubject = string.Empty;
        private string sPSTFilePath = string.Empty;
        private string sAppDataPath = string.Empty;
        private bool m_WindowMaximized = false;
        private bool bMoveFlag = false;
        private bool bMouseRightClick = false;
        private bool isProcessRunning = false;
        private int m_iWindowPosX = 0;
        private int m_iWindowPosY = 0;
        private Rectangle m_prvFormPosition;

        #endregion

        /// <summary>
        /// Opens the source frmEDBOST chose and builds the folder tree. EDB: frmChooseDB gives the
        /// EDB (and STM) file, dbConnect opens it, its layout sets ClsData.nexchangeversion, then the
        /// Mailbox table and the folder tables fill the tree table. OST/PST: GetFolderListFromOST.
        /// frmEDBOST shows the window only when none of FormChooseDBClose (chooser closed or EDB not
        /// opened), FileOpenErrorOST and DisplayVCPlusRedistMsg is set.
        /// </summary>
        public frmMainEDB()
        {
            InitializeComponent();
            // frmMainEDB_Load opens the window over the working area; sizing it before it has a handle
            // keeps Mono from losing the height in the DoEvents of frmMainEDB_Resize. Restore goes back
            // to the designer's size.
            m_prvFormPosition = Bounds;
            Bounds = Screen.PrimaryScreen.WorkingArea;
            sAppDataPath = Util.GetAppDataPath(Application.StartupPath);
            ClsData.sAppData = sAppDataPath;
            ClsData.ApplicationStartupPath = Application.StartupPath;
            objClsdb.sAppData = sAppDataPath;

            ClsMain objMain = new ClsMain();
            objMain.CreateEsedbFolderTable();
            objMain.CreateEsedbListViewFolderTable(ref ClsData.dtEsobleZo);
            objMain.CreateEsedbListViewFolderTable(ref ClsData.dtEsobleZoPST);

            if (ClsData.APPLICATION_TYPE == "EDB")
            {
                frmChooseDB objChooseDB = new frmChooseDB();
                objChooseDB.ShowDialog();
                // Mono leaves the other windows disabled when a modal form ends by Hide, as frmChooseDB does.
                foreach (Form objForm in Application.OpenForms)
                    objForm.Enabled = true;
                if (ClsData.FormChooseDBClose)
                {
                    return;
                }
                ClsData.sEDBPath = objChooseDB.RecoverEDBPath();
                ClsData.sSTMPath = objChooseDB.RecoverSTMPath();
                objChooseDB.Dispose();

                // The page size is in the database header at offset 236; Exchange 2003 files leave it
                // 0 and have 4 KB pages.
                long nFileSize = 0;
                Util.GetFileSize(ClsData.sEDBPath, out nFileSize);
                byte[] bHeader = new byte[240];
                using (FileStream fs = File.OpenRead(ClsData.sEDBPath))
                {
                    fs.Read(bHeader, 0, bHeader.Length);
                }
                int nPageSize = BitConverter.ToInt32(bHeader, 236) == 0 ? 4096 : BitConverter.ToInt32(bHeader, 236);
                if (!objClsdb.dbConnect(ClsData.sEDBPath, nPageSize, nFileSize))
                {
                    MessageBox.Show("Unable to open the Exchange Server database (EDB) file '" + ClsData.sEDBPath + "'. Ensure that the file is a valid EDB file.", "ObleZo");
                    ClsData.FormChooseDBClose = true;
                    return;
                }

                // "2013" is the marker GetOnlyTableNames puts before the Message_ tables; 2010 has
                // MsgHeader- tables; 2003 (4 KB pages) and 2007 have neither.
                if (ClsData.LstOnlyTables.Contains("2013"))
                    ClsData.nexchangeversion = 2013;
                else if (ClsData.LstOnlyTables.Exists(s => s.StartsWith(Util.GetTableNamePrefix(2010, "msgheader"), StringComparison.OrdinalIgnoreCase)))
                    ClsData.nexchangeversion = 2010;
                else
                    ClsData.nexchangeversion = nPageSize == 4096 ? ClsData.nExchange20032007 : 2007;

                // The mailbox names come first, as the folder readers name the mailbox roots from
                // them. Folder tables: Folders (2003/2007), Folder-<mailbox number> (2010: the number,
                // 3 digits, goes in front of the folder ids, which repeat across mailboxes) and
                // Folder_<mailbox number> (2013: the number goes to MBNUM).
                ClsData.GetMailboxes(ref objClsdb, "Mailbox");
                foreach (string sTable in ClsData.LstOnlyTables.ToArray())
                {
                    Match mFolder = Regex.Match(sTable, @"^Folders?(?:[-_](\w+))?$", RegexOptions.IgnoreCase);
                    if (mFolder.Success)
                    {
                        ClsData.GetFolders_General(ref objClsdb, sTable, ClsData.nexchangeversion == 2010 ? mFolder.Groups[1].Value : "", ClsData.nexchangeversion == 2013 ? mFolder.Groups[1].Value : "");
                    }
                }
            }
            else
            {
                int nStatus = OstToPst.GetFolderListFromOST(ClsData.sEDBPath);
                if (ClsData.DisplayVCPlusRedistMsg)
                {
                    MessageBox.Show("Unable to load the " + ClsData.APPLICATION_TYPE + " file reader (libpff). Install the Microsoft Visual C++ Redistributable and try again.", "ObleZo");
                    return;
                }
                if (nStatus != 0)
                {
                    MessageBox.Show("Unable to open the " + ClsData.APPLICATION_TYPE + " file '" + ClsData.sEDBPath + "'. Ensure that the file is a valid " + ClsData.APPLICATION_TYPE + " file.", "ObleZo");
                    ClsData.FileOpenErrorOST = true;
                    return;
                }
            }
            objMain.CreateTree(ref TreeViewObleZo, ClsData.sEDBPath, "all");
        }

        #region Tree and list

        /// <summary>
        /// Lists the items of the clicked folder in listMailView, with the load progress window.
        /// </summary>
        private void TreeViewObleZo_MouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (OPER_START || lblMailLoading.Visible || e.Node.Tag == null)
            {
                return;
            }
            frmLoadMailProgress objLoadProgress = new frmLoadMailProgress();
            try
            {
                FrmProgress progressDialog = null;
                DataRow drFolder = ClsData.dtEsedbTree.Select("AUTONO = " + e.Node.Tag)[0];
                listMailView.Rows.Clear();
                Util.ClearESOBLEZOTable();
                lblMailLoading.Visible = true;
                ProgressScreenLocation(objLoadProgress);
                objLoadProgress.Show(this);
                ReadFolderItems(drFolder, false, e.Node.FullPath, ref progressDialog, ref objLoadProgress, "", "");
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error TreeViewObleZo_MouseDoubleClick: " + ex.Message);
            }
            objLoadProgress.Close();
            lblMailLoading.Visible = false;
        }

        /// <summary>
        /// Reads one folder of the tree table into the list, or with bWritePst stages its items for
        /// the backend. OST/PST: the folder's libpff item is the number in PID. EDB tables: 2003/2007
        /// the folder's own table (GetTableName), bodies in Msg, attachments in 1-23; 2010
        /// MsgHeader-/Body-[mailbox number]; 2013 Message_/Attachment_[mailbox number].
        /// </summary>
        private void ReadFolderItems(DataRow drFolder, bool bWritePst, string sFolderPath, ref FrmProgress progressDialog, ref frmLoadMailProgress objLoadProgress, string sCloseClientFile, string sSocketFldData)
        {
            ClsMain objMain = new ClsMain();
            string sFldType = drFolder["TYPE"].ToString();
            if (ClsData.APPLICATION_TYPE != "EDB")
            {
                IntPtr ptrFolder = new IntPtr(Convert.ToInt64(drFolder["PID"]));
                OstToPst.GetMessagesOST(ref ptrFolder, ref objMain, ref progressDialog, ref objLoadProgress, ref listMailView, ref imageList1, bWritePst, sFolderPath, sFldType, sFolderPath, sCloseClientFile, sSocketFldData);
                return;
            }
            int nVersion = ClsData.nexchangeversion == 2010 || ClsData.nexchangeversion == 2013 ? ClsData.nexchangeversion : 2003;
            string sFolderId = drFolder["ID"].ToString();
            string sMbNum = "", sTableName, sBodyTableName = "Msg", sAttachmentTable = "1-23";
            if (nVersion == 2003)
            {
                sTableName = GetTableName(sFolderId, 2003);
            }
            else
            {
                sMbNum = GetMailboxNumber(drFolder);
                sFolderId = nVersion == 2013 ? sFolderId : sFolderId.Substring(sMbNum.Length);
                sBodyTableName = GetTableName(sMbNum, nVersion, Util.GetTableNamePrefix(nVersion, "body"));
                sTableName = nVersion == 2013 ? sBodyTableName : GetTableName(sMbNum, nVersion, Util.GetTableNamePrefix(nVersion, "msgheader"));
                sAttachmentTable = GetTableName(sMbNum, nVersion, Util.GetTableNamePrefix(nVersion, "attachment"));
            }
            string sPstFolder = sFolderPath;
            string sPstFileName = ClsData.OutPSTFileName;
            ClsMapi.GetFolderSummaryNoRedmp(ref objClsdb, sTableName, sFolderId, nVersion.ToString(), bWritePst, ref sPstFolder, 0, ref sPstFileName, sBodyTableName, sAttachmentTable, sMbNum, sFolderPath, ref progressDialog, ref objLoadProgress, ref listMailView, ref imageList1, sFldType, sCloseClientFile, sSocketFldData);
        }

        /// <summary>
        /// 2003/2007 (nVersion 2003): the folder's own table, "[replica id]-[counter]" in hex from its
        /// 16-digit folder id (0001000000000024 gives "1-24"). 2010/2013: sPrefix and the mailbox
        /// number sId ("Body-101", "Message_101").
        /// </summary>
        private string GetTableName(string sId, int nVersion, string sPrefix = "")
        {
            if (nVersion == 2003 && sId.Length == 16)
            {
                return Convert.ToInt64(sId.Substring(0, 4), 16).ToString("X") + "-" + Convert.ToInt64(sId.Substring(4), 16).ToString("X");
            }
            return sPrefix + sId;
        }

        // The table, named sPrefix + mailbox number, of the selected folder's mailbox (2010/2013).
        private void GetTableNameFromTree(int nVersion, string sPrefix, ref string sTableName)
        {
            DataRow[] drFolder = ClsData.dtEsedbTree.Select("AUTONO = " + TreeViewObleZo.SelectedNode.Tag);
            if (drFolder.Length > 0)
            {
                sTableName = GetTableName(GetMailboxNumber(drFolder[0]), nVersion, sPrefix);
            }
        }

        // A 2013 tree row has its mailbox number in MBNUM; a 2010 one in front of its ids.
        private string GetMailboxNumber(DataRow drFolder)
        {
            return ClsData.nexchangeversion == 2013 ? drFolder["MBNUM"].ToString() : drFolder["ID"].ToString().Substring(0, 3);
        }

        /// <summary>
        /// Shows the item whose AUTONO is sKey: its class picks the preview panel (Tag maildata,
        /// contactdata, calendardata or taskdata), whose boxes are emptied before the readers fill
        /// them.
        /// </summary>
        private void listMailView_ClickEvent(string sKey)
        {
            try
            {
                DataRow dRow = ClsData.dtEsobleZo.Select("AUTONO = " + sKey)[0];
                string sPanel = "maildata";
                switch (Util.GetPSTMailType(dRow["TYPE"].ToString()))
                {
                    case "IPM.Contact":
                    case "IPM.DistList":
                        sPanel = "contactdata";
                        break;
                    case "IPM.Appointment":
                        sPanel = "calendardata";
                        break;
                    case "IPM.Task":
                        sPanel = "taskdata";
                        break;
                }
                foreach (Control pnlPreview in splitRight.Panel2.Controls)
                {
                    if (pnlPreview.Tag == null)
                    {
                        continue;
                    }
                    pnlPreview.Visible = pnlPreview.Tag.ToString() == sPanel;
                    foreach (Control ctlPreview in pnlPreview.Controls)
                    {
                        if (ctlPreview is TextBox)
                        {
                            ctlPreview.Text = "";
                        }
                    }
                }
                RichTextBox.Clear();
                if (ClsData.APPLICATION_TYPE != "EDB")
                {
                    DisplayMailBodyAttchmentsOnUIOST(dRow, sPanel, ref HashConCalTask);
                    return;
                }
                // 2007 seek keys are "bytes#<Int64>", 2003 ones UTF-16 text (as ClsData.WriteItems reads them).
                string sSeekKey = dRow["SEEKKEY"].ToString();
                byte[] bSeekKey = sSeekKey.Contains("bytes#") ? BitConverter.GetBytes(Convert.ToInt64(sSeekKey.Substring(sSeekKey.IndexOf("bytes#") + 6))) : Encoding.Unicode.GetBytes(sSeekKey);
                DisplayMailBodyAttchmentsOnUI(dRow, ClsData.nexchangeversion == 2010 || ClsData.nexchangeversion == 2013 ? ClsData.nexchangeversion : 2003, sPanel, bSeekKey, sSeekKey);
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error listMailView_ClickEvent: " + ex.Message);
            }
        }

        /// <summary>
        /// Mono's DataGridView sorts by the cell text and never raises SortCompare: the rows are put
        /// in listMailView_SortCompare's order here (dates as dates, sizes as numbers); ties and rows
        /// it leaves unhandled keep their place.
        /// </summary>
        private void listMailView_Sorted(object sender, EventArgs e)
        {
            DataGridViewColumn clSorted = listMailView.SortedColumn;
            if (Type.GetType("Mono.Runtime") == null || clSorted == null)
            {
                return;
            }
            int nDirection = listMailView.SortOrder == SortOrder.Descending ? -1 : 1;
            List<DataGridViewRow> lstRows = new List<DataGridViewRow>();
            foreach (DataGridViewRow dgRow in listMailView.Rows)
            {
                lstRows.Add(dgRow);
            }
            lstRows.Sort((dgRow1, dgRow2) =>
            {
                DataGridViewSortCompareEventArgs args = new DataGridViewSortCompareEventArgs(clSorted, dgRow1.Cells[clSorted.Index].Value, dgRow2.Cells[clSorted.Index].Value, dgRow1.Index, dgRow2.Index);
                listMailView_SortCompare(listMailView, args);
                return args.Handled && args.SortResult != 0 ? args.SortResult * nDirection : dgRow1.Index.CompareTo(dgRow2.Index);
            });
            listMailView.Rows.Clear();
            listMailView.Rows.AddRange(lstRows.ToArray());
        }

        private void AddToAttachmentList(string sAttachments, ref ListView lstAttachments)
        {
            lstAttachments.Items.Clear();
            foreach (string sName in sAttachments.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                lstAttachments.Items.Add(sName.Trim());
            }
        }

        /// <summary>
        /// Shows the body as text in RichTextBox (RTF through Util.ConvertRTF2TEXT, HTML without its
        /// markup). For a Save As (nSaveAsEmlMhtMsgHtmlTxtRtf set) it also writes the item as EML and
        /// MHT from the body and REDEMPTION_OBJPARAM: ClsData.EMLFILENAME and MHTFILENAME, which
        /// SaveAsEMLMHT copies. sConatactCalender_Mail is "MAIL" for mail and tasks.
        /// </summary>
        private void LoadEmailBodyToSpecificControl(ref string sBody, string sConatactCalender_Mail)
        {
            string sText = sBody.TrimStart().StartsWith("{\\rtf") ? Util.ConvertRTF2TEXT(sBody) : sBody;
            string sHtml = sText;
            if (Regex.IsMatch(sText, @"<(html|body|div|p|br|table|meta)\b", RegexOptions.IgnoreCase))
            {
                sText = Regex.Replace(sText, @"<(head|style|script)\b.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                sText = Regex.Replace(sText, @"<br\s*/?>|</(p|div|tr)>", "\n", RegexOptions.IgnoreCase);
                sText = HttpUtility.HtmlDecode(Regex.Replace(sText, "<[^>]*>", ""));
            }
            else
            {
                // The readers turn characters above U+00FF into numeric entities (Util.ConvertToHTMLEncode).
                sText = HttpUtility.HtmlDecode(sText);
                sHtml = "<html><body>" + HttpUtility.HtmlEncode(sText).Replace("\n", "<br>") + "</body></html>";
            }
            RichTextBox.Text = sText;

            if (Util.ReturnBoolean(ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf))
            {
                bool bAttAdded = false;
                string sHtmlFile = Path.Combine(ClsData.sAppData, Guid.NewGuid().ToString() + ".html");
                File.WriteAllText(sHtmlFile, sHtml, Encoding.UTF8);
                ClsData.ChilkatOutlookEmbeddedData(sHtmlFile, Path.ChangeExtension(sHtmlFile, ".eml"), sHtml, ClsData.REDEMPTION_OBJPARAM, ref bAttAdded, false, false, false);
            }
        }

        private void LoadEmailBodyToSpecificControlOST(ref string sBody, string sConatactCalender_Mail)
        {
            LoadEmailBodyToSpecificControl(ref sBody, sConatactCalender_Mail);
        }

        #endregion

        #region Export

        /// <summary>
        /// Asks where the output goes. "PST": the location browser of btnPSTLocation when no PST
        /// location is set yet. Save As types: a folder, left in sEmlMHTFileNameSubject ("" when
        /// cancelled).
        /// </summary>
        private void InitialMsgBeforeExport(string sFileSaveAsType)
        {
            sEmlMHTFileNameSubject = "";
            if (sFileSaveAsType == "PST")
            {
                if (string.IsNullOrEmpty(textPSTLocation.Text.Trim()))
                {
                    btnPSTLocation_Click(this, EventArgs.Empty);
                }
                return;
            }
            folderBrowserDialog1.Description = "Select the folder where you wish to save the " + sFileSaveAsType + " file.";
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                sEmlMHTFileNameSubject = folderBrowserDialog1.SelectedPath;
            }
        }

        /// <summary>
        /// Save As MSG, HTML, TXT or RTF of a mail: ObleZoPST.exe makes sSaveAsFile from the EML copied to
        /// sEmlFile (ObleZoPST ClsData.CreateMSGStore / CreateMhtEmlFromRedemption, which delete the EML) on the one
        /// command of its run, "::SAVEAS::[file]::mail::[message class]::[EML]::[type]", then writes
        /// INFO\[sequence name].server and ends. In debug mode an externally started backend takes it, as for an export.
        /// </summary>
        private void SaveAsFromEml(string sSaveAsFile, string sEmlFile, string sFileSaveAsType)
        {
            string sTempPath = Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", ""));
            string sSeqName = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(sTempPath + "TCPSEQ");
            Directory.CreateDirectory(sTempPath + "INFO");
            Util.binary_writer_encode(sTempPath + Util.FormatFolderPath("TCPSEQ") + sSeqName + "1", "::SAVEAS::" + sSaveAsFile + "::mail::" + ClsData.SaveAsEmlMhtMsgConCalType + "::" + sEmlFile + "::" + sFileSaveAsType, Encoding.UTF8);
            Util.binary_writer_encode(sTempPath + "tcpseqname", sSeqName, Encoding.UTF8);
            System.Diagnostics.Process objPST = null;
            if (!ClsData.PSTEXE_DEBUG_APPLICATION)
            {
                ClsData.PSTEXEID = "";
                Util.TCPServerConnection(sTempPath, true);
                ClsData.RECEIVETHREADCLOSE = true;
                try
                {
                    objPST = System.Diagnostics.Process.GetProcessById(Convert.ToInt32(ClsData.PSTEXEID));
                }
                catch
                {
                    return;
                }
            }
            while (!File.Exists(sTempPath + Util.FormatFolderPath("INFO") + sSeqName + ".server") && (objPST == null || !objPST.HasExited))
            {
                Thread.Sleep(10);
            }
        }

        // A new export counts from 0; sPSTFilePath names its location in the closing messages.
        private void ClearStatus()
        {
            TotalPSTitems = 0;
            ClsData.TOTAL_MAILS_EXPORTED = 0;
            sPSTFilePath = textPSTLocation.Text;
        }

        // Where user32 is missing (Mono) the progress window stays a window of its own.
        private static IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent)
        {
            try
            {
                return NativeSetParent(hWndChild, hWndNewParent);
            }
            catch
            {
                return IntPtr.Zero;
            }
        }

        private void ProgressScreenLocation(FrmProgress progressDialog)
        {
            progressDialog.StartPosition = FormStartPosition.Manual;
            progressDialog.Location = new Point(this.Left + (this.Width - progressDialog.Width) / 2, this.Top + (this.Height - progressDialog.Height) / 2);
        }

        // The node whose path below the tree's root is sPath and whose Tag (AUTONO) is sTag.
        private void SelectMailboxFoldersForExport(TreeNodeCollection nodes, string sTopNode, string sPath, string sTag, ref TreeNode treeNode)
        {
            foreach (TreeNode currentNode in nodes)
            {
                if (currentNode.Tag != null && currentNode.Tag.ToString() == sTag && PathBelowTop(currentNode.FullPath, sTopNode) == sPath)
                {
                    treeNode = currentNode;
                }
                SelectMailboxFoldersForExport(currentNode.Nodes, sTopNode, sPath, sTag, ref treeNode);
            }
        }

        // The path below the tree's root: the root's text is taken off the front only, so a folder whose name holds
        // it keeps it, and the root itself gives "".
        private static string PathBelowTop(string sFullPath, string sTopNode)
        {
            return sFullPath.StartsWith(sTopNode + "\\") ? sFullPath.Substring(sTopNode.Length + 1) : sFullPath == sTopNode ? "" : sFullPath;
        }

        private void SetSelTreeNode(TreeNode treeNode)
        {
            TreeViewObleZo.SelectedNode = treeNode;
        }

        /// <summary>
        /// Exports the selected node and the folders below it that ClsMain.EnumerateTreeTableForPSTExport
        /// lists (not the unchecked ones). For each folder the backend gets the command
        /// "PST_MB_FOLDER_TYPE::[PST location]::[mailbox]::[folder path]::[target]::[folder class]::[close
        /// file]::NEWFOLDER", the folder's items are staged in DAT, then INFO\[close file].client is
        /// written and the backend's INFO\[close file].server awaited.
        /// </summary>
        private void MailsToOutlook(string sFilePath, ref FrmProgress progressDialog, object objReserved)
        {
            TreeNode nodeMailbox = TreeViewObleZo.SelectedNode;
            if (nodeMailbox == null || nodeMailbox.Tag == null)
            {
                return;
            }
            string sTopNode = TreeViewObleZo.Nodes[0].Text;
            string sSelectedPath = PathBelowTop(nodeMailbox.FullPath, sTopNode);
            while (nodeMailbox.Level > 1)
            {
                nodeMailbox = nodeMailbox.Parent;
            }
            string sTempPath = Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", ""));
            string sTarget = ClsData.OFFICE365_LIVEEXCHANGE == "PST" ? "PSTFROMCLIENT" : ClsData.OFFICE365_LIVEEXCHANGE + "FROMCLIENT" + Convert.ToString(ClsData.MultipleMailboxes365Hash[sSelectedPath.ToLower()]);
            ClsData.Mailboxname = nodeMailbox.Text;
            ClsData.MailFolderPath = sTempPath + Util.FormatFolderPath("DAT");
            ClsData.dtPSTFolders.Clear();
            new ClsMain().EnumerateTreeTableForPSTExport(ref ClsData.dataSetTree, TreeViewObleZo.SelectedNode.Tag.ToString(), nodeMailbox.Tag.ToString(), sSelectedPath, sFilePath, ref progressDialog);

            frmLoadMailProgress objLoadProgress = null;
            foreach (KeyValuePair<string, string> kvFolder in ClsData.dtPSTFolders)
            {
                if (ClsData.CANCEL_OPERATION || ClsData.DEMO_APP_EXPORT_STOP)
                {
                    break;
                }
                DataRow drFolder = ClsData.dtEsedbTree.Select("AUTONO = " + kvFolder.Key)[0];
                string sCloseClientFile = Guid.NewGuid().ToString();
                string sMsg = "PST_MB_FOLDER_TYPE::" + (sFilePath == "" ? ClsData.OFFICE365_LIVEEXCHANGE : sFilePath) + "::" + ClsData.Mailboxname + "::" + kvFolder.Value + "::" + sTarget + "::" + Util.GetPSTMailType(drFolder["TYPE"].ToString(), "IPF") + "::" + sCloseClientFile + "::NEWFOLDER";
                ClsData.TCP_FILE_INDX_SEQUENCE++;
                Util.binary_writer_encode(sTempPath + Util.FormatFolderPath("TCPSEQ") + ClsData.TCP_FILE_NAME_SEQUENCE + ClsData.TCP_FILE_INDX_SEQUENCE.ToString(), sMsg, Encoding.UTF8);
                progressDialog.SetlblFileFolderName("Exporting folder: " + kvFolder.Value);
                long nFolderItems = TotalPSTitems;
                ReadFolderItems(drFolder, true, kvFolder.Value, ref progressDialog, ref objLoadProgress, sCloseClientFile, sMsg);

                Util.WriteTxtFile(sTempPath + Util.FormatFolderPath("INFO") + sCloseClientFile + ".client", "", Encoding.UTF8);
                while (!File.Exists(sTempPath + Util.FormatFolderPath("INFO") + sCloseClientFile + ".server") && !ClsData.CANCEL_OPERATION)
                {
                    Thread.Sleep(10);
                    Application.DoEvents();
                }
                WriteReport(kvFolder.Value.Trim('\\') + ": " + (TotalPSTitems - nFolderItems) + " items exported", sFilePath == "" ? ClsData.OFFICE365_LIVEEXCHANGE : sFilePath);
            }
        }

        // The report of the latest export, Session\Report.txt beside the program (btnViewLog_Click): a header
        // when the export's first folder is done (REPORT_HEADER is cleared as an export starts), then a line a folder.
        private static void WriteReport(string sLine, string sTarget)
        {
            try
            {
                string sReport = Path.Combine(Application.StartupPath, "Session", "Report.txt");
                Directory.CreateDirectory(Path.GetDirectoryName(sReport));
                if (!ClsData.REPORT_HEADER)
                {
                    File.WriteAllText(sReport, "ObleZo export report, " + DateTime.Now + Environment.NewLine + "Source: " + ClsData.sEDBPath + Environment.NewLine + "Target: " + sTarget + Environment.NewLine + Environment.NewLine);
                    ClsData.REPORT_HEADER = true;
                }
                File.AppendAllText(sReport, sLine + Environment.NewLine);
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error WriteReport: " + ex.Message);
            }
        }

        #endregion
    }
}
