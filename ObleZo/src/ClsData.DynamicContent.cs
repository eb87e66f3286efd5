/*
 * Reads attachment and message body content from ESENT tables through ManagedEsent.
 * GetDynamicAttachmnetContent20032007 builds column formatters with SetColumnNames, then calls
 * GetDynamicBodyIds201020032007 to seek one record by its id and join the formatted column values
 * with "^STRSEP^". From that row it picks a binary or a content column and turns it into bytes.
 * GetDynamicBodyIds2013 does the same kind of seek with an integer key on other indexes and joins
 * with "^split^"; for the MailBody type it also stores the row's first value in the shared
 * CodePageValue and sCharSet fields. The attachment reader decodes text with CodePageValue, so its
 * output depends on what that field holds when it runs, and failures end as null or empty results
 * rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Isam.Esent.Interop;
using System.Data.OleDb;
using System.Collections;
using Microsoft.Exchange.WebServices.Data;
using System.Management.Automation;

namespace ObleZo
{
    public partial class ClsData
    {
        /// <summary>
        /// Get Dynamic Attachmnet for Outlook 2007 and 2003
        /// </summary>
        /// <param name="objClsdb"></param>
        /// <param name="sBodyTableName"></param>
        /// <param name="refid"></param>
        /// <returns></returns>
        internal static byte[] GetDynamicAttachmnetContent20032007(ref ClsDatabase objClsdb, string sBodyTableName, string refid, ref string sAttFileName)
        {
            byte[] decodeBytes = null;
            string sBodyContent = "";
            // sAttFileName is cleared first, so the caller gets an empty name whenever no name
            // value is found or an earlier step fails.
            sAttFileName = "";
            try
            {
                if (!string.IsNullOrEmpty(refid))
                {
                    /*Consider first 16 bytes only if record refid length is greater than 16 bytes*/
                    if (refid.Length > 16)
                    {
                        // Only the first 16 characters of a longer refid are kept before it is
                        // turned into the key bytes.
                        refid = refid.Substring(0, 16);
                    }

                    // These bytes become the key for the JetSeek in GetDynamicBodyIds201020032007.
                    byte[] refidBytes = Util.StringToByteArray(refid);
                    //variable used to initiate column name by condition.                    
                    string[] sSearchInBodyTable;

                    //final body extraction
                    sSearchInBodyTable = Util.GetBodyAttachContactCaledarColumns(2003, "Attachment", "");
                    

                    List<System.Func<JET_SESID, JET_TABLEID, string>> columnFormatters_mails = new List<System.Func<JET_SESID, JET_TABLEID, string>>();
                    JET_SESID sessid = objClsdb.dbSessid;
                    object objColumn = null;
                    Hashtable HashColumnIndex = new Hashtable();
                    // The columns asked for come from Util.GetBodyAttachContactCaledarColumns with
                    // 2003 and "Attachment"; SetColumnNames fills the formatter list and
                    // HashColumnIndex through its ref parameters.
                    SetColumnNames(sessid, objClsdb.dbDbid, sBodyTableName, sSearchInBodyTable, ref columnFormatters_mails, ref objColumn, ref HashColumnIndex, false);

                    try
                    {
                        // With no formatters nothing is read and decodeBytes stays null.
                        if (columnFormatters_mails.Count > 0)
                        {
                            // The row comes back as one string with each column value joined by
                            // "^STRSEP^". The column map in HashColumnIndex holds
                            // each column's position in that joined list, so the split below must
                            // keep empty entries for those positions to stay aligned.
                            sBodyContent = GetDynamicBodyIds201020032007(sessid, objClsdb.dbDbid, sBodyTableName, columnFormatters_mails, refidBytes);
                            // These hold the positions, as strings, of the f3701, n3701 and s3707
                            // columns; each stays empty when its key is absent from
                            // HashColumnIndex, and that column is then skipped below.
                            string iAttachByBinary = "";
                            string iAttachByContent = "";
                            string iAttachNames = "";
                            bool flgembedded=false;
                            
                            List<string> lstColumnValues = Util.LowMemSplit(sBodyContent, "^STRSEP^", false);

                            if (HashColumnIndex["f3701"] != null)
                            {
                                iAttachByBinary = HashColumnIndex["f3701"].ToString();
                            }
                            if (HashColumnIndex["n3701"] != null)
                            {
                                iAttachByContent = HashColumnIndex["n3701"].ToString();
                            }
                            if (HashColumnIndex["s3707"] != null)
                            {
                                iAttachNames = HashColumnIndex["s3707"].ToString();
                            }

                            // f3701 wins when its value exists and has at least 16 characters, and
                            // only then is flgembedded set; otherwise a non-empty n3701 is used,
                            // and if neither fits the content is emptied and the method returns
                            // null. For example, an f3701 value of 10 characters falls through to
                            // n3701.
                            if (!string.IsNullOrEmpty(iAttachByBinary) && lstColumnValues.Count > Convert.ToInt32(iAttachByBinary) && (!string.IsNullOrEmpty(iAttachByBinary)) && (!string.IsNullOrEmpty(lstColumnValues[Convert.ToInt32(iAttachByBinary)])) && lstColumnValues[Convert.ToInt32(iAttachByBinary)].Length >= 16)
                            {
                                //attachbybinary exists and no embedded files in body
                                flgembedded = true; 
                                sBodyContent = lstColumnValues[Convert.ToInt32(iAttachByBinary)].ToString();
                            }
                            else if (!string.IsNullOrEmpty(iAttachByContent) && lstColumnValues.Count > Convert.ToInt32(iAttachByContent) && (!string.IsNullOrEmpty(iAttachByContent)) && (!string.IsNullOrEmpty(lstColumnValues[Convert.ToInt32(iAttachByContent)])))
                            {
                                //attachByContent exists and no embedded files in body
                                sBodyContent = lstColumnValues[Convert.ToInt32(iAttachByContent)].ToString();
                            }
                            else
                            {
                                sBodyContent = "";
                            }

                            // The file name from s3707 is read whichever content column was
                            // chosen, so a name can come back alongside null bytes.
                            if (!string.IsNullOrEmpty(iAttachNames) && lstColumnValues.Count > Convert.ToInt32(iAttachNames) && (!string.IsNullOrEmpty(iAttachNames)) && (!string.IsNullOrEmpty(lstColumnValues[Convert.ToInt32(iAttachNames)])))
                            {
                                sAttFileName = lstColumnValues[Convert.ToInt32(iAttachNames)].ToString();
                            }
                            if (!string.IsNullOrEmpty(sBodyContent))
                            {
                                #region Body Conversions for Outlook 2007 | Outlook 2003

                                // Both branches below start from the bytes Util.StringToByteArray
                                // makes from the chosen column value.
                                decodeBytes = Util.StringToByteArray(sBodyContent);

                                if (flgembedded && (!string.IsNullOrEmpty(lstColumnValues[Convert.ToInt32(iAttachByBinary)])))
                                {
                                    // sEmbeddedAttachments is a shared field, reset here so
                                    // Util.ReadEmbeddedDataFromOffset can fill it by ref for this
                                    // attachment; that call also gets sSTMPath, and the bytes it
                                    // returns replace decodeBytes.
                                    sEmbeddedAttachments = "";

                                    if (decodeBytes != null)
                                    {
                                        decodeBytes = Util.ReadEmbeddedDataFromOffset(decodeBytes, sSTMPath, ref sEmbeddedAttachments);

                                    }

                                }
                                else
                                {
                                    if (decodeBytes != null)
                                    {
                                        // Text is decoded with the encoding from the shared
                                        // CodePageValue, which GetDynamicBodyIds2013 overwrites
                                        // when called with the MailBody type, so the result
                                        // depends on the value left there by the last such call.
                                        sBodyContent = Util.GetEncoding(CodePageValue).GetString(decodeBytes);
                                        
                                    }
                                    else
                                    {
                                        sBodyContent = "";
                                    }
                                    // is attachbycontent
                                    // replace null character to remove whitespaces only in attachment files
                                    sBodyContent = Util.StringBuilderReplaceOne(new StringBuilder(sBodyContent, sBodyContent.Length * 2), Convert.ToString(Convert.ToChar(0)), "");                                 
                                    // NUL characters are already stripped, so the check below
                                    // looks at the first ten remaining characters; a shorter
                                    // string is checked whole.
                                    string sFirstTenchar = "";
                                    if (sBodyContent.Length >= 10)
                                    {
                                        sFirstTenchar = sBodyContent.Substring(0, 10);
                                    }
                                    else
                                    {
                                        sFirstTenchar = sBodyContent;
                                    }

                                    // The match ignores case and needs all four letters inside the
                                    // first ten characters, so "lzfu" starting at index 7 or later
                                    // is not found. Without a match the stripped string is not
                                    // used further and decodeBytes stays the bytes decoded from
                                    // the column.
                                    if (sFirstTenchar.ToLower().Contains("lzfu"))
                                    {
                                        // Util.GetLzfuData receives the original decodeBytes, not
                                        // the stripped string, plus the startup path and sAppData;
                                        // its text is stripped of NULs again and turned back into
                                        // bytes with Util.GetBytes, which become the return value.
                                        sBodyContent = Util.GetLzfuData(decodeBytes, ApplicationStartupPath, ClsData.sAppData); ;
                                        sBodyContent = Util.StringBuilderReplaceOne(new StringBuilder(sBodyContent, sBodyContent.Length * 2), Convert.ToString(Convert.ToChar(0)), "");
                                        decodeBytes = Util.GetBytes(sBodyContent);
                                    }

                                }

                                #endregion
                            }


                            // Empties the split row list once its values have been used.
                            lstColumnValues.Clear();
                        }


                    }
                    catch (Exception showException)
                    {
                        // A failure while reading or converting drops any partly built bytes, so
                        // the caller sees null.
                        decodeBytes = null;
                        Util.WriteTrace("Error in GetDynamicAttachmnetContent20032007 :: " + showException.Message);
                    }

                }


            }
            catch (Exception showException)
            {
                // Failures before the inner try, such as in key conversion or SetColumnNames, are
                // traced here and leave decodeBytes null.
                Util.WriteTrace("Error in GetDynamicAttachmnetContent20032007 :: " + showException.Message);

            }
            // This returns null when refid is empty, no columns match, no content column is
            // usable, or any step throws. Errors inside the inner block are traced as well.
            return decodeBytes;
        }

        /// <summary>
        /// Added to get Dynamic Body of mails for 2003 and 2007
        /// </summary>
        /// <param name="session">Current Session id</param>
        /// <param name="dbid">Attached database id</param>
        /// <param name="tableName">Parent table name</param>
        /// <param name="columnFormatters_mails">Dynamic columns selector</param>
        /// <param name="refid">unique id received from parent table, as a byte array</param>
        /// <returns></returns>
        public static string GetDynamicBodyIds201020032007(JET_SESID session, JET_DBID dbid, string tableName, List<System.Func<JET_SESID, JET_TABLEID, string>> columnFormatters_mails, byte[] refid)
        {
            // The attachment reader splits on this same separator; GetDynamicBodyIds2013 joins
            // with "^split^" instead, so the two outputs are not split the same way.
            string sSep = "^STRSEP^";
            try
            {
                using (Table tableid_mails = new Table(
                    session,
                    dbid,
                    tableName, OpenTableGrbit.ReadOnly))
                {

                    /*Revert back to old index to get row especially in attachment field*/
                    if (tableName.ToLower().Contains("body"))
                    {
                        // Table names containing "body" in any case are searched on BodyIndex1,
                        // all others on MsgFolderIndex6; the refid bytes form the key for
                        // whichever index is chosen.
                        Api.JetSetCurrentIndex(session, tableid_mails, "BodyIndex1");
                    }
                    else
                    {
                        Api.JetSetCurrentIndex(session, tableid_mails, "MsgFolderIndex6");
                    }
                    // NewKey starts a fresh key and SeekEQ moves the cursor to the record equal to
                    // it; if none exists JetSeek throws and the outer catch returns an empty
                    // string.
                    Api.MakeKey(session, tableid_mails, refid, MakeKeyGrbit.NewKey);
                    Api.JetSeek(session, tableid_mails, SeekGrbit.SeekEQ);

                    // Select is lazy, so each formatter runs only when the join enumerates it,
                    // inside the using block while the cursor is still on the sought record; every
                    // value passes through QuoteForCsv first.
                    IEnumerable<string> columnValues_mails = columnFormatters_mails
                        .Select(formatter => QuoteForCsv(formatter(session, tableid_mails)));
                    string values_mails = String.Empty;
                    // If the join throws, the exception is discarded and the empty values_mails is
                    // returned.
                    try
                    {
                        values_mails = Util.ToCommaDelimitedJoinString(columnValues_mails, sSep);
                    }
                    catch (Exception showException)
                    {

                        showException.ToString();
                    }

                
                    return values_mails;

                }

            }
            catch
            {


            }
            return "";

        }



        /// <summary>
        /// Added to get Dynamic Body of mails for 2013
        /// </summary>
        /// <param name="session">Current Session id</param>
        /// <param name="dbid">Attached database id</param>
        /// <param name="tableName">Parent table name</param>
        /// <param name="columnFormatters_mails">Dynamic columns selector</param>
        /// <param name="refid">unique id received from parent table</param>
        /// <returns></returns>
        /// 
        public static string GetDynamicBodyIds2013(JET_SESID session, JET_DBID dbid, string tableName, List<System.Func<JET_SESID, JET_TABLEID, string>> columnFormatters_mails, long refid,string sType)
        {
            string sSep = "^split^";
            // The key is made as an int, so only the low 32 bits of refid are used; in an
            // unchecked context 4294967297 becomes 1.
            int iRefVal = (int)refid;
            string values_mails = string.Empty;
            
            try
            {
                using (Table tableid_mails = new Table(
                    session,
                    dbid,
                    tableName, OpenTableGrbit.ReadOnly))
                {

                    // Body tables use BodyIndex1 as in the other reader, while others use
                    // MessagePK, keyed by the integer id.
                    if (tableName.ToLower().Contains("body"))
                    {
                        Api.JetSetCurrentIndex(session, tableid_mails, "BodyIndex1");
                    }
                    else
                    {
                        Api.JetSetCurrentIndex(session, tableid_mails, "MessagePK");
                    }
                    Api.MakeKey(session, tableid_mails, iRefVal, MakeKeyGrbit.NewKey);
                    // SeekEQ needs the record of this very id. A missing id throws, and the
                    // method returns "".
                    Api.JetSeek(session, tableid_mails, SeekGrbit.SeekEQ);
                    IEnumerable<string> columnValues_mails = columnFormatters_mails
                        .Select(formatter => QuoteForCsv(formatter(session, tableid_mails)));
                    
                    try
                    {
                        values_mails = Util.ToCommaDelimitedJoinString(columnValues_mails, sSep);

                        // For MailBody the first joined value is read as a code page or charset
                        // and the second becomes the result: a row splitting into "65001" and an
                        // HTML body sets CodePageValue to "65001", sCharSet to "utf-8", and
                        // returns the HTML. Any other sType returns the whole joined row.
                        if (sType.ToLower() == "MailBody".ToLower())
                        {
                            List<string> lstTMail = Util.LowMemSplit(values_mails, sSep, false);

                            if ((!string.IsNullOrEmpty(lstTMail[0])) && lstTMail.Count >= 1)
                            {
                                CodePageValue = lstTMail[0].ToString();
                                // A digits-only value is treated as a code page number and mapped
                                // to the encoding's header name; Encoding.GetEncoding throws for
                                // an unknown number, which the catch below turns into an empty
                                // result. Any other value is kept as the charset name itself.
                                if (Util.IsDigitsOnly(CodePageValue))
                                {
                                    Encoding enc2 = Encoding.GetEncoding(Convert.ToInt32(CodePageValue));
                                    if (!string.IsNullOrEmpty(enc2.HeaderName))
                                    {
                                        sCharSet = enc2.HeaderName;
                                    }

                                }
                                else
                                {
                                    sCharSet = CodePageValue;
                                    
                                }
                            }
                            
                            // With a single value the joined string, which is just that value, is
                            // returned unchanged.
                            if (lstTMail.Count >= 2) //after <character added $sSep manually as within .net html the bulk plain text didnt came
                            {
                                values_mails = lstTMail[1];
                            }
                            lstTMail.Clear();
                        }

                        return values_mails;
                    }
                    catch
                    {
                        // Failures in joining or in code page handling return an empty string,
                        // though CodePageValue may already have been changed by then.
                        return "";
                    }

                }

            }
            catch
            {

                // Open, index or seek failures, including a missing record, also return an empty
                // string.
                return "";
            }

        }



    }
}
