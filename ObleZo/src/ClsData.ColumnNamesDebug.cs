/*
 * Builds lists of reader delegates for an ESENT table, one per requested column, and uses such a
 * list to look up attachment content by a reference id. Each delegate turns a column value of the
 * current record into a string. SetColumnNamesDebug walks the table's columns in schema order. For
 * each column whose name is in the requested list, it picks a reader by column type, table name,
 * column name and the shared nexchangeversion value. The caller owns the list passed by ref, and
 * the delegates must later be called with a session and a cursor on a record.
 * GetDynamicAttachmnetContent fills such a list for two columns of a body table and passes it,
 * with the decoded id, to GetDynamicBodyIds201020032007.
 */
using System;
using Microsoft.Isam.Esent.Interop;
using Microsoft.Isam.Esent.Interop.Vista;
using System.Collections.Generic;
using System.Text;
using System.Net.NetworkInformation;
using System.Collections;

namespace ObleZo
{
    public partial class ClsData
    {
        /// <summary>
        /// Appends to columnFormatters without clearing it, so entries from earlier calls stay in
        /// front. Delegates come out in the table's column order, not ColMailbox order: with
        /// ColMailbox {"S3001","N3701"} and a table that lists N3701 first, the N3701 reader is
        /// added first. A matched column may add nothing, so the list can be shorter than
        /// ColMailbox and its positions need not line up with it.
        /// </summary>
        public static void SetColumnNamesDebug(JET_SESID session, JET_DBID dbid, string tableName, string[] ColMailbox, ref List<Func<JET_SESID, JET_TABLEID, string>> columnFormatters)
        {
            // i starts at zero and is not changed in this method, so the exit check below is taken
            // only when ColMailbox is empty.
            long i = 0;
            // j counts the columns visited and is written to the trace on failure, to show how far
            // the walk got.
            int j = 0;
            try
            {
                foreach (var columnInfo in Api.GetTableColumns(session, dbid, tableName))
                {
                    j = j + 1;
                    // With an empty ColMailbox the walk ends on the first column and no delegate
                    // is added.
                    if (i == ColMailbox.Length)
                    {
                        break;
                    }
                    // Every matching entry adds its own delegate, so a name listed twice in
                    // ColMailbox yields two readers for the same column.
                    for (int f = 0; f < ColMailbox.Length; f++)
                    {
                        // Names are matched exactly and case-sensitively. A null entry throws here
                        // and ends the whole walk through the catch below.
                        if (ColMailbox[f].ToString().Equals(columnInfo.Name))
                        {
                            {
                                // Copied into a local declared per match, so each lambda captures
                                // its own column id rather than one shared variable.
                                JET_COLUMNID columnid = columnInfo.Columnid;
                                switch (columnInfo.Coltyp)
                                {
                                    case JET_coltyp.Bit:
                                        // Each delegate reads the column from whatever record
                                        // cursor t is on when it is called, not when it is built.
                                        columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsBoolean(s, t, columnid)));
                                        // This continue belongs to the for loop over ColMailbox,
                                        // so every typed case skips the name-based rules after the
                                        // switch. Only column types with no case here, such as
                                        // binary columns, reach those rules.
                                        continue;
                                    case JET_coltyp.Currency:
                                    case VistaColtyp.LongLong:
                                        columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsInt64(s, t, columnid)));
                                        continue;
                                    case JET_coltyp.IEEEDouble:
                                        columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsDouble(s, t, columnid)));
                                        continue;
                                    case JET_coltyp.IEEESingle:
                                        columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsFloat(s, t, columnid)));
                                        continue;
                                    case JET_coltyp.Long:
                                        columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsInt32(s, t, columnid)));
                                        continue;
                                    case JET_coltyp.Text:
                                    case JET_coltyp.LongText:
                                        // Code page 1200 is UTF-16 little-endian. Every other code
                                        // page is decoded as Windows-1252.
                                        Encoding encoding = columnInfo.Cp == JET_CP.Unicode ? Encoding.Unicode : Encoding.GetEncoding(1252);
                                        // In tables whose name holds msg or body, text columns are
                                        // passed on as raw bytes through FormatBytesUnicode and the
                                        // encoding chosen above is not used.
                                        if ((tableName.ToLower().Contains("msg") || tableName.ToLower().Contains("body")))
                                        {
                                            columnFormatters.Add((s, t) => Util.FormatBytesUnicode(Api.RetrieveColumn(s, t, columnid)));
                                        }
                                        else
                                        {
                                            columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsString(s, t, columnid, encoding)));
                                        }
                                        continue;
                                    case JET_coltyp.Short:
                                        columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsInt16(s, t, columnid)));
                                        continue;
                                    case JET_coltyp.UnsignedByte:
                                        columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsByte(s, t, columnid)));
                                        continue;
                                    case JET_coltyp.DateTime:
                                        // Under the 2013 version, date columns are shown as hex of
                                        // their raw bytes instead of being read as DateTime.
                                        if (nexchangeversion == 2013)
                                        {
                                            columnFormatters.Add((s, t) => Util.FormatBytesHex(Api.RetrieveColumn(s, t, columnid)));
                                        }
                                        else
                                        {
                                            columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsDateTime(s, t, columnid)));
                                        }
                                        continue;
                                    case VistaColtyp.UnsignedShort:
                                        columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsUInt16(s, t, columnid)));
                                        continue;
                                    case VistaColtyp.UnsignedLong:
                                        columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsUInt32(s, t, columnid)));
                                        continue;
                                    case VistaColtyp.GUID:
                                        // Column N676c is shown as hex of its raw bytes; every
                                        // other GUID column is formatted as a Guid.
                                        if (columnInfo.Name == "N676c")
                                        {
                                            columnFormatters.Add((s, t) => Util.FormatBytesHex(Api.RetrieveColumn(s, t, columnid)));
                                        }
                                        else
                                        {
                                            columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsGuid(s, t, columnid)));
                                        }
                                        continue;
                                }
                                // From here on the column type had no case in the switch, so the
                                // reader is picked from column and table names alone, tested in
                                // this order.
                                if (columnInfo.Name == "UserConfigurationXmlStream" || columnInfo.Name == "VersionHistory")
                                {
                                    // These two names, and the four names in the next test, are
                                    // shown as hex of their raw bytes whatever the table.
                                    columnFormatters.Add((s, t) => Util.FormatBytesHex(Api.RetrieveColumn(s, t, columnid)));
                                }
                                else if (columnInfo.Name == "AttachmentId" || columnInfo.Name == "ContentId" || columnInfo.Name == "ContentType" || columnInfo.Name == "CreationTime")
                                {
                                    columnFormatters.Add((s, t) => Util.FormatBytesHex(Api.RetrieveColumn(s, t, columnid)));
                                }
                                else if ((tableName.ToLower().Contains("msgheader") == false) && (tableName.ToLower().Contains("msg") || tableName.ToLower().Contains("body")) && (tableName.ToLower().Contains("msg") || columnInfo.Name == "N1013"))
                                {
                                    // Reached when the lowered table name holds msg but not
                                    // msgheader, or holds body but neither msg nor msgheader and
                                    // the column is N1013. Both branches read the value as a
                                    // UTF-16 string.
                                    if (columnInfo.Name == "N67b4")
                                    {
                                        columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsString(s, t, columnid, Encoding.Unicode)));
                                    }
                                    else
                                    {
                                        columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsString(s, t, columnid, Encoding.Unicode)));
                                    }
                                }
                                else if (tableName.Contains("Body-") == false)
                                {
                                    // How N67b0 is read depends on the version: 2010 uses
                                    // FormatBytesHex, 2007 reads it as a 64-bit integer, and all
                                    // other versions use FormatBytesUnicode.
                                    if (columnInfo.Name == "N67b0")
                                    {
                                        if (nexchangeversion == 2010)
                                        {
                                            columnFormatters.Add((s, t) => Util.FormatBytesHex(Api.RetrieveColumn(s, t, columnid)));
                                        }
                                        else if (nexchangeversion == 2007)
                                        {
                                            columnFormatters.Add((s, t) => Util.FormatBytetoint64(Api.RetrieveColumn(s, t, columnid)));
                                        }
                                        else
                                        {
                                            columnFormatters.Add((s, t) => Util.FormatBytesUnicode(Api.RetrieveColumn(s, t, columnid)));
                                        }
                                    }
                                    else if (columnInfo.Name == "N6766" || columnInfo.Name == "Q6748" || columnInfo.Name == "Q6749" || columnInfo.Name == "Q6764" || columnInfo.Name == "Q3f88" || columnInfo.Name == "N3701" || columnInfo.Name == "N67b3" || columnInfo.Name == "F6659" || columnInfo.Name == "Q674a" || columnInfo.Name == "N67b3" || columnInfo.Name == "N676c" || columnInfo.Name == "FolderId" || columnInfo.Name == "ParentFolderId" || columnInfo.Name == "N36d0" || columnInfo.Name == "N673e" || columnInfo.Name == "Q6791" || columnInfo.Name == "S1a" || columnInfo.Name == "S3707" || columnInfo.Name == "S7d" || columnInfo.Name == "S80c6" || columnInfo.Name == "Q67a4" || columnInfo.Name == "Se04" || columnInfo.Name == "S8027" || columnInfo.Name == "DateReceived" || columnInfo.Name == "FolderId" || columnInfo.Name == "ParentFolderId")
                                    {
                                        // Only tables whose name lacks Body-, matched
                                        // case-sensitively, come here; these listed columns are
                                        // shown as hex of their raw bytes.
                                        columnFormatters.Add((s, t) => Util.FormatBytesHex(Api.RetrieveColumn(s, t, columnid)));
                                    }
                                    else
                                    {
                                        // Any other column in such a table is passed to
                                        // FormatBytes as raw bytes.
                                        columnFormatters.Add((s, t) => Util.FormatBytes(Api.RetrieveColumn(s, t, columnid)));
                                    }
                                }
                                else
                                {
                                    // Tables whose name holds Body- get readers here only under
                                    // the 2010 version. For any other version no delegate is added
                                    // for the column.
                                    if (nexchangeversion == 2010)
                                    {
                                        if (tableName.ToLower().Contains("body"))
                                        {
                                            // Listed columns are shown as hex of their raw bytes,
                                            // and all others in this table go through FormatBytes.
                                            if (columnInfo.Name == "Q6748" || columnInfo.Name == "N36d0" || columnInfo.Name == "Q6749" || columnInfo.Name == "N673e" || columnInfo.Name == "Q6791" || columnInfo.Name == "Q674a" || columnInfo.Name == "S1a" || columnInfo.Name == "S3707" || columnInfo.Name == "N67b3" || columnInfo.Name == "S7d" || columnInfo.Name == "S80c6" || columnInfo.Name == "N67b0" || columnInfo.Name == "N3701" || columnInfo.Name == "N1009")
                                            {
                                                columnFormatters.Add((s, t) => Util.FormatBytesHex(Api.RetrieveColumn(s, t, columnid)));
                                            }
                                            else
                                            {
                                                columnFormatters.Add((s, t) => Util.FormatBytes(Api.RetrieveColumn(s, t, columnid)));
                                            }
                                        }
                                        else if (columnInfo.Name == "Q6764" || columnInfo.Name == "N676c")
                                        {
                                            columnFormatters.Add((s, t) => Util.FormatBytesHex(Api.RetrieveColumn(s, t, columnid)));
                                        }
                                        else if (columnInfo.Name == "Q6748" || columnInfo.Name == "Q674a" || columnInfo.Name == "Q67a4" || columnInfo.Name == "Se04" || columnInfo.Name == "S8027" || columnInfo.Name == "N673e" || columnInfo.Name == "Q6791")
                                        {
                                            columnFormatters.Add((s, t) => Util.FormatBytesHex(Api.RetrieveColumn(s, t, columnid)));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure is only traced, with the table name and column count. The method does
                // not rethrow, and delegates added before the failure stay in the list.
                Util.WriteTrace(" Error in column setting columns tableName:: " + tableName + " " + e.ToString() + " Column cnt =:" + j.ToString());
            }
        }
        /// <summary>
        /// Returns an empty string when refid is null or empty, is not hex after trimming, yields
        /// no readers, or any step fails. Otherwise returns what GetDynamicBodyIds201020032007
        /// finds for the id.
        /// </summary>
        internal static string GetDynamicAttachmnetContent(ref ClsDatabase objClsdb, string sBodyTableName, string refid)
        {
            string Content = "";
            try
            {
                if (string.IsNullOrEmpty(refid) == false)
                {
                    // Only the first 16 characters are used: "0A1B2C3D4E5F60718293" becomes
                    // "0A1B2C3D4E5F6071".
                    if (refid.Length > 16)
                    {
                        refid = refid.Substring(0, 16);
                    }
                    // A refid with any character other than a hex digit is skipped, and the result
                    // stays empty.
                    if (Util.OnlyHexInString(refid) == true)
                    {
                        byte[] byteArray_refid = Util.StringToByteArray(refid);
                        // Only these two columns of the body table are requested for the lookup.
                        string[] ColMailbox = { "N3701", "S3001" };
                        List<Func<JET_SESID, JET_TABLEID, string>> columnFormatters = new List<Func<JET_SESID, JET_TABLEID, string>>();
                        JET_SESID session = objClsdb.dbSessid;
                        // pidTagBodies and Pidhash exist only for the SetColumnNames call and are
                        // dropped when this method returns.
                        object pidTagBodies = null;
                        System.Collections.Hashtable Pidhash = new System.Collections.Hashtable();
                        SetColumnNames(session, objClsdb.dbDbid, sBodyTableName, ColMailbox, ref columnFormatters, ref pidTagBodies, ref Pidhash, false);
                        try
                        {
                            // If neither requested column yields a reader, no lookup is made and
                            // the result stays empty.
                            if (columnFormatters.Count > 0)
                            {
                                // Errors from this lookup are swallowed without a trace, while
                                // errors in the earlier steps are logged by the outer catch.
                                Content = GetDynamicBodyIds201020032007(session, objClsdb.dbDbid, sBodyTableName, columnFormatters, byteArray_refid);
                            }
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in GetDynamicAttachmnetContent :: " + ex.Message);
            }
            return Content;
        }

    }
}
