/*
 * Builds, for one ESENT table, a list of formatter delegates that turn the value of each requested
 * column into a string. SetColumnNames walks the table's columns in the order Api.GetTableColumns
 * returns them and matches each one against the requested names without regard to case. It picks a
 * formatter first by column type. For types the switch does not handle, it picks by column name,
 * table name and the shared ClsData.nexchangeversion value. Each delegate reads the record on
 * which the table cursor it is given is positioned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Isam.Esent.Interop;
using Microsoft.Isam.Esent.Interop.Vista;

using System.Data.Odbc;
using System.Data.OleDb;
using System.Collections;
using Microsoft.Exchange.WebServices.Data;
namespace ObleZo
{
    public partial class ClsData
    {
        /// <summary>
        /// Appends one delegate to columnFormatters per match and records the position of each
        /// matched name in HashColumnIndex. It leaves objLzfu holding the boxed JET_COLUMNID of the
        /// last matched column. Nothing is cleared first, so a second call with the same list
        /// appends to it. bHexVal only affects a column named PropertyBlob.
        /// </summary>
        public static void SetColumnNames(JET_SESID session, JET_DBID dbid, string tableName, string[] ColMailbox, ref List<Func<JET_SESID, JET_TABLEID, string>> columnFormatters, ref object objLzfu, ref Hashtable HashColumnIndex, bool bHexVal)
        {
            // cnt counts matches, not distinct names, and the column scan stops once it equals
            // ColMailbox.Length. A name listed twice counts twice: with ColMailbox {"a", "a"}, one
            // column named a is matched twice, can add two formatters and ends the scan.
            long cnt = 0;
            // index numbers matches in the table's column order, so the positions stored in
            // HashColumnIndex follow the database layout rather than the order of ColMailbox.
            int index = 0;
            // Any exception, such as one from a null ColMailbox or columnFormatters, ends the scan
            // without being reported and leaves the ref arguments with whatever was added before
            // it.
            try
            {
                // Each column is compared with every requested name, so the work grows as columns
                // times names.
                foreach (ColumnInfo colInfo in Api.GetTableColumns(session, dbid, tableName))
                {
                    if (cnt == ColMailbox.Length) break;

                    foreach (var sVal in ColMailbox)
                    {

                        // Both sides are lower-cased and only the requested name is trimmed, so "
                        // S1000 " matches a column named s1000.
                        string sOrigColName = colInfo.Name.ToString().ToLower();
                        string sComparer = sVal.Trim().ToLower();
                        if (sComparer == sOrigColName)
                        {
                            // Only the first occurrence of a name is stored, keyed by the
                            // lower-cased name with the index as a string. When HashColumnIndex is
                            // null this step is skipped, but formatters are still built.
                            if (HashColumnIndex != null && HashColumnIndex[sComparer] == null)
                            {
                                HashColumnIndex.Add(sComparer, index.ToString());
                            }
                            // index and cnt advance even when the name was already stored, so a
                            // duplicate name leaves a gap: the first "a" stores 0, the second uses
                            // 1 unstored, and the next column stores 2.
                            index = index + 1;
                            cnt++;
                            // columnid is a new local for each match, so every lambda below
                            // captures its own column id and not a shared variable.
                            var columnid = colInfo.Columnid;
                            // Overwritten on every match, so after the scan this holds the id of
                            // the last matched column.
                            objLzfu = colInfo.Columnid;
                            // continue inside this switch moves on to the next requested name. A
                            // column whose type is listed here never reaches the name-based rules
                            // below, and only unlisted types, such as binary columns, fall through
                            // to them.
                            switch (colInfo.Coltyp)
                            {
                                case JET_coltyp.Bit:
                                    columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsBoolean(s, t, columnid)));
                                    continue;
                                case JET_coltyp.Currency:
                                // Currency and LongLong are both read as 64-bit integers.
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
                                    {
                                        // Text columns not marked as Unicode are decoded with code
                                        // page 1252.
                                        Encoding encoding = colInfo.Cp == JET_CP.Unicode ? Encoding.Unicode : Encoding.GetEncoding(1252);
                                        // This check is case-sensitive on the column's own name,
                                        // unlike the match above, so a column named s1000 is
                                        // decoded as text.
                                        if (colInfo.Name == "S1000")
                                        {
                                            // The raw bytes are shown as hex with no decoding.
                                            columnFormatters.Add((s, t) => Util.FormatBytesHex(Api.RetrieveColumn(s, t, columnid)));
                                        }
                                        else
                                            columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsString(s, t, columnid, encoding)));
                                    }
                                    continue;
                                // LongText follows the same rules as Text, and each lambda
                                // captures its own encoding variable.
                                case JET_coltyp.LongText:
                                    {
                                        Encoding encodinglngtext = colInfo.Cp == JET_CP.Unicode ? Encoding.Unicode : Encoding.GetEncoding(1252);
                                        if (colInfo.Name == "S1000")
                                        {
                                            columnFormatters.Add((s, t) => Util.FormatBytesHex(Api.RetrieveColumn(s, t, columnid)));
                                        }
                                        else
                                            columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsString(s, t, columnid, encodinglngtext)));

                                    }
                                    continue;
                                case JET_coltyp.Short:

                                    columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsInt16(s, t, columnid)));


                                    continue;
                                case JET_coltyp.UnsignedByte:

                                    columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsByte(s, t, columnid)));


                                    continue;
                                case JET_coltyp.DateTime:
                                    // When nexchangeversion is 2013, DateTime columns are shown as
                                    // hex of their raw bytes instead of being converted to a
                                    // DateTime.
                                    if (ClsData.nexchangeversion == 2013)
                                        columnFormatters.Add((s, t) => Util.FormatBytesHex(Api.RetrieveColumn(s, t, columnid)));
                                    else
                                        columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsDateTime(s, t, columnid)));
                                    continue;
                                case VistaColtyp.UnsignedShort:
                                    columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsUInt16(s, t, columnid)));
                                    continue;
                                case VistaColtyp.UnsignedLong:
                                    columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsUInt32(s, t, columnid)));
                                    continue;
                                case VistaColtyp.GUID:
                                    // N676c keeps its raw bytes in hex, and every other GUID
                                    // column is printed as a Guid.
                                    if (colInfo.Name == "N676c")
                                        columnFormatters.Add((s, t) => Util.FormatBytesHex(Api.RetrieveColumn(s, t, columnid)));
                                    else
                                        columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsGuid(s, t, columnid)));

                                    continue;

                            }

                            // These names always get FormatBytesHex, whatever the table or version.
                            if (colInfo.Name == "SubobjectsBlob" || colInfo.Name == "Inid" || colInfo.Name == "NativeBody" || colInfo.Name == "N1013" || colInfo.Name == "N1009" || colInfo.Name == "F6659" || colInfo.Name == "N67b3" || colInfo.Name == "F3701" || colInfo.Name == "N3701")
                            {
                                columnFormatters.Add((s, t) => Util.FormatBytesHex(Api.RetrieveColumn(s, t, columnid)));
                            }
                            else if (colInfo.Name == "AttachmentId" || colInfo.Name == "ContentId" || colInfo.Name == "ContentType" || colInfo.Name == "CreationTime")
                            {
                                columnFormatters.Add((s, t) => Util.FormatBytesHex(Api.RetrieveColumn(s, t, columnid)));
                            }
                            else
                            {

                                // A table name containing msgheader adds nothing here and goes on
                                // to the Body- check below. Testing it first keeps such tables out
                                // of the msg branch that follows.
                                if (tableName.ToLower().Contains("msgheader"))
                                {
                                }
                                else if (tableName.ToLower().Contains("msg") || tableName.ToLower().Contains("body"))
                                {
                                    // For other tables whose name contains msg, every column that
                                    // reaches this point is read as a string, ASCII for N67b4 and
                                    // UTF-8 otherwise, and continue skips the later checks. Tables
                                    // matched only by body go on to the checks below.
                                    if (tableName.ToLower().Contains("msg") || colInfo.Name == "N1013")
                                    {
                                        if (colInfo.Name == "N67b4")
                                        {
                                            columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsString(s, t, columnid, Encoding.ASCII)));
                                        }
                                        else
                                            columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsString(s, t, columnid, Encoding.UTF8)));
                                        continue;
                                    }
                                }
                                // Unlike the lower-cased tests above, this test is case-sensitive.
                                // A table named body-x therefore takes this branch, and only names
                                // containing Body- in exactly that case go to the version check.
                                if (!tableName.Contains("Body-"))
                                {
                                    if (colInfo.Name == "N67b0")
                                    {
                                        // N67b0 depends on the version: 2010 uses FormatBytesHex,
                                        // 2007 uses FormatBytetoint64, and any other value uses
                                        // FormatBytesUnicode.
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
                                    else if (colInfo.Name == "N6766" || colInfo.Name == "Q6748" || colInfo.Name == "Q6749" || colInfo.Name == "Q6764" || colInfo.Name == "Q3f88" || colInfo.Name == "N3701" || colInfo.Name == "N67b3" || colInfo.Name == "F6659"
                                        || colInfo.Name == "Q674a" || colInfo.Name == "N67b3" || colInfo.Name == "N676c" || colInfo.Name == "FolderId" || colInfo.Name == "ParentFolderId" || colInfo.Name == "N36d0" || colInfo.Name == "N673e" || colInfo.Name == "Q6791" || colInfo.Name == "S1a"
                                        || colInfo.Name == "S3707" || colInfo.Name == "S7d" || colInfo.Name == "S80c6" || colInfo.Name == "Q67a4" || colInfo.Name == "Se04" || colInfo.Name == "S8027"
                                        || colInfo.Name == "DateReceived" || colInfo.Name == "FolderId"
                                        || (colInfo.Name == "PropertyBlob" && bHexVal != false)
                                        )
                                    {
                                        // Reached for the listed names, and for PropertyBlob only
                                        // when bHexVal is true. Any other name in a table without
                                        // Body- falls to FormatBytes.
                                        columnFormatters.Add((s, t) => Util.FormatBytesHex(Api.RetrieveColumn(s, t, columnid)));
                                    }
                                    else
                                        columnFormatters.Add((s, t) => Util.FormatBytes(Api.RetrieveColumn(s, t, columnid)));

                                }
                                else if (nexchangeversion == 2010)
                                {
                                    // Only tables with Body- in their name and nexchangeversion
                                    // 2010 get here. With any other value, such a column still
                                    // counts in cnt and index but gets no formatter, so the list
                                    // can end up shorter than the number of matches.
                                    if (tableName.ToLower().Contains("body"))
                                    {
                                        // In this branch the listed names are shown as hex and
                                        // every other name goes through FormatBytes.
                                        if (colInfo.Name == "Q6748" || colInfo.Name == "N36d0" || colInfo.Name == "Q6749" || colInfo.Name == "N673e" || colInfo.Name == "Q6791"
                                            || colInfo.Name == "Q674a" || colInfo.Name == "S1a" || colInfo.Name == "S3707" || colInfo.Name == "N67b3"
                                            || colInfo.Name == "S7d" || colInfo.Name == "S80c6" || colInfo.Name == "N67b0"
                                            || colInfo.Name == "N3701" || colInfo.Name == "N1009"
                                             )
                                        {
                                            columnFormatters.Add((s, t) => Util.FormatBytesHex(Api.RetrieveColumn(s, t, columnid)));
                                        }
                                        else
                                            columnFormatters.Add((s, t) => Util.FormatBytes(Api.RetrieveColumn(s, t, columnid)));
                                    }
                                    else if (colInfo.Name == "Q6764" || colInfo.Name == "N676c")
                                    {
                                        columnFormatters.Add((s, t) => Util.FormatBytesHex(Api.RetrieveColumn(s, t, columnid)));
                                    }
                                    else if (colInfo.Name == "Q6748" || colInfo.Name == "Q674a" || colInfo.Name == "Q67a4" || colInfo.Name == "Se04"
                                        || colInfo.Name == "S8027" || colInfo.Name == "N673e" || colInfo.Name == "Q6791"
                                        )
                                    {
                                        columnFormatters.Add((s, t) => Util.FormatBytesHex(Api.RetrieveColumn(s, t, columnid)));
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            { }
        }
    }
}
