/*
 * Keeps in-memory tables of the folders and messages of a mailbox store held in an ESENT database,
 * and builds the folder tree view from them. Folder records enter the ID/REFID-linked table
 * through AddFoldersToTreeTable. CreateTree then draws mailboxes and folders and records each
 * mailbox's shown folder names in ClsData.TREE_DICTIONARY, which EnumerateTreeTableForPSTExport
 * needs in order to fill ClsData.dtPSTFolders for a selected path. FillDataToEsobleZoTable adds
 * message rows, choosing column slots by version and parsing sender, recipients and subject
 * through the private helpers. For "2013", FromToSubjectFormatting2013 must arrange the record
 * first. Tables, hashtables and counters are static ClsData members shared across calls.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;
using System.Collections;
using System.Collections.Generic;


using Microsoft.Isam.Esent.Interop;


namespace ObleZo
{
    /// <summary>
    /// ClsMain has one field of its own, HashFindDuplicate. The tables, hashtables and counters its
    /// methods fill are static ClsData members, so separate instances share them and the data
    /// persists between calls.
    /// </summary>
    public class ClsMain
    {
        /// <summary>
        /// Must run once before AddFoldersToTreeTable, whose Rows.Add calls pass nine values in
        /// exactly this column order. A second call fails on the first column, because that name
        /// already exists; the catch then leaves the table unchanged.
        /// </summary>
        public void CreateEsedbFolderTable()
        {
            try
            {
                // AUTONO is filled from ClsData.AUTONO. It becomes each tree node's Tag, the key
                // in HashPSTFolders and dtPSTFolders, and the suffix of TREE_DICTIONARY keys.
                ClsData.dtEsedbTree.Columns.Add("AUTONO", typeof(long));
                ClsData.dtEsedbTree.Columns.Add("STATUS", typeof(string));
                ClsData.dtEsedbTree.Columns.Add("LEVEL", typeof(string));
                // ID is the parent side of the rsParentChild relation that CreateTree adds, and
                // REFID below is the child side. A row's children are the rows whose REFID equals
                // its ID.
                ClsData.dtEsedbTree.Columns.Add("ID", typeof(string));
                ClsData.dtEsedbTree.Columns.Add("REFID", typeof(string));
                ClsData.dtEsedbTree.Columns.Add("PID", typeof(string));
                // DESCRIPTION holds the folder name or, for mailbox rows, the resolved mailbox
                // name. Tree nodes show it with backslashes removed, and the export walk compares
                // it in lower case.
                ClsData.dtEsedbTree.Columns.Add("DESCRIPTION", typeof(string));
                // TYPE is the folder type text that ChangeFolderIcon maps to an icon and a display
                // category. Records with fewer than seven fields store an empty string here.
                ClsData.dtEsedbTree.Columns.Add("TYPE", typeof(string));
                // MBNUM keeps the sMBNumber passed to AddFoldersToTreeTable, for root and non-root
                // rows alike. It may be empty.
                ClsData.dtEsedbTree.Columns.Add("MBNUM", typeof(string));
            }
            catch (Exception ex)
            {

            }
        }
        // Create Node for TreeView display 
        public void CreateTree(ref TriStateTreeView TV, string sEdbpath, string sDisplayChoice)
        {
            // Rebuilds the whole tree view from the ESEDBTREE table on each call. There is one
            // Root node for the database path and one node per mailbox-level row below it, and
            // each mailbox's folders are filled recursively through the relation. sDisplayChoice
            // goes to Util.TreeFolderDisplayChoice together with each node's category to decide
            // which folders show.
            try
            {
                // Clearing first makes a repeated call replace the earlier tree instead of adding
                // a second copy beside it.
                TV.Nodes.Clear();
                // On later calls the table is already present and the same relation is reused, so
                // rows added to dtEsedbTree since the first build are reached through it too.
                if (ClsData.dataSetTree.Tables.Count == 0)
                {
                    // dtEsedbTree must carry the TableName ESEDBTREE, because it is looked up by
                    // that name here and in EnumerateTreeTableForPSTExport.
                    ClsData.dataSetTree.Tables.Add(ClsData.dtEsedbTree);
                    // The relation links a row's ID to its children's REFID, with no constraints,
                    // so rows whose REFID matches no ID are allowed. It is added only on the first
                    // build, when the dataset has no tables yet.
                    ClsData.dataSetTree.Relations.Add("rsParentChild", ClsData.dataSetTree.Tables["ESEDBTREE"].Columns["ID"], ClsData.dataSetTree.Tables["ESEDBTREE"].Columns["REFID"], false);
                }
                // The root node is attached inside the loop on the first row, so an empty table
                // leaves the tree view with no nodes at all.
                bool m_bIsFirstNode = false;
                // Root's text is the database path given by the caller. It has no Tag, so it
                // carries no row number.
                TreeNode Root = new TreeNode(sEdbpath);
                string sType = string.Empty;
                TreeNode FirstLevelNode = Root;
                // All three hashtables are state for one build: first-level folder keys, excluded
                // names, and the map from mailbox to shown folder names. Clearing them here stops
                // entries from an earlier build from hiding folders or steering an export against
                // the new tree.
                ClsData.HASH_FIRSTLEVELFLD.Clear();
                ClsData.HASH_EXCLUDEFLD.Clear();
                ClsData.TREE_DICTIONARY.Clear();
                // Every row is tested here, but only mailbox-level rows start a subtree. Their
                // folders are reached through the relation, not by this loop.
                foreach (DataRow dr in ClsData.dataSetTree.Tables["ESEDBTREE"].Rows)
                {
                    // Only the first pass through the loop runs this block, because the flag stays
                    // true afterwards.
                    if (!m_bIsFirstNode)
                    {
                        TV.Nodes.Add(Root);
                        FirstLevelNode = Root;
                        m_bIsFirstNode = true;
                        Root.Expand();
                        Root.ImageIndex = 22;
                    }
                    // The mailbox-level test reads the REFID column. AddFoldersToTreeTable tested
                    // the same field with Util.DecideRootNode before sPrefix was put in front of
                    // it.
                    string sPid = dr["REFID"].ToString();
                    bool bCheckStatus = false;
                    // A row is a mailbox-level node if its REFID passes DecideRootNode either as
                    // is or with its first three characters removed. The second check covers
                    // REFIDs that carry a prefix.
                    if (Util.DecideRootNode(sPid.Trim()))
                        bCheckStatus = true;
                    else
                        if (Util.DecideRootNode(sPid.Substring(3)))
                            bCheckStatus = true;
                    if (bCheckStatus)
                    {
                        string sDesc = dr["DESCRIPTION"].ToString();
                        if (!string.IsNullOrEmpty(sDesc))
                        {
                            // Backslashes are removed from names because folder paths built for
                            // export use "\" as the separator.
                            sDesc = sDesc.Replace("\\", "");
                        }
                        TreeNode NewNode = new TreeNode(sDesc);
                        // The Tag carries the row's AUTONO as text. EnumerateTreeTableForPSTExport
                        // compares this value with its parent ID, and it forms the suffix of the
                        // TREE_DICTIONARY key below.
                        NewNode.Tag = dr["AUTONO"].ToString();
                        // The mailbox node joins the tree before the display check. A mailbox
                        // whose own category is rejected therefore still shows, but with no
                        // children and no dictionary entry.
                        Root.Nodes.Add(NewNode);
                        // This index is set before ChangeFolderIcon runs. That call overwrites it
                        // on every path that ends normally, and with bfirstLevel true its fallback
                        // is the same 9.
                        NewNode.ImageIndex = 9;
                        sType = dr["TYPE"].ToString().ToLower();
                        string sOutType = string.Empty;
                        // sOutType comes back as the node's display category, for example "mail"
                        // for an "ipf.note" type, or "all" for a type that nothing matches.
                        ChangeFolderIcon(NewNode, sType, ref sOutType, true);
                        if (Util.TreeFolderDisplayChoice(sDisplayChoice, sOutType))
                        {
                            // ONLY_USER_FOLDER_DISPLAY turns on the extra filtering in
                            // PopulateTreeFromTable: the name filter on mailbox children and the
                            // hiding of first-level folders.
                            if (ClsData.ONLY_USER_FOLDER_DISPLAY)
                            {
                                // With only user folders shown, the mailbox is registered for
                                // exclusion and its direct children are recorded, so
                                // PopulateTreeFromTable can hide them.
                                Util.AddToExlcudeFoldersHash(NewNode.Text.ToLower());
                                // GetFirstLevelFolders has to run before PopulateTreeFromTable,
                                // which looks up HASH_FIRSTLEVELFLD to decide which mailbox
                                // children to hide.
                                GetFirstLevelFolders(NewNode.Text, dr);                                
                            }
                            // A fresh table for each mailbox keeps one mailbox's folder names out
                            // of another's export filter.
                            Hashtable htFirstLevelFolder = new Hashtable();
                            // htFirstLevelFolder collects the lower-case names of every folder
                            // shown under this mailbox. The export step later matches folders
                            // against it.
                            PopulateTreeFromTable(NewNode.Text, dr, NewNode, sDisplayChoice, ref htFirstLevelFolder);
                            try
                            {
                                // The key is "<lower-case mailbox name>####<AUTONO>", as
                                // EnumerateTreeTableForPSTExport expects. On a duplicate key the
                                // add throws and is ignored, so the first mailbox keeps the entry.
                                ClsData.TREE_DICTIONARY.Add(NewNode.Text.ToLower() + "####" + NewNode.Tag, htFirstLevelFolder);
                            }
                            catch { }
                        }
                    }
                }
                TV.Update();
                // Sorting happens after every node is added, so child order comes from node text,
                // not table order.
                TV.Sort();
                // FirstLevelNode is set to Root on the first row, so after a non-empty build this
                // expands the root again once sorting has finished.
                if (FirstLevelNode != null)
                    FirstLevelNode.Expand();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keyed and valued by the full export path. The field outlives each recursive call, so
        /// across the whole walk started by EnumerateTreeTableForPSTExport each path is recorded at
        /// most once.
        /// </summary>
        Hashtable HashFindDuplicate = new Hashtable();
        /// <summary>
        /// Depth-first walk below one tree row. It builds a backslash-separated path for each child
        /// and records in ClsData.dtPSTFolders the AUTONO and final path of each folder under the
        /// selected path. sTmpSelPath is a value parameter, so each level works on its own copy. A
        /// child extends the copy only if its name is in HshTreeValues, hands it down, and then
        /// drops its segment, so the next sibling starts from the parent's path. Folders whose
        /// names are absent from the name table add no segment, so their descendants get paths
        /// without them.
        /// </summary>
        public void TreeTableRecurssiveEnumerationForPSTExport(DataRow dr, string sInAutoNo, string sSelectItemPathName, string sSatrtPath, string sTmpSelPath, ref FrmProgress progressDialog, ref Hashtable HshTreeValues)
        {
            // Both locals are reassigned for every child before use.
            string sDesc = string.Empty;
            string sAutoNo = string.Empty;
            try
            {
                // The children are the rows whose REFID equals this row's ID through
                // rsParentChild. A row with no children returns at once, which ends that branch of
                // the recursion.
                foreach (DataRow dr1 in dr.GetChildRows("rsParentChild"))
                {
                    sAutoNo = dr1["AUTONO"].ToString();
                    sDesc = dr1["DESCRIPTION"].ToString();
                    sDesc = sDesc.Replace("\0", "");
                    // Only folders whose lower-case name was shown in this mailbox's tree are
                    // followed into the path. Two folders with the same name in different places
                    // both pass.
                    if (HshTreeValues.ContainsValue(sDesc.ToLower()))
                    {
                        // The first matched child starts the path from the mailbox description.
                        // Later children append to the current path.
                        if (String.IsNullOrEmpty(sTmpSelPath.Trim('\\')))
                        {
                            // Trace: with sSatrtPath "mb" and first matched child "Inbox", the
                            // path becomes "mb\Inbox", and then "\\mb\Inbox" once the prefix below
                            // is added.
                            sTmpSelPath = sSatrtPath + "\\" + sDesc;
                        }
                        else
                        {
                            // A matched grandchild appends to its parent's path, so "\\mb\Inbox"
                            // becomes "\\mb\Inbox\Work".
                            sTmpSelPath = sTmpSelPath + "\\" + sDesc;
                        }

                        // The path is given a leading "\\" so it compares in the same form as
                        // sSelectItemPathName.
                        if (!sTmpSelPath.StartsWith("\\\\"))
                        {
                            // TrimEnd runs only in this branch and removes any trailing backslash
                            // before the prefix is added. A path that already starts with two
                            // backslashes is left as it is.
                            sTmpSelPath = "\\\\" + sTmpSelPath.TrimEnd('\\');
                        }

                        // The label shows each matched folder as the walk reaches it, before the
                        // selected-path test, so folders outside the selection also appear
                        // briefly.
                        progressDialog.SetlblFileFolderName("Verifying: " + sTmpSelPath);
                        string sTmpSelPathSlash = sTmpSelPath + "\\";
                        string sSelectItemPathSlash = sSelectItemPathName + "\\";
                        // A trailing "\" is added to both sides so a selected "Inbox" does not
                        // match "Inbox2". For example, "\\mb\Inbox2\" does not contain
                        // "\\mb\Inbox\".
                        if (sTmpSelPathSlash.ToLower().Contains(sSelectItemPathSlash.ToLower()))
                        {
                            string sFinalPath = string.Empty;
                            // RemoveEmptyEntries drops the empties produced by the leading
                            // backslashes, so strResult[0] is the mailbox segment. For
                            // "\\mb\Inbox\Work" the array is "mb", "Inbox", "Work".
                            string[] strResult = sTmpSelPath.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);

                            // The path is rebuilt one segment at a time. With ClsData.Mailboxname
                            // "mb" and selected path "\\mb\Inbox", walking "\\mb\Inbox\Work" gives
                            // "\\mb" (skipped as the mailbox), then "\\mb\Inbox" and
                            // "\\mb\Inbox\Work". The last two contain the selected path.
                            foreach (string text in strResult)
                            {
                                if (string.IsNullOrEmpty(sFinalPath))
                                {
                                    // The first segment is replaced by ClsData.Mailboxname, so
                                    // export paths are named after the chosen mailbox, not the
                                    // tree root text.
                                    sFinalPath = "\\\\" + ClsData.Mailboxname;
                                }
                                else
                                {
                                    sFinalPath = sFinalPath + "\\" + text;
                                }
                                // The mailbox segment itself is never added. Only segments whose
                                // cumulative path contains the selected path are added.
                                if (strResult[0].ToLower() != text.ToLower() && sFinalPath.ToLower().Contains(sSelectItemPathName.ToLower()))
                                {
                                    string foldToCheck = "";
                                    // The cumulative paths of a folder's ancestors are met again
                                    // here. This check stops them from being recorded a second
                                    // time under this folder's AUTONO, so only the path that ends
                                    // at this folder is new. In the trace above, walking "Work"
                                    // finds "\\mb\Inbox" already present and records only
                                    // "\\mb\Inbox\Work".
                                    if (HashFindDuplicate != null && HashFindDuplicate[sFinalPath] != null)
                                        foldToCheck = HashFindDuplicate[sFinalPath].ToString();
                                    if (string.IsNullOrEmpty(foldToCheck))
                                    {
                                        // HashFindDuplicate makes each full path appear once per
                                        // export run. It is cleared in
                                        // EnumerateTreeTableForPSTExport.
                                        HashFindDuplicate.Add(sFinalPath, sFinalPath);
                                        // A folder already in dtPSTFolders keeps its first path.
                                        // Nothing in this walk clears dtPSTFolders.
                                        if (!ClsData.dtPSTFolders.ContainsKey(sAutoNo))
                                        {
                                            bool blTreeUncheckFldExcl = false;
                                            if (ClsData.HashPSTFolders[sAutoNo] == null)
                                            {
                                                // A folder missing from HashPSTFolders is entered as
                                                // "0". Only folders whose value is "0" and that are
                                                // not in the unchecked-subfolder exclude list go
                                                // into dtPSTFolders.
                                                ClsData.HashPSTFolders.Add(sAutoNo, "0");
                                            }
                                            if (ClsData.HashPSTFolders[sAutoNo].ToString() == "0")
                                            {
                                                blTreeUncheckFldExcl = true;
                                            }
                                            if (blTreeUncheckFldExcl && !ClsData.HASH_TREE_UNCHECK_SUBFOLDERS_EXCLUDE_LIST.ContainsKey(sAutoNo))
                                            {
                                                // The stored value is the final path with
                                                // ClsData.Mailboxname as its first segment, for
                                                // example "\\mb\Inbox\Work", keyed by that folder's
                                                // AUTONO.
                                                ClsData.dtPSTFolders.Add(sAutoNo, sFinalPath);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The recursion runs for every child, matched or not, so deeper matching
                    // folders are still found under folders that were not in the name table.
                    TreeTableRecurssiveEnumerationForPSTExport(dr1, sInAutoNo, sSelectItemPathName, sSatrtPath, sTmpSelPath, ref progressDialog, ref HshTreeValues);
                    // After each child that added a path segment, that segment is dropped again.
                    int iIdxBackslash = sTmpSelPath.LastIndexOf("\\");
                    // For example, after the child "Work" the path "\\mb\Inbox\Work" goes back to
                    // "\\mb\Inbox" before the next sibling. An unmatched child added no segment,
                    // so nothing is cut.
                    if (iIdxBackslash > 0 && HshTreeValues.ContainsValue(sDesc.ToLower()))
                    {
                        sTmpSelPath = sTmpSelPath.Substring(0, iIdxBackslash);
                    }
                }
            }
            catch
            {
            }
        }
        // Enumerate through table to find all nodes of selected path
        public void EnumerateTreeTableForPSTExport(ref DataSet ds, string sInAutoNo, string sParentID, string sSelectItemPathName, string sPSTPath, ref FrmProgress progressDialog)
        {
            // Starts one export walk. It finds the mailbox row whose description matches the first
            // segment of the selected path and whose AUTONO equals the last ID in sParentID. It
            // then hands that row and its stored folder-name table to
            // TreeTableRecurssiveEnumerationForPSTExport with an empty start path. CreateTree must
            // have run first, because the relation and the TREE_DICTIONARY entries come from it.
            // Without a dictionary entry nothing is walked.
            string sAutoNo = "";
            string sDesc = string.Empty;
            // With an empty sParentID this stays empty, and no AUTONO can equal it, so nothing is
            // walked.
            string sSearchParentID = sParentID;
            try
            {
                if (!string.IsNullOrEmpty(sParentID))
                {
                    // sParentID may be a ";"-separated list; only the last entry is used. For
                    // example, "12;40;57;" gives "57".
                    sSearchParentID = sParentID.TrimEnd(';');
                    int iSemiColPos = sSearchParentID.LastIndexOf(";");
                    if (iSemiColPos >= 0)
                    {
                        sSearchParentID = sSearchParentID.Substring(iSemiColPos + 1);
                    }
                }
                // Clearing here limits the duplicate check to this call, so paths recorded in an
                // earlier export can be recorded again now.
                HashFindDuplicate.Clear();
                // Every row is tested, even after a match, but only a row whose AUTONO equals the
                // parent ID passes the last check.
                foreach (DataRow dr in ds.Tables["ESEDBTREE"].Rows)
                {
                    string sPid = dr["REFID"].ToString();
                    bool bCheckStatus = false;
                    if (Util.DecideRootNode(sPid.Trim()))
                        bCheckStatus = true;
                    else
                        if (Util.DecideRootNode(sPid.Substring(3)))
                            bCheckStatus = true;
                    if (bCheckStatus)
                    {
                        sAutoNo = dr["AUTONO"].ToString();

                        sDesc = dr["DESCRIPTION"].ToString();
                        sDesc = sDesc.Replace("\0", "");

                        // The selected path is cleaned inside the loop. After the first pass the
                        // replace finds nothing more, so repeating it changes nothing.
                        sSelectItemPathName = sSelectItemPathName.Replace("\0", "");
                        // If the path has no segments, reading index 0 throws, and the catch ends
                        // the call with nothing recorded.
                        string[] sSelectedItemPathArr = sSelectItemPathName.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
                        // The first segment of the selected path must name this mailbox, compared
                        // without regard to case.
                        if (sSelectedItemPathArr[0].ToLower() == sDesc.ToLower())
                        {
                            // Both the dictionary key and the row's AUTONO must match the parent
                            // ID, so only the one selected mailbox is walked.
                            if (ClsData.TREE_DICTIONARY.ContainsKey(sDesc.ToLower() + "####" + sSearchParentID) && sAutoNo == sSearchParentID)
                            {
                                // This table holds the lower-case names PopulateTreeFromTable
                                // showed under this mailbox. It acts as the filter that decides
                                // which folders add path segments.
                                Hashtable htTableValues = ClsData.TREE_DICTIONARY[sDesc.ToLower() + "####" + sSearchParentID];
                                // The mailbox's own table description is the start path, so built
                                // paths begin with it. The walk swaps that first segment for
                                // ClsData.Mailboxname before storing a path.
                                TreeTableRecurssiveEnumerationForPSTExport(dr, sInAutoNo, sSelectItemPathName, sDesc, "", ref progressDialog, ref htTableValues);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
        // Adds a folder item to the tree table

        public void AddFoldersToTreeTable(ref string[] dataarray, string sPrefix, string sMBNumber, string sOSTMBName)
        {
            // Turns one parsed folder record into at most one row of dtEsedbTree. sPrefix goes in
            // front of ID, REFID and PID, so the relation links two rows only when their prefixed
            // values are equal. A mailbox-level record, one whose raw REFID field passes
            // Util.DecideRootNode, may take its description from sOSTMBName or from
            // ClsData.MailboxNames. Other records keep their own description. dataarray is edited
            // in place when a description has backslashes removed.
            try
            {
                // sDefaultMailbox stays empty and the flag stays false unless a mailbox-level
                // record gets a looked-up or OST name. In that case the row stores the record's
                // own description.
                string sDefaultMailbox = "";
                bool bFoldersFoundInFolderHierarchy = false;
                // Fields are STATUS, LEVEL, ID, REFID, PID, then optional DESCRIPTION and TYPE.
                // Records with fewer than five fields add no row.
                if (dataarray.Length >= 5)
                {
                    // The raw REFID field is tested here, before sPrefix is added to it.
                    if (Util.DecideRootNode(dataarray[3].Trim()))
                    {
                        // A root-level record is kept only with LEVEL "0", a mailbox number or an
                        // OST mailbox name. Otherwise no row is added.
                        if (dataarray[1] == "0" || !string.IsNullOrEmpty(sMBNumber) || !string.IsNullOrEmpty(sOSTMBName))
                        {
                            // With no known mailbox names and no OST name, the record's own
                            // description is used unchanged.
                            if (ClsData.MailboxNames.Count == 0 && string.IsNullOrEmpty(sOSTMBName))
                            {
                                bFoldersFoundInFolderHierarchy = false;
                            }
                            else
                            {

								// The OST name is preferred. Otherwise the name is looked up by
								// the record's ID, or by sMBNumber when one is given, but only
								// when the record has no description. A root record that already
								// has a description adds no row.
								if (string.IsNullOrEmpty(sMBNumber))
                                {
                                	if (!string.IsNullOrEmpty(sOSTMBName))
                                    {
                                    	sDefaultMailbox = sOSTMBName;
                                        bFoldersFoundInFolderHierarchy = true;
                                    }
                                	else if (dataarray.Length == 5 || string.IsNullOrEmpty(dataarray[5].ToString()))
                                	{
                                		// Trace: with sMBNumber and sOSTMBName empty, a five-field
                                		// record with ID "17" whose REFID passes the root test is
                                		// named MailboxNames["17"], and that name is stored as
                                		// DESCRIPTION.
                                		sDefaultMailbox = ClsData.MailboxNames[dataarray[2]].ToString();
                                		bFoldersFoundInFolderHierarchy = true;
                                	}
                                	else
                                	{
                                		bFoldersFoundInFolderHierarchy = false;
                                		// Returning here skips both the row add and the AUTONO
                                		// increment, so the record leaves no trace in the table.
                                		return;
                                	}
                                }
                                else if (dataarray.Length == 5 || string.IsNullOrEmpty(dataarray[5].ToString()))
                                {
                                	if (!string.IsNullOrEmpty(sOSTMBName))
                                    {
                                    	sDefaultMailbox = sOSTMBName;
                                        bFoldersFoundInFolderHierarchy = true;
                                    }
                                	else
                                	{
                                		// When a mailbox number is given, the lookup uses
                                		// sMBNumber in place of the record's ID.
                                		sDefaultMailbox = ClsData.MailboxNames[sMBNumber].ToString();
                                		bFoldersFoundInFolderHierarchy = true;
                                	}
                                }
                                else
                                {
                                	bFoldersFoundInFolderHierarchy = false;
                                	return;
                                }
                            }
                        }
                        else
                            return;
                    }
                }
                // Backslashes are removed from mailbox names as well, because export paths use "\"
                // as the separator.
                if (!string.IsNullOrEmpty(sDefaultMailbox))
                    sDefaultMailbox = sDefaultMailbox.Replace("\\", "");
                // Only records of exactly five, six or seven fields add a row. Longer records pass
                // the checks above but fall through every branch here and add nothing.
                if (dataarray.Length == 5)
                {
                    if (!bFoldersFoundInFolderHierarchy)
                        ClsData.dtEsedbTree.Rows.Add(ClsData.AUTONO, dataarray[0], dataarray[1], sPrefix + dataarray[2], sPrefix + dataarray[3], sPrefix + dataarray[4], "", "", sMBNumber);
                    else
                        ClsData.dtEsedbTree.Rows.Add(ClsData.AUTONO, dataarray[0], dataarray[1], sPrefix + dataarray[2], sPrefix + dataarray[3], sPrefix + dataarray[4], sDefaultMailbox, "", sMBNumber);
                    // AUTONO grows only when a row is added, so row numbers stay dense.
                    ClsData.AUTONO++;
                }
                else if (dataarray.Length == 6)
                {
                    if (!bFoldersFoundInFolderHierarchy)
                    {
                        if (!string.IsNullOrEmpty(dataarray[5]))
                        {
                            // The edit changes the caller's array element as well as the stored
                            // row.
                            dataarray[5] = dataarray[5].Replace("\\", "");
                        }
                        ClsData.dtEsedbTree.Rows.Add(ClsData.AUTONO, dataarray[0], dataarray[1], sPrefix + dataarray[2], sPrefix + dataarray[3], sPrefix + dataarray[4], dataarray[5], "", sMBNumber);
                    }
                    else
                        ClsData.dtEsedbTree.Rows.Add(ClsData.AUTONO, dataarray[0], dataarray[1], sPrefix + dataarray[2], sPrefix + dataarray[3], sPrefix + dataarray[4], sDefaultMailbox, "", sMBNumber);
                    ClsData.AUTONO++;
                }
                else if (dataarray.Length == 7)
                {
                    if (!bFoldersFoundInFolderHierarchy)
                    {
                        if (!string.IsNullOrEmpty(dataarray[5]))
                        {
                            dataarray[5] = dataarray[5].Replace("\\", "");
                        }

                        // The seventh field becomes TYPE. With six fields TYPE is empty, which
                        // ChangeFolderIcon treats as unmatched: plain folder icon and category
                        // "all".
                        ClsData.dtEsedbTree.Rows.Add(ClsData.AUTONO, dataarray[0], dataarray[1], sPrefix + dataarray[2], sPrefix + dataarray[3], sPrefix + dataarray[4], dataarray[5], dataarray[6], sMBNumber);
                    }
                    else
                        ClsData.dtEsedbTree.Rows.Add(ClsData.AUTONO, dataarray[0], dataarray[1], sPrefix + dataarray[2], sPrefix + dataarray[3], sPrefix + dataarray[4], sDefaultMailbox, dataarray[6], sMBNumber);
                    ClsData.AUTONO++;
                }
            }
            catch
            {
            }
        }

        // Get First Level Folders and Stores it in Dictionary
        public void GetFirstLevelFolders(string sMailbox, DataRow dr)
        {
            // Records every direct child of the mailbox row, whatever its type or name. Unless
            // TREE_FIRSTLEVEL_FLD_VISIBLE is set, PopulateTreeFromTable uses these keys to leave
            // such folders out as nodes and attaches their children to the mailbox node instead.
            foreach (DataRow dr1 in dr.GetChildRows("rsParentChild"))
            {
                // The try is inside the loop, so a failure on one child row does not stop the
                // others from being recorded.
                try
                {
                    // The key is the lower-case mailbox name joined directly to the lower-case
                    // folder name, with no separator, as PopulateTreeFromTable builds it.
                    if (!ClsData.HASH_FIRSTLEVELFLD.ContainsKey(sMailbox.ToLower() + dr1["DESCRIPTION"].ToString().ToLower()))
                    {
                        ClsData.HASH_FIRSTLEVELFLD.Add(sMailbox.ToLower() + dr1["DESCRIPTION"].ToString().ToLower(), sMailbox.ToLower() + dr1["DESCRIPTION"].ToString().ToLower());
                    }
                }
                catch
                {
                }
            }
        }
        // Populate Tree.
        public void PopulateTreeFromTable(string sMailboxName, DataRow dr, TreeNode pNode, string sDisplayChoice, ref Hashtable HshTreeValues)
        {
            // Recursive step of CreateTree. Each child row of dr meets one of three outcomes. The
            // name filter may drop it with its whole subtree. It may get no node while its
            // children are still walked with pNode as parent; this happens to a hidden first-level
            // folder or a type the display choice rejects. Otherwise it gets a node under pNode
            // and is walked in turn. Only names of nodes actually added go into HshTreeValues,
            // which later steers the export walk.
            try
            {
                string sType = string.Empty;
                foreach (DataRow dr1 in dr.GetChildRows("rsParentChild"))
                {
                    string sDesc = dr1["DESCRIPTION"].ToString();
                    if (!string.IsNullOrEmpty(sDesc))
                    {
                        sDesc = sDesc.Replace("\\", "");
                    }
                    // The node is made before filtering because its text, with backslashes already
                    // removed, is what the filters test.
                    TreeNode NewNode = new TreeNode(sDesc);
                    // The flag is only ever set here, never cleared. Once the file has been seen,
                    // first-level folders stay visible for the rest of the run.
                    if (File.Exists(Util.FormatFolderPath(Application.StartupPath) + "treerootview.txt"))
                        ClsData.TREE_FIRSTLEVEL_FLD_VISIBLE = true;

                    // The name filter applies only to direct children of a mailbox node (Level 1)
                    // while only user folders are shown. It tests substrings, so any name
                    // containing "search", "sync", "version" and so on is hidden along with its
                    // whole subtree.
                    if (!(pNode.Level == 1 && ClsData.ONLY_USER_FOLDER_DISPLAY && (NewNode.Text.ToLower().Contains("mdb ") || NewNode.Text.ToLower().Contains("freebusy") || NewNode.Text.ToLower().Contains("history") || NewNode.Text.ToLower().Contains("version") || NewNode.Text.ToLower().Contains("working") || NewNode.Text.ToLower().Contains("subscriptions") || NewNode.Text.ToLower().Contains("allitems") || NewNode.Text.ToLower().Contains("search") || NewNode.Text.ToLower().Contains("reminders") || NewNode.Text.ToLower().Contains("sync") || NewNode.Text.ToLower().Contains("mts-") || NewNode.Text.ToLower().Contains("temptable") || NewNode.Text.ToLower().Contains("replication") || NewNode.Text.ToLower().Contains("handheld") || NewNode.Text.ToLower().Contains("voice") || NewNode.Text.ToLower().Contains("ucxn") || NewNode.Text.ToLower().Contains("schema") || ClsData.HASH_EXCLUDEFLD.ContainsValue(sMailboxName.ToLower() + NewNode.Text.ToLower()))))
                    {
                        // Tag and icon are set only for rows that passed the name filter.
                        NewNode.Tag = dr1["AUTONO"].ToString();
                        string sOutType = string.Empty;
                        sType = dr1["TYPE"].ToString().ToLower();
                        // bfirstLevel is false here, so untyped folders get icon 4 rather than the
                        // mailbox-level 9.
                        ChangeFolderIcon(NewNode, sType, ref sOutType, false);
                        if (Util.TreeFolderDisplayChoice(sDisplayChoice, sOutType))
                        {
                            // A hidden first-level folder is not added. NewNode becomes the
                            // parent, so that folder's children attach straight to the mailbox
                            // node.
                            if (!ClsData.TREE_FIRSTLEVEL_FLD_VISIBLE && ClsData.ONLY_USER_FOLDER_DISPLAY && ClsData.HASH_FIRSTLEVELFLD.ContainsKey(sMailboxName.ToLower() + NewNode.Text.ToLower()))
                            {
                                if (!ClsData.HASH_EXCLUDEFLD.ContainsValue(sMailboxName.ToLower() + NewNode.Text.ToLower()))
                                    NewNode = pNode;
                            }
                            else
                            {
                                // This is the only place a folder node joins the tree.
                                pNode.Nodes.Add(NewNode);
                                // The name table is keyed by lower-case name, so repeated folder
                                // names are stored once.
                                if (!HshTreeValues.ContainsValue(NewNode.Text.ToLower()))
                                {
                                    // The name is both key and value. Checking first avoids the
                                    // exception Hashtable.Add would throw for a name seen twice.
                                    HshTreeValues.Add(NewNode.Text.ToLower(), NewNode.Text.ToLower());
                                }
                            }
                        }
                        // A node the display choice rejects is not added; its children attach to
                        // pNode, so folders of the chosen kind below it still show.
                        else
                            NewNode = pNode;
                        // NewNode may be pNode here, and then this row's children attach one level
                        // higher.
                        PopulateTreeFromTable(sMailboxName, dr1, NewNode, sDisplayChoice, ref HshTreeValues);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns an icon index for a type string. An exact case wins first, then a "contact"
        /// substring, then the calendar-like substrings, and otherwise 26. There are no ipf.*
        /// cases, so "ipf.note" ends at 26, while "ipf.appointment" reaches 6 through the
        /// "appointment" substring. A null type throws on ToLower and returns 4.
        /// </summary>
        public int ReturnImgIndex(string sType)
        {
            try
            {
                // These cases use message classes (ipm.*), not folder classes. Unmatched types get
                // icon 26, and failures return 4.
                switch (sType.ToLower())
                {
                    case "contacts":
                    case "ipm.contact":
                    case "ipm.distlist":
                        return 13;
                    case "calendar":
                    case "ipm.appointment":
                    case "ipm.schedule.meeting.request":
                    case "ipm.schedule.meeting.canceled":
                    case "ipm.schedule.meeting.resp.neg":
                    case "ipm.schedule.meeting.resp.pos":
                    case "ipm.schedule.meeting.resp.tent":
                        return 6;
                    case "drafts":
                        return 7;
                    case "inbox":
                    case "outbox":
                    case "ipm.note":
                        return 26;
                    case "journal":
                    case "ipm.journal":
                        return 10;
                    case "junk e-mail":
                    case "junk":
                        return 11;
                    case "mailbox":
                        return 12;
                    case "notes":
                    case "ipm.stickynote":
                        return 14;
                    case "tasks":
                    case "ipm.task":
                    case "ipm.taskrequest.accept":
                    case "ipm.taskrequest.decline":
                    case "ipm.taskrequest":
                    case "ipm.taskrequest.update":
                        return 21;
                    case "sent items":
                        return 20;
                    case "deleted items":
                        return 17;
                    case "top of information store":
                        return 2;
                    default:
                        // The contact test returns before the calendar words below are checked, so
                        // "ipm.contact.meeting" gives 13, not 6.
                        if (sType.ToLower().Contains("contact"))
                            return 13;
                        break;
                }
                // Types with calendar-like words that are not caught by an exact case still get
                // the calendar icon.
                if (sType.ToLower().Contains("calendar") || sType.ToLower().Contains("namedview") || sType.ToLower().Contains("configuration") || sType.ToLower().Contains("appointment") || sType.ToLower().Contains("meeting") || sType.ToLower().Contains("schedule"))
                {
                    return 6;
                }
                return 26;
            }
            catch
            {
                return 4;
            }
        }

        /// <summary>
        /// Static variant for list cells that maps both folder and message classes. A type matching
        /// nothing gives 8, and so does a null type through the catch. For example, "ipm.note" is
        /// not an exact case and contains none of the listed words, so it gets 8.
        /// </summary>
        public static int ChangeListCellIcon(string sType)
        {
            try
            {
                // This maps both folder classes (ipf.*) and message classes (ipm.*) to list icons.
                // Unmatched types get 8.
                switch (sType.ToLower())
                {
                    case "contacts":
                    case "ipf.contact":
                    case "ipm.distlist":
                    case "ipf.distlist":
                        return 13;
                    case "calendar":
                    case "ipf.appointment":
                    case "ipm.schedule.meeting.request":
                    case "ipf.schedule.meeting.request":
                    case "ipm.schedule.meeting.canceled":
                    case "ipf.schedule.meeting.canceled":
                    case "ipm.schedule.meeting.resp.neg":
                    case "ipf.schedule.meeting.resp.neg":
                    case "ipm.schedule.meeting.resp.pos":
                    case "ipf.schedule.meeting.resp.pos":
                    case "ipm.schedule.meeting.resp.tent":
                    case "ipf.schedule.meeting.resp.tent":
                        return 6;
                    case "drafts":
                        return 7;
                    case "inbox":
                    case "outbox":
                    case "ipf.note":
                    case "ipf.post":
                    case "ipf.resend":
                        return 8;
                    case "journal":
                    case "ipf.journal":
                        return 10;
                    case "junk e-mail":
                    case "junk":
                        return 11;
                    case "mailbox":
                        return 12;
                    case "notes":
                    case "ipf.stickynote":
                        return 14;
                    case "tasks":
                    case "ipf.task":
                    case "ipm.taskrequest.accept":
                    case "ipf.taskrequest.accept":
                    case "ipm.taskrequest.decline":
                    case "ipf.taskrequest.decline":
                    case "ipm.taskrequest":
                    case "ipf.taskrequest":
                    case "ipm.taskrequest.update":
                    case "ipf.taskrequest.update":
                        return 21;
                    case "sent items":
                        return 20;
                    case "deleted items":
                        return 17;
                    case "top of information store":
                        return 2;
                    default:
                        // As in ReturnImgIndex, the contact test returns before the calendar words
                        // are tried.
                        if (sType.ToLower().Contains("contact"))
                            return 13;
                        break;
                }
                if (sType.ToLower().Contains("calendar") || sType.ToLower().Contains("namedview") || sType.ToLower().Contains("configuration") || sType.ToLower().Contains("appointment") || sType.ToLower().Contains("meeting") || sType.ToLower().Contains("schedule"))
                {
                    return 6;
                }
                return 8;
            }
            catch
            {
                return 8;
            }
        }

        // Set Icon for the Tree View Node
        public void ChangeFolderIcon(TreeNode NewNode, string sType, ref string sOutType, bool bfirstLevel)
        {
            // Sets the normal and the selected icon to the same index, so a node keeps its picture
            // when selected. It reports through sOutType the category that
            // Util.TreeFolderDisplayChoice filters on: "contacts", "calendar", "mail", "tasks" or
            // "all". If an exception occurs, for example on a null sType, sOutType keeps what the
            // caller passed, which is an empty string in both callers here.
            try
            {
                // An exact case sets the icon and the display category and returns. The category
                // is what TreeFolderDisplayChoice filters on.
                switch (sType.ToLower())
                {
                    case "contacts":
                    case "ipf.contact":
                    case "ipm.distlist":
                    case "ipf.distlist":
                        NewNode.ImageIndex = 13;
                        NewNode.SelectedImageIndex = 13;
                        sOutType = "contacts";
                        return;
                    case "calendar":
                    case "ipf.appointment":
                    case "ipm.schedule.meeting.request":
                    case "ipf.schedule.meeting.request":
                    case "ipm.schedule.meeting.canceled":
                    case "ipf.schedule.meeting.canceled":
                    case "ipm.schedule.meeting.resp.neg":
                    case "ipf.schedule.meeting.resp.neg":
                    case "ipm.schedule.meeting.resp.pos":
                    case "ipf.schedule.meeting.resp.pos":
                    case "ipm.schedule.meeting.resp.tent":
                    case "ipf.schedule.meeting.resp.tent":
                        NewNode.ImageIndex = 6;
                        NewNode.SelectedImageIndex = 6;
                        sOutType = "calendar";
                        return;
                    case "drafts":
                        NewNode.ImageIndex = 7;
                        NewNode.SelectedImageIndex = 7;
                        // Drafts and sent items report "mail", so they are filtered together with
                        // inbox and note folders.
                        sOutType = "mail";
                        return;
                    case "inbox":
                    case "outbox":
                    case "ipf.note":
                    case "ipf.post":
                    case "ipf.resend":
                        NewNode.ImageIndex = 8;
                        NewNode.SelectedImageIndex = 8;
                        sOutType = "mail";
                        return;
                    case "journal":
                    case "ipf.journal":
                        NewNode.ImageIndex = 10;
                        NewNode.SelectedImageIndex = 10;
                        // Journal, junk, mailbox, notes, deleted items and the store top all
                        // report "all", not a specific kind.
                        sOutType = "all";
                        return;
                    case "junk e-mail":
                    case "junk":
                        NewNode.ImageIndex = 11;
                        NewNode.SelectedImageIndex = 11;
                        sOutType = "all";
                        return;
                    case "mailbox":
                        NewNode.ImageIndex = 12;
                        NewNode.SelectedImageIndex = 12;
                        sOutType = "all";
                        return;
                    case "notes":
                    case "ipf.stickynote":
                        NewNode.ImageIndex = 14;
                        NewNode.SelectedImageIndex = 14;
                        sOutType = "all";
                        return;
                    case "tasks":
                    case "ipf.task":
                    case "ipm.taskrequest.accept":
                    case "ipf.taskrequest.accept":
                    case "ipm.taskrequest.decline":
                    case "ipf.taskrequest.decline":
                    case "ipm.taskrequest":
                    case "ipf.taskrequest":
                    case "ipm.taskrequest.update":
                    case "ipf.taskrequest.update":
                        NewNode.ImageIndex = 21;
                        NewNode.SelectedImageIndex = 21;
                        sOutType = "tasks";
                        return;
                    case "sent items":
                        NewNode.ImageIndex = 20;
                        NewNode.SelectedImageIndex = 20;
                        sOutType = "mail";
                        return;
                    case "deleted items":
                        NewNode.ImageIndex = 17;
                        NewNode.SelectedImageIndex = 17;
                        sOutType = "all";
                        return;
                    case "top of information store":
                        NewNode.ImageIndex = 2;
                        NewNode.SelectedImageIndex = 2;
                        sOutType = "all";
                        return;
                    default:
                        if (sType.ToLower().Contains("contact"))
                        {
                            NewNode.ImageIndex = 13;
                            NewNode.SelectedImageIndex = 13;
                            sOutType = "contacts";
                            return;
                        }
                        break;
                }
                // Contact types are kept out of the calendar substring test.
                if (!sType.ToLower().Contains("contact") && (sType.ToLower().Contains("calendar") || sType.ToLower().Contains("namedview") || sType.ToLower().Contains("configuration") || sType.ToLower().Contains("appointment") || sType.ToLower().Contains("meeting") || sType.ToLower().Contains("schedule")))
                {
                    NewNode.ImageIndex = 6;
                    NewNode.SelectedImageIndex = 6;
                    sOutType = "calendar";
                    return;
                }
                // Reached only for types that no case or word above matched. Such folders get the
                // plain folder icon (9 at mailbox level, 4 below) and category "all".
                if (bfirstLevel)
                {
                    // With bfirstLevel true this matches the 9 that CreateTree set before the
                    // call.
                    NewNode.ImageIndex = 9;
                    NewNode.SelectedImageIndex = 9;
                }
                else
                {
                    NewNode.ImageIndex = 4;
                    NewNode.SelectedImageIndex = 4;
                }
                sOutType = "all";
            }
            catch
            {
            }
        }
		
        /// <summary>
        /// Defines the twenty columns of a message list table supplied by the caller. Both fill
        /// methods pass values to Rows.Add in this order for dtEsobleZo and dtEsobleZoPST alike, so
        /// a table meant for either needs this exact column list. On a table that already has these
        /// columns, the first Add throws and the table is left unchanged.
        /// </summary>
        public void CreateEsedbListViewFolderTable(ref DataTable dtEsobleZo)
        {
            try
            {
                dtEsobleZo.Columns.Add("AUTONO", typeof(long));
                dtEsobleZo.Columns.Add("ATTSTAT", typeof(string));
                dtEsobleZo.Columns.Add("MAILSIZE", typeof(string));
                dtEsobleZo.Columns.Add("SEEKKEY", typeof(string));
                // DOMAINMAIL receives the message-id slot in FillDataToEsobleZoTable and sDomain
                // in FillDataToEsobleZoTableOST.
                dtEsobleZo.Columns.Add("DOMAINMAIL", typeof(string));
                // TYPE holds the message class, which FillDataToEsobleZoTable also tests for
                // "contact".
                dtEsobleZo.Columns.Add("TYPE", typeof(string));
                dtEsobleZo.Columns.Add("REPLY", typeof(string));
                dtEsobleZo.Columns.Add("FROM", typeof(string));
                dtEsobleZo.Columns.Add("FROMDISP", typeof(string));
                dtEsobleZo.Columns.Add("SUBJECT", typeof(string));
                // The three date columns take the sent, commit and received slots in that order,
                // each converted by Util.ConvertToTime.
                dtEsobleZo.Columns.Add("DTSENT", typeof(string));        
                dtEsobleZo.Columns.Add("DTUNKNOWN", typeof(string));
                dtEsobleZo.Columns.Add("DTRECVD", typeof(string));
                // TO holds the recipient string worked out by the parsing helpers, not a slot
                // copied from the record.
                dtEsobleZo.Columns.Add("TO", typeof(string));

                // CHARSET is filled from ClsData.sCharSet at the moment of each add, so that field
                // must be set before rows are added.
                dtEsobleZo.Columns.Add("CHARSET", typeof(string));
                dtEsobleZo.Columns.Add("MBNUM", typeof(string));
                // SELFLDID and NODENAME are passed through unchanged from the caller.
                dtEsobleZo.Columns.Add("SELFLDID", typeof(string));
                dtEsobleZo.Columns.Add("NODENAME", typeof(string));
                dtEsobleZo.Columns.Add("PRIORITY", typeof(string));
                dtEsobleZo.Columns.Add("UNREAD", typeof(string));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Chooses the token ToAddressFormatting splits on when a piece has no triple-space gaps.
        /// Each test requires the token after index 0. For example, text that starts with "cn=" and
        /// has no other token returns "smtp", while "x smtp:..." returns "smtp" found at index 2.
        /// Null input throws in IndexOf and also returns "smtp".
        /// </summary>
        string GetPattern(string sData)
        {
            try
            {
                string PatternToBeMatched = "";
                // A match at index 0 is not taken, because the test is "> 0". With no match the
                // pattern falls back to "smtp".
                if (sData.IndexOf("s\0m\0t\0p") > 0)
                {
                    // The null-interleaved form is tested before the plain one.
                    PatternToBeMatched = "s\0m\0t\0p";
                }
                else if (sData.IndexOf("smtp") > 0)
                {
                    PatternToBeMatched = "smtp";
                }
                else if (sData.IndexOf("cn=") > 0)
                {
                    PatternToBeMatched = "cn=";
                }
                else
                {
                    PatternToBeMatched = "smtp";
                }
                return PatternToBeMatched;
            }
            catch
            {
                return "smtp";
            }

        }

        private void FromAddressFormatting2010(string sDataArrayFrom, ref string sFromOutAdd,ref string sToAdd,ref string sCCAdd)
        {
            try
            {
                sFromOutAdd = "";
                sToAdd = "";
                sCCAdd = "";
                if (!string.IsNullOrEmpty(sDataArrayFrom))
                {
                    string[] sInArr = sDataArrayFrom.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    if (sInArr.Length >= 1)
                    {
                       
                        foreach (string s in sInArr)
                        {
                            string str = string.Empty;
                            if (!string.IsNullOrEmpty(s))
                            {
                                if (s.ToLower().Contains("from:"))
                                {
                                    str = s.Substring(0, 6);
                                    // The comparison is case-sensitive and needs a space after the
                                    // colon. A line shorter than the prefix throws, and the catch
                                    // ends parsing for the whole block.
                                    if (str == "From: " && string.IsNullOrEmpty(sFromOutAdd))                                        
                                    {
                                        sFromOutAdd = s.Replace("From:", "").Trim();                                       
                                    }
                                }
                                else if (s.ToLower().Contains("to:"))
                                {
                                    str = s.Substring(0, 4);
                                    if (str == "To: " && string.IsNullOrEmpty(sToAdd))
                                    {
                                        sToAdd = s.Replace("To:", "").Trim(); 
                                    }
                                }

                                else if (s.ToLower().Contains("cc:"))
                                {
                                    str = s.Substring(0, 4);
                                    if (str == "CC: " && string.IsNullOrEmpty(sCCAdd))
                                    {
                                        sCCAdd = s.Replace("CC:", "").Trim();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }            

        }

        private string FromSubjectPatternMatch(string sInData,bool bPrimaryPattern)
        {
            // Returns the marker its caller should peel off next, or an empty string when none is
            // found. Callers try primary mode first and the other mode only on an empty result.
            // Primary mode itself falls back to the shared special-character set, so the effective
            // order is "M" markers, then that set, then the "H" markers. In non-primary mode the
            // shared set is tested first, and a hit there skips the "H" list.
            string strPatternMatched = "";
            string sMatchfound = "";
            try
            {
                // Without the primary flag, the shared special-character set is tried first.
                if (string.IsNullOrEmpty(strPatternMatched) && !bPrimaryPattern)
                {
                    // sMatchfound receives whatever Util.ContainsAny reports as the match, and
                    // that becomes the marker.
                    if (Util.ContainsAny(sInData, ClsData.SpecialCahr2013Subj, ref sMatchfound))
                    {
                        strPatternMatched = sMatchfound;
                    }
                }
                if (bPrimaryPattern)
                {
                    // In primary mode, the first "M" followed by a character from
                    // LstSpecialCharaters that occurs in the text is returned. Blank entries are
                    // skipped.
                    foreach (var s in ClsData.LstSpecialCharaters)
                    {
                        if (!string.IsNullOrEmpty(s.Trim()))
                        {
                            if (sInData.Contains("M" + s))
                            {
                                // The loop breaks right after the first hit, so the order of
                                // LstSpecialCharaters decides which marker wins when several
                                // occur.
                                strPatternMatched = "M" + s;
                            }
                            if (!string.IsNullOrEmpty(strPatternMatched))
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(strPatternMatched))
                    {
                        // Longer markers are tested before their shorter prefixes, so "HHM" wins
                        // over "HM" and "HH".
                        if (sInData.Contains("HHM"))
                        {
                            strPatternMatched = "HHM";
                        }
                        else if (sInData.Contains("HMH"))
                        {
                            strPatternMatched = "HMH";
                        }
                        else if (sInData.Contains("HMF"))
                        {
                            strPatternMatched = "HMF";
                        }
                        else if (sInData.Contains("HM"))
                        {
                            strPatternMatched = "HM";
                        }
                        else if (sInData.Contains("HH"))
                        {
                            strPatternMatched = "HH";
                        }
                        else if (sInData.Contains("HQ"))
                        {
                            strPatternMatched = "HQ";
                        }
                    }
                }
                // If nothing matched, the shared special-character set is the last resort. An
                // empty result tells callers to stop peeling.
                if (string.IsNullOrEmpty(strPatternMatched))
                {
                    if (Util.ContainsAny(sInData, ClsData.SpecialCahr2013Subj, ref sMatchfound))
                    {
                        strPatternMatched = sMatchfound;
                    }
                }
                return strPatternMatched;
            }
            catch
            {
                return strPatternMatched;
            }

        }
        void ToAddressExtraction2013(ref string sToAdd, string sInData)
        {
            try
            {
                // Fills sToAdd only when it arrives empty, working on raw 2013 recipient data.
                // FromToSubjectFormatting2013 calls it only after the header parse gave no To
                // line.
                if (string.IsNullOrEmpty(sToAdd) && !string.IsNullOrEmpty(sInData))
                {
                    string sPattern = "M";
                    // The text is split on "M" and the first two pieces are skipped. Of the rest,
                    // the first token with "@" that does not start with "@" or "=" and is under
                    // 100 characters becomes the address.
                    string[] strArrayTo = sInData.Split(new string[] { sPattern }, StringSplitOptions.None);
                    if (strArrayTo.Length >= 1)
                    {
                        string sTmpCheck = "";
                        int iIndex = 0;
                        foreach (string st in strArrayTo)
                        {
                            iIndex++;
                            // The first two pieces are counted but never examined, so an address
                            // in the text before the second "M" is never taken.
                            if (iIndex > 2)
                            {
                                string stest = st.ToString();
                                // Special characters are removed first. Every test and the token
                                // split below work on the cleaned piece.
                                Util.ReplaceString(ref stest, ClsData.LstSpecialCharaters, "", "NA");
                                // A piece containing "o=" is skipped entirely, both as an address
                                // source and as the fallback.
                                if (!stest.Contains("o="))
                                {
                                    if (stest.Length >= 3)
                                    {
                                        if (!sToAdd.Contains(stest) && stest.Contains("@") && stest.Substring(0, 1) != "@" && stest.Substring(0, 1) != "=")
                                        {
                                            // A piece can hold several space-separated tokens, and
                                            // each one is tested on its own.
                                            string[] strMultipleAddr = stest.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                                            foreach (string sMul in strMultipleAddr)
                                            {
                                                if (!string.IsNullOrEmpty(sMul) && sMul.Length > 3 && sMul.Contains("@") && sMul.Substring(0, 1) != "@" && sMul.Substring(0, 1) != "=")
                                                {
                                                    string st1 = sMul;
                                                    int iPos = 0;
                                                    if (string.IsNullOrEmpty(sToAdd))
                                                    {
                                                        if (sMul.Length < 100)
                                                        {
                                                            // Text from the last "rprop" onward, matched without
                                                            // regard to case, is cut off, and trailing "Q"
                                                            // characters are removed.
                                                            iPos = st1.ToLower().LastIndexOf("rprop");
                                                            if (iPos > 0)
                                                            {
                                                                st1 = st1.Substring(0, iPos);
                                                            }
                                                            // Trace: a token of the form <name>@<host>RPROP12 is
                                                            // cut before "RPROP". A token ending <name>@<host>QQ
                                                            // has no "rprop" and loses its trailing Q characters
                                                            // instead.
                                                            sToAdd = st1.TrimEnd('Q');                                                           
                                                            if (!sToAdd.StartsWith("@") && !sToAdd.Contains("=") && !sToAdd.EndsWith("@"))
                                                            {
                                                                // Once a usable address is set, the token loop ends.
                                                                // The piece loop goes on, and a later piece can add
                                                                // another address after ";".
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                // A result that starts with "@", ends with "@" or
                                                                // holds "=" is discarded, and the search continues.
                                                                sToAdd = "";
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (sMul.Length < 100)
                                                        {
                                                            iPos = st1.ToLower().LastIndexOf("rprop");
                                                            if (iPos > 0)
                                                            {
                                                                st1 = st1.Substring(0, iPos);
                                                            }
                                                            sToAdd = sToAdd + ";" + st1.TrimEnd('Q');
                                                            if (!sToAdd.StartsWith("@") && !sToAdd.Contains("=") && !sToAdd.EndsWith("@"))
                                                            {
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                sToAdd = "";
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // A piece with no "@" that passes the other checks is kept
                                        // as a fallback. The last such piece is used only if no
                                        // address was found.
                                        if (!sToAdd.Contains(stest) && !sTmpCheck.Contains(stest) && stest.Substring(0, 1) != "@" && stest.Substring(0, 1) != "=" && stest.Length < 100 && !stest.StartsWith("@") && !stest.Contains("=") && !stest.EndsWith("@"))
                                        {
                                            sTmpCheck = stest;
                                        }
                                    }
                                }
                            }
                        }
                        if (string.IsNullOrEmpty(sToAdd))
                        {
                            sToAdd = sTmpCheck;
                        }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Parses raw header text into sender, recipients, Cc and subject. Lines are read
        /// bottom-up, and each field takes the first line found that starts with its name. From, To
        /// and Subject may take folded continuation lines. It is called on part 3 of the 2003
        /// extract, part 1 of the 2010 extract and field 9 of a 2013 record.
        /// </summary>
        private void FromToSubCCExtraction2010_2013(ref string sFromOutAdd,ref string sToAdd,ref string sCCAdd,ref string sSubject,string sInData)
        {
            // All four outputs are cleared first, so callers get empty strings for anything not
            // found, even when the values passed in were set.
            sFromOutAdd = "";
            sToAdd = "";
            sCCAdd = "";
            sSubject = "";
            bool bisMessageClassNormal = false;
            string sRetPath = "";
                try
            {
                if (!string.IsNullOrEmpty(sInData))
                {
                    string sConvertInData = "";
                    // Text the Unicode conversion can turn into a non-empty string is parsed in
                    // its converted form. Otherwise the raw input is used.
                    Util.ConvertUnicodeSubject(sInData, ref sConvertInData, true);
                    if (!string.IsNullOrEmpty(sConvertInData))
                    {
                        sInData = sConvertInData;
                    }
                    int iCType = sInData.LastIndexOf("Content-Type:");
                    // Header parsing runs only when "Content-Type:" occurs after index 0. If it is
                    // absent, or found only at the very start, all four outputs stay empty except
                    // the Return-Path fallback.
                    if (iCType > 0)
                    {
                        int iCTrans = sInData.IndexOf("Content-Transfer-");
                        if (iCTrans > 0)
                        {
                            bisMessageClassNormal = true;
                        }
                        if (!bisMessageClassNormal)
                        {
                            bisMessageClassNormal = true;
                        }
                    }
                }
                // From here on, sInData may be the converted text rather than what the caller
                // passed.
                if (!string.IsNullOrEmpty(sInData))
                {
                    if (bisMessageClassNormal)
                    {
                        // Splitting on CRLF with empties removed keeps a folded line's leading tab
                        // or space, which the continuation tests look for.
                        string[] strArrayFrom = sInData.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                        if (strArrayFrom.Length >= 1)
                        {
                            // The header lines are walked from last to first, so the first From,
                            // To, Cc or Subject met here is the one that stood lowest in the data.
                            // Once a field is set, later matches are ignored. Inside the loop,
                            // iLoop - i indexes this reversed array, so the lines read as
                            // continuations are the ones that stood below the header line in the
                            // original order.
                            Array.Reverse(strArrayFrom);
                            // iLoop is the current line's index in the reversed array, counting
                            // from zero.
                            int iLoop = -1;
                            foreach (string s in strArrayFrom)
                            {
                                iLoop++;
                                string str = "";
                                if (!string.IsNullOrEmpty(s))
                                {
                                    if (s.ToLower().Contains("from:"))
                                    {
                                        // The header name must start the line. A line such as
                                        // "X-From: ..." contains "from:", but its first five
                                        // characters are "X-Fro", so it is not taken. The Contains
                                        // test already ensures the line is long enough for this
                                        // Substring.
                                        str = s.Substring(0, 5);
                                        if (str.ToLower() == "from:" && string.IsNullOrEmpty(sFromOutAdd))
                                        {
                                            sFromOutAdd = s.Replace("From:", "").Trim();
                                            // If the value still holds another header name, as
                                            // when several headers ended up on one line, no
                                            // continuation lines are added.
                                            if (!sFromOutAdd.ToLower().Contains("subject:") && !sFromOutAdd.ToLower().Contains("sender:") && !sFromOutAdd.ToLower().Contains("cc:") && !sFromOutAdd.ToLower().Contains("to:") && !sFromOutAdd.ToLower().Contains("message-id:"))
                                            {
                                                // Index 0 is the last line of the original data and
                                                // has nothing below it to continue with.
                                                if (iLoop > 0)
                                                {
                                                    int i = 0;
                                                    while (true)
                                                    {
                                                        i++;
                                                        // i counts lines below the header in the original
                                                        // order. The loop stops before running past the
                                                        // start of the reversed array.
                                                        if (iLoop < i)
                                                        {
                                                            break;
                                                        }
                                                        // Trace: the original lines "From: part1",
                                                        // "\tpart2", "To: x" reverse to "To: x", "\tpart2",
                                                        // "From: part1". For the From line iLoop is 2, so i
                                                        // = 1 reads index 1, the "\tpart2" line.
                                                        string st = strArrayFrom[iLoop - i];
                                                        // A line counts as a folded continuation only if it
                                                        // has a CR, LF or tab in its first four characters.
                                                        // Lines that look like MIME boundaries or part
                                                        // markers, or that contain "@", end the
                                                        // continuation.
                                                        int ichk = st.IndexOfAny(new char[] { '\r', '\n', '\t' });
                                                        // A space is not in this set, so folded lines that
                                                        // begin with a space are not taken as From
                                                        // continuations. The Subject check below does
                                                        // include the space.
                                                        if (ichk < 0 || ichk > 3 || st.ToLower().Contains("nextpart") || st.ToLower().Contains("boundary=") || st.ToLower().Contains("_part_") || st.ToLower().Contains("multipart") || st.Contains("@"))
                                                        {
                                                            break;
                                                        }
                                                        st = st.Trim(new char[] { '\r', '\n', '\t' });
                                                        st = st.Trim();
                                                        // Continuation stops at the next header name, or
                                                        // once the From value already ends in ">", because
                                                        // the address is then complete.
                                                        if (st.ToLower().Contains("to:") || st.ToLower().Contains("sender:") || st.ToLower().Contains("cc:") || st.ToLower().Contains("subject:") || st.ToLower().Contains("message-id:") || sFromOutAdd.EndsWith(">"))
                                                        {
                                                            break;
                                                        }
                                                        // Each continuation is decoded on its own and joined
                                                        // with a single space. The first From line itself is
                                                        // not decoded here.
                                                        st = Util.DecodeQuotedPrintables(st, "");
                                                        sFromOutAdd = sFromOutAdd + " " + st;
                                                    }
                                                }   
                                            }
                                        }
                                    }
                                    else if (s.ToLower().Contains("return-path:"))
                                    {
                                        // As with From, Return-Path must start the line.
                                        str = s.Substring(0, 12);
                                        if (str.ToLower() == "return-path:" && string.IsNullOrEmpty(sFromOutAdd))
                                        {
                                            // Each Return-Path line met while From is still empty
                                            // overwrites the last. Of those, the one highest in
                                            // the data is therefore kept.
                                            sRetPath = s.Replace("Return-Path:", "").Trim();
                                            sRetPath = Util.DecodeQuotedPrintables(sRetPath, "");
                                        }
                                    }

                                    else if (s.ToLower().Contains("to:"))
                                    {
                                        str = s.Substring(0, 3);
                                        if (str.ToLower() == "to:" && string.IsNullOrEmpty(sToAdd))
                                        {
                                            // Replace removes only "To:" written in exactly that
                                            // case. Unlike From, the value is decoded right away.
                                            sToAdd = s.Replace("To:", "").Trim();
                                            sToAdd = Util.DecodeQuotedPrintables(sToAdd, "");
                                            if (iLoop > 0)
                                            {
                                                int i = 0;
                                                while (true)
                                                {
                                                    i++;
                                                    if (iLoop < i)
                                                    {
                                                        break;
                                                    }
                                                    string st = strArrayFrom[iLoop - i];
                                                    int ichk = st.IndexOfAny(new char[] { '\r', '\n', '\t' });
                                                    if (ichk < 0 || ichk > 3 || st.ToLower().Contains("nextpart") || st.ToLower().Contains("boundary=") || st.ToLower().Contains("_part_") || st.ToLower().Contains("multipart") || st.Contains("@"))
                                                    {
                                                        break;
                                                    }
                                                    st = st.Trim(new char[] { '\r', '\n', '\t'});
                                                    st = st.Trim();
                                                    // The To continuation stops at the next header name
                                                    // but, unlike From, not on a closing ">".
                                                    if (st.ToLower().Contains("from:") || st.ToLower().Contains("sender:") || st.ToLower().Contains("cc:") || st.ToLower().Contains("subject:") || st.ToLower().Contains("message-id:"))
                                                    {
                                                        break;
                                                    }
                                                    st = Util.DecodeQuotedPrintables(st, "");
                                                    sToAdd = sToAdd + " " + st;
                                                }
                                            }
                                        }
                                    }
                                    else if (s.ToLower().Contains("cc:"))
                                    {
                                        str = s.Substring(0, 3);
                                        if (str.ToLower() == "cc:" && string.IsNullOrEmpty(sCCAdd))
                                        {
                                            // Cc is cut by position, so the case of the header
                                            // name does not matter. It takes no continuation
                                            // lines.
                                            sCCAdd = s.Substring(3).Trim();
                                            sCCAdd = Util.DecodeQuotedPrintables(sCCAdd, "");
                                        }
                                    }
                                    else if (s.ToLower().Contains("subject:"))
                                    {
                                        str = s.Substring(0, 8);
                                        if (str.ToLower() == "subject:" && string.IsNullOrEmpty(sSubject))
                                        {
                                            sSubject = s.Replace("Subject:", "").Trim();
                                            if (iLoop > 0)
                                            {
                                                // A Subject header takes at most one continuation
                                                // line. The line must start with whitespace within
                                                // its first three characters.
                                                string st = strArrayFrom[iLoop - 1];
                                                int ichk = st.IndexOfAny(new char[] { '\r', '\n', '\t', ' ' }, 0, 3);
                                                if (ichk >= 0 && ichk <= 3)
                                                {
                                                    if (!st.ToLower().Contains("nextpart") && !st.ToLower().Contains("boundary=") &&  !st.ToLower().Contains("_part_") && !st.ToLower().Contains("multipart") && !st.Contains("@"))
                                                    {
                                                        st = st.Trim(new char[] { '\r', '\n', '\t', ' ' });
                                                        st = st.Trim();
                                                        if (!st.ToLower().Contains("from:") && !st.ToLower().Contains("sender:") && !st.ToLower().Contains("cc:") && !st.ToLower().Contains("to:") && !st.ToLower().Contains("message-id:"))
                                                        {
                                                            // The subject continuation is joined with no space
                                                            // between, unlike From and To.
                                                            sSubject = sSubject + st;
                                                        }
                                                    }
                                                }
                                            }
                                            // Decoding runs after joining, so an encoded word
                                            // split across two lines is decoded as a whole.
                                            sSubject = Util.DecodeQuotedPrintables(sSubject, "");
                                            // Stray punctuation and separator characters left by
                                            // the decoding are trimmed from both ends of the
                                            // subject only. Characters inside the subject are
                                            // kept.
                                            sSubject = sSubject.Trim(new char[] { '=', '&', '*', '%', '$', '#', '@', '!', '^', '(', ')', '-', '_', '+', ':', ';', ',', '.', '?', '/', '\\' });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Without a From line, the sender falls back to the Return-Path value. That value
                // is captured only while sFromOutAdd is still empty.
                if (string.IsNullOrEmpty(sFromOutAdd))
                {
                    sFromOutAdd = sRetPath;
                }
            }
            catch
            {
            }
        }
        void SubjectExtraction2013(ref string sSubject, string sInData)
        {
            try
            {
                // Runs only while sSubject is empty, on the raw 2013 sender/subject field. The
                // sections between "/CN=" markers are tried in order, and the first accepted
                // subject ends the search.
                if (string.IsNullOrEmpty(sSubject))
                {
                    if (string.IsNullOrEmpty(sInData))
                    {
                        return;
                    }
                    string sPattern = "/CN=";
                    // Each "/CN=" section that holds both "<" and ">" is searched. Inside it,
                    // pieces split on double nulls are tried, except those containing "ProP".
                    string[] sFromString = sInData.Split(new string[] { sPattern }, StringSplitOptions.None);
                    if (sFromString.Length >= 1)
                    {
                        bool lsbreak = false;
                        foreach (string s in sFromString)
                        {
                            if (!string.IsNullOrEmpty(sSubject))
                            {
                                break;
                            }

                            if (s.Contains("<") && s.Contains(">"))
                            {
                                // This parser splits on two nulls, while FromAddressExtraction2013
                                // splits on four.
                                string[] sSplitSub = s.Split(new string[] { "\0\0" }, StringSplitOptions.None);
                                string sTmpCheck = s.ToString();
                                Util.ReplaceString(ref sTmpCheck, ClsData.LstSpecialCharaters, "", "NA");
                                foreach (string sSubStr in sSplitSub)
                                {
                                    if (!sSubStr.Contains("ProP"))
                                    {
                                        string sTmpSub = sSubStr;
                                        // The test needs "<" after index 0. A piece that starts
                                        // with "<" keeps its angle brackets and is skipped below.
                                        int ipos = sTmpSub.IndexOf("<");
                                        if (ipos > 0)
                                        {
                                            string sBeforeAngle = sTmpSub.Substring(0, ipos);
                                            // Trace: for the piece "Hello worldQM<...>", the text
                                            // before "<" ends in "QM", so the piece becomes "Hello
                                            // world" plus "Q".
                                            if (sBeforeAngle.Length > 4)
                                            {
                                                // If the last two characters before "<" include "M"
                                                // or "Q", those two are replaced with a "Q"
                                                // terminator and the angle-bracket part is dropped.
                                                if (sBeforeAngle.Substring(sBeforeAngle.Length - 2, 2).Contains("M") || sBeforeAngle.Substring(sBeforeAngle.Length - 2, 2).Contains("Q"))
                                                {
                                                    sTmpSub = sBeforeAngle.Substring(0, sBeforeAngle.Length - 2);
                                                    sTmpSub += "Q";
                                                }
                                            }
                                        }
                                        // Only pieces without a complete "<" and ">" pair are
                                        // parsed further. Pieces cut above qualify, because their
                                        // bracket part is gone.
                                        if (!sTmpSub.Contains("<") || !sTmpSub.Contains(">"))
                                        {
                                            if (!string.IsNullOrEmpty(sSubject))
                                            {
                                                break;
                                            }

                                            string sTmpHeaderData = sTmpSub;
                                            string sTmpStore = sTmpSub;          
                                            // sTmpStore is the copy being peeled. sTmpHeaderData
                                            // tracks the latest peeled text, and the subject is
                                            // finally cut from it.
                                            sTmpHeaderData = sTmpHeaderData.Trim(new char[] { '\0' });
                                            // Known marker patterns are peeled off one at a time
                                            // by keeping the text after the last occurrence, until
                                            // no marker is left. A trailing "Q" terminator is
                                            // restored if the piece had one.
                                            while (true)
                                            {
                                                sTmpStore = sTmpStore.Trim(new char[] { '\0' });
                                                sTmpStore = sTmpStore.Trim(new char[] { '\u0005' });
                                                sTmpStore = sTmpStore.Trim();
                                                // With the fallback inside primary mode, the
                                                // effective order is "M" markers, then the shared
                                                // set, then the "H" markers.
                                                string matchPattern = FromSubjectPatternMatch(sTmpStore, true);
                                                if (string.IsNullOrEmpty(matchPattern))
                                                {
                                                    matchPattern = FromSubjectPatternMatch(sTmpStore, false);
                                                }
                                                if (string.IsNullOrEmpty(matchPattern))
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    // Splitting with empties removed and taking the last
                                                    // piece keeps the text after the marker's last
                                                    // occurrence. If the text ends with the marker, the
                                                    // piece before it is kept instead.
                                                    string[] sSplitArray = sTmpStore.Split(new string[] { matchPattern }, StringSplitOptions.RemoveEmptyEntries);
                                                    sTmpStore = sSplitArray[sSplitArray.Length - 1];
                                                    if (matchPattern == "HHM")
                                                    {
                                                        // After "HHM", one further character is dropped from
                                                        // the kept text.
                                                        sTmpStore = sTmpStore.Substring(1);
                                                    }
                                                    sTmpHeaderData = sTmpStore;
                                                    // The terminator is put back because the subject is
                                                    // later cut at the last "Q".
                                                    if (sTmpSub.EndsWith("Q"))
                                                    {
                                                        if (!sTmpStore.EndsWith("Q"))
                                                        {
                                                            sTmpStore = sTmpStore + "Q";
                                                        }
                                                        if (!sTmpHeaderData.EndsWith("Q"))
                                                        {
                                                            sTmpHeaderData = sTmpHeaderData + "Q";
                                                        }
                                                    }
                                                }
                                            }
                                            Util.ReplaceString(ref sTmpHeaderData, ClsData.LstSpecialCharaters, "", "NA");
                                            if (!string.IsNullOrEmpty(sTmpHeaderData) && sTmpHeaderData.Length > 4 && !sTmpStore.Contains(""))
                                            {
                                                    int ichecklast = sTmpHeaderData.LastIndexOf("Q");
                                                    string sTmpborder = "";
                                                    if (ichecklast > 0)
                                                    {
                                                        sTmpborder = sTmpHeaderData.Substring(0, ichecklast);
                                                         Util.ReplaceString(ref sTmpborder, ClsData.LstSpecialCharaters, "", "NA");
                                                    }

                                                    // The subject is the text before the last "Q". It is
                                                    // accepted only if more than two characters remain
                                                    // once special characters are removed.
                                                    if (ichecklast > 0 && sTmpborder.Length > 2)
                                                    {
                                                        sSubject = sTmpHeaderData.Substring(0, ichecklast);
                                                        sSubject = sSubject.Trim(new char[] { '=' });
                                                        lsbreak = true;
                                                        break;
                                                    }
                                            }
                                        }
                                    }
                                }
                                if (lsbreak)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }     
        /// <summary>
        /// Reads a value by field position from the raw 2013 sender/subject field.
        /// FromToSubjectFormatting2013 uses it for contact items, with sType "FROM" or "SUBJECT".
        /// </summary>
        void SubjectFromExtraction2013New(ref string sSubject, string sInData,string sType)
        {
            // The output is reset first, so a call that finds nothing clears the caller's value.
            // FromToSubjectFormatting2013 calls it only while that value is empty.
            sSubject = "";
            string sTmpHeaderData = string.Empty;
            try
            {              
                // Nulls are stripped first, then the data is split on SpecialCahr2013New. The
                // fields used depend on sType.
                sTmpHeaderData = Util.StringBuilderReplaceOne(new StringBuilder(sInData, sInData.Length * 2), "\0", "");
                // Splitting on SpecialCahr2013New with empties removed means positions count only
                // non-empty fields.
                string[] sSplitData = sTmpHeaderData.Split(ClsData.SpecialCahr2013New, StringSplitOptions.RemoveEmptyEntries);
                List<string> lstSplitData = new List<string>(sSplitData);
                int iOut = 0;
                int istartPos = 0;
                int iendPos = 0;
                // FROM reads fields 3 and 4. SUBJECT reads from field 4 onward, or from field 5
                // when there are more than six fields.
                if (sType == "FROM")
                {
                    istartPos = 2;
                    iendPos = 4;
                }
                else if (sType == "SUBJECT")
                {
                    istartPos = 3;
                    if (lstSplitData.Count > 6)
                    {
                        istartPos = 4;
                    }
                    iendPos = lstSplitData.Count;
                }
                // iOut is the field's 1-based position. With seven fields SUBJECT reads positions
                // five to seven, and with six fields positions four to six. FROM always reads
                // positions three and four.
                foreach (string s in lstSplitData.ToArray())
                {
                    iOut++;
                    if (iOut > istartPos)
                    {
                        if (iOut > iendPos)
                        {
                            break;
                        }
                        string sConvert = s;
                        // Fields containing "ProP" are skipped.
                        if (!sConvert.Contains("ProP"))
                        {
                            string[] sSplitArray = sConvert.Split(ClsData.SpecialCahr2013Subj, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string s1 in sSplitArray)
                            {
                                // For FROM, pieces with angle brackets are still parsed. For
                                // SUBJECT they are skipped.
                                if ((!s1.Contains("<") && !s1.Contains(">")) || sType == "FROM")
                                {
                                    string s3 = s1;
                                    Util.ReplaceString(ref s3, ClsData.LstSpecialCharaters, "", "NA");
                                    s3 = s3.Trim();
                                    // Trailing "H" characters are removed before the "Q" search.
                                    s3 = s3.TrimEnd(new char[] { 'H' });
                                    sTmpHeaderData = s3;
                                    // A value ends at the first "Q", which must come after index
                                    // 3. The result needs more than two characters, and
                                    // surrounding punctuation is then trimmed.
                                    int ipos = sTmpHeaderData.IndexOf('Q');
                                    if (ipos > 3)
                                    {
                                        sTmpHeaderData = sTmpHeaderData.Substring(0, ipos);
                                        // Trace: in "Weekly reportQ12" the first "Q" is at index
                                        // 13, giving "Weekly report". In "AbcQ" it is at index 3,
                                        // so that value is rejected.
                                        if (sTmpHeaderData.Length > 2)
                                        {
                                            sSubject = sTmpHeaderData;
                                            sSubject = sSubject.Trim(new char[] { '=', '%', '$', '#', '@', '!', '^', '(', ')', '-', '_', '+', ':', ';', ',', '.', '?', '/', '\\' });
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(sSubject))
                        {
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }
        private void FromAddressExtraction2013(ref string sFromOutAdd, string sInData)
        {
            try
            {
                // Runs only while sFromOutAdd is empty, on the raw 2013 sender/subject field. The
                // first accepted sender ends the search.
                if (string.IsNullOrEmpty(sFromOutAdd))
                {
                    if (string.IsNullOrEmpty(sInData))
                    {
                        return;
                    }
                    string sPattern = "/CN=";
                    string[] sFromString = sInData.Split(new string[] { sPattern }, StringSplitOptions.None);
                    if (sFromString.Length >= 1)
                    {
                        bool lsbreak = false;
                        foreach (string s in sFromString)
                        {
                            if (!string.IsNullOrEmpty(sFromOutAdd))
                            {
                                break;
                            }
                            if (s.Contains("<") && s.Contains(">"))
                            {
                                // Pieces are split on four nulls here. Unlike the subject parser,
                                // only pieces that still contain both "<" and ">" are used.
                                string[] sSplitSub = s.Split(new string[] { "\0\0\0\0" }, StringSplitOptions.None);
                                string sTmpCheck = s.ToString();
                                Util.ReplaceString(ref sTmpCheck, ClsData.LstSpecialCharaters, "", "NA");
                                foreach (string sSubStr in sSplitSub)
                                {
                                    if (!sSubStr.Contains("ProP"))
                                    {
                                        if (sSubStr.Contains("<") && sSubStr.Contains(">"))
                                        {
                                            if (!string.IsNullOrEmpty(sFromOutAdd))
                                            {
                                                break;
                                            }
                                                string sFromParseData = sSubStr;

                                                // Only the text after the last ">" is parsed, so the
                                                // bracketed address itself is skipped.
                                                int ipos = sFromParseData.LastIndexOf(">");
                                                if (ipos > 0)
                                                {
                                                    sFromParseData = sFromParseData.Substring(ipos + 1);
                                                }
                                                string sBreakLoopData = sFromParseData;
                                                while (true)
                                                {
                                                    // The peeling works as in the subject parser, but no
                                                    // "Q" is put back and no extra character is dropped
                                                    // after "HHM".
                                                    string matchPattern = FromSubjectPatternMatch(sBreakLoopData, true);
                                                    if (string.IsNullOrEmpty(matchPattern))
                                                    {
                                                        matchPattern = FromSubjectPatternMatch(sBreakLoopData, false);
                                                    }
                                                    if (string.IsNullOrEmpty(matchPattern))
                                                    {
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        string[] sSplitArray = sBreakLoopData.Split(new string[] { matchPattern }, StringSplitOptions.RemoveEmptyEntries);
                                                        sBreakLoopData = sSplitArray[sSplitArray.Length - 1];
                                                        sFromParseData = sBreakLoopData;
                                                    }
                                                }
                                                Util.ReplaceString(ref sFromParseData, ClsData.LstSpecialCharaters, "", "NA");
                                                // After cleaning, a piece needs more than four
                                                // characters to be considered.
                                                if (!string.IsNullOrEmpty(sFromParseData) && sFromParseData.Length > 4)
                                                {
                                                    int ichecklast = sFromParseData.LastIndexOf("Q");
                                                    string sTmpborder = "";
                                                    if (ichecklast > 0)
                                                    {
                                                        sTmpborder = sFromParseData.Substring(0, ichecklast);
                                                        Util.ReplaceString(ref sTmpborder, ClsData.LstSpecialCharaters, "", "NA");
                                                    }
                                                    // The sender ends at the last "Q" and must not start
                                                    // with "Q". Of the control-character-separated
                                                    // parts, the last one is kept if it is longer than
                                                    // two characters.
                                                    if (ichecklast > 0 && sTmpborder.Length > 2 && !sFromParseData.StartsWith("Q"))
                                                    {
                                                        sFromOutAdd = sFromParseData.Substring(0, ichecklast);
                                                        // Trace: "x\nSales TeamQ" is cut at the last "Q" to
                                                        // "x\nSales Team", and the last control-separated
                                                        // part, "Sales Team", becomes the sender.
                                                        string[] sSplitFrom = sFromOutAdd.Split(new string[] { "\t", "\f", "\r", "\n", "\b" }, StringSplitOptions.RemoveEmptyEntries);
                                                        // If that last part has two characters or fewer,
                                                        // sFromOutAdd keeps the whole text before the "Q",
                                                        // and the next non-empty check ends the search.
                                                        if (sSplitFrom[sSplitFrom.Length - 1].Length > 2)
                                                        {
                                                            sFromOutAdd = sSplitFrom[sSplitFrom.Length - 1];
                                                            lsbreak = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                        }
                                    }
                                }
                                if (lsbreak)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
        public string FromToSubjectFormatting2013(string[] sDataArrayTmp, ref string[] sDataArray, string sMbNum)
        {
            // Prepares a 2013 record for FillDataToEsobleZoTable. It copies fields of
            // sDataArrayTmp into the fixed slots that method reads for "2013" and fills the sender
            // (slot 6) and subject (slot 8) from the text fields. It returns the recipients, which
            // the caller passes on as sToAddressFor2013. sDataArray must already have at least
            // fourteen elements, because slots up to 13 are written. On an exception the return
            // value is empty and sDataArray may be only partly filled.
            try
            {
                // Fewer than thirteen fields returns an empty recipient and leaves sDataArray
                // untouched.
                if (sDataArrayTmp.Length < 13)
                {
                    return "";
                }
                string sFromOutAdd = "";
                string sToAdd = "";
                string sCCAdd = "";
                string sSubject = "";
                string sInData = "";
                // Field 4 is the default value for slot 0, which FillDataToEsobleZoTable reads as
                // the attachment-status column for "2013".
                string sOutSubject = sDataArrayTmp[4];
                // A non-empty last field overrides field 4 as the value placed in slot 0.
                if (!string.IsNullOrEmpty(sDataArrayTmp[sDataArrayTmp.Length -  1]))
                {
                    sOutSubject = Util.FormatAttachmentSubObjBlob(sDataArrayTmp[sDataArrayTmp.Length - 1]);
                }
                // The source layout is rearranged into the positional slots that
                // FillDataToEsobleZoTable expects for 2013. Slots 5, 6 and 8 are filled at the
                // end.
                sDataArray[0] = sOutSubject;
                // Slot 1, read as the message size, comes from field 12. Slot 2, the seek key,
                // comes from field 8.
                sDataArray[1] = sDataArrayTmp[12];
                sDataArray[2] = sDataArrayTmp[8];
                sDataArray[3] = "";
                // Slot 4 gets the message class from field 7. The contact tests below and in
                // FillDataToEsobleZoTable read it.
                sDataArray[4] = sDataArrayTmp[7];
                sDataArray[7] = "";
                // The three date slots take fields 2, 1 and 0 in reverse order: sent from field 2,
                // commit from field 1, received from field 0.
                sDataArray[9] = sDataArrayTmp[2];
                sDataArray[10] = sDataArrayTmp[1];
                sDataArray[11] = sDataArrayTmp[0];
                // Priority and unread come from fields 5 and 6.
                sDataArray[12] = sDataArrayTmp[5];
                sDataArray[13] = sDataArrayTmp[6];
                // Field 9 holds header text, field 11 recipient data and field 10 sender/subject
                // data. Each later source is used only when the earlier one gave nothing.
                if (!string.IsNullOrEmpty(sDataArrayTmp[9]))
                {
                    sInData = sDataArrayTmp[9];
                }
                if (!string.IsNullOrEmpty(sInData))
                {
                    FromToSubCCExtraction2010_2013(ref sFromOutAdd,ref sToAdd,ref sCCAdd,ref sSubject, sInData);
                }
                // Field 11 is tried for recipients only when the header text gave no To line.
                if (string.IsNullOrEmpty(sToAdd) && !string.IsNullOrEmpty(sDataArrayTmp[11]))
                {
                    sInData = sDataArrayTmp[11];
                    ToAddressExtraction2013(ref sToAdd, sInData);
                }
                // The message class in slot 4 decides the parser. Contact items use field
                // positions; other items use the "/CN=" sections.
                if (string.IsNullOrEmpty(sFromOutAdd) && !string.IsNullOrEmpty(sDataArrayTmp[10]))
                {
                    sInData = sDataArrayTmp[10];
                    // Contact items use the field-position parser. Other items use the "/CN="
                    // section parser.
                    if (sDataArray[4].ToLower().Contains("contact"))
                    {
                        SubjectFromExtraction2013New(ref sFromOutAdd, sInData, "FROM");
                    }
                    else
                    {
                        FromAddressExtraction2013(ref sFromOutAdd, sInData);
                    }
                }
                if (string.IsNullOrEmpty(sSubject) && !string.IsNullOrEmpty(sDataArrayTmp[10]))
                {
                    sInData = sDataArrayTmp[10];
                    if (sDataArray[4].ToLower().Contains("contact"))
                    {
                        SubjectFromExtraction2013New(ref sSubject, sInData,"SUBJECT");
                    }
                    else
                    {
                        SubjectExtraction2013(ref sSubject, sInData);
                    }
                }
                // A recipient containing "\" or ending in "@" is dropped.
                if (sToAdd.Contains("\\"))
                {
                    sToAdd = "";
                }
                if (sToAdd.EndsWith("@"))
                {
                    sToAdd = "";
                }
                if (!string.IsNullOrEmpty(sToAdd))
                {
                    if (sToAdd.Length >= 3)
                    {
                        // When the recipient starts with "=" or "@", or has "=" second, it is cut
                        // to the text after "<" or, failing that, after the last "=".
                        if (sToAdd.Substring(0, 1) == "=" || sToAdd.Substring(1, 1) == "=" || sToAdd.Substring(0, 1) == "@")
                        {
                            // Trace: "=?abc<value>" starts with "=" and has "<" at index 5, so it
                            // becomes "value>".
                            int ipos = sToAdd.IndexOf("<");
                            if (ipos > 0)
                            {
                                sToAdd = sToAdd.Substring(ipos + 1);
                            }
                            else
                            {
                                ipos = sToAdd.LastIndexOf("=");
                                if (ipos > 0)
                                {
                                    sToAdd = sToAdd.Substring(ipos + 1);
                                }
                            }
                        }
                    }
                }
                if (!string.IsNullOrEmpty(sFromOutAdd))
                {
                    if (sFromOutAdd.Length >= 3)
                    {
                        if (sFromOutAdd.Substring(0, 1) == "=" || sFromOutAdd.Substring(1, 1) == "=" || sFromOutAdd.Substring(2, 1) == "=" || sFromOutAdd.Substring(0, 1) == "@")
                        {
                            // Trace: the sender "=?abc<value>" becomes "<value>", keeping the
                            // bracket.
                            int ipos = sFromOutAdd.IndexOf("<");
                            if (ipos > 0)
                            {
                                // Unlike the recipient, the sender keeps the "<" when cut, and it
                                // also checks for "=" in the third position.
                                sFromOutAdd = sFromOutAdd.Substring(ipos);
                            }
                            else
                            {
                                ipos = sFromOutAdd.LastIndexOf("=");
                                if (ipos > 0)
                                {
                                    sFromOutAdd = sFromOutAdd.Substring(ipos + 1);
                                }
                            }
                        }
                    }
                }
                // Slot 5 is cleared here, and slots 3 and 7 were cleared above. For 2013 the
                // REPLY, DOMAINMAIL and FROMDISP columns therefore end up empty.
                sDataArray[5] = "";
                sDataArray[6] = sFromOutAdd;
                sDataArray[8] = sSubject;
                return sToAdd;
            }
            catch
            {
                return "";
            }
        }

        private void FromAddressFormatting20032007(string[] sDataArrayFrom, string sDataFrom, string sDataFromDisp, ref string sFromOutAdd, ref string sFromAddDisp)
        {
            // Derives the sender for 2003 records from part 1 of the partitioned extract, or from
            // part 2 when part 1 is blank, split on nulls. FillDataToEsobleZoTable passes its
            // display-name slot as sDataFrom and its IOutLook2K3FromEmail slot as sDataFromDisp.
            // sFromOutAdd starts as the cleaned sDataFrom and is replaced by a piece of the
            // extract when sDataFrom holds no "@".
            try
            {

                string sFromTmp = "";
                // If field 1 is blank, field 2 is converted instead.
                if (string.IsNullOrEmpty(sDataArrayFrom[1].ToString().Trim()))
                {
                    Util.ConvertUnicodeSubject(sDataArrayFrom[2], ref sFromTmp, false);
                }
                else
                {
                    Util.ConvertUnicodeSubject(sDataArrayFrom[1], ref sFromTmp, false);
                }

                string sSetFromOutAdd = sDataFrom.ToString();
                Util.ReplaceString(ref sSetFromOutAdd, ClsData.LstSpecialCharaters, "", "NA");
                // Values shorter than three characters after cleaning are treated as empty.
                if (sSetFromOutAdd.Length < 3) { sSetFromOutAdd = ""; }
                sFromOutAdd = sSetFromOutAdd;
                // With fewer than three non-empty pieces, sFromOutAdd stays the cleaned sDataFrom
                // and the display name is left untouched.
                string[] arrFrom = sFromTmp.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                if (arrFrom.Length >= 3)
                {
                    // "&&" binds before "||", so this branch runs whenever sDataFrom contains no
                    // "@", whatever its length.
                    if (string.IsNullOrEmpty(sDataFrom.ToString()) && sDataFrom.ToString().Length < 2 || !sDataFrom.ToString().Contains("@"))
                    {
                        // The last piece is the first candidate. If it already holds "@", it is
                        // kept as it is.
                        string sOutAddOutAdd = arrFrom[arrFrom.Length - 1].ToString();
                        Util.ReplaceString(ref sOutAddOutAdd, ClsData.LstSpecialCharaters, "", "NA");
                        if (!sOutAddOutAdd.Contains("@"))
                        {
                            // Pieces are walked from second-last to first, and each qualifying
                            // piece overwrites the one before. So the earliest qualifying piece in
                            // the array wins.
                            for (int i = 2; i <= arrFrom.Length; i++)
                            {
                                // Trace: for pieces A, B, C the loop reads B and then A (i = 2,
                                // 3), and a qualifying A overwrites B's result.
                                string sOutAddStr = arrFrom[arrFrom.Length - i].ToString();
                                Util.ReplaceString(ref sOutAddStr, ClsData.LstSpecialCharaters, "", "NA");
                                // Pieces equal to "smtp" and pieces under three cleaned characters
                                // are passed over.
                                if (sOutAddStr.ToLower() != "smtp" && sOutAddStr.Length >= 3)
                                {
                                    // The address is taken after the first ",", CR, backspace or
                                    // form feed, in that order of preference. Otherwise it is
                                    // taken after the last "cn=".
                                    int iPos = arrFrom[arrFrom.Length - i].ToString().IndexOf(",");
                                    // Trace: a piece "abc,Sales" yields "Sales" from after the
                                    // comma.
                                    if (iPos >= 0)
                                    {
                                        sOutAddStr = arrFrom[arrFrom.Length - i].ToString().Substring(iPos + 1);
                                        Util.ReplaceString(ref sOutAddStr, ClsData.LstSpecialCharaters, "", "NA");
                                        if (sOutAddStr.ToLower() != "smtp" && sOutAddStr.Length >= 3)
                                        {
                                            sOutAddOutAdd = sOutAddStr;
                                        }
                                    }
                                    else
                                    {
                                        iPos = arrFrom[arrFrom.Length - i].ToString().IndexOf("\r");
                                        if (iPos >= 0)
                                        {
                                            sOutAddStr = arrFrom[arrFrom.Length - i].ToString().Substring(iPos + 1);
                                            Util.ReplaceString(ref sOutAddStr, ClsData.LstSpecialCharaters, "", "NA");
                                            if (sOutAddStr.ToLower() != "smtp" && sOutAddStr.Length >= 3)
                                            {
                                                sOutAddOutAdd = sOutAddStr;
                                            }
                                        }
                                        else
                                        {
                                            iPos = arrFrom[arrFrom.Length - i].ToString().IndexOf("\b");
                                            if (iPos >= 0)
                                            {
                                                sOutAddStr = arrFrom[arrFrom.Length - i].ToString().Substring(iPos + 1);
                                                Util.ReplaceString(ref sOutAddStr, ClsData.LstSpecialCharaters, "", "NA");
                                                if (sOutAddStr.ToLower() != "smtp" && sOutAddStr.Length >= 3)
                                                {
                                                    sOutAddOutAdd = sOutAddStr;
                                                }
                                            }
                                            else
                                            {
                                                iPos = arrFrom[arrFrom.Length - i].ToString().IndexOf("\f");
                                                if (iPos >= 0)
                                                {
                                                    sOutAddStr = arrFrom[arrFrom.Length - i].ToString().Substring(iPos + 1);
                                                    Util.ReplaceString(ref sOutAddStr, ClsData.LstSpecialCharaters, "", "NA");
                                                    if (sOutAddStr.ToLower() != "smtp" && sOutAddStr.Length >= 3)
                                                    {
                                                        sOutAddOutAdd = sOutAddStr;
                                                    }
                                                }
                                                else
                                                {
                                                    // This branch tests the current best candidate for
                                                    // "cn=", not the piece itself, and keeps what
                                                    // follows the last "cn=".
                                                    if (sOutAddOutAdd.ToLower().Contains("cn="))
                                                    {
                                                        iPos = sOutAddOutAdd.ToLower().LastIndexOf("cn=");
                                                        if (iPos >= 0)
                                                        {
                                                            sOutAddStr = sOutAddOutAdd.ToString().Substring(iPos + "cn=".Length);
                                                            Util.ReplaceString(ref sOutAddStr, ClsData.LstSpecialCharaters, "", "NA");
                                                            if (sOutAddStr.ToLower() != "smtp" && sOutAddStr.Length >= 3)
                                                            {
                                                                sOutAddOutAdd = sOutAddStr;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Otherwise, a cleaned piece with "@" at index 3 or
                                                        // later replaces the candidate.
                                                        if (sOutAddStr.ToLower().Contains("@"))
                                                        {
                                                            iPos = sOutAddStr.ToLower().LastIndexOf("@");
                                                            if (iPos >= 3)
                                                            {
                                                                Util.ReplaceString(ref sOutAddStr, ClsData.LstSpecialCharaters, "", "NA");
                                                                if (sOutAddStr.ToLower() != "smtp" && sOutAddStr.Length >= 3)
                                                                {
                                                                    sOutAddOutAdd = sOutAddStr;
                                                                }
                                                            }
                                                        }

                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // A result under three characters becomes empty, and that then clears
                        // sFromOutAdd.
                        if (sOutAddOutAdd.Length < 3) { sOutAddOutAdd = ""; }
                        sFromOutAdd = sOutAddOutAdd;
                    }
                    // The display name is taken from the second null-separated piece only when
                    // none was given.
                    if (string.IsNullOrEmpty(sDataFromDisp.ToString()) && sDataFromDisp.ToString().Length < 2)
                    {
                        string sOutDispAdd = arrFrom[1].ToString();
                        Util.ReplaceString(ref sOutDispAdd, ClsData.LstSpecialCharaters, "", "NA");
                        sFromAddDisp = sOutDispAdd;
                    }
                }
            }
            catch
            {
            }
        }
        private void ToAddressFormatting(string sInData, ref string sOutToAddress)
        {
            try
            {
                string sPatternToBeMatched = "";
                int iIndex = -1;

                string sDataToCheckEmailIDExists = "";
                string sOutPlainData = "";
                string sPattern = "@";
                string sPattern2010 = "\0\0";
                sDataToCheckEmailIDExists = sInData;
                Util.ReplaceString(ref sDataToCheckEmailIDExists, ClsData.LstSpecialCharaters, "", "NA");
                // Input with ten or fewer meaningful characters yields no recipients.
                if (sDataToCheckEmailIDExists.Length > 10)
                {
                    iIndex = sInData.IndexOf(sPattern);
                    // If no "@" exists, the pattern becomes empty and the split is on single
                    // nulls. Contains("") is always true, so every piece long enough is accepted.
                    if (iIndex == -1)
                    {
                        sPattern = "";
                        sPattern2010 = "\0";
                    }
                    // If "@" first appears at index 0, 1 or 2, nothing is parsed.
                    if (iIndex > 2 || sPattern == "")
                    {
                        string[] strArrayTo = sInData.Split(new string[] { sPattern2010 }, StringSplitOptions.None);

                        for (int i = 0; i < strArrayTo.Length; i++)
                        {
                            sOutPlainData = strArrayTo[i];
                            Util.ReplaceString(ref sOutPlainData, ClsData.LstSpecialCharaters, "", "NA");
                            // The first stage keeps pieces over five cleaned characters. Later
                            // stages require more than eight.
                            if (sOutPlainData.Replace(" ", "").Length > 5 && sOutPlainData.Replace(" ", "").Contains(sPattern))
                            {
                                sOutPlainData = strArrayTo[i];
                                string[] sArrSemiCol = sOutPlainData.Split(new char[] { '\u0003' }, StringSplitOptions.None);

                                for (int j = 0; j < sArrSemiCol.Length; j++)
                                {
                                    sOutPlainData = sArrSemiCol[j];
                                    Util.ReplaceString(ref sOutPlainData, ClsData.LstSpecialCharaters, "", "NA");
                                    sOutPlainData = sOutPlainData.Replace(" ", "");
                                    if (sOutPlainData.Length > 8 && sOutPlainData.Contains(sPattern))
                                    {
                                        string[] sArrQuestion = sArrSemiCol[j].Split(new string[] { "\0?" }, StringSplitOptions.None);
                                        for (int k = 0; k < sArrQuestion.Length; k++)
                                        {
                                            sOutPlainData = sArrQuestion[k];
                                            Util.ReplaceString(ref sOutPlainData, ClsData.LstSpecialCharaters, "", "NA");
                                            sOutPlainData = sOutPlainData.Replace(" ", "");

                                            if (sOutPlainData.Length > 8 && sOutPlainData.Contains(sPattern))
                                            {
                                                string[] strTmpArray = sArrQuestion[k].Split(new string[] { "   " }, StringSplitOptions.None);
                                                sPatternToBeMatched = GetPattern(sArrQuestion[k].ToLower());
                                                // The split on the GetPattern token is used only
                                                // when triple spaces gave a single piece.
                                                if (strTmpArray.Length == 1)
                                                {
                                                    // This split runs on lower-cased text, so addresses
                                                    // found through it are stored in lower case.
                                                    strTmpArray = sArrQuestion[k].ToLower().Split(new string[] { sPatternToBeMatched }, StringSplitOptions.None);
                                                }
                                                bool bTrimDoubtNull = false;
                                                // With a "cn=" split, text before the first null in
                                                // each piece is dropped.
                                                if (strTmpArray.Length > 1 && sPatternToBeMatched == "cn=")
                                                {
                                                	bTrimDoubtNull = true;
                                                }
                                                for (int l = 0; l < strTmpArray.Length; l++)
                                                {
                                                    sOutPlainData = strTmpArray[l];
                                                    if (bTrimDoubtNull)
                                                    {
                                                    	int iPosNull = sOutPlainData.IndexOf("\0");
                                                    	if (iPosNull > 0)
                                                    	{
                                                    		sOutPlainData = sOutPlainData.Substring(iPosNull);
                                                    	}
                                                    }
                                                    Util.ReplaceString(ref sOutPlainData, ClsData.LstSpecialCharaters, "", "NA");
                                                    sOutPlainData = sOutPlainData.Replace(" ", "");
                                                    if (sOutPlainData.Length > 8 && sOutPlainData.Contains(sPattern))
                                                    {

                                                        string sStpOne;
                                                        sStpOne = sOutPlainData;
                                                        sStpOne = sStpOne.Trim();
                                                        sStpOne = sStpOne.Replace(" ", "");
                                                        sStpOne = sStpOne.Replace("=@@", "");
                                                        sStpOne = sStpOne.TrimStart(new char[] { '\'' });
                                                        sStpOne = sStpOne.TrimEnd(new char[] { '\'' });
                                                        sStpOne = sStpOne.TrimStart(new char[] { '"' });
                                                        sStpOne = sStpOne.TrimEnd(new char[] { '"' });
                                                        // Addresses already present are skipped, so the
                                                        // result is a ";"-joined list of unique addresses.
                                                        if (!sOutToAddress.Contains(sStpOne.Trim()) && sStpOne.Length > 3 && sStpOne.Contains(sPattern) && sStpOne.Substring(0, 1) != "@" && sStpOne.Substring(0, 1) != "=" && !sStpOne.StartsWith("@") && !sStpOne.Contains("=") && !sStpOne.EndsWith("@"))
                                                        {
                                                            if (sOutToAddress.Length > 0) { sOutToAddress = sOutToAddress + ";"; }
                                                            sOutToAddress = sOutToAddress + sStpOne;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public void FillDataToEsobleZoTableOST(string sAttStat,string sPriority,string sUnread, string sSize, string sSeek, string sDomain, string sIpmNote, string sReFwAw, string sFrom, string sFrmDisplay, string sSub, string sSentDate, string sNoneDate, string sRecvDate, string sSelFldId, string outToAdds,
                                               string sMBNum, string sSelFldID, string sNodeName, bool bWritePst)
        {
            // Adds one list row from values the caller has already extracted, without parsing, in
            // the column order of CreateEsedbListViewFolderTable. bWritePst picks the export table
            // instead of the list table. CHARSET comes from ClsData.sCharSet, not from a
            // parameter.
            try
            {
                if (!bWritePst)
                {
                    // The values are added in the column order set in
                    // CreateEsedbListViewFolderTable. The list table and the export table each
                    // have their own counter increment.
                    ClsData.dtEsobleZo.Rows.Add(ClsData.MAILSAUTONO, sAttStat, sSize, sSeek, sDomain, sIpmNote, sReFwAw, sFrom, sFrmDisplay, sSub, sSentDate, sNoneDate, sRecvDate, outToAdds, ClsData.sCharSet, sMBNum, sSelFldID, sNodeName, sPriority, sUnread);
                    ClsData.MAILSAUTONO++;
                }
                else
                {
                    ClsData.dtEsobleZoPST.Rows.Add(ClsData.MAILSAUTONO, sAttStat, sSize, sSeek, sDomain, sIpmNote, sReFwAw, sFrom, sFrmDisplay, sSub, sSentDate, sNoneDate, sRecvDate, outToAdds, ClsData.sCharSet, sMBNum, sSelFldID, sNodeName, sPriority, sUnread);
                    ClsData.MAILSPSTAUTONO++;
                }
            }
            catch
            {
            }
        }
        public void FillDataToEsobleZoTable(JET_SESID session, JET_DBID dbid, string sTableName, string[] sDataArray, string bVersion, bool bWritePst, bool bHexDateTime,string sToAddressFor2013,string sMBNum, string sSelFldID, string sNodeName, ref Hashtable HashColumnIndex)
        {
            // Turns one record's string array into a row of the list or export table. Slot indexes
            // come from HashColumnIndex by column name, or are fixed for "2013". Short and blocked
            // records are dropped. When the seek-key slot has text, sender data is read from a
            // second table through ClsData.FromToMailAddress and parsed by version. Names, subject
            // and recipients are then decoded and the row is added. Any exception drops the record
            // without adding a row or advancing a counter.
            try
            {
                #region Verison Specific Index Assignment
                int IAttachStatus = Util.GetColumnIndex("Be1b", ref HashColumnIndex);
                int IPriority = Util.GetColumnIndex("L17", ref HashColumnIndex);
                int IUnread = Util.GetColumnIndex("Le07", ref HashColumnIndex);
                int IMessageSize = Util.GetColumnIndex("Le08", ref HashColumnIndex);
                int ISeekKey = Util.GetColumnIndex("N67b0", ref HashColumnIndex);
                int IMessageId = Util.GetColumnIndex("S1035", ref HashColumnIndex);
                int IMessageClass = Util.GetColumnIndex("S1a", ref HashColumnIndex);
                int IReply = Util.GetColumnIndex("S3d", ref HashColumnIndex);
                int IDispName = Util.GetColumnIndex("S4031", ref HashColumnIndex);
                // The display-name index falls back to a second column name when the first lookup
                // gives -1.
                if (IDispName == -1)
                {
                    IDispName = Util.GetColumnIndex("Se04", ref HashColumnIndex);
                }
                int IOutLook2K3FromEmail = Util.GetColumnIndex("S42", ref HashColumnIndex);
                int ISubject = Util.GetColumnIndex("Se1d", ref HashColumnIndex);
                int ISentDate = Util.GetColumnIndex("T39", ref HashColumnIndex);
                int ICommitTime = Util.GetColumnIndex("T6709", ref HashColumnIndex);
                int IRecDate = Util.GetColumnIndex("Te06", ref HashColumnIndex);
                int IFolderId = Util.GetColumnIndex("Q6748", ref HashColumnIndex);

                // For 2013 the record array is positional rather than looked up by column name.
                // The slots must match the layout FromToSubjectFormatting2013 writes: 4 is the
                // message class, 6 the sender and 8 the subject.
                if (bVersion == "2013")
                {
                    IAttachStatus = 0;
                    IMessageSize = 1;
                    ISeekKey = 2;
                    IMessageId = 3;
                    IMessageClass = 4;
                    IReply = 5;
                    IDispName = 6;
                    IOutLook2K3FromEmail = 7;
                    ISubject = 8;
                    ISentDate = 9;
                    ICommitTime = 10;
                    IRecDate = 11;
                    IPriority = 12;
                    IUnread = 13;
                }

                #endregion


                string sToAddFromFrmData = "";

                // Records with fewer than ten fields are skipped. A row is written only when there
                // are at least fourteen fields.
                if (sDataArray.Length < 10)
                    return;

                // Util.VerifyForBlockedIPM judges the message class. A true result drops the
                // record before any parsing.
                if (Util.VerifyForBlockedIPM(sDataArray[IMessageClass]))
                {
                    return;
                }
                // For 2003, the message-id slot is converted with Util.ConvertUnicodeSubject
                // before it is stored.
                if (bVersion == "2003" && !string.IsNullOrEmpty(sDataArray[IMessageId].ToString()))
                {
                    string convertTmpData = string.Empty;
                    Util.ConvertUnicodeSubject(sDataArray[IMessageId], ref convertTmpData, false);
                    sDataArray[IMessageId] = convertTmpData;
                }



                int iMailSize = 0;

                // A size slot that is not a whole number makes Convert.ToInt32 throw, and the
                // outer catch drops the record.
                if (!string.IsNullOrEmpty(sDataArray[IMessageSize].ToString()))
                {
                    iMailSize = Convert.ToInt32(sDataArray[IMessageSize].ToString());

                    // The value from the IMessageSize slot ends up in the MAILSIZE column. Anything
                    // from 1 to 1023 becomes 1, otherwise it is integer-divided by 1024. For
                    // example, 0 stays 0, 500 becomes 1 and 5000 becomes 4.
                    if (iMailSize < 1024 && iMailSize != 0)
                    {
                        iMailSize = 1;
                    }
                    else
                    {
                        iMailSize = iMailSize / 1024;
                    }
                }

                string sExtractedEmail = "";


                string sFromData = "";

                // All sender and recipient extraction sits inside this test. With an empty seek
                // key the record keeps its own display name and subject, and the TO column stays
                // empty, even for 2013, whose passed-in recipients are used only in here.
                if (!string.IsNullOrEmpty(sDataArray[ISeekKey].ToString()))
                {
                    sFromData = sDataArray[ISeekKey].ToString();
                    byte[] SeekKeyBytes = new byte[8];

                    List<Func<JET_SESID, JET_TABLEID, string>> Colval = new List<Func<JET_SESID, JET_TABLEID, string>>();
                    object prefix = null;
                    Hashtable HshLoc1 = new Hashtable();
                    if (bVersion == "2003")     //OutLook2003
                    {
                        string[] stringSplit;
                        long bytes;
                        if (sFromData.Contains("bytes#"))
                        {
                            // A seek key of the form "...bytes#<number>" becomes the eight bytes
                            // of that Int64 in machine byte order. Any other key is taken as its
                            // UTF-16 bytes.
                            stringSplit = System.Text.RegularExpressions.Regex.Split(sFromData, "bytes#", RegexOptions.Singleline);
                            // Trace: "key bytes#42" splits into "key " and "42", and 42 becomes
                            // the eight bytes of that Int64.
                            bytes = Convert.ToInt64(stringSplit[1]);
                            SeekKeyBytes = BitConverter.GetBytes(bytes);
                        }
                        else
                        {
                            SeekKeyBytes = Encoding.Unicode.GetBytes(sFromData);
                        }

                        string[] fromColumns = { "N67b4", "N67b5", "N67b6", "S7d" };
                        if (HshLoc1 != null)
                        {
                            HshLoc1.Clear();
                        }
                        // SetColumnNames fills Colval for these column names in the table. Colval
                        // is then handed to FromToMailAddress together with the key bytes.
                        ClsData.SetColumnNames(session, dbid, sTableName, fromColumns, ref Colval, ref prefix, ref HshLoc1, false);

                        sExtractedEmail = ClsData.FromToMailAddress(session, dbid, sTableName, Colval, SeekKeyBytes, bVersion);
                        if (ClsData.DEBUG_APPLICATION)
                        {
                            Util.WriteTrace("DataFrom :" + sExtractedEmail);
                        }
                    }
                    if (bVersion == "2010")     //NewOST
                    {


                        string[] fromColumns = { "N67b4", "S7d" };

                        // In 2010 stores the sender columns are read from the matching "body"
                        // table instead of the "msgheader" table.
                        sTableName = sTableName.ToLower().Replace("msgheader", "body");
                        if (HshLoc1 != null)
                        {
                            HshLoc1.Clear();
                        }
                        ClsData.SetColumnNames(session, dbid, sTableName, fromColumns, ref Colval, ref prefix, ref HshLoc1, false);

                        // For 2010 the key bytes come from Util.StringToByteArray, with no
                        // "bytes#" form.
                        byte[] arrSeekKeyBytes = Util.StringToByteArray(sFromData);

                        sExtractedEmail = ClsData.FromToMailAddress(session, dbid, sTableName, Colval, arrSeekKeyBytes, bVersion);
                    }

                    if (bVersion == "2003")
                    {

                        // The extracted text is split on this literal separator. Part 0 feeds
                        // recipient parsing and part 3 holds header text. Fewer than two parts
                        // means no sender data is used.
                        string[] sPartitionedData = sExtractedEmail.Split(new string[] { "^&*(IMSPLEDBTREE@#$!" }, StringSplitOptions.None);
                        if (sPartitionedData.Length >= 2)
                        {

                            string sFromOutAdd = "";
                            string sFromAddDisp = "";

                            FromAddressFormatting20032007(sPartitionedData, sDataArray[IDispName], sDataArray[IOutLook2K3FromEmail], ref sFromOutAdd, ref sFromAddDisp);
                            // The extracted address fills the display-name slot only when that
                            // slot is empty. Header text in part 3 still overrides it below.
                            if (!string.IsNullOrEmpty(sFromOutAdd) && string.IsNullOrEmpty(sDataArray[IDispName]))
                            {
                                sDataArray[IDispName] = sFromOutAdd;
                            }
                            if (sPartitionedData.Length >= 4)
                            {
                                if (!string.IsNullOrEmpty(sPartitionedData[3]))
                                {
                                    string sFromS = "";
                                    string sToAdd2013 = "";
                                    string sCCAdd2013 = "";
                                    string sSubj2013 = "";

                                    // The header parser clears its outputs first. Empty results
                                    // therefore leave the values taken from part 0 and from the
                                    // record in place.
                                    FromToSubCCExtraction2010_2013(ref sFromS, ref sToAdd2013, ref sCCAdd2013, ref sSubj2013, sPartitionedData[3]);
                                    if (!string.IsNullOrEmpty(sFromS))
                                    {
                                        sFromOutAdd = sFromS;
                                        // A From line found in part 3 replaces the display-name
                                        // slot even when it was already set.
                                        sDataArray[IDispName] = sFromOutAdd;
                                    }
                                    if (!string.IsNullOrEmpty(sToAdd2013))
                                    {
                                        sToAddFromFrmData = sToAdd2013;
                                    }
                                    if (!string.IsNullOrEmpty(sSubj2013))
                                    {
                                        sDataArray[ISubject] = sSubj2013;
                                    }
                                }
                            }

                            // Recipients are scanned from raw part 0 only when the header text
                            // gave no To line.
                            if (string.IsNullOrEmpty(sToAddFromFrmData))
                            {
                                ToAddressFormatting(sPartitionedData[0], ref sToAddFromFrmData);
                            }
                        }
                    }
                    else if (bVersion == "2010")
                    {
                        string[] sPartitionedData = sExtractedEmail.Split(new string[] { "^&*(IMSPLEDBTREE@#$!" }, StringSplitOptions.None);
                        string sFromS = "";
                        string sToAdd2013 = "";
                        string sCCAdd2013 = "";
                        string sSubj2013 = "";
                        // For 2010, part 0 is scanned for recipients first. A To line from the
                        // header text in part 1 then replaces that result if one is found.
                        ToAddressFormatting(sPartitionedData[0], ref sToAddFromFrmData);
                        if (sPartitionedData.Length >= 2)
                        {

                            FromToSubCCExtraction2010_2013(ref sFromS, ref sToAdd2013, ref sCCAdd2013, ref sSubj2013, sPartitionedData[1]);


                            // In 2010 the parsed sender goes to slot 9. From here on, decoding and
                            // the FROM column read slot 9 instead of the looked-up display-name
                            // index.
                            IDispName = 9;

                            if (!string.IsNullOrEmpty(sFromS))
                            {
                                sDataArray[IDispName] = sFromS;
                            }
                            if (!string.IsNullOrEmpty(sToAdd2013))
                            {
                                sToAddFromFrmData = sToAdd2013;
                            }
                            if (!string.IsNullOrEmpty(sSubj2013))
                            {
                                // The same stray punctuation set the header parser trims is
                                // trimmed here again.
                                sSubj2013 = sSubj2013.Trim(new char[] { '=', '&', '*', '%', '$', '#', '@', '!', '^', '(', ')', '-', '_', '+', ':', ';', ',', '.', '?', '/', '\\' });
                                sDataArray[ISubject] = sSubj2013;
                            }
                        }
                    }
                    else if (bVersion == "2013")
                    {
                        // In 2013 the recipients were already worked out by
                        // FromToSubjectFormatting2013 and are passed in.
                        sToAddFromFrmData = sToAddressFor2013;
                    }
                }


                // Records with ten to thirteen fields go through the parsing above but add no row.
                if (sDataArray.Length >= 14)
                {
                    try
                    {
                      
                        // If there is no sent date, the creation time is used in its place.
                        if (string.IsNullOrEmpty(sDataArray[ISentDate]) && !string.IsNullOrEmpty(sDataArray[IRecDate]))
                        {
                            sDataArray[ISentDate] = sDataArray[IRecDate];
                        }
                        // Each decode result replaces its value only when non-empty, so a decode
                        // that yields nothing keeps the raw text.
                        string sConvert1 = "";
                        if (!string.IsNullOrEmpty(sDataArray[IDispName]))
                        {
                            sConvert1 = Util.DecodeQuotedPrintables(sDataArray[IDispName], "");
                            if (!string.IsNullOrEmpty(sConvert1))
                            {
                                sDataArray[IDispName] = sConvert1;
                            }
                        }
                        if (!string.IsNullOrEmpty(sDataArray[ISubject]))
                        {
                            sConvert1 = Util.DecodeQuotedPrintables(sDataArray[ISubject], "");
                            if (!string.IsNullOrEmpty(sConvert1))
                            {
                                sDataArray[ISubject] = sConvert1;
                            }
                        }
                        if (!string.IsNullOrEmpty(sToAddFromFrmData))
                        {
                            sConvert1 = Util.DecodeQuotedPrintables(sToAddFromFrmData, "");
                            if (!string.IsNullOrEmpty(sConvert1))
                            {
                                sToAddFromFrmData = sConvert1;
                            }
                        }
                        if (!string.IsNullOrEmpty(sDataArray[IOutLook2K3FromEmail]))
                        {
                            sConvert1 = Util.DecodeQuotedPrintables(sDataArray[IOutLook2K3FromEmail], "");
                            if (!string.IsNullOrEmpty(sConvert1))
                            {
                                sDataArray[IOutLook2K3FromEmail] = sConvert1;
                            }
                        }
                        // The contact test reads the message-class slot, which for 2013 is slot 4.
                        bool bFlag = false;
                        if (sDataArray[IMessageClass].ToLower().Contains("contact"))
                        {
                            bFlag = true;
                        }
                        // For 2013 contact items the display name replaces the subject, so the
                        // list shows the contact name.
                        if (bFlag && bVersion == "2013")
                        {
                            if (!string.IsNullOrEmpty(sDataArray[IDispName]))
                            {
                                sDataArray[ISubject] = sDataArray[IDispName];
                            }
                        }
                        // The argument order must follow the column order set in
                        // CreateEsedbListViewFolderTable. MAILSAUTONO supplies the AUTONO value
                        // for both tables.
                        if (!bWritePst)
                        {
                            // The three dates go through Util.ConvertToTime with bHexDateTime. The
                            // two sender values and the recipients go through
                            // Util.RemoveUnwantedChars.
                            ClsData.dtEsobleZo.Rows.Add(ClsData.MAILSAUTONO, sDataArray[IAttachStatus], iMailSize.ToString(), sDataArray[ISeekKey], sDataArray[IMessageId], sDataArray[IMessageClass], sDataArray[IReply], Util.RemoveUnwantedChars(sDataArray[IDispName]), Util.RemoveUnwantedChars(sDataArray[IOutLook2K3FromEmail]), sDataArray[ISubject],
                                                        Util.ConvertToTime(sDataArray[ISentDate], bHexDateTime), Util.ConvertToTime(sDataArray[ICommitTime], bHexDateTime), Util.ConvertToTime(sDataArray[IRecDate], bHexDateTime), Util.RemoveUnwantedChars(sToAddFromFrmData), ClsData.sCharSet, sMBNum, sSelFldID, sNodeName, sDataArray[IPriority], sDataArray[IUnread]);
                            // The counter advances only after Add succeeds, so a failed add does
                            // not use up a number.
                            ClsData.MAILSAUTONO++;
                        }
                        else
                        {
                            ClsData.dtEsobleZoPST.Rows.Add(ClsData.MAILSAUTONO, sDataArray[IAttachStatus], iMailSize.ToString(), sDataArray[ISeekKey], sDataArray[IMessageId], sDataArray[IMessageClass], sDataArray[IReply], Util.RemoveUnwantedChars(sDataArray[IDispName]),Util.RemoveUnwantedChars(sDataArray[IOutLook2K3FromEmail]), sDataArray[ISubject],
                                                       Util.ConvertToTime(sDataArray[ISentDate], bHexDateTime), Util.ConvertToTime(sDataArray[ICommitTime], bHexDateTime),Util.ConvertToTime(sDataArray[IRecDate], bHexDateTime), Util.RemoveUnwantedChars(sToAddFromFrmData), ClsData.sCharSet, sMBNum, sSelFldID, sNodeName, sDataArray[IPriority], sDataArray[IUnread]);
                            ClsData.MAILSPSTAUTONO++;
                        }
                    }
                    catch
                    {
                    }

                }
            }
            catch
            {
            }
        }
    }
}
