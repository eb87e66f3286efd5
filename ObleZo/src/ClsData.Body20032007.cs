/*
 * Reads one record's columns from an ESENT table and turns them into either a message body or a
 * set of named contact, calendar or task fields, depending on sDataType. SetColumnNames first
 * builds a list of per-column readers and a map from column keys to positions. MailBody then reads
 * the record with those readers into one string joined by "^STRSEP^", which is split into a list
 * that every later branch indexes through that map. Body decoding also reads and writes static
 * members of ClsData (CodePageValue, HTMLCharSet, sSTMPath, sEmbeddedAttachments,
 * ApplicationStartupPath, sAppData), so their values carry across calls. Field results go into the
 * caller's HashConCalTask, and the returned string is the body text only for the "MailBody" type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Isam.Esent.Interop;
using System.Data;
using System.Collections;
using System.Security.Principal;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Permissions;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using System.Web;

namespace ObleZo
{
    public partial class ClsData
    {
        /// <summary>
        /// Returns the decoded body for sDataType "MailBody" and also sets sAttSeekKeys. For
        /// "Contacts", "calendar" and "tasks" it fills HashConCalTask and returns the raw
        /// "^STRSEP^"-joined column text, because those branches never reassign
        /// strExchservTextBody. For any other type it also returns that raw text and adds nothing
        /// to HashConCalTask. Exceptions are logged and not rethrown, so a failure partway through
        /// returns the text held at that moment, and HashConCalTask keeps every entry already
        /// added.
        /// </summary>
        public static string GetBodyContent20032007(ref ClsDatabase objClsdb,
                                                             byte[] btSeek,
                                                             ref string sAttSeekKeys,
                                                             string sDataType,
                                                             ref Hashtable HashConCalTask,
                                                             String sTableName,
                                                             bool bTimeOnly,
                                                             string sSentTime,
                                                             string sReceiveTime,
                                                             string sSubject)
        {
            // Holds the raw bytes of the chosen body once that body's text turns out to be pure
            // hex. It stays null otherwise. The LZFU step further down reads these bytes rather
            // than the decoded text.
            byte[] byteHtmlBody = null;
            String strExchservTextBody = "";
            // Cleared on entry, so the caller gets an empty string when no seek-key column
            // matches, when the type is not "MailBody", or when an exception ends the method
            // early.
            sAttSeekKeys = "";
            // Despite their names, strCodePage, strMapiSize, strMsgTextBody, strMapiHtmlSize and
            // strSeekkeys hold positions into the split column list, copied from hashColAndName.
            // They do not hold the property values themselves.
            string strCodePage = "";
            string strMapiSize = "";
            string strMsgTextBody = "";
            string strMapiHtmlSize = "";
            string strSeekkeys = "";
            string strSubject = string.Empty;
            string strFileAs = string.Empty;
            string[] strContactPropArray;
            // A single try wraps every branch. If any conversion, index or parse fails, the rest
            // of the current branch is skipped and the catch at the end logs the message.
            try
            {
                // Picks the column names to read for this data type. The first and third arguments
                // are passed as they stand, and sDataType goes through unchanged.
                strContactPropArray = Util.GetBodyAttachContactCaledarColumns(2003, sDataType, "");
                // SetColumnNames fills this list. Each entry takes a session and a table id and
                // returns one column's value as a string, and MailBody then calls the entries in
                // list order.
                List<Func<JET_SESID, JET_TABLEID, string>> getColumnDataConversionList = new List<Func<JET_SESID, JET_TABLEID, string>>();
                // The session comes from objClsdb. objClsdb is passed by ref but is only read
                // here, never reassigned.
                JET_SESID sid = objClsdb.dbSessid;
                object columnDataForBodyContentConversion = null;
                // In debug mode the column list is replaced by every column registered for the
                // table in tblDictionary. The table name is lower-cased for the lookup, so
                // "Contacts" and "contacts" find the same entry.
                if (ClsData.DEBUG_APPLICATION)
                {
                    List<string> strColumns = ClsData.tblDictionary[sTableName.ToLower()];
                    strContactPropArray = strColumns.ToArray();
                }
                // SetColumnNames fills this map through its ref parameter. Each column key is
                // mapped to its position in the split value list, which is why the code below
                // converts the map's values with Convert.ToInt32 and uses them as list indexes.
                Hashtable hashColAndName = new Hashtable();
                //Call the main function to extract all columns
                SetColumnNames(sid, objClsdb.dbDbid,
                              sTableName, strContactPropArray,
                              ref getColumnDataConversionList,
                              ref columnDataForBodyContentConversion,
                              ref hashColAndName,
                              false);
                // Any exception from MailBody is swallowed and the text becomes empty. Every
                // branch below then works on whatever LowMemSplit returns for an empty string, and
                // most index checks fail harmlessly.
                try
                {
                    strExchservTextBody = MailBody(sid, objClsdb.dbDbid,
                                                  sTableName,
                                                  getColumnDataConversionList,
                                                  btSeek);
                }
                catch
                {
                    strExchservTextBody = "";
                }
                // Splits the joined record back into one entry per column. The entry order matches
                // the positions stored in hashColAndName, so the map and this list must come from
                // the same SetColumnNames call.
                List<string> strallcolValuesFromBody = Util.LowMemSplit(strExchservTextBody, "^STRSEP^", false);

                // In debug mode all column values are passed to
                // GetContactCalendarDataFromAllColumns together with the position map, before any
                // type-specific handling.
                if (ClsData.DEBUG_APPLICATION)
                {
                    GetContactCalendarDataFromAllColumns(hashColAndName, strallcolValuesFromBody);
                }            

                // The type match ignores case because both sides are lower-cased. Only the four
                // literal types have branches, and an unrecognised type falls through with just
                // the raw text returned.
                if (sDataType.ToLower() == "MailBody".ToLower())
                {
                    // Runs with the same map and value list before the five keys below are read.
                    // Whatever it changes in hashColAndName is therefore visible to those lookups.
                    GetCodePageFromBody(hashColAndName, strallcolValuesFromBody);
                    
                    // Each key is looked up with a null guard. A missing key leaves its position
                    // string empty, and the string.IsNullOrEmpty tests below then skip that
                    // candidate.
                    if (hashColAndName["f6659"] != null)
                        strCodePage = hashColAndName["f6659"].ToString();
                    if (hashColAndName["n1009"] != null)
                        strMapiSize = hashColAndName["n1009"].ToString();
                    if (hashColAndName["n1013"] != null)
                        strMapiHtmlSize = hashColAndName["n1013"].ToString();
                    if (hashColAndName["s1000"] != null)
                        strMsgTextBody = hashColAndName["s1000"].ToString();
                    if (hashColAndName["n67b3"] != null)
                        strSeekkeys = hashColAndName["n67b3"].ToString();
                    // Records which candidate supplied the body, because decoding differs. A
                    // large-HTML body gets its embedded data read from sSTMPath, and a large-text
                    // body is decoded as UTF-16.
                    bool bLargeHTML = false, bLargeText = false;

                    // Candidates are tried in the order f6659, n1009, n1013, s1000, and the first
                    // usable one wins. Usable means the position is set, lies inside the list and
                    // points at a non-empty entry. Only the first candidate must also be at least
                    // 16 characters long. Example: with f6659 at position 7 in a 12-entry list,
                    // entry 7 is chosen if it has 40 characters; if it has 15, n1009 is tried
                    // next.
                    if (!string.IsNullOrEmpty(strCodePage) && strallcolValuesFromBody.Count > Convert.ToInt32(strCodePage) && !string.IsNullOrEmpty(strallcolValuesFromBody[Convert.ToInt32(strCodePage)]) && strallcolValuesFromBody[Convert.ToInt32(strCodePage)].Length >= 16)
                    {
                        // Marks the first candidate so that the byte step below reads embedded
                        // data for it.
                        bLargeHTML = true;
                        strExchservTextBody = strallcolValuesFromBody[Convert.ToInt32(strCodePage)].ToString();
                    }

                    else if (!string.IsNullOrEmpty(strMapiSize) && strallcolValuesFromBody.Count > Convert.ToInt32(strMapiSize) && !string.IsNullOrEmpty(strallcolValuesFromBody[Convert.ToInt32(strMapiSize)]))
                        strExchservTextBody = strallcolValuesFromBody[Convert.ToInt32(strMapiSize)].ToString();

                    else if (!string.IsNullOrEmpty(strMapiHtmlSize) && strallcolValuesFromBody.Count > Convert.ToInt32(strMapiHtmlSize) && !string.IsNullOrEmpty(strallcolValuesFromBody[Convert.ToInt32(strMapiHtmlSize)]))
                        strExchservTextBody = strallcolValuesFromBody[Convert.ToInt32(strMapiHtmlSize)].ToString();
                   
                    else if (!string.IsNullOrEmpty(strMsgTextBody) && strallcolValuesFromBody.Count > Convert.ToInt32(strMsgTextBody) && !string.IsNullOrEmpty(strallcolValuesFromBody[Convert.ToInt32(strMsgTextBody)]))
                    {
                        // The s1000 entry is the last candidate, and it is the only one decoded as
                        // UTF-16 below.
                        bLargeText = true;
                        strExchservTextBody = strallcolValuesFromBody[Convert.ToInt32(strMsgTextBody)].ToString();
                    }

                    else
                        strExchservTextBody = "";

                    // The seek keys are taken from the n67b3 position regardless of which body
                    // candidate won. They stay empty when that position is missing, out of range
                    // or points at an empty entry.
                    if (!string.IsNullOrEmpty(strSeekkeys) && strallcolValuesFromBody.Count > Convert.ToInt32(strSeekkeys) &&
                       !string.IsNullOrEmpty(strSeekkeys) && !string.IsNullOrEmpty(strallcolValuesFromBody[Convert.ToInt32(strSeekkeys)]))
                        sAttSeekKeys = strallcolValuesFromBody[Convert.ToInt32(strSeekkeys)].ToString();

                    // All conversion below is skipped for an empty body, so the method then
                    // returns "" for the "MailBody" type.
                    if (!String.IsNullOrEmpty(strExchservTextBody))
                    {
                        //exchservextprop table doesn't stored in unicode format
                        //hence we need to convert the extracted body to unicode
                        string strUnicodeBody = string.Empty;
                        // The stored text is first run through ConvertUnicodeSubject (with the
                        // flag true), as the comment above explains. The result, not the raw
                        // entry, is what the hex test and later steps work on.
                        Util.ConvertUnicodeSubject(strExchservTextBody, ref strUnicodeBody, true);
                        strExchservTextBody = strUnicodeBody;                    

                        strUnicodeBody = string.Empty;

                        // Text made only of hex digits is treated as an encoded byte stream and
                        // turned into bytes. Any other text skips to the else branch, which only
                        // formats it.
                        if (!string.IsNullOrEmpty(strExchservTextBody) && Util.OnlyHexInString(strExchservTextBody))
                        {
                            byteHtmlBody = Util.StringToByteArray(strExchservTextBody);

                            // StringToByteArray may return null. Both this check and the else-if
                            // below guard against it, and a null array makes the non-large-text
                            // path return "".
                            if (byteHtmlBody != null)
                            {
                                // Only the large-HTML candidate gets its bytes replaced by
                                // ReadEmbeddedDataFromOffset. That call is given the static
                                // sSTMPath and refills the static sEmbeddedAttachments.
                                if (bLargeHTML && !string.IsNullOrEmpty(strallcolValuesFromBody[Convert.ToInt32(strCodePage)]))
                                {
                                    // Cleared first, so a previous message's embedded-attachment
                                    // list is not carried into this one when nothing new is found.
                                    sEmbeddedAttachments = "";
                                    byteHtmlBody = Util.ReadEmbeddedDataFromOffset(byteHtmlBody, sSTMPath, ref sEmbeddedAttachments);
                                }
                            }

                            // Large text is decoded as UTF-16 little-endian. For example, the
                            // bytes 48 00 69 00 give "Hi". This path ignores CodePageValue and any
                            // HTML charset.
                            if (bLargeText)
                            {
                                strExchservTextBody = Encoding.Unicode.GetString(byteHtmlBody);
                            }
                            else if (byteHtmlBody != null)
                            {                            
                                // A non-empty static CodePageValue decides the encoding. Without
                                // it, the bytes are read as UTF-8 and then passed through
                                // ConvertUnicodeSubject again, the same way the stored text was at
                                // the start.
                                if (!String.IsNullOrEmpty(CodePageValue))
                                    strExchservTextBody = Util.GetEncoding(CodePageValue).GetString(byteHtmlBody);
                                else
                                {
                                    string sTemp = string.Empty;
                                    string strUTF8Data = System.Text.Encoding.UTF8.GetString(byteHtmlBody);
                                    Util.ConvertUnicodeSubject(strUTF8Data, ref sTemp, true);
                                    strExchservTextBody = sTemp;                                
                                }

                                // Looks for a charset in the decoded text (3 is passed as given).
                                // The static HTMLCharSet keeps the result after the method
                                // returns. Any charset other than "unicode" (in any case)
                                // re-decodes the original bytes, so a charset in the HTML
                                // overrides CodePageValue.
                                if (!String.IsNullOrEmpty(strExchservTextBody))
                                {
                                    //Retrieving Encoding for charset from html body
                                    bool bsplitlines = true;
                                    HTMLCharSet = Util.RetrieveCharsetFromHtml(strExchservTextBody, ref bsplitlines, 3);
                                    if (!string.IsNullOrEmpty(HTMLCharSet) && HTMLCharSet.ToLower() != "unicode")
                                        strExchservTextBody = Util.GetEncoding(HTMLCharSet).GetString(byteHtmlBody);
                                }
                            }
                            else
                                strExchservTextBody = "";
                            //While decoding, we need to filter the zero strings to avoid
                            //exceptions while generating XML message.
                            strExchservTextBody = Util.StringBuilderReplaceOne(new StringBuilder(strExchservTextBody, strExchservTextBody.Length * 2), "\0", "");

                            // Only the first ten characters are tested. For example, a 6-character
                            // body is tested whole, and a 500-character body is tested on
                            // characters 0 to 9.
                            string sLzfuTest = "";
                            if (strExchservTextBody.Length >= 10)
                                sLzfuTest = strExchservTextBody.Substring(0, 10);
                            else
                                sLzfuTest = strExchservTextBody;

                            // When "lzfu" appears in that prefix in any case, the decoded text is
                            // thrown away. The body is rebuilt from the raw bytes by GetLzfuData,
                            // using the startup path and sAppData, and NUL characters are stripped
                            // again from the new text.
                            if (sLzfuTest.ToLower().Contains("lzfu"))
                            {
                                strExchservTextBody = Util.GetLzfuData(byteHtmlBody, ApplicationStartupPath, sAppData);
                                strExchservTextBody = Util.StringBuilderReplaceOne(new StringBuilder(strExchservTextBody, strExchservTextBody.Length * 2), "\0", "");
                            }
                            // Newlines become "<br>" only after any LZFU rebuild, so the rebuilt
                            // text is converted as well.
                            strExchservTextBody = Util.ReplaceNewlines(strExchservTextBody, "<br>");
                        }
                        else
                        {
                            // Non-hex text is only formatted. Here "<br>" replacement comes before
                            // NUL removal, the reverse of the hex path, and no charset or LZFU
                            // handling applies.
                            strExchservTextBody = Util.ReplaceNewlines(strExchservTextBody, "<br>");

                            strExchservTextBody = Util.StringBuilderReplaceOne(new StringBuilder(strExchservTextBody, strExchservTextBody.Length * 2), "\0", "");
                        }
                    }

                    // The value list is emptied only in the "MailBody" branch. The other branches
                    // leave it filled when they return.
                    strallcolValuesFromBody.Clear();
                }
                else if (sDataType.ToLower() == "Contacts".ToLower())
                {
                    // Each call takes the entry whose position hashColAndName gives for the first
                    // key and stores it in HashConCalTask under the second key. The trailing flags
                    // are passed as they stand. Several columns feed the same key, so the call
                    // order decides which value AssignArrayValue keeps or combines.
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a06", ref HashConCalTask, "FNAME");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a11", ref HashConCalTask, "LNAME");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8016", ref HashConCalTask, "NAME");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a44", ref HashConCalTask, "MIDNAME");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a45", ref HashConCalTask, "TITLE");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a05", ref HashConCalTask, "SUFFIX");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a1c", ref HashConCalTask, "HOMEPHONE");
                    // Many columns feed EMAIL, and all pass the flags false, true. s8010 and s8013
                    // are each passed twice in this run, so their values reach AssignArrayValue a
                    // second time.
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8010", ref HashConCalTask, "EMAIL", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8013", ref HashConCalTask, "EMAIL", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s801f", ref HashConCalTask, "EMAIL", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s81b0", ref HashConCalTask, "EMAIL", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s81ae", ref HashConCalTask, "EMAIL", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s81af", ref HashConCalTask, "EMAIL", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8014", ref HashConCalTask, "EMAIL", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8011", ref HashConCalTask, "EMAIL", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8010", ref HashConCalTask, "EMAIL", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8013", ref HashConCalTask, "EMAIL", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s800b", ref HashConCalTask, "EMAIL", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3003", ref HashConCalTask, "EMAIL", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s818b", ref HashConCalTask, "EMAIL", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s818c", ref HashConCalTask, "EMAIL", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "n818d", ref HashConCalTask, "EMAIL", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s802c", ref HashConCalTask, "EMAIL", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s803b", ref HashConCalTask, "EMAIL", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s818e", ref HashConCalTask, "EMAIL", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s818f", ref HashConCalTask, "EMAIL", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8237", ref HashConCalTask, "EMAIL", false, true);
                    // Columns whose keys start with "mn" go to EMAILMEMBERGRP, with the same
                    // false, true flags as the e-mail columns.
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "mn80f4", ref HashConCalTask, "EMAILMEMBERGRP", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "mn810a", ref HashConCalTask, "EMAILMEMBERGRP", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "mn810b", ref HashConCalTask, "EMAILMEMBERGRP", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "mn811c", ref HashConCalTask, "EMAILMEMBERGRP", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "mn81a9", ref HashConCalTask, "EMAILMEMBERGRP", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a09", ref HashConCalTask, "MOBILEPHONE");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a08", ref HashConCalTask, "BUSINESSPHONE");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a24", ref HashConCalTask, "FAX");
                    // Six columns feed ADDRESS. s3a29, s8008, s80ae and s3a15 are used again below
                    // for BSTREET, so one stored value can appear under both keys.
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a15", ref HashConCalTask, "ADDRESS");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s80af", ref HashConCalTask, "ADDRESS");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s800d", ref HashConCalTask, "ADDRESS");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a29", ref HashConCalTask, "ADDRESS");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8008", ref HashConCalTask, "ADDRESS");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s80ae", ref HashConCalTask, "ADDRESS");
                    // ADDRESSH takes s800f and s800a. s800a also feeds HSTREET further down.
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s800f", ref HashConCalTask, "ADDRESSH");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s800a", ref HashConCalTask, "ADDRESSH");
                    // FILEAS is assigned here but converted only near the end, after the e-mail
                    // cleanup, and is then checked for three specific characters.
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8012", ref HashConCalTask, "FILEAS");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a29", ref HashConCalTask, "BSTREET");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8008", ref HashConCalTask, "BSTREET");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s80ae", ref HashConCalTask, "BSTREET");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a15", ref HashConCalTask, "BSTREET");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a27", ref HashConCalTask, "BCITY");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a28", ref HashConCalTask, "BSTATE");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a2a", ref HashConCalTask, "BPOSTCODE");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a26", ref HashConCalTask, "BCOUNTRY");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a17", ref HashConCalTask, "JOBTITLE");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s818d", ref HashConCalTask, "EMAILTYPE");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8144", ref HashConCalTask, "USER1");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a0a", ref HashConCalTask, "INITIALS");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a5d", ref HashConCalTask, "HSTREET");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s800a", ref HashConCalTask, "HSTREET");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a59", ref HashConCalTask, "HCITY");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a5c", ref HashConCalTask, "HSTATE");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a5b", ref HashConCalTask, "HPOSTCODE");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a5a", ref HashConCalTask, "HCOUNTRY");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8296", ref HashConCalTask, "SENSITIVITY");
                    // Three "ms"-prefixed columns feed CATEGORIES. That key is converted late,
                    // together with FILEAS.
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "ms8003", ref HashConCalTask, "CATEGORIES");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "ms8025", ref HashConCalTask, "CATEGORIES");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "ms80e0", ref HashConCalTask, "CATEGORIES");
                    // ANNIVERSARY and BIRTHDAY come from "t"-prefixed columns. Each is converted
                    // to a calendar date below when its stored value is all digits.
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t3a41", ref HashConCalTask, "ANNIVERSARY");
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s818f", ref HashConCalTask, "EMAIL2", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8190", ref HashConCalTask, "EMAIL2", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a21", ref HashConCalTask, "PAGER", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t3a42", ref HashConCalTask, "BIRTHDAY", false, true);
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t3a42", ref HashConCalTask, "BIRTHDAY", false, true);


                    // The home-address fallback runs only when neither ADDRESS nor ADDRESSH ended
                    // up with a non-empty value after all the assignments above.
                    bool bAddressFound = false;

                    if (HashConCalTask.ContainsKey("ADDRESS") && !string.IsNullOrEmpty(HashConCalTask["ADDRESS"].ToString()))
                        bAddressFound = true;

                    if (HashConCalTask.ContainsKey("ADDRESSH") && !string.IsNullOrEmpty(HashConCalTask["ADDRESSH"].ToString()))
                        bAddressFound = true;

                    if (!bAddressFound)
                    {                    
                        // The fallback feeds five columns into ADDRESS with the first optional
                        // flag set to true. s3a5a, s3a5b, s3a5c and s3a59 were already copied to
                        // HCOUNTRY, HPOSTCODE, HSTATE and HCITY above, and here they also reach
                        // ADDRESS.
                        Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a5a", ref HashConCalTask, "ADDRESS", true);
                        Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a5b", ref HashConCalTask, "ADDRESS", true);
                        Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a5c", ref HashConCalTask, "ADDRESS", true);
                        Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a5f", ref HashConCalTask, "ADDRESS", true);
                        Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a59", ref HashConCalTask, "ADDRESS", true);
                    }                
                    
                    // COMPANY is assigned after the address fallback and converted in the pass
                    // that follows.
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s3a16", ref HashConCalTask, "COMPANY");
                    
                    // Runs after all column assignments and before the conversion pass. Whatever
                    // it writes under the name keys is therefore converted along with the column
                    // values.
                    SplitContactFnameMNameLNameFromSubject(sSubject, ref HashConCalTask);

                    // The conversion pass covers most contact keys in one go. BIRTHDAY is not
                    // included, and CATEGORIES and FILEAS are converted only after the e-mail
                    // cleanup.
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "ADDRESS");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "COMPANY");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "ADDRESSH");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "FNAME");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "LNAME");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "NAME");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "MIDNAME");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "TITLE");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "SUFFIX");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "MOBILEPHONE");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "BUSINESSPHONE");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "HOMEPHONE");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "FAX");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "EMAIL");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "EMAILMEMBERGRP");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "EMAIL2");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "PAGER");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "ANNIVERSARY");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "BSTREET");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "BCITY");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "BSTATE");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "BPOSTCODE");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "BCOUNTRY");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "JOBTITLE");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "EMAILTYPE");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "USER1");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "INITIALS");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "HSTREET");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "HCITY");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "HSTATE");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "HPOSTCODE");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "HCOUNTRY");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "SENSITIVITY");

                    // A BIRTHDAY made only of digits is turned into a calendar date by
                    // ConvertCalendarDate. Any other value, including text that is already a date,
                    // is left as it is.
                    if (HashConCalTask.ContainsKey("BIRTHDAY"))
                    {
                        string sBirthDayTemp = HashConCalTask["BIRTHDAY"].ToString();
                        if (Util.IsDigitsOnly(sBirthDayTemp))
                        {
                            sBirthDayTemp = Util.ConvertCalendarDate(sBirthDayTemp);
                            HashConCalTask["BIRTHDAY"] = sBirthDayTemp;                        
                        }
                    }

                    // ANNIVERSARY gets the same digits-only conversion. It has also been through
                    // the general conversion pass above, which BIRTHDAY skips.
                    if (HashConCalTask.ContainsKey("ANNIVERSARY"))
                    {
                        string sAnniVersaryTemp = HashConCalTask["ANNIVERSARY"].ToString();
                        if (Util.IsDigitsOnly(sAnniVersaryTemp))
                        {
                            sAnniVersaryTemp = Util.ConvertCalendarDate(sAnniVersaryTemp);
                            HashConCalTask["ANNIVERSARY"] = sAnniVersaryTemp;
                        }
                    }

                    
                    // When the address contains "@" and "SMTP" in any case, everything after the
                    // last "SMTP" is kept and leading colons are trimmed. For a 20-character value
                    // whose last "SMTP" starts at index 5, Substring(9) keeps the final 11
                    // characters before trimming.
                    if (HashConCalTask.ContainsKey("EMAIL"))
                    {
                        string sEmail = HashConCalTask["EMAIL"].ToString();
                        if (sEmail.Contains("@") && sEmail.ToUpper().Contains("SMTP"))
                        {
                            int ipos = sEmail.ToUpper().LastIndexOf("SMTP");
                            sEmail = sEmail.Substring(ipos + "SMTP".Length).TrimStart(':');
                            HashConCalTask["EMAIL"] = sEmail;
                        }
                        // Both tests run on sEmail, which is the trimmed text if trimming happened
                        // and the original value otherwise. Any value containing "/" or lacking
                        // "@" ends up as an empty EMAIL.
                        if (sEmail.Contains("/")) HashConCalTask["EMAIL"] = "";
                        if (!sEmail.Contains("@")) HashConCalTask["EMAIL"] = "";
                    }
                    
                    // Phone and fax values are converted a second time with
                    // MustConvertAndReAssignHashValues, on top of the ConvertAndReAssignHashValues
                    // pass above.
                    Util.MustConvertAndReAssignHashValues(ref HashConCalTask, "MOBILEPHONE");
                    Util.MustConvertAndReAssignHashValues(ref HashConCalTask, "BUSINESSPHONE");
                    Util.MustConvertAndReAssignHashValues(ref HashConCalTask, "HOMEPHONE");
                    Util.MustConvertAndReAssignHashValues(ref HashConCalTask, "FAX");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "CATEGORIES");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "FILEAS");

                    string strAssignFileAs = string.Empty;
                    // FILEAS is checked only when present and non-empty.
                    if (HashConCalTask.ContainsKey("FILEAS"))
                    {
                        strAssignFileAs = HashConCalTask["FILEAS"].ToString();
                        if (!String.IsNullOrEmpty(strAssignFileAs))
                        {
                            // Scanning stops at the first matching character. The whole value is
                            // then cleared, not just that character: a 20-character name whose
                            // fourth character matches becomes "".
                            foreach (char ch in strAssignFileAs)//remove chinese file as symbols
                            {
                                if (((Int32)(ch) == 11855) || ((Int32)(ch) == 11842) ||
                                   ((Int32)(ch) == 11843))
                                {
                                    HashConCalTask["FILEAS"] = "";
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (sDataType.ToLower() == "calendar".ToLower())
                {
                    // Each calendar field is filled by a fallback chain. AssignArrayValue returns
                    // the value it found, and the next column is tried only while that result is
                    // empty. The location is held in strSubject even though it is not the subject.
                    strSubject = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s89bd", ref HashConCalTask, "CALLOCATION");
                    if (string.IsNullOrEmpty(strSubject))
                        strSubject = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8004", ref HashConCalTask, "CALLOCATION");
                    if (string.IsNullOrEmpty(strSubject))
                        strSubject = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8009", ref HashConCalTask, "CALLOCATION");
                    if (string.IsNullOrEmpty(strSubject))
                        strSubject = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8019", ref HashConCalTask, "CALLOCATION");
                    if (string.IsNullOrEmpty(strSubject))
                        strSubject = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8048", ref HashConCalTask, "CALLOCATION");
                    if (string.IsNullOrEmpty(strSubject))
                        strSubject = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8049", ref HashConCalTask, "CALLOCATION");
                    if (string.IsNullOrEmpty(strSubject))
                        strSubject = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s810c", ref HashConCalTask, "CALLOCATION");
                    if (string.IsNullOrEmpty(strSubject))
                        strSubject = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s812c", ref HashConCalTask, "CALLOCATION");
                    if (string.IsNullOrEmpty(strSubject))
                        strSubject = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s81e1", ref HashConCalTask, "CALLOCATION");
                    if (string.IsNullOrEmpty(strSubject))
                        strSubject = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8208", ref HashConCalTask, "CALLOCATION");
                    // The location is converted once, after the chain has settled on a column.
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "CALLOCATION");

                    // The start-date chain begins with t60 and t10c3 and goes on through
                    // "t8"-prefixed columns. The first non-empty column wins, and its raw value is
                    // parsed further down.
                    string strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t60", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t10c3", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8005", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t800b", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8032", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t803b", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t803d", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t803f", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t808e", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t80c5", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t80c6", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t80ca", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t80cc", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8100", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8134", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t814e", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8170", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8178", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t817a", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t818f", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8197", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8199", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81ad", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81b2", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81b3", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81b4", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81ba", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81bb", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81bc", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81bd", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81be", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81c8", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81ef", ref HashConCalTask, "CALSTDATE");
                    if (string.IsNullOrEmpty(strCalendStartDate))
                        strCalendStartDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t820d", ref HashConCalTask, "CALSTDATE");

                    // Several columns (t81ad, t81b4, t81ba to t81bd) appear in both the start and
                    // end chains. If one of them is the first hit in both, the two dates are
                    // equal, and the rule below moves the start back 30 minutes.
                    string strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t61", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t10c4", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t803c", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t803e", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8040", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t808f", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8097", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8102", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t814d", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t816b", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8173", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8177", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8179", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t818a", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8196", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8198", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81ab", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81ac", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81ad", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81b4", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81ba", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81bb", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81bc", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81bd", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81c2", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81c3", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81c9", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81cb", ref HashConCalTask, "CALENDDATE");
                    if (string.IsNullOrEmpty(strCalendEndDate))
                        strCalendEndDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t820e", ref HashConCalTask, "CALENDDATE");

                    // NOENDDATE is added only when absent, as the string form of the bool ("True"
                    // or "False"), so an earlier value in HashConCalTask wins.
                    bool noenddate = DecideCalNoEndDate(hashColAndName, strallcolValuesFromBody);
                    if (!HashConCalTask.ContainsKey("NOENDDATE"))
                        HashConCalTask.Add("NOENDDATE", noenddate.ToString());

                    string strTimeZone = string.Empty,
                           strCategory = string.Empty;

                    // In calendars, CATEGORY comes only from ms80e0 and is converted at once.
                    Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "ms80e0", ref HashConCalTask, "CATEGORY");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "CATEGORY");

                    string sStartDate = "", sEndDate = "", strRec = string.Empty,
                           strRecValue = string.Empty, strRecurrencefrequency = string.Empty;

                    // strRec starts empty, so the first test always passes. The chain tries six
                    // "b"-prefixed columns for RECURRENCE and converts the result.
                    if (String.IsNullOrEmpty(strRec))
                        strRec = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "b8004", ref HashConCalTask, "RECURRENCE");
                    if (String.IsNullOrEmpty(strRec))
                        strRec = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "b8045", ref HashConCalTask, "RECURRENCE");
                    if (String.IsNullOrEmpty(strRec))
                        strRec = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "b80fa", ref HashConCalTask, "RECURRENCE");
                    if (String.IsNullOrEmpty(strRec))
                        strRec = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "b8121", ref HashConCalTask, "RECURRENCE");
                    if (String.IsNullOrEmpty(strRec))
                        strRec = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "b81fe", ref HashConCalTask, "RECURRENCE");
                    if (String.IsNullOrEmpty(strRec))
                        strRec = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "b8223", ref HashConCalTask, "RECURRENCE");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "RECURRENCE");

                    
                    // RECURRENCEVAL holds the raw recurrence data. It is parsed below for the
                    // pattern, interval and adjusted times.
                    if (String.IsNullOrEmpty(strRecValue))
                        strRecValue = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s81bf", ref HashConCalTask, "RECURRENCEVAL");
                    if (String.IsNullOrEmpty(strRecValue))
                        strRecValue = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s81e6", ref HashConCalTask, "RECURRENCEVAL");
                    if (String.IsNullOrEmpty(strRecValue))
                        strRecValue = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s81fd", ref HashConCalTask, "RECURRENCEVAL");
                    if (String.IsNullOrEmpty(strRecValue))
                        strRecValue = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s81fe", ref HashConCalTask, "RECURRENCEVAL");
                    if (String.IsNullOrEmpty(strRecValue))
                        strRecValue = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8042", ref HashConCalTask, "RECURRENCEVAL");
                    if (String.IsNullOrEmpty(strRecValue))
                        strRecValue = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8223", ref HashConCalTask, "RECURRENCEVAL");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "RECURRENCEVAL");

                    
                    // The TIMEZONE chain is not converted straight away. AssignRecurrenceFrequency
                    // runs first with the same map and list, and the zone is then read back from
                    // the hashtable.
                    if (String.IsNullOrEmpty(strTimeZone))
                        strTimeZone = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8051", ref HashConCalTask, "TIMEZONE");
                    if (String.IsNullOrEmpty(strTimeZone))
                        strTimeZone = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s81da", ref HashConCalTask, "TIMEZONE");
                    if (String.IsNullOrEmpty(strTimeZone))
                        strTimeZone = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8201", ref HashConCalTask, "TIMEZONE");
                    if (String.IsNullOrEmpty(strTimeZone))
                        strTimeZone = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8214", ref HashConCalTask, "TIMEZONE");
                    if (String.IsNullOrEmpty(strTimeZone))
                        strTimeZone = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8215", ref HashConCalTask, "TIMEZONE");

                    // Receives the map, the list and the hashtable by ref, together with
                    // strRecurrencefrequency.
                    AssignRecurrenceFrequency(ref HashConCalTask, ref hashColAndName, ref strallcolValuesFromBody, ref strRecurrencefrequency);
                    
                    // The hashtable entry, not the chain's return value, decides the final zone. A
                    // missing key gives an empty zone before conversion.
                    if (HashConCalTask.ContainsKey("TIMEZONE"))
                        strTimeZone = HashConCalTask["TIMEZONE"].ToString();
                    else
                        strTimeZone = "";
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "TIMEZONE");

                    // Raw date values are expected to be integers. A missing, empty or non-numeric
                    // value becomes 0, which is treated as "no date": "abc" gives 0, and "132"
                    // gives 132.
                    long lCalStartTime = 0,
                         lCalEndTime = 0;
                    if (HashConCalTask.ContainsKey("CALENDDATE"))
                    {
                        strCalendEndDate = HashConCalTask["CALENDDATE"].ToString();
                        if (string.IsNullOrEmpty(strCalendEndDate))
                            lCalEndTime = 0;
                        else
                        {
                            try { lCalEndTime = Convert.ToInt64(strCalendEndDate); }
                            catch { lCalEndTime = 0; }
                        }
                    }
                    if (HashConCalTask.ContainsKey("CALSTDATE"))
                    {
                        strCalendStartDate = HashConCalTask["CALSTDATE"].ToString();
                        if (string.IsNullOrEmpty(strCalendStartDate))
                            lCalStartTime = 0;
                        else
                        {
                            try { lCalStartTime = Convert.ToInt64(strCalendStartDate); }
                            catch { lCalStartTime = 0; }
                        }
                    }

                    string lstDate = "", lendDate = "";
                    // Only non-zero numbers are converted to date strings, so a zero leaves
                    // lendDate or lstDate empty for the gap-filling below.
                    if (lCalEndTime != 0)
                        lendDate = Util.ConvertCalendarDate(lCalEndTime.ToString());
                    if (lCalStartTime != 0)
                        lstDate = Util.ConvertCalendarDate(lCalStartTime.ToString());
                    
                    // A missing start is set 30 minutes before the end, and a missing end 30
                    // minutes after the start. For example, an end of 10:30 alone gives a start of
                    // 10:00. With both missing, both stay empty.
                    if (String.IsNullOrEmpty(lstDate))
                    {
                        if (!String.IsNullOrEmpty(lendDate))
                        {
                            // These Convert.ToDateTime calls sit outside the inner try. A parse
                            // failure here jumps to the outer catch and skips the rest of the
                            // calendar branch, so CALSTDATE and CALENDDATE keep their unconverted
                            // values.
                            DateTime dtTemp = Convert.ToDateTime(lendDate);
                            dtTemp = dtTemp.AddMinutes(-30);
                            lstDate = dtTemp.ToString();
                        }
                    }
                    else if (String.IsNullOrEmpty(lendDate) && !String.IsNullOrEmpty(lstDate))
                    {
                        DateTime dtTemp = Convert.ToDateTime(lstDate);
                        dtTemp = dtTemp.AddMinutes(+30);
                        lendDate = dtTemp.ToString();
                    }

                    // Equal times move the start 30 minutes earlier, and an end before the start
                    // swaps the two strings. For example, a start of 11:00 and an end of 10:00
                    // become 10:00 and 11:00. Parse failures in this block are ignored and leave
                    // both strings unchanged.
                    try
                    {
                        if (!String.IsNullOrEmpty(lstDate) && !String.IsNullOrEmpty(lendDate))
                        {
                            DateTime dtTempST = Convert.ToDateTime(lstDate);
                            DateTime dtTempEND = Convert.ToDateTime(lendDate);
                            if (DateTime.Compare(dtTempEND, dtTempST) == 0)
                            {
                                dtTempST = dtTempEND.AddMinutes(-30);
                                lstDate = dtTempST.ToString();
                            }
                            else if (DateTime.Compare(dtTempEND, dtTempST) <= 0)
                            {
                                string strTemp = lstDate;
                                lstDate = lendDate;
                                lendDate = strTemp;
                            }
                        }
                    }
                    catch { }

                    // Both dates are written back even when empty, replacing the raw numbers that
                    // the chains stored.
                    HashConCalTask["CALSTDATE"] = lstDate.ToString();
                    HashConCalTask["CALENDDATE"] = lendDate.ToString();

                    // Runs only when recurrence data was found. It may add INTERVAL and
                    // SENSITIVITY, and it recomputes both dates from that data.
                    if (HashConCalTask.ContainsKey("RECURRENCEVAL"))
                    {
                        string sRecVal = HashConCalTask["RECURRENCEVAL"].ToString();
                        // Keeps the adjusted start and end, which are the values the
                        // recurrence-time calls below start from.
                        string sStTemp = lstDate, sSendTemp = lendDate;
                        if (!string.IsNullOrEmpty(sRecVal))
                        {
                            string sRecurType = "", strinterval = "";
                            sRecurType = Util.GetRecurrencePatternFromRecurrenceData(sRecVal, ref strinterval);
                            // INTERVAL is added only when not already present, so an existing
                            // interval is kept.
                            if (!string.IsNullOrEmpty(strinterval) && !HashConCalTask.ContainsKey("INTERVAL"))
                                HashConCalTask.Add("INTERVAL", strinterval);

                            if (!string.IsNullOrEmpty(sRecurType))
                            {
                                try
                                {
                                    // Any non-zero pattern value up to 6 is stored under
                                    // SENSITIVITY, replacing or adding that key. A zero value, a
                                    // value above 6 or one that fails to parse leaves it as it is,
                                    // and parse failures are caught right here.
                                    if (int.Parse(Util.ConvertToType("Int32", sRecurType)) <= 6 &&
                                       int.Parse(Util.ConvertToType("Int32", sRecurType)) != 0)
                                    {
                                        if (HashConCalTask.ContainsKey("SENSITIVITY"))
                                            HashConCalTask["SENSITIVITY"] = sRecurType;
                                        else
                                            HashConCalTask.Add("SENSITIVITY", sRecurType);
                                    }
                                }
                                catch { }
                            }

                            // The start and end are recomputed from the recurrence data and the
                            // adjusted dates; the end call passes false. The results replace the
                            // adjusted strings even when those were empty, formatted by
                            // DateTime.ToString in the current culture.
                            DateTime dtETS = Util.GetTimeFromRecurrenceData(sRecVal, sStTemp);
                            HashConCalTask["CALSTDATE"] = dtETS.ToString();
                            DateTime dtETE = Util.GetTimeFromRecurrenceData(sRecVal, sSendTemp, false);
                            HashConCalTask["CALENDDATE"] = dtETE.ToString();
                        }
                    }
                }
                else if (sDataType.ToLower() == "tasks".ToLower())
                {
                    // For tasks, each field again takes the first non-empty column in its chain.
                    // t8111 appears in both the start and due chains, so one column can supply
                    // both dates.
                    string strInvDate = "", strDueDate = "";                
                    
                    strInvDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8205", ref HashConCalTask, "STARTDATE");
                    if (string.IsNullOrEmpty(strInvDate))
                        strInvDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t811e", ref HashConCalTask, "STARTDATE");
                    if (string.IsNullOrEmpty(strInvDate))
                        strInvDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8095", ref HashConCalTask, "STARTDATE");
                    if (string.IsNullOrEmpty(strInvDate))
                        strInvDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8096", ref HashConCalTask, "STARTDATE");
                    if (string.IsNullOrEmpty(strInvDate))
                        strInvDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t1091", ref HashConCalTask, "STARTDATE");
                    if (string.IsNullOrEmpty(strInvDate))
                        strInvDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8151", ref HashConCalTask, "STARTDATE");
                    if (string.IsNullOrEmpty(strInvDate))
                        strInvDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81b7", ref HashConCalTask, "STARTDATE");
                    if (string.IsNullOrEmpty(strInvDate))
                        strInvDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8144", ref HashConCalTask, "STARTDATE");
                    if (string.IsNullOrEmpty(strInvDate))
                        strInvDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t814a", ref HashConCalTask, "STARTDATE");
                    if (string.IsNullOrEmpty(strInvDate))
                        strInvDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81bc", ref HashConCalTask, "STARTDATE");
                    if (string.IsNullOrEmpty(strInvDate))
                        strInvDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8198", ref HashConCalTask, "STARTDATE");
                    if (string.IsNullOrEmpty(strInvDate))
                        strInvDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t80e9", ref HashConCalTask, "STARTDATE");
                    if (string.IsNullOrEmpty(strInvDate))
                        strInvDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8110", ref HashConCalTask, "STARTDATE");
                    if (string.IsNullOrEmpty(strInvDate))
                        strInvDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8111", ref HashConCalTask, "STARTDATE");
                    
                    // The due-date chain shares t8032 and t8033 with the reminder-date chain
                    // below, so a task can get the same value under DUEDATE and REMINDERDATE.
                    strDueDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8206", ref HashConCalTask, "DUEDATE");
                    if (string.IsNullOrEmpty(strDueDate))
                        strDueDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t811f", ref HashConCalTask, "DUEDATE");
                    if (string.IsNullOrEmpty(strDueDate))
                        strDueDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8032", ref HashConCalTask, "DUEDATE");
                    if (string.IsNullOrEmpty(strDueDate))
                        strDueDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8033", ref HashConCalTask, "DUEDATE");
                    if (string.IsNullOrEmpty(strDueDate))
                        strDueDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8094", ref HashConCalTask, "DUEDATE");
                    if (string.IsNullOrEmpty(strDueDate))
                        strDueDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8097", ref HashConCalTask, "DUEDATE");
                    if (string.IsNullOrEmpty(strDueDate))
                        strDueDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8150", ref HashConCalTask, "DUEDATE");
                    if (string.IsNullOrEmpty(strDueDate))
                        strDueDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81b8", ref HashConCalTask, "DUEDATE");
                    if (string.IsNullOrEmpty(strDueDate))
                        strDueDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8145", ref HashConCalTask, "DUEDATE");
                    if (string.IsNullOrEmpty(strDueDate))
                        strDueDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81bd", ref HashConCalTask, "DUEDATE");
                    if (string.IsNullOrEmpty(strDueDate))
                        strDueDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8199", ref HashConCalTask, "DUEDATE");
                    if (string.IsNullOrEmpty(strDueDate))
                        strDueDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t80ea", ref HashConCalTask, "DUEDATE");
                    if (string.IsNullOrEmpty(strDueDate))
                        strDueDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8111", ref HashConCalTask, "DUEDATE");
                    if (string.IsNullOrEmpty(strDueDate))
                        strDueDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8112", ref HashConCalTask, "DUEDATE");

                    string strOwner = string.Empty, strOwnerMail = string.Empty;
                    
                    // The owner chain mixes "s"-prefixed and "n"-prefixed columns. It ends with
                    // s8296, the column the contact branch copies to SENSITIVITY.
                    strOwner = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s822b", ref HashConCalTask, "OWNER");
                    if (string.IsNullOrEmpty(strOwner))
                        strOwner = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8122", ref HashConCalTask, "OWNER");
                    if (string.IsNullOrEmpty(strOwner))
                        strOwner = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8016", ref HashConCalTask, "OWNER");
                    if (string.IsNullOrEmpty(strOwner))
                        strOwner = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s822e", ref HashConCalTask, "OWNER");
                    if (string.IsNullOrEmpty(strOwner))
                        strOwner = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "n67b5", ref HashConCalTask, "OWNER");
                    if (string.IsNullOrEmpty(strOwner))
                        strOwner = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "n67b6", ref HashConCalTask, "OWNER");
                    if (string.IsNullOrEmpty(strOwner))
                        strOwner = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s8296", ref HashConCalTask, "OWNER");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "OWNER");

                    // The subject comes from s70 or s10f3 in the table, not from the sSubject
                    // parameter, which only the contact branch uses.
                    strSubject = string.Empty;
                    if (string.IsNullOrEmpty(strSubject))
                        strSubject = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s70", ref HashConCalTask, "SUBJECT");
                    if (string.IsNullOrEmpty(strSubject))
                        strSubject = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s10f3", ref HashConCalTask, "SUBJECT");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "SUBJECT");

                    string strRemindersetTime = "", strRemindertimeT = "";
                    string strPercentComplete = string.Empty;
                    string strCategory = string.Empty, strPervalue = string.Empty;
                    strFileAs = string.Empty;
                
                    // REMINDER has a single column, s82c0. Its value lands in strFileAs, which is
                    // reset to empty just before so the test always passes.
                    if (string.IsNullOrEmpty(strFileAs))
                        strFileAs = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "s82c0", ref HashConCalTask, "REMINDER");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "REMINDER");

                    string strCDate = string.Empty, strRDate = string.Empty;
                    // Completion and reminder dates are not run through the conversion pass. They
                    // only get the digits-only date conversion at the end of the branch.
                    if (string.IsNullOrEmpty(strCDate))
                        strCDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t809b", ref HashConCalTask, "COMPLETEDDATE");
                    if (string.IsNullOrEmpty(strCDate))
                        strCDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t81b9", ref HashConCalTask, "COMPLETEDDATE");
                    if (string.IsNullOrEmpty(strCDate))
                        strCDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t814a", ref HashConCalTask, "COMPLETEDDATE");
                    if (string.IsNullOrEmpty(strCDate))
                        strCDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t83ca", ref HashConCalTask, "COMPLETEDDATE");
                    if (string.IsNullOrEmpty(strCDate))
                        strCDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8286", ref HashConCalTask, "COMPLETEDDATE");

                    if (string.IsNullOrEmpty(strRDate))
                        strRDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8032", ref HashConCalTask, "REMINDERDATE");
                    if (string.IsNullOrEmpty(strRDate))
                        strRDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8033", ref HashConCalTask, "REMINDERDATE");
                    if (string.IsNullOrEmpty(strRDate))
                        strRDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8005", ref HashConCalTask, "REMINDERDATE");
                    if (string.IsNullOrEmpty(strRDate))
                        strRDate = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "t8006", ref HashConCalTask, "REMINDERDATE");
                    
                    // The category chain tries four "ms"-prefixed columns, including ms80e0, the
                    // only source calendars use.
                    if (string.IsNullOrEmpty(strCategory))
                        strCategory = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "ms80db", ref HashConCalTask, "CATEGORY");
                    if (string.IsNullOrEmpty(strCategory))
                        strCategory = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "ms8003", ref HashConCalTask, "CATEGORY");
                    if (string.IsNullOrEmpty(strCategory))
                        strCategory = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "ms80e0", ref HashConCalTask, "CATEGORY");
                    if (string.IsNullOrEmpty(strCategory))
                        strCategory = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "ms8008", ref HashConCalTask, "CATEGORY");
                    Util.ConvertAndReAssignHashValues(ref HashConCalTask, "CATEGORY");
                    
                    // The completion fraction is taken from "d"- and "l"-prefixed columns. The
                    // first non-empty value is stored under PERVALUE.
                    if (string.IsNullOrEmpty(strPervalue))
                        strPervalue = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "d8121", ref HashConCalTask, "PERVALUE");
                    if (string.IsNullOrEmpty(strPervalue))
                        strPervalue = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "d8213", ref HashConCalTask, "PERVALUE");
                    if (string.IsNullOrEmpty(strPervalue))
                        strPervalue = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "d809a", ref HashConCalTask, "PERVALUE");
                    if (string.IsNullOrEmpty(strPervalue))
                        strPervalue = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "l80cb", ref HashConCalTask, "PERVALUE");
                    if (string.IsNullOrEmpty(strPervalue))
                        strPervalue = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "l8098", ref HashConCalTask, "PERVALUE");
                    if (string.IsNullOrEmpty(strPervalue))
                        strPervalue = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "l8146", ref HashConCalTask, "PERVALUE");
                    if (string.IsNullOrEmpty(strPervalue))
                        strPervalue = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "l8120", ref HashConCalTask, "PERVALUE");
                    if (string.IsNullOrEmpty(strPervalue))
                        strPervalue = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "le79", ref HashConCalTask, "PERVALUE");
                    if (string.IsNullOrEmpty(strPervalue))
                        strPervalue = Util.AssignArrayValue(ref strallcolValuesFromBody, ref hashColAndName, "l67b1", ref HashConCalTask, "PERVALUE");

                    // PERVALUE is parsed as a double in the current culture, and non-numeric text
                    // throws to the outer catch. A value of 0 gives 0 and "Not started", 1 gives
                    // 100 and "Completed", and a value between them is multiplied by 100 and cut
                    // to an integer. For example, 0.29 gives 28, because 0.29*100 is
                    // 28.999999999999996. Values below 0 or above 1 add neither key.
                    if (HashConCalTask != null && HashConCalTask.ContainsKey("PERVALUE"))
                    {
                        strPervalue = HashConCalTask["PERVALUE"].ToString();
                        double dVal = Convert.ToDouble(strPervalue);
                        if (dVal == 0)
                        {
                            HashConCalTask.Add("PERCOMPLETE", "0");
                            HashConCalTask.Add("STATUS", "Not started");
                        }
                        else if (dVal > 0 && dVal < 1)
                        {
                            Int32 iStatus = (Int32)(dVal * 100);
                            HashConCalTask.Add("PERCOMPLETE", iStatus.ToString());
                            HashConCalTask.Add("STATUS", "In progress");
                        }
                        else if (dVal == 1)
                        {
                            HashConCalTask.Add("PERCOMPLETE", "100");
                            HashConCalTask.Add("STATUS", "Completed");
                        }
                    }
                    else
                    {
                        // With no PERVALUE at all, the task defaults to "Not started" and 0
                        // percent.
                        HashConCalTask.Add("STATUS", "Not started");
                        HashConCalTask.Add("PERCOMPLETE", "0");
                    }

                    // Each task date that is all digits is converted with ConvertCalendarDate.
                    // Other values are written back unchanged, so these keys always hold a string
                    // afterwards.
                    if (HashConCalTask.ContainsKey("DUEDATE"))
                    {
                        strDueDate = HashConCalTask["DUEDATE"].ToString();
                        if (Util.IsDigitsOnly(strDueDate))
                            strDueDate = Util.ConvertCalendarDate(strDueDate);
                        HashConCalTask["DUEDATE"] = strDueDate;
                    }
                    if (HashConCalTask.ContainsKey("STARTDATE"))
                    {
                        strInvDate = HashConCalTask["STARTDATE"].ToString();
                        if (Util.IsDigitsOnly(strInvDate))
                            strInvDate = Util.ConvertCalendarDate(strInvDate);
                        HashConCalTask["STARTDATE"] = strInvDate;
                    }
                    if (HashConCalTask.ContainsKey("COMPLETEDDATE"))
                    {
                        strCDate = HashConCalTask["COMPLETEDDATE"].ToString();
                        if (Util.IsDigitsOnly(strCDate))
                            strCDate = Util.ConvertCalendarDate(strCDate);
                        HashConCalTask["COMPLETEDDATE"] = strCDate;
                    }                
                    if (HashConCalTask.ContainsKey("REMINDERDATE"))
                    {
                        strRDate = HashConCalTask["REMINDERDATE"].ToString();
                        if (Util.IsDigitsOnly(strRDate))
                            strRDate = Util.ConvertCalendarDate(strRDate);
                        HashConCalTask["REMINDERDATE"] = strRDate;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged. The caller still gets the text and hashtable entries
                // produced before the exception, with no sign that anything went wrong.
                Util.WriteTrace("Error in GetBodyContent20032007 :: " + ex.Message);
            }

            // For "MailBody" this is the decoded and formatted body; for the other types it is the
            // raw joined column text returned by MailBody.
            return strExchservTextBody;
        }
    }
}
