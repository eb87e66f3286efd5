/*
 * Reads rows from ESE database tables through ManagedEsent and turns each row into one delimited
 * string by running a list of column formatter delegates and joining their quoted results.
 * GetFolders_New scans a folder table and passes each split record to
 * ClsMain.AddFoldersToTreeTable. GetFoldersViewNoRedemption seeks to the messages of one folder
 * and rebuilds each record into a fixed array for FillDataToEsobleZoTable. In list mode it then
 * shows the newest row through LoadIndividualMailsInToListView; in PST mode it filters the rows of
 * dtEsobleZoPST through IncludeExcludeMails and hands them to GetWriteDataNoRedmp. The methods
 * share static ClsData state, such as CANCEL_OPERATION, DEMO_APP_EXPORT_STOP, REDEMPTION_OBJPARAM,
 * the TcpServerMsg strings and the trial counters, and WaitForBackendToMerge holds each record
 * back until the back end has caught up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Isam.Esent.Interop;
using ObleZo;

///-----------------------------------------------------------------------
/// <summary>
///   Class ClsData
/// </summary>
///-----------------------------------------------------------------------

namespace ObleZo
{
    public partial class ClsData
    {
        #region "Main Functions"

        //*********************************************************************
        //
        //     Method: GetFolders_New
        //
        //*********************************************************************
        /// <summary>
        /// Fetch folder entries from the table and add them to the folder tree table.
        /// </summary>
        public static void GetFolders_New(JET_SESID session, JET_DBID dbid, string tableName, string sPrefix,
                                                  string sMBNUM,
                                                  List<Func<JET_SESID, JET_TABLEID, string>> columnFormatters_mails)
        {
            // The backspace character separates column values in the joined record, and the same
            // character is used again to split the record further down.
            char[] cRowDelimiter    = new char[] { '\b' };
            string strRowDelimiter  = new string(cRowDelimiter);
            ClsMain objMain         = new ClsMain();
            try
            {
                // The table is opened read-only, and the using block disposes it even when the
                // scan throws.
                using (var table = new Table(session, dbid, tableName, OpenTableGrbit.ReadOnly))
                {
                    // The sequential hint set here is paired with JetResetTableSequential after
                    // the loop.
                    Api.JetSetTableSequential(session, table, SetTableSequentialGrbit.None);
                    // Because the loop is do-while, its body runs once while the cursor still sits
                    // before the first row. TryMoveNext at the bottom steps through the rows and
                    // returns false after the last one.
                    Api.MoveBeforeFirst(session, table);
                    do
                    {
                        try
                        {
                            // The query is lazy, so the formatters read the current row only when
                            // the join below enumerates it. Each value is quoted before it is
                            // joined.
                            var values = from formatter in columnFormatters_mails
                                         select QuoteForCsv(formatter(session, table));
                            string sEdbRecord = string.Empty;
                            // If the join throws, the exception is swallowed and sEdbRecord stays
                            // empty, so the check below skips the row instead of adding a partial
                            // folder.
                            try
                            {
                                sEdbRecord = Util.ToCommaDelimitedJoinString(values, strRowDelimiter);
                            }
                            catch(Exception ex)
                            {
                                ex.ToString();
                            }


                            if (!string.IsNullOrEmpty(sEdbRecord))
                            {
                                // nexchangeversion is a static field. For 2013 the record holds
                                // positional values: 0 is the folder type, 1 the item count, 2 the
                                // display name and 3 the folder id.
                                if (nexchangeversion == 2013)
                                {
                                    if (DEBUG_APPLICATION)
                                    {
                                        Util.WriteTrace("GetFolders_New : " + sEdbRecord);
                                    }

                                    string[] sArrData = sEdbRecord.Split(new char[] { '\b' });
                                    // Records shorter than the check allows are passed over, and
                                    // any exception inside this try is swallowed by the empty
                                    // catch, so one bad row never ends the scan.
                                    if (sArrData.Length >= 3)
                                    {
                                        // The seven slots follow the order that
                                        // AddFoldersToTreeTable reads. The parent id, the parent
                                        // name and the common entry id stay empty for this layout.
                                        string[] sFldArr = new string[7];
                                        sFldArr[0] = "";     //"ParentFolderId"    - PARENT FOLDER ID
                                        sFldArr[1] = "";     //"ParentDisplayName" - PARENT FOLDER NAME
                                        sFldArr[2] = sArrData[2];  //"DisplayName"       - FOLDER NAME
                                        sFldArr[3] = sArrData[3];  //"FolderId"          - FOLDER ID
                                        sFldArr[4] = "";     //"CommEntryId"       - NOT USED (OPTIONAL FOR 2003)
                                        sFldArr[5] = sArrData[1];  //"ItemCount"         - MAIL ITEM COUNT
                                        sFldArr[6] = sArrData[0];  //"FolderType"        - FOLDER TYPE
                                        // The mailbox number sMBNUM is passed only on this path.
                                        // The other layout passes an empty string.
                                        objMain.AddFoldersToTreeTable(ref sFldArr, sPrefix, sMBNUM, "");
                                    }
                                }
                                else
                                {
                                    if (DEBUG_APPLICATION)
                                    {
                                        Util.WriteTrace("GetFolders_New : " + sEdbRecord);
                                    }

                                    // For other versions the split record is passed on unchanged,
                                    // so its values must already be in the tree-table order.
                                    string[] sArrData = sEdbRecord.Split(new char[] { '\b' });
                                    // Fewer than five values means the record is ignored. With
                                    // five or more, the whole array is forwarded, including any
                                    // extra values.
                                    if (sArrData.Length >= 5)
                                    {
                                        objMain.AddFoldersToTreeTable(ref sArrData, sPrefix, "", "");
                                    }
                                }

                            }
                        }
                        catch
                        { }
                    }
                    while (Api.TryMoveNext(session, table));
                    // The sequential hint is cleared once the scan finishes.
                    Api.JetResetTableSequential(session, table, ResetTableSequentialGrbit.None);

                }

            }
            catch (Exception ex)
            {
                // A failure to open or scan the table is only traced, and the caller gets no
                // error. The tree table keeps whatever folders were added before the failure.
                Util.WriteTrace(ex.ToString());
            }

        }

        //*********************************************************************
        //
        //     Method: LoadIndividualMailsInToListView
        //
        //*********************************************************************
        /// <summary>
        ///  Function to load individual mail items into List view
        /// </summary>
        public static void LoadIndividualMailsInToListView(DataGridView objLstViewMail, ImageList objImageList,
                                                           DataRow dr, frmLoadMailProgress objLoadProgess, string nVer)

        {
            // objMain maps the lowercased item type to an image index in objImageList.
            ClsMain objMain = new ClsMain();
            string sSubject = string.Empty;
            string sAttachStatus = string.Empty;
            int attImgIndex = 0;
            attImgIndex++;

            // A non-empty REPLY prefix is joined to the subject with a space. For example, REPLY
            // "RE:" and SUBJECT "Budget" give "RE: Budget". An empty REPLY leaves the subject
            // alone.
            sSubject = dr["REPLY"].ToString();
            if (string.IsNullOrEmpty(sSubject))
            {
                sSubject = dr["SUBJECT"].ToString();
            }
            else
            {
                sSubject = sSubject + " " + dr["SUBJECT"].ToString();
            }

            // The type is lowercased here, so the Contains test below matches "IPM.Contact" as
            // well as "ipm.contact".
            string sType = dr["TYPE"].ToString().ToLower();
            string sFrom = dr["FROM"].ToString();
            bool bCont = false;
            if (sType.ToLower().Contains("contact"))
            {
                bCont = true;
            }

            // Only for contact items when nVer is "2013", a non-empty FROM value replaces the
            // subject in the subject column.
            if (bCont && nVer == "2013" && !string.IsNullOrEmpty(sFrom))
            {
                sSubject = sFrom;
            }

            int index = objMain.ReturnImgIndex(sType);
            // The attachment icon defaults to 24, which is kept for an empty ATTSTAT and for
            // "false". "true" and any other non-empty text, such as "1", give 23.
            int attIndex = 24;
            sAttachStatus = dr["ATTSTAT"].ToString();
            if (!string.IsNullOrEmpty(sAttachStatus))
            {
                if (sAttachStatus.ToLower() == "true")
                {
                    attIndex = 23;
                }
                else if (sAttachStatus.ToLower() == "false")
                {
                    attIndex = 24;
                }
                else
                {
                    attIndex = 23;
                }
            }

            // Cloning the row template keeps the grid's default row style. CreateCells must run
            // before the Cells collection can be indexed, because it builds one cell for each
            // column of objLstViewMail.
            DataGridViewRow row = (DataGridViewRow)objLstViewMail.RowTemplate.Clone();
            row.CreateCells(objLstViewMail);
            // Cell order: 0 is the type icon, 1 the attachment icon, 2 the sender, 3 the subject,
            // 4 the recipients, 5 the sent date, 6 the received date and 7 the size.
            row.Cells[0].Value = objImageList.Images[index];
            row.Cells[1].Value = objImageList.Images[attIndex];
            // The attachment icon's Tag keeps the image index as text, so the row carries its
            // attachment state apart from the bitmap.
            row.Cells[1].Tag = attIndex.ToString();
            row.Cells[2].Value = dr["FROM"].ToString();
            row.Cells[3].Value = sSubject;
            row.Cells[4].Value = dr["To"].ToString();
            row.Cells[5].Value = dr["DTSENT"].ToString();
            row.Cells[6].Value = dr["DTRECVD"].ToString();
            row.Cells[7].Value = dr["MAILSIZE"].ToString();
            // The row Tag holds AUTONO from the source DataRow, which ties the grid row back to
            // its record.
            row.Tag = dr["AUTONO"].ToString();
            objLstViewMail.Rows.Add(row);
            // The progress labels show the subject just added and the static MAILSAUTONO counter.
            // Application.DoEvents lets the form repaint and handle input while rows keep coming
            // in.
            if (objLoadProgess != null)
            {
                objLoadProgess.SetlblFileFolderName("Mail items: " + sSubject);
                objLoadProgess.SetlblTotalItems("Total items listed :" + ClsData.MAILSAUTONO.ToString());
                Application.DoEvents();
            }
        }

        //*********************************************************************
        //
        //     Method: GetFoldersViewNoRedemption
        //
        //*********************************************************************
        /// <summary>
        /// Fetching all the mail Items from the table using the session db.
        /// Displaying the mail items in the list view.
        /// </summary>
        /// <param name="objClsDb">Database Object</param>
        /// <param name="tableName">Table Name</param>

        public static void GetFoldersViewNoRedemption(ref ClsDatabase objClsDb, string tableName, string sSelectedFldID,
                                                      List<Func<JET_SESID, JET_TABLEID, string>> columnFormatters_mails,
                                                      string bVersion, bool bWritePst, ref string objPstFolder,
                                                      long RecordCountVal, ref string sPstFileName,
                                                      string sBodyTableName, string sAttachmentTable, string sMbNum,
                                                      string sFolderPath, ref Hashtable HashColumnIndex,
                                                      FrmProgress progressDialog, frmLoadMailProgress objLoadProgress,
                                                      DataGridView objLstViewMail, ImageList objImageList, 
                                                      string sFldType, string sCloseClientFile, string sSocketFldData)
        {
           // This multi-character delimiter is used both to join and to split a record. If a
           // column value contains it, the split count changes and the length check below drops
           // the record.
           string strRowDelimiter = "^&*(IMSPLEDBTREE@#$!";

           // bSegregate is set only for 2013 and is passed to FillDataToEsobleZoTable with every
           // row.
           bool bSegregate = false;
           // arrData holds the record in the layout FillDataToEsobleZoTable reads. For 2013,
           // arrData2013 keeps the raw split values and arrData is filled from them.
           string[] arrData = new string[15];
           string[] arrData2013 = new string[15];

           ClsMain objMain = new ClsMain();
           string sSendRecvSub = "";
           int idFolderId = 0;
           // nWrittenCnt is the number of dtEsobleZo rows already shown in the grid. It keeps one
           // grid row per new table row.
           int nWrittenCnt = 0;
           ClsMain objClass = new ClsMain();

           // The session and database id come from the caller's open database object and are used
           // for every table call below.
           var session = objClsDb.dbSessid;
           var dbid    = objClsDb.dbDbid;
            try
            {
                // With no formatters there is nothing to read, and the method returns without
                // opening the table.
                if (columnFormatters_mails.Count > 0)
                {
                    using (var table = new Table(session, dbid, tableName, OpenTableGrbit.ReadOnly))
                    {
                        try
                        {
                            Api.JetSetTableSequential(session, table, SetTableSequentialGrbit.None);

                            // For 2010 and 2013 the selected folder id is turned into key bytes
                            // and used to seek on a folder-ordered index. SeekGE places the cursor
                            // on the first entry at or after the key, so the scan starts at that
                            // folder's messages. The scan is later ended with break once a row's
                            // folder id no longer matches.
                            if (bVersion == "2010")
                            {
                                byte[] bArr = Util.StringToByteArray(sSelectedFldID);
                                Api.JetSetCurrentIndex(session, table, "MsgHeader FIDMID Index");
                                Api.MakeKey(session, table, bArr, MakeKeyGrbit.NewKey);
                                Api.JetSeek(session, table, SeekGrbit.SeekGE);
                            }
                            else if (bVersion == "2013")
                            {
                                // bSegregate becomes true only on this path.
                                bSegregate = true;
                                byte[] bArr = Util.StringToByteArray(sSelectedFldID);
                                Api.JetSetCurrentIndex(session, table, "MessageUnique");
                                Api.MakeKey(session, table, bArr, MakeKeyGrbit.NewKey);
                                Api.JetSeek(session, table, SeekGrbit.SeekGE);
                            }
                        }
                        catch (Exception ex)
                        {
                            // If choosing the index or seeking fails, the error is only traced.
                            // The loop below still runs from wherever the cursor is.
                            Util.WriteTrace("Error GetFoldersViewNoRedemption: " + ex.Message);
                        }

                       do
                       {
                            // HTMLCODEPAGE is reset for each record, so a code page from the
                            // previous item is not carried over.
                            HTMLCODEPAGE = "";
                            // The back end can send a new output file name as a message starting
                            // with "::PSTNAME::". For example, "::PSTNAME::x.pst" yields "x.pst".
                            // OutPSTFileName changes only when the name differs from the current
                            // one.
                            if (!string.IsNullOrEmpty(ClsData.TcpServerMsgPST) && ClsData.TcpServerMsgPST.Contains("::PSTNAME"))
                            {
                                string sPstName = ClsData.TcpServerMsgPST.Replace("::PSTNAME::", "");
                                if (!string.IsNullOrEmpty(sPstName))
                                {
                                    if (sPstName != ClsData.OutPSTFileName)
                                    {
                                        ClsData.OutPSTFileName = sPstName;
                                        if (!string.IsNullOrEmpty(ClsData.OutPSTFileName))
                                        {
                                            Util.WriteTrace("PST Path : " + ClsData.OutPSTFileName);
                                        }
                                    }
                                }

                                if (progressDialog != null && ClsData.OFFICE365_LIVEEXCHANGE == "PST")
                                {
                                    progressDialog.SetDisplayLocation("PST Location: " + ClsData.OutPSTFileName);
                                }

                                // The message is cleared after it is handled, so the same name is
                                // applied only once.
                                ClsData.TcpServerMsgPST = string.Empty;
                            }

                            // Cancellation is checked both before and after the wait, because the
                            // wait pumps UI messages and the flag can be set while it runs.
                            if (CANCEL_OPERATION)
                            {
                                break;
                            }

                            // Blocks until the back end reports it is nearly caught up, a marker
                            // file appears, or the mail folder holds few files. See
                            // WaitForBackendToMerge.
                            ClsData.WaitForBackendToMerge(sCloseClientFile);

                            // Per-item globals are reset here: a fresh GUID suffix, empty
                            // character sets and code pages, an empty parameter table and an empty
                            // attachment list. This keeps values from the previous message out of
                            // this one.
                            ClsData.GlobalGuid = "." + Guid.NewGuid().ToString();
                            ClsData.sCharSet = "";
                            ClsData.sCharSet2 = "";
                            ClsData.CodePageValue = "";
                            ClsData.CodePageValue2 = "";
                            ClsData.HTMLCharSet = "";
                            ClsData.REDEMPTION_OBJPARAM.Clear();
                            ClsData.AttachFilelist = string.Empty;
                            // RecordCountVal is passed by value, so this count is local to the
                            // call. It drives the DoEvents pacing below, once every 10 records.
                            RecordCountVal++;
                            if (CANCEL_OPERATION)
                            {
                                break;
                            }

                            try
                            {
                                if ((RecordCountVal % 10) == 0)
                                {
                                    Application.DoEvents();
                                }

                              
                                // As in GetFolders_New, the formatters run when the join
                                // enumerates the query, and a failed join leaves the record empty.
                                var values = from formatter in columnFormatters_mails
                                             select QuoteForCsv(formatter(session, table));

                                string sMbRecord = string.Empty;
                                try
                                {
                                    sMbRecord = Util.ToCommaDelimitedJoinString(values, strRowDelimiter);
                                }
                                catch (Exception ex)
                                { ex.ToString(); }

                                // Inside a do-while, continue jumps to the TryMoveNext condition,
                                // so an empty record still moves the cursor forward.
                                if (string.IsNullOrEmpty(sMbRecord))
                                {
                                    continue;
                                }

                                if (DEBUG_APPLICATION)
                                {
                                    Util.WriteTrace("DATA : " + sMbRecord);
                                }
                                
                                // nIndexVal is the field count a record must have: 14 for "2003"
                                // and "2013", 15 for "2010". For any other version it stays 0, and
                                // because Split always returns at least one element, no record
                                // passes the length check.
                                int nIndexVal = 0;
                                int nLen = 0;
                                if (bVersion == "2003" || bVersion == "2013")
                                {
                                    nIndexVal = 14;
                                }
                                else if (bVersion == "2010")
                                {
                                    nIndexVal = 15;
                                }

                                Array.Clear(arrData, 0, arrData.Length);
                                if (bVersion != "2013")
                                {
                                    // Other versions split straight into arrData, and nLen must
                                    // equal nIndexVal for the record to be used.
                                    arrData = sMbRecord.Split(new string[] { strRowDelimiter }, StringSplitOptions.None);
                                    nLen = arrData.Length;
                                }
                                else
                                {
                                    Array.Clear(arrData2013, 0, arrData2013.Length);
                                    arrData2013 = sMbRecord.Split(new string[] { strRowDelimiter }, StringSplitOptions.None);
                                    // If the FolderId column is known and this row's value differs
                                    // from the selected folder, the scan has left that folder's
                                    // index range, and break ends the whole loop.
                                    idFolderId = Util.GetColumnIndex("FolderId", ref HashColumnIndex);
                                    if (idFolderId != -1)
                                    {
                                        if (arrData2013[idFolderId] != sSelectedFldID)
                                        {
                                            break;
                                        }
                                    }

                                    // FromToSubjectFormatting2013 fills arrData, passed by ref,
                                    // from the raw values and returns the text kept in
                                    // sSendRecvSub. nLen is then set to nIndexVal, so 2013 records
                                    // always pass the length check.
                                    sSendRecvSub = objMain.FromToSubjectFormatting2013(arrData2013, ref arrData, sMbNum);
                                    nLen = nIndexVal;
                                }

                                // Records whose field count does not match are skipped silently,
                                // and the scan moves on.
                                if (nLen == nIndexVal)
                                {
                                    bool bZeroSized = false;
                                    int nDtSentIndex = 0;
                                    int nSubIndex = 0;
                                    int nFromIndex = 0;
                                    if (bVersion != "2013")
                                    {
                                        // For older versions the sent date, subject and sender
                                        // positions are looked up by column name; S4031 falls back
                                        // to Se04 for the sender. For 2013 they are fixed positions
                                        // in the rebuilt array.
                                        nDtSentIndex    = Util.GetColumnIndex("T39", ref HashColumnIndex);
                                        nSubIndex = Util.GetColumnIndex("Se1d", ref HashColumnIndex);
                                        nFromIndex = Util.GetColumnIndex("S4031", ref HashColumnIndex);
                                        if (nFromIndex == -1)
                                        {
                                            nFromIndex = Util.GetColumnIndex("Se04", ref HashColumnIndex);
                                        }
                                    }
                                    else
                                    {
                                        nDtSentIndex = 9;
                                        nSubIndex = 8;
                                        nFromIndex = 7;
                                    }
                                    
                                    // A record with no sender, no subject and no sent date
                                    // is treated as empty and is neither listed nor exported.
                                    if (string.IsNullOrEmpty(arrData[nFromIndex]) && string.IsNullOrEmpty(arrData[nSubIndex]) &&
                                        string.IsNullOrEmpty(arrData[nDtSentIndex]))
                                    {
                                        bZeroSized = true;
                                    }

                                    if (!bZeroSized)
                                    {
                                        // The table name given to FillDataToEsobleZoTable is "Msg"
                                        // for 2003 and the scanned table's name for 2010 and 2013.
                                        // For any other version it stays empty.
                                        string sTableName = "";
                                        if (bVersion == "2003")
                                        {
                                            sTableName = "Msg";
                                        }
                                        else if (bVersion == "2010")
                                        {
                                            sTableName = tableName;
                                            // For 2010 the folder is checked through the Q6748
                                            // column, and only for records that were not found
                                            // empty. A mismatch ends the scan in the same way as
                                            // the 2013 check.
                                            idFolderId = Util.GetColumnIndex("Q6748", ref HashColumnIndex);
                                            if (idFolderId != -1)
                                            {
                                                if (arrData[idFolderId] != sSelectedFldID)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        else if (bVersion == "2013")
                                        {
                                            sTableName = tableName;
                                        }

                                        // In PST mode this helper runs before each fill, and the
                                        // foreach below walks dtEsobleZoPST afterwards.
                                        if (bWritePst)
                                        {
                                            Util.ClearESOBLEZOPSTTable();
                                        }

                                        // HashColumnIndex maps column names to positions in
                                        // arrData. sSendRecvSub is empty unless the record went
                                        // through the 2013 path.
                                        objClass.FillDataToEsobleZoTable(session, dbid, sTableName, arrData, bVersion, bWritePst,
                                                                           bSegregate, sSendRecvSub, sMbNum, sSelectedFldID, "",
                                                                           ref HashColumnIndex);

                                        // In list mode, FillDataToEsobleZoTable adds rows to
                                        // dtEsobleZo. Only the newest row is shown, and only
                                        // when the row count has grown past nWrittenCnt, so a
                                        // record that added nothing is not shown twice.
                                        if (!bWritePst && objLstViewMail != null && objImageList != null)
                                        {
                                            if (dtEsobleZo.Rows.Count > 0)
                                            {
                                                int ncount = dtEsobleZo.Rows.Count;
                                                // Example: with nWrittenCnt at 4 and five rows in
                                                // the table, row 4 is shown and nWrittenCnt becomes
                                                // 5. If the next record adds no row, the count stays
                                                // 5 and nothing is shown.
                                                if ((ncount - 1) >= 0 && nWrittenCnt < ncount)
                                                {
                                                    DataRow drData = dtEsobleZo.Rows[(ncount - 1)];
                                                    if (nWrittenCnt < ncount)
                                                    {
                                                        ClsData.LoadIndividualMailsInToListView(objLstViewMail,
                                                                                               objImageList, drData, objLoadProgress, bVersion);
                                                        nWrittenCnt = ncount;
                                                    }
                                                }
                                            }
                                        }

                                        if (bWritePst)
                                        {
                                            foreach (DataRow dr in dtEsobleZoPST.Rows)
                                            {
                                                // When both the received and the sent date are
                                                // empty, DTUNKNOWN is used for both. A row that
                                                // still has no date at all is skipped without being
                                                // written or counted.
                                                string sDtRecvd = dr["DTRECVD"].ToString();
                                                string sDtSent = dr["DTSENT"].ToString();
                                                string sDtUnknown = dr["DTUNKNOWN"].ToString();
                                                string sType = dr["TYPE"].ToString().ToLower();

                                                if (string.IsNullOrEmpty(sDtRecvd) && string.IsNullOrEmpty(sDtSent))
                                                {
                                                    sDtRecvd = sDtUnknown;
                                                    sDtSent = sDtUnknown;
                                                }

                                                if (!string.IsNullOrEmpty(sDtRecvd) || !string.IsNullOrEmpty(sDtSent))
                                                {
                                                    string sAddlSubject = string.Empty;
                                                    if (string.IsNullOrEmpty(sAddlSubject))
                                                    {
                                                        sAddlSubject = dr["SUBJECT"].ToString();
                                                    }
                                                    else
                                                    {
                                                        sAddlSubject = sAddlSubject + " " + dr["SUBJECT"].ToString();
                                                    }

                                                    // An empty DOMAINMAIL gets a new GUID in angle
                                                    // brackets. A value that opens with "<" but has no
                                                    // ">" is closed, so "<abc@x" becomes "<abc@x>".
                                                    // Values without a leading "<" are kept as they are.
                                                    string sDomainMail = dr["DOMAINMAIL"].ToString();

                                                    if (string.IsNullOrEmpty(sDomainMail))
                                                    {
                                                        sDomainMail = "<" + Guid.NewGuid().ToString() + ">";
                                                    }
                                                    else if (sDomainMail.StartsWith("<") && !sDomainMail.EndsWith(">"))
                                                    {
                                                        sDomainMail = sDomainMail + ">";
                                                    }

                                                    bool bCont = false;
                                                    // bCont starts false. IncludeExcludeMails sets it to
                                                    // true when the filters skip this item, and a
                                                    // skipped item only updates the progress label.
                                                    IncludeExcludeMails(sDtSent, sAddlSubject, ref bCont);
                                                    if (bCont)
                                                    {
                                                        if (progressDialog != null)
                                                        {
                                                            progressDialog.SetlblFileFolderName("Exporting mail items: " + sAddlSubject);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Leading and trailing backslashes are trimmed from
                                                        // the folder name, so "\Inbox\" is stored as
                                                        // "Inbox".
                                                        string sPstFoldName = objPstFolder;
                                                        sPstFoldName = sPstFoldName.Trim('\\');
                                                        // The item's parameters go into the shared
                                                        // REDEMPTION_OBJPARAM table under fixed string keys.
                                                        // GetWriteDataNoRedmp reads that table by ref when
                                                        // it writes the item.
                                                        Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "DOMAINMAIL", sDomainMail);
                                                        Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "FOLDPATH", sPstFoldName);
                                                        Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "COMPLETEPATH", sFolderPath);
                                                        // After the folder keys, a chain of Contains tests
                                                        // on the lowercased TYPE picks REDMOBJTYPE and TYPE,
                                                        // and the first match wins. "contact" is tested
                                                        // before "distlist", then the calendar words, then
                                                        // "task", then "activity" or "journal".
                                                        Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "FOLDTYPE", sFldType);
                                                        //REDMOBJTYPE - CONTACT ; DISTLIST ; CALENDAR ; TASK ; JOURNAL ; MAIL

                                                        if (sType.ToLower().Contains("contact"))
                                                        {
                                                            Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "REDMOBJTYPE", "CONTACT");
                                                            Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "TYPE", "ipm.contact");
                                                        }
                                                        else if (sType.ToLower().Contains("distlist"))
                                                        {
                                                            Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "REDMOBJTYPE", "DISTLIST");
                                                            Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "TYPE", "ipm.distlist");
                                                        }
                                                        else if (sType.ToLower().Contains("calendar") || sType.ToLower().Contains("namedview") ||
                                                                 sType.ToLower().Contains("configuration") || sType.ToLower().Contains("appointment") ||
                                                                 sType.ToLower().Contains("meeting") || sType.ToLower().Contains("schedule"))
                                                        {
                                                            // Any type containing calendar, namedview,
                                                            // configuration, appointment, meeting or schedule is
                                                            // written as an appointment. For example,
                                                            // "ipm.schedule.meeting.request" lands here.
                                                            Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "REDMOBJTYPE", "CALENDAR");
                                                            Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "TYPE", "ipm.appointment");
                                                        }
                                                        else if (sType.ToLower().Contains("task"))
                                                        {
                                                            Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "REDMOBJTYPE", "TASK");
                                                            Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "TYPE", "ipm.task");
                                                        }
                                                        else if (sType.ToLower().Contains("activity") || sType.ToLower().Contains("journal"))
                                                        {
                                                            Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "REDMOBJTYPE", "JOURNAL");
                                                            Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "TYPE", "ipm.journal");
                                                        }
                                                        else
                                                        {
                                                            // A type that matches none of the tests, such as
                                                            // "ipm.stickynote", is written as a plain mail item.
                                                            Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "REDMOBJTYPE", "MAIL");
                                                            Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "TYPE", "ipm.note");
                                                        }

                                                        sAddlSubject = string.Empty;
                                                        // The split size is taken from the static
                                                        // nPstSplitSize setting and passed with every item.
                                                        Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "SPLITSIZE",
                                                                                            ClsData.nPstSplitSize.ToString());

                                                        string sSeekKey = string.Empty;
                                                        string sBodyType = string.Empty;
                                                        string sAttStat = string.Empty;
                                                        // This call supplies the seek key, subject and
                                                        // attachment status as out values and can update
                                                        // both dates by ref before the write.
                                                        AssignMailContactCalPropertiesNoRedmp(dr, ref sDtRecvd, ref sDtSent, sPstFoldName,
                                                                                              out sSeekKey, out sAddlSubject, out sAttStat);

                                                      

                                                        // The trial limit is checked before this item is
                                                        // written. Once the count reaches MAX_DEMO_MAIL_CNT,
                                                        // the break leaves the foreach, and
                                                        // DEMO_APP_EXPORT_STOP then ends the record loop as
                                                        // well. Full archive output with bPSTAllowedFull
                                                        // lifts the limit.
                                                        if (b100MailsAllowedEDB && (ClsData.nLimitMailCntTrailVersion >= MAX_DEMO_MAIL_CNT))
                                                        {
                                                            if (OFFICE365_LIVEEXCHANGE == "PST" && bPSTAllowedFull)
                                                            {
                                                                DEMO_APP_EXPORT_STOP = false;
                                                            }
                                                            else
                                                            {
                                                                DEMO_APP_EXPORT_STOP = true;
                                                                break;
                                                            }
                                                        }

                                                        // GetWriteDataNoRedmp receives the body and
                                                        // attachment table names together with the shared
                                                        // parameter table.
                                                        string sWriteDataStatus = GetWriteDataNoRedmp(bVersion, sSeekKey, sBodyTableName,
                                                                                                      sAttachmentTable, sAttStat, ref objClsDb,
                                                                                                      ref ClsData.REDEMPTION_OBJPARAM, sMbNum, sType,
                                                                                                      sAddlSubject, sDtSent, sDtRecvd, sPstFoldName);

                                                        // The status "includeexlude", spelled as in the
                                                        // compare, marks an item that was filtered out at
                                                        // write time. Every other status adds one to the
                                                        // exported total and one to the trial counter that
                                                        // the limit check above reads.
                                                        if (sWriteDataStatus.ToLower() != "includeexlude")
                                                        {
                                                            frmMainEDB.TotalPSTitems++;
                                                            ClsData.nLimitMailCntTrailVersion++;
                                                        }

                                                        if (progressDialog != null)
                                                        {
                                                            progressDialog.SetlblFileFolderName("Exporting mail items: " + sAddlSubject);
                                                        }

                                                        if (progressDialog != null)
                                                        {
                                                            progressDialog.SetlblTotalItems("Total items exported :" + frmMainEDB.TotalPSTitems.ToString());
                                                        }

                                                        // Pumping messages after each exported item keeps
                                                        // the progress labels current and lets a cancel
                                                        // request reach CANCEL_OPERATION.
                                                        Application.DoEvents();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                if (CANCEL_OPERATION)
                                {
                                    break;
                                }
                            }
                            catch (Exception exc)
                            {
                                // Any exception while handling a record is traced, and the method
                                // returns at once, which also ends the scan. A message containing
                                // "disk io error" sets DISK_IO_ERROR and CANCEL_OPERATION, so
                                // other loops that check the flag stop as well.
                                Util.WriteTrace("Error in GetFoldersView:: " + exc.Message);

                                if (exc.Message.ToLower().Contains("disk io error"))
                                {
                                    DISK_IO_ERROR = true;
                                    CANCEL_OPERATION = true;
                                }

                                return;
                            }

                            // The trial-limit break inside the foreach only leaves that loop. This
                            // flag carries the stop out to the record loop.
                            if (DEMO_APP_EXPORT_STOP)
                            {
                                break;
                            }

                            // A full garbage collection is forced after every record.
                            GC.Collect();
                       }
                       while (Api.TryMoveNext(session, table));

                       // The sequential hint is cleared after a normal end of the scan.
                       Api.JetResetTableSequential(session, table, ResetTableSequentialGrbit.None);

                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the per-record try, such as opening the table, are traced, and
                // the same disk I/O text sets the same two flags.
                Util.WriteTrace("Error in GetFoldersView:: " + ex.Message);

                if (ex.Message.ToLower().Contains("disk io error"))
                {
                    DISK_IO_ERROR = true;
                    CANCEL_OPERATION = true;
                }

            }
        }
        #endregion

        #region "Functions"

        /// <summary>
        /// Polls in a loop until one exit condition holds and returns the last count text read.
        /// Every exit is a break, so the loop cannot end any other way.
        /// </summary>
        public static string WaitForBackendToMerge(string sCloseClientFile)
        {
            string sExportCount = string.Empty;
            while (true)
            {
                if (CANCEL_OPERATION)
                {
                    break;
                }
              
                // TcpServerMsgCnt holds the back end's exported count after the
                // "::TOTAL_MAILS_EXPORTED::" marker. With TOTAL_MAILS_EXPORTED at 50, a reported
                // 42 is 8 behind, which is within 10, so the wait ends. A reported 30 is 20
                // behind, so waiting goes on unless another condition holds.
                sExportCount = ClsData.TcpServerMsgCnt.Replace("::TOTAL_MAILS_EXPORTED::", "");
                long nExportedMails = 0;
                if (!string.IsNullOrEmpty(sExportCount))
                {
                    try
                    {
                        nExportedMails = Convert.ToInt64(sExportCount);
                        if ((ClsData.TOTAL_MAILS_EXPORTED - nExportedMails) <= 10 ||
                            (nExportedMails >= ClsData.TOTAL_MAILS_EXPORTED))
                        {
                            break;
                        }
                    }
                    catch
                    {
                        // Count text that does not parse as a number ends the wait instead of
                        // looping.
                        break;
                    }
                }

                // The wait also ends when a file named sCloseClientFile plus ".server" exists in
                // the INFO folder under sAppData, after the fixed substring is removed from
                // sAppData.
                if (File.Exists(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath("INFO") + sCloseClientFile + ".server"))
                {
                    break;
                }

                // Without a mail folder there is no backlog to watch, so the wait returns.
                if (!Directory.Exists(ClsData.MailFolderPath))
                {
                    break;
                }

                try
                {
                    // The loop keeps waiting only while MailFolderPath holds more than 20 files.
                    // For example, 21 files with a 15-mail gap means another sleep, and 20 files
                    // means return. A failure to list the folder is traced and ends the wait.
                    string[] sMailFldArr = System.IO.Directory.GetFiles(ClsData.MailFolderPath);
                    if (sMailFldArr.Length <= 20)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Util.WriteTrace("Error GetFoldersViewNoRedemption 2: " + ex.ToString());
                    break;
                }
                // The loop sleeps 2 ms and pumps UI messages between polls, so the form stays
                // responsive and a cancel can be seen on the next pass.
                System.Threading.Thread.Sleep(2);
                Application.DoEvents();
            }

            return sExportCount;
        }

        /// <summary>
        /// Decides whether an item is skipped by the subject and sent-date filters. bContinue is
        /// only changed when filters are on. With a date filter on, a sent date that cannot be
        /// parsed ends in the catch, and the item is then included.
        /// </summary>
        public static void IncludeExcludeMails(string sDateSent, string sSubject, ref bool bContinue)
        {
            //bContinue = true - SKIP Item
            //bContinue = false - INCLUDE Item

            bool bAfterCheck = false;
            // These flags record which enabled tests the item passed in include mode, or matched
            // in exclude mode. The combined blocks read them at the end.
            bool bBeforeCheck = false;
            bool bSubjCheck = false;

            try
            {
                // When filtering is off, bContinue keeps whatever value the caller passed.
                if (IncludeExcludeSelected)
                {
                    // Include mode keeps only items that satisfy the enabled filters. Any test
                    // that fails sets bContinue to true, which means skip.
                    if (IncludeExclude == 1) // INCLUDE SELECTED
                    {

                        if (IncludeExcludeSubjCheck && (!string.IsNullOrEmpty(IncludeExcludeSubject)))
                        {
                            // The subject test is a case-insensitive substring match. With the
                            // filter "invoice", the subject "Re: Invoice 12" passes and "Report"
                            // fails.
                            if (!(sSubject.ToLower()).Contains(IncludeExcludeSubject.ToLower()))
                            {
                                bContinue = true;
                                bSubjCheck = false;
                            }
                            else
                            {
                                bSubjCheck = true;
                            }
                        }

                        // returns 0 if equal
                        // returns less than zero if date1 is earlier than date2
                        // returns greater than zero if date1 is later than date2

                        var dtSent = (IncludeExcludeAfterCheck || IncludeExcludeBeforeCheck) ? Convert.ToDateTime(sDateSent) : DateTime.MinValue;
                        // When several filters are enabled, each check sets bContinue again, so
                        // the last enabled check decides. The combined blocks below then enforce
                        // all enabled checks together.
                        if (IncludeExcludeAfterCheck)
                        {
                            // Only a sent time strictly later than IncludeExcludeAfterDate passes.
                            // An equal timestamp counts as outside, and the comparison includes
                            // the time of day.
                            int nDtAfter = DateTime.Compare(dtSent, IncludeExcludeAfterDate);
                            // after check skip if less than
                            if (nDtAfter < 0)
                            {
                                bContinue = true;
                            }
                            else if (nDtAfter == 0)
                            {
                                bContinue = true;
                            }
                            else
                            {
                                bContinue = false;
                                bAfterCheck = true;
                            }
                        }

                        if (IncludeExcludeBeforeCheck)
                        {
                            // Only a sent time strictly earlier than IncludeExcludeBeforeDate
                            // passes, so with both dates on, the kept range is open at both ends.
                            int nDtBefore = DateTime.Compare(dtSent, IncludeExcludeBeforeDate);
                            // before check skip if greater than
                            if (nDtBefore < 0)
                            {
                                bContinue = false;
                                bBeforeCheck = true;
                            }
                            else if (nDtBefore == 0)
                            {
                                bContinue = true;
                            }
                            else
                            {
                                bContinue = true;
                            }
                        }

                        // With subject and one date filter on, a failed date leaves bContinue
                        // true, and a failed subject is set to true by the last branch, so both
                        // must pass. With a single date filter on, that test alone decides.
                        if (IncludeExcludeSubjCheck && IncludeExcludeAfterCheck && IncludeExcludeBeforeCheck)
                        {
                            if (!bSubjCheck || !bAfterCheck || !bBeforeCheck)
                            {
                                // SKIP THE MAIL ITEM
                                bContinue = true;
                            }
                        }
                        else if (IncludeExcludeAfterCheck && IncludeExcludeBeforeCheck)
                        {
                            if (!bAfterCheck || !bBeforeCheck)
                            {
                                // SKIP THE MAIL ITEM
                                bContinue = true;
                            }
                        }
                        else if (IncludeExcludeSubjCheck && (!string.IsNullOrEmpty(IncludeExcludeSubject)) && !bSubjCheck)
                        {
                            // SKIP THE MAIL ITEM
                            bContinue = true;
                        }
                    }
                    else if (IncludeExclude == 2) //EXCLUDE SELECTED
                    {
                        // Exclude mode is the mirror case: a match on the enabled filters sets
                        // bContinue to true and skips the item, and the combined blocks decide
                        // when several filters are on.
                        if (IncludeExcludeSubjCheck && (!string.IsNullOrEmpty(IncludeExcludeSubject)))
                        {
                            if ((sSubject.ToLower()).Contains(IncludeExcludeSubject.ToLower()))
                            {
                                bContinue = true;
                                bSubjCheck = true;
                            }
                            else
                            {
                                bSubjCheck = false;
                            }
                        }

                        // returns 0 if equal
                        // returns less than zero if date1 is earlier than date2
                        // returns greater than zero if date1 is later than date2
                        var dtSent = (IncludeExcludeAfterCheck || IncludeExcludeBeforeCheck) ? Convert.ToDateTime(sDateSent) : DateTime.MinValue;
                        // Example with only this filter on: AfterDate 1 January and sent 5 January
                        // is later, so the item is skipped. A sent date on or before 1 January
                        // keeps it.
                        if (IncludeExcludeAfterCheck)
                        {
                            int nDtAfter = DateTime.Compare(dtSent, IncludeExcludeAfterDate);
                            if (nDtAfter < 0)
                            {
                                bContinue = false;
                            }
                            else if (nDtAfter == 0)
                            {
                                bContinue = false;
                            }
                            else
                            {
                                bContinue = true;
                                bAfterCheck = true;
                            }
                        }

                        // With both dates on, an item is excluded only when it was sent strictly
                        // between AfterDate and BeforeDate. An item matching just one side is kept
                        // by the combined block below.
                        if (IncludeExcludeBeforeCheck)
                        {
                            int nDtBefore = DateTime.Compare(dtSent, IncludeExcludeBeforeDate);
                            if (nDtBefore < 0)
                            {
                                bContinue = true;
                                bBeforeCheck = true;
                            }
                            else if (nDtBefore == 0)
                            {
                                bContinue = false;
                            }
                            else
                            {
                                bContinue = false;
                            }
                        }

                        // With all three filters on, the item is skipped only when all three
                        // matched, with both dates on, only when both matched, and with the
                        // subject and one date on, only when both matched. Otherwise it is
                        // included.
                        if (IncludeExcludeSubjCheck && IncludeExcludeAfterCheck && IncludeExcludeBeforeCheck)
                        {
                            if (!bSubjCheck || !bAfterCheck || !bBeforeCheck)
                            {
                                bContinue = false;
                            }
                        }
                        else if (IncludeExcludeAfterCheck && IncludeExcludeBeforeCheck)
                        {
                            if (!bAfterCheck || !bBeforeCheck)
                            {
                                bContinue = false;
                            }
                        }
                        else if (IncludeExcludeSubjCheck && (!string.IsNullOrEmpty(IncludeExcludeSubject)) && !bSubjCheck)
                        {
                            bContinue = false;
                        }
                    }
                }
            }
            catch
            {
                // Any exception, most often an unparseable sent date, makes the item included,
                // whatever the earlier tests set.
                bContinue = false;
            }
        }

        /// <summary>
        /// Applies the attachment-name filter to one item and reports the result through bContinue,
        /// where true means skip. It does so only when IncludeExcludeAttachCheck is on and the
        /// filter text is not empty; otherwise bContinue keeps the caller's value.
        /// </summary>
        public static void IncludeExcludeMailsAttachments(string sAttachments, ref bool bContinue)
        {
            //bContinue = true - SKIP Item
            //bContinue = false - INCLUDE Item

            try
            {
                if (IncludeExcludeSelected)
                {
                    if (IncludeExclude == 1) // INCLUDE SELECTED
                    {
                        // Include mode skips the item when the attachment text does not contain
                        // the filter, matched without regard to case.
                        if (IncludeExcludeAttachCheck && (!string.IsNullOrEmpty(IncludeExcludeAttachments)))
                        {
                            if (!(sAttachments.ToLower()).Contains(IncludeExcludeAttachments.ToLower()))
                            {
                                bContinue = true;
                            }
                            else
                            {
                                bContinue = false;
                            }
                        }
                    }
                    else if (IncludeExclude == 2) //EXCLUDE SELECTED
                    {
                        // Exclude mode skips the item when the attachment text contains the
                        // filter. Only this test is applied here; the subject and date filters are
                        // handled by IncludeExcludeMails.
                        if (IncludeExcludeAttachCheck && (!string.IsNullOrEmpty(IncludeExcludeAttachments)))
                        {
                            if ((sAttachments.ToLower()).Contains(IncludeExcludeAttachments.ToLower()))
                            {
                                bContinue = true;
                            }
                            else
                            {
                                bContinue = false;
                            }
                        }
                    }
                }
            }
            catch
            {
                // A null sAttachments throws inside the try and ends here, so the item is
                // included.
                bContinue = false;
            }
        }

        /// <summary>
        /// Copies the subject, dates, sender and recipients of one row into HashWriteDetails under
        /// the keys "Subject", "DateSent", "DateRecvd", "From" and "To". A missing column or a null
        /// table throws into the empty catch, and keys written before the failure stay.
        /// </summary>
        public static void AssignMailContactCalToHashWriteDetails(DataRow dr, ref Hashtable HashWriteDetails)
        {
            try
            {
                string sSeekKey     = dr["SEEKKEY"].ToString();
                string sPriority    = dr["PRIORITY"].ToString();
                if (!string.IsNullOrEmpty(sPriority))
                {
                    try
                    {
                        Convert.ToInt32(sPriority);
                    }
                    catch
                    { }
                }

                // The subject is built as in LoadIndividualMailsInToListView, with the REPLY
                // prefix and a space before SUBJECT when REPLY is present.
                string sSubject = dr["REPLY"].ToString();
                if (string.IsNullOrEmpty(sSubject))
                {
                    sSubject = dr["SUBJECT"].ToString();
                }
                else
                {
                    sSubject = sSubject + " " + dr["SUBJECT"].ToString();
                }

                // Add is used only when the key is missing and REDEMPTION_OBJPARAM is not null.
                // Otherwise the Hashtable indexer adds or replaces the value, so the key is set in
                // either case.
                if (ClsData.REDEMPTION_OBJPARAM != null && !HashWriteDetails.ContainsKey("Subject"))
                {
                    HashWriteDetails.Add("Subject", sSubject);
                }
                else
                {
                    HashWriteDetails["Subject"] = sSubject;
                }

                string sAutoNo = dr["AUTONO"].ToString();
                string sAtachStatus = dr["ATTSTAT"].ToString();
                
                string sDtRecvd = dr["DTRECVD"].ToString();
                string sDtSent = dr["DTSENT"].ToString();
                string sDtUnknown = dr["DTUNKNOWN"].ToString();
                string sType = dr["TYPE"].ToString().ToLower();

                // As in the export loop, DTUNKNOWN fills both dates when the sent and received
                // dates are both empty.
                if (string.IsNullOrEmpty(sDtRecvd) && string.IsNullOrEmpty(sDtSent))
                {
                    sDtRecvd = sDtUnknown;
                    sDtSent = sDtUnknown;
                }

                // The dates are parsed with Convert.ToDateTime in order. If DTSENT parses and
                // DTRECVD does not, DateSent is set and DateRecvd keeps its old value or stays
                // absent.
                try
                {
                    if (!string.IsNullOrEmpty(sDtSent))
                    {
                        if (ClsData.REDEMPTION_OBJPARAM != null && !HashWriteDetails.ContainsKey("DateSent"))
                        {
                            HashWriteDetails.Add("DateSent", Convert.ToDateTime(sDtSent));
                        }
                        else
                        {
                            HashWriteDetails["DateSent"] = Convert.ToDateTime(sDtSent);
                        }
                    }

                    if (!string.IsNullOrEmpty(sDtRecvd))
                    {
                        if (ClsData.REDEMPTION_OBJPARAM != null && !HashWriteDetails.ContainsKey("DateRecvd"))
                        {
                            HashWriteDetails.Add("DateRecvd", Convert.ToDateTime(sDtRecvd));
                        }
                        else
                        {
                            HashWriteDetails["DateRecvd"] = Convert.ToDateTime(sDtRecvd);
                        }
                    }
                }
                catch
                {

                }

                // Sender and recipients are stored as raw column text, with the same
                // add-or-replace rule as the subject.
                if (ClsData.REDEMPTION_OBJPARAM != null && !HashWriteDetails.ContainsKey("From"))
                {
                    HashWriteDetails.Add("From", dr["FROM"].ToString());
                }
                else
                {
                    HashWriteDetails["From"] = dr["FROM"].ToString();
                }

                if (ClsData.REDEMPTION_OBJPARAM != null && !HashWriteDetails.ContainsKey("To"))
                {
                    HashWriteDetails.Add("To", dr["To"].ToString());
                }
                else
                {
                    HashWriteDetails["To"] = dr["To"].ToString();
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}
