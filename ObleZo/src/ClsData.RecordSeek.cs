/*
 * Reads single records from ESENT database tables and flattens chosen columns into one delimited
 * string, and walks a system table in a routine of its own. Each reader opens its table read-only,
 * picks an index, builds a key from the caller's bytes, seeks an exact match, and then runs
 * caller-supplied column formatters against the record under the cursor. The formatters take the
 * session and cursor, so they only read the intended record once the seek has positioned it.
 * Failures are caught and returned as an empty string or a fixed byte array rather than thrown.
 * TableListing2010 creates its own ESENT instance and session instead of taking one from the
 * caller.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Isam.Esent.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;


namespace ObleZo
{
    public partial class ClsData
    {
        /// <summary>
        /// Finds one record by key, choosing index and key form from bVersion, and returns the
        /// formatted columns joined with strSepr. It returns an empty string when there are no
        /// formatters, no matching record, or any error.
        /// </summary>
        public static string FromToMailAddress(JET_SESID session, JET_DBID dbid, string tableName, List<Func<JET_SESID, JET_TABLEID, string>> columnFormatters_mails, byte[] bSeekKey, string bVersion)
        {
            string strSepr = "^&*(IMSPLEDBTREE@#$!";

            try
            {
                // With no formatters there is nothing to output, so the table is not opened at
                // all.
                if (columnFormatters_mails.Count <= 0)
                {
                    return string.Empty;
                }

                using (var table = new Table(session, dbid, tableName, OpenTableGrbit.ReadOnly))
                {

                    // The version string picks both the index and how the key is built. Any value
                    // other than "2003" or "2010" sets no index and makes no key, so the seek fails
                    // and the result is empty.
                    if (bVersion == "2003")
                    {
                        //seek by message header
                        if (tableName.ToLower() == "msg")
                            Api.JetSetCurrentIndex(session, table, "MsgIndex1");
                        else
                            Api.JetSetCurrentIndex(session, table, "MsgFolderIndex6");

                        //assign seek parameter
                        if (tableName.ToLower() == "msg")
                            Api.MakeKey(session, table, bSeekKey, MakeKeyGrbit.NewKey);
                        else
                        {
                            // The key bytes are decoded as UTF-8 and the text is re-encoded as
                            // UTF-16 for the key, so bytes 0x41 0x42 give "AB" and a key built
                            // from the two UTF-16 characters.
                            string ss = Encoding.UTF8.GetString(bSeekKey);
                            Api.MakeKey(session, table, ss, Encoding.Unicode, MakeKeyGrbit.NewKey);
                        }
                    }
                    else if (bVersion == "2010")
                    {
                        //seek by message header
                        if (tableName.ToLower().Contains("body"))
                            Api.JetSetCurrentIndex(session, table, "BodyIndex1");
                        else
                            Api.JetSetCurrentIndex(session, table, "MsgHeader FIDMID Index");
                        //assign seek parameter
                        Api.MakeKey(session, table, bSeekKey, MakeKeyGrbit.NewKey);

                    }

                    //JetSeek table
                    try
                    {
                        // SeekEQ needs the record of this very key. Without one the result is
                        // empty, so a neighbouring record is never read in its place.
                        Api.JetSeek(session, table, SeekGrbit.SeekEQ);
                    }
                    catch
                    {
                        return string.Empty;
                    }

                    // The query is deferred, so the formatters run only when the join enumerates
                    // it, and any exception a formatter throws surfaces inside the join's try
                    // below.
                    var entries = from formatter in columnFormatters_mails
                                  select QuoteForCsv(formatter(session, table));

                    string sVal = string.Empty;
                    try
                    {
                        // If the join throws, sVal stays empty and the method returns empty
                        // instead of a partial row.
                        sVal = Util.ToCommaDelimitedJoinString(entries, strSepr);
                    }
                    catch { }

                    if (string.IsNullOrEmpty(sVal))
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return sVal;
                    }
                }
            }
            catch
            {
                return string.Empty;
            }
        }


        /// <summary>
        /// Uses the same index and key rules as the "2003" branch of FromToMailAddress without a
        /// version check, and joins the columns with "^STRSEP^" instead of strSepr.
        /// </summary>
        public static string MailBody(JET_SESID session, JET_DBID dbid, string tableName, List<Func<JET_SESID, JET_TABLEID, string>> columnFormatters_mails, byte[] btSeek)
        {
            try
            {
                using (var table = new Table(session, dbid, tableName, OpenTableGrbit.ReadOnly))
                {

                    // ToLower makes the match case-insensitive, so "Msg" and "MSG" also take
                    // MsgIndex1 and the raw byte key.
                    if (tableName.ToLower() == "msg")
                        Api.JetSetCurrentIndex(session, table, "MsgIndex1");
                    else
                        Api.JetSetCurrentIndex(session, table, "MsgFolderIndex6");

                    if (tableName.ToLower() == "msg")
                        Api.MakeKey(session, table, btSeek, MakeKeyGrbit.NewKey);
                    else
                    {
                        // Bytes are decoded as UTF-8, then the resulting text is keyed as UTF-16,
                        // as in FromToMailAddress.
                        string str = Encoding.UTF8.GetString(btSeek);
                        Api.MakeKey(session, table, str, Encoding.Unicode, MakeKeyGrbit.NewKey);
                    }

                    // SeekEQ needs the record of this very key. A missing key goes to the outer
                    // catch and the method returns empty.
                    Api.JetSeek(session, table, SeekGrbit.SeekEQ);

                    var entries = from formatter in columnFormatters_mails
                                  select QuoteForCsv(formatter(session, table));

                    string val = string.Empty;
                    try
                    {
                        // Formatters run here, during enumeration, so their errors are swallowed
                        // and leave val empty.
                        val = Util.ToCommaDelimitedJoinString(entries, "^STRSEP^");
                    }
                    catch (Exception ex) { ex.ToString(); }

                    if (!string.IsNullOrEmpty(val))
                    {
                        return val;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                // A message exactly equal to this text is not traced, so an ordinary miss on the
                // key stays out of the trace while every other error is written.
                if (ex.Message != "The key was not found")
                {
                    Util.WriteTrace("Error in Mailbody :: " + ex.Message);
                }

                // The check is case-insensitive; a disk I/O error sets both shared static flags,
                // which stay set for any other code that reads them.
                if (ex.Message.ToLower().Contains("disk io error"))
                {
                    DISK_IO_ERROR = true;
                    CANCEL_OPERATION = true;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Seeks an attachment record by AttachmentPK and returns the raw bytes of the column whose
        /// id is boxed in objlzfu.
        /// </summary>
        public static byte[] Lzfutext(JET_SESID session, JET_DBID dbid, string tableName, string sSeekVal, bool bAttNames, ref string sAttNames, List<Func<JET_SESID, JET_TABLEID, string>> columnFormatters_mails, ref object objlzfu)
        {
            // sSeekVal is turned into bytes before the try, so an exception thrown by this
            // conversion is not caught here and reaches the caller.
            byte[] btSeek = Util.StringToByteArray(sSeekVal);            
            try
            {
                using (Table table = new Table(session, dbid, tableName, OpenTableGrbit.ReadOnly))
                {
                    
                    Api.JetSetCurrentIndex(session, table, "AttachmentPK");
                    Api.MakeKey(session, table, btSeek, MakeKeyGrbit.NewKey);
                    Api.JetSeek(session, table, SeekGrbit.SeekEQ);

                   

                    var entries = from formatter in columnFormatters_mails
                                  select QuoteForCsv(formatter(session, table));
                      

                    try
                    {
                        // objlzfu must hold a boxed JET_COLUMNID; any other type throws on the
                        // unboxing cast and falls to the catch below.
                        var columnidlzfuText = (JET_COLUMNID)objlzfu;
                        return Api.RetrieveColumn(session, table, columnidlzfuText);
                    }
                    catch
                    {
                        // Failures return 32 zero bytes rather than null, so callers get an array
                        // back either way.
                        return new byte[32];
                    }


                }
            }
            catch
            {
                return new byte[32];
            }
        }

        /// <summary>
        /// Opens the database file in a private read-only ESENT instance and runs a formatter for
        /// the "Name" column over every row of MSysObjects.
        /// </summary>
        public static void TableListing2010(string Dbname)
        {
            var tableName = "MSysObjects";
            var delimiter = "#";
            string sCOLUMNNAME = "Name";


            // This is a process-wide ESENT parameter, so it must be set before the instance is
            // created and it applies to other instances in the process as well.
            SystemParameters.DatabasePageSize = 32768;
            using (var instance = new Instance(""))
            {
                // The recovery off is required because the instance attaches to an existing database. We won't be
                // making any changes to the database so recovery only gets in the way.
                instance.Parameters.Recovery = false;
                instance.Init();
                using (var session = new Session(instance))
                {

                    // The file is attached and then opened, both read-only; the dbid comes from
                    // the open and is used by all later table calls.
                    Api.JetAttachDatabase(session, Dbname, AttachDatabaseGrbit.ReadOnly);
                    JET_DBID dbid;
                    Api.JetOpenDatabase(session, Dbname, null, out dbid, OpenDatabaseGrbit.ReadOnly);

                    var columnFormatters = new List<Func<JET_SESID, JET_TABLEID, string>>();
                    List<string> result = new List<string>();
                    try
                    {
                        foreach (var columndef in Api.GetTableColumns(session, dbid, tableName))
                        {
                            // Only the column whose name equals "Name" gets a formatter, so at
                            // most one formatter is built.
                            if (columndef.Name != sCOLUMNNAME) { continue; }

                            result.Add(columndef.Name);

                            // columnid is copied into a local inside the loop, so each lambda
                            // keeps the id of its own column.
                            var columnid = columndef.Columnid;
                            switch (columndef.Coltyp)
                            {
                                case JET_coltyp.Bit:
                                    columnFormatters.Add((s, t) => string.Format("{0}",
                                                                                 Api.RetrieveColumnAsBoolean(s, t, columnid)));
                                    break;
                                case JET_coltyp.Currency:
                                    // Currency columns are read as a 64-bit integer and printed as
                                    // that integer.
                                    columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsInt64(s, t, columnid)));
                                    break;
                                case JET_coltyp.IEEEDouble:
                                    columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsDouble(s, t, columnid)));
                                    break;
                                case JET_coltyp.IEEESingle:
                                    columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsFloat(s, t, columnid)));
                                    break;
                                case JET_coltyp.Long:
                                    columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsInt32(s, t, columnid)));
                                    break;
                                case JET_coltyp.Text:
                                case JET_coltyp.LongText:
                                    {
                                        // Unicode code page columns are read as UTF-16, and every
                                        // other code page as ASCII.
                                        var encoding = (columndef.Cp == JET_CP.Unicode ? Encoding.Unicode : Encoding.ASCII);
                                        columnFormatters.Add((s, t) =>
                                                string.Format("{0}", Api.RetrieveColumnAsString(s, t, columnid, encoding)));
                                        break;
                                    }
                                case JET_coltyp.Short:
                                    columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsInt16(s, t, columnid)));
                                    break;
                                case JET_coltyp.UnsignedByte:
                                    columnFormatters.Add((s, t) => string.Format("{0}", Api.RetrieveColumnAsByte(s, t, columnid)));
                                    break;
                                default:
                                    // Column types not listed above are read as raw bytes and
                                    // passed to Util.FormatBytes.
                                    columnFormatters.Add((s, t) => Util.FormatBytes(Api.RetrieveColumn(s, t, columnid)));

                                    break;
                            }
                        }
                    }
                    catch { }

                    {
                        try
                        {
                            using (var table = new Table(session, dbid, tableName, OpenTableGrbit.ReadOnly))
                            {
                                // Sequential mode hints ESENT that the whole table will be read in
                                // order; it is reset after the loop on the same table.
                                Api.JetSetTableSequential(session, table, SetTableSequentialGrbit.None);

                                Api.MoveBeforeFirst(session, table);

                                // The first pass runs with the cursor still before the first
                                // record, and any error from it is swallowed by the catch;
                                // TryMoveNext then steps through each record until it returns
                                // false.
                                do
                                {
                                    try
                                    {
                                        var entries = from formatter in columnFormatters
                                                      select QuoteForCsv(formatter(session, table));
                                        try
                                        {
                                            Util.ToCommaDelimitedJoinString(entries, delimiter);
                                        }
                                        catch { }
                                    }
                                    catch
                                    {
                                    }
                                } while (Api.TryMoveNext(session, table));

                                Api.JetResetTableSequential(session, table, ResetTableSequentialGrbit.None);

                            }
                        }
                        catch { }
                    }
                }
            }
        }
    }
}
