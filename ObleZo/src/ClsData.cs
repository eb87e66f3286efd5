/*
 * Reads an ESE database through ManagedEsent and fills shared static collections from it.
 * GetOnlyTableNames appends every table name to LstOnlyTables, putting a "2013" marker just before
 * the first name with a "message_" prefix. GetAllTableAndColumnNames calls it first and can stop
 * there. Otherwise, when DEBUG_APPLICATION is set, it stores each table's column names in
 * tblDictionary. When no names were found, it reads them from the Name column of the MSysObjects
 * catalog table instead. GetMailBoxDetails_General separately scans one table and fills
 * MailboxNames from pairs of formatted column values, ordered by nexchangeversion.
 */
using Microsoft.Exchange.WebServices.Data;
using Exc = Microsoft.Exchange.WebServices.Data;
using System;
using System.Data;
using Microsoft.Isam.Esent.Interop;
using System.Text;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Linq;

namespace ObleZo {
    public partial class ClsData
    {
        public static string PstFilepath;
        public static string sListOfTables;
        public static DateTime IncludeExcludeBeforeDate;
        public static DateTime IncludeExcludeAfterDate;
        public static ClsTcpClient objClsTcpClient;

        /// <summary>
        /// Reads the static CANCEL_OPERATION flag, so every instance reports the same cancel state.
        /// </summary>
        public bool IsOperCancel 
        {
            get 
            {
                return ClsData.CANCEL_OPERATION;
            }
        }

        /// <summary>
        /// Returns its argument unchanged, so column values get no quoting or escaping before they
        /// are joined.
        /// </summary>
        internal static string QuoteForCsv(string s)
        {
            return s;
        }

        /// <summary>
        /// Reads every row of tableName, runs each formatter to turn one column into text, and
        /// joins the results with a backspace so they can be split back into fields. Each row
        /// becomes one MailboxNames entry. A failure in a single row is swallowed, while a failure
        /// opening or scanning the table is only traced.
        /// </summary>
        public static void GetMailBoxDetails_General(JET_SESID session, JET_DBID dbid, string tableName, List<Func<JET_SESID, JET_TABLEID, string>> columnFormatters_mails, Hashtable HashColumnIndex)
        {
            string sBackSpace = string.Empty;

            // The separator is character code 8, and the split below uses the same character.
            // Because of this, a comma inside a value does not break the row into extra fields.
            char[] CSpace = { (char)8 };
            sBackSpace = new string(CSpace);
            try
            {
                using (var table = new Table(session, dbid, tableName, OpenTableGrbit.ReadOnly))
                {
                    // The table is marked for sequential scanning here, and the reset after the
                    // loop clears that mark again.
                    Api.JetSetTableSequential(session, table, SetTableSequentialGrbit.None);
                    Api.MoveBeforeFirst(session, table);
                    // The body runs once while the cursor still sits before the first record,
                    // before any TryMoveNext. A row that yields an empty string is skipped by
                    // continue. In a do-while, continue still evaluates TryMoveNext, so the scan
                    // keeps advancing.
                    do
                    {
                        try
                        {
                            // Select is lazy, so the formatters only run when the join enumerates
                            // them inside the try below. A read failure there leaves srow empty,
                            // and that row is skipped.
                            IEnumerable<string> columnValues = columnFormatters_mails.Select(formatter => QuoteForCsv(formatter(session, table)));
                            string srow = string.Empty;
                            try
                            {
                                srow = Util.ToCommaDelimitedJoinString(columnValues, sBackSpace);
                            }
                            catch { }
                            if(string.IsNullOrEmpty(srow))
                                continue;
                            string[] sFields = srow.Split((char)8);
                            string s = "";
                            // Field order depends on the version. For a row "A\bB" under 2013 the
                            // result is MailboxNames["B"] = "A"; otherwise it is MailboxNames["A"]
                            // = "B". Only the stored value has its NUL characters removed, not the
                            // key.
                            if (nexchangeversion == 2013)
                            {
                                s = sFields[0].ToString();
                                s = s.Replace("\0", "");
                                // If a row has only one field, this index fails. The error is
                                // swallowed silently by the row-level catch, whereas the other
                                // branch traces it.
                                MailboxNames[sFields[1].ToString()] = s;
                            }
                            else
                            {
                                try { 
                                s = sFields[1].ToString();
                                s = s.Replace("\0", "");
                                MailboxNames[sFields[0].ToString()] = s;
                                }
                                catch (Exception EX)
                                {
                                    Util.WriteTraceNoDate(EX.ToString());
                                }
                            }
                        }
                        catch { }
                    }
                    while (Api.TryMoveNext(session, table));
                    Api.JetResetTableSequential(session, table, ResetTableSequentialGrbit.None);
                }
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in GetMailBoxDeatils :: " + ex.Message);
            }
        }

        /// <summary>
        /// Appends to LstOnlyTables without clearing it, so a second call adds every name again.
        /// bMessage is local, so that second call also adds a second "2013" marker.
        /// </summary>
        public static void GetOnlyTableNames(JET_SESID session, JET_DBID dbid)
        {
            bool bMessage = false;
            try
            {
                Util.WriteTrace("Debug: Inside GetOnlyTableNames");
                foreach (string tblName in Api.GetTableNames(session, dbid))
                {
                    string sMName = string.Empty;
                    // The prefix is the text up to and including the first underscore. For
                    // "Message_12" this is "Message_", which lower-cased matches "message_".
                    // Because intIndex must be greater than 0, a name that starts with an
                    // underscore gets no prefix.
                    int intIndex = tblName.IndexOf("_");
                    if (intIndex > 0)
                    {
                        sMName = tblName.Substring(0, intIndex + 1);
                    }
                    if (!string.IsNullOrEmpty(sMName) && sMName.ToLower() == "message_" && !bMessage)
                    {
                        bMessage = true;
                        // The marker is added once per call, right before the first matching table
                        // name.
                        LstOnlyTables.Add("2013");
                    }
                    LstOnlyTables.Add(tblName);
                }                
            }
            catch (Exception e11)
            {
                Util.WriteTrace("Error in GetOnlyTableNames :: " + e11.Message);
            }

            // The logged count includes the "2013" marker and any entries left from earlier calls.
            Util.WriteTrace("Debug: GetOnlyTableNames Total Tables : " + LstOnlyTables.Count.ToString());
        }

        /// <summary>
        /// Column names are gathered only when DEBUG_APPLICATION is set. When the list is still
        /// empty after GetOnlyTableNames, names are read from MSysObjects instead.
        /// </summary>
        public static void GetAllTableAndColumnNames(JET_SESID session, JET_DBID dbid,bool bOnlyTableNames)
		{
            try
            {
                StringBuilder builder1 = new StringBuilder();

                GetOnlyTableNames(session,dbid);

                if (bOnlyTableNames)
                    return;
                // The count also includes entries left in the shared list from earlier calls, not
                // only those found just now.
                if (LstOnlyTables.Count > 0)
                {
                    if (DEBUG_APPLICATION)
                    {
                        Util.WriteTrace("Debug: GetAllTableAndColumnNames Adding Columns");
                        // Iterates over an array copy of the shared list.
                        foreach (string str2 in LstOnlyTables.ToArray())
                        {
                            if (str2 == "2013")
                                continue;
                            List<string> list = new List<string>();
                            StringBuilder builder = new StringBuilder();
                            foreach (ColumnInfo info in Api.GetTableColumns(session, dbid, str2))
                            {
                                list.Add(info.Name);
                            }
                            // Dictionary.Add throws on a repeated lower-cased name, which ends the
                            // whole pass through the outer catch; the "2013" marker, which has no
                            // columns to read, is skipped above.
                            tblDictionary.Add(str2.ToLower(), list);
                        }
                    }
                }
                else
                {
                   // Reached only when GetTableNames added nothing. The outer loop looks for the
                   // column named "Name", and any other column is passed over.
                   bool bMessage = false;
                    Util.WriteTrace("Debug: GetAllTableAndColumnNames Adding Columns by MSysObjects");
                    foreach (ColumnInfo info1 in Api.GetTableColumns(session, dbid, "MSysObjects"))
                    {
                        var columnFormatters_mSysObjects = new List<Func<JET_SESID, JET_TABLEID, string>>();
                        var columnid = info1.Columnid;
                        if (info1.Name == "Name")
                        {
                            // Text is decoded as Unicode when the column's code page is Unicode,
                            // and as ASCII otherwise.
                            Encoding encoding = info1.Cp == JET_CP.Unicode ? Encoding.Unicode : Encoding.ASCII;
                            // columnid and encoding are captured by the lambda, so it reads this
                            // one column on every row.
                            columnFormatters_mSysObjects.Add((s, t) => String.Format("{0}", Api.RetrieveColumnAsString(s, t, columnid, encoding)));

                            try
                            {
                                using (var table = new Table(session, dbid, "MSysObjects", OpenTableGrbit.ReadOnly))
                                {
                                    Api.JetSetTableSequential(session, table, SetTableSequentialGrbit.None);
                                    Api.MoveBeforeFirst(session, table);
                                    do
                                    {
                                        try
                                        {
                                            // With a single formatter the join returns just the
                                            // Name value. Every row's value is added, with no
                                            // filter on what kind of object the row describes.
                                            string sTableName = Util.ToCommaDelimitedJoinString(columnFormatters_mSysObjects.Select(formatter => QuoteForCsv(formatter(session, table))), ",");
                                            try
                                            {
                                                if (!string.IsNullOrEmpty(sTableName))
                                                {
                                                    string sMName = string.Empty;
                                                    int intIndex = sTableName.IndexOf("_");
                                                    if (intIndex > 0)
                                                    {
                                                        sMName = sTableName.Substring(0, intIndex + 1);
                                                    }
                                                    if (!string.IsNullOrEmpty(sMName) && sMName.ToLower() == "message_" && !bMessage)
                                                    {
                                                        bMessage = true;
                                                        LstOnlyTables.Add("2013");
                                                    }
                                                    LstOnlyTables.Add(sTableName);
                                                   
                                                }
                                            }
                                            catch { }

                                        }
                                        catch { }
                                    }
                                    while (Api.TryMoveNext(session, table));
                                    Api.JetResetTableSequential(session, table, ResetTableSequentialGrbit.None);

                                    // This pass does not skip the "2013" marker. Looking up
                                    // columns for it, or for any name that is not a table, fails
                                    // and is swallowed by the inner catch, as is a repeated key.
                                    if (DEBUG_APPLICATION)
                                    {
                                        foreach (string str2 in LstOnlyTables.ToArray())
                                        {
                                            List<string> list = new List<string>();
                                            StringBuilder builder = new StringBuilder();
                                            try
                                            {
                                                foreach (ColumnInfo info in Api.GetTableColumns(session, dbid, str2))
                                                {
                                                    list.Add(info.Name);
                                                }
                                                tblDictionary.Add(str2.ToLower(), list);
                                            }
                                            catch { }
                                        }
                                    }


                                }
                                // Ends the outer column loop after the first Name column has been
                                // scanned. The catch below does the same if the scan fails.
                                break;
                            }
                            catch
                            {
                                break;
                            }
                        }

                    }

                }
           
            }
            catch { }

      }   
    }
}
