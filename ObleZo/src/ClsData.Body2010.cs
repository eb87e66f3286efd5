/*
 * Reads one record's columns through an ESENT session and turns them into either a mail body
 * string or a set of contact, calendar or task fields. GetBodyContent2010 picks the column list
 * for the data type, lets SetColumnNames build per-column retrievers and a tag-to-position map,
 * fetches the values as one string, and splits that string on the ^STRSEP^ marker into a list. For
 * mail bodies it picks the first non-empty candidate column, decodes it to text and turns newlines
 * into <br>. For contacts, calendar items and tasks it copies tagged values into the caller's
 * HashConCalTask under fixed upper-case keys, then tidies dates, addresses and e-mail text. The
 * static members DEBUG_APPLICATION, tblDictionary, CodePageValue, HTMLCharSet,
 * ApplicationStartupPath and sAppData tie it to the rest of ClsData, and exceptions are caught
 * inside rather than thrown.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Isam.Esent.Interop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Security.Principal;
using System.Security.Cryptography;
namespace ObleZo
{
    public partial class ClsData
    {
        /// <summary>
        /// Fetches one record from table sBodyTableName and returns text built from it, while
        /// contact, calendar and task values are written into HashConCalTask, which the caller owns
        /// and reads afterwards. sDataType chooses the branch by a case-insensitive compare against
        /// "MailBody", "Contacts", "calendar" and "tasks"; any other value does no per-type work.
        /// With sPrefix "attkey" no splitting happens and the raw fetched string is returned.
        /// sSubject is read only by the contact branch; the task branch overwrites its local copy.
        /// Because every stage sits inside catch-all blocks, a failure returns whatever sBodyText
        /// held at that moment.
        /// </summary>
        internal static string GetBodyContent2010(ref ClsDatabase objClsdb, string sBodyTableName, string sSeekID, string bVersion, string sPrefix, string sDataType, ref Hashtable HashConCalTask, string sSentTime, string sReceiveTime, string sSubject)
        {

            // The return value: empty until the fetch, then the raw joined column string, and
            // replaced by decoded text only in the MailBody branch, so contact, calendar and task
            // calls get the raw joined string back unchanged.
            string sBodyText = "";
            // These three hold the result of the latest AssignArrayValue call in each fallback
            // chain; an empty value means no candidate has produced anything yet and the next tag
            // is tried.
            string sStartTime = string.Empty;
            string sEndTime = string.Empty;
            string sTime = string.Empty;
            try
            {
          
                    // The seek ID text is converted to bytes once here and handed to
                    // GetDynamicBodyIds201020032007 to locate the record; a conversion failure
                    // lands in the outermost catch and the method returns an empty string.
                    byte[] bSeek = Util.StringToByteArray(sSeekID);

                    // The column array depends on the version 2010, the data type and the prefix,
                    // and it decides which columns SetColumnNames binds and therefore which tags
                    // can later be found in ColumnDicTags.
                    string[] Columns = Util.GetBodyAttachContactCaledarColumns(2010, sDataType, sPrefix);

                
                    // One retrieval function per bound column, each taking the session and table
                    // handles and returning a string; SetColumnNames fills the list and the fetch
                    // call below consumes it.
                    List<Func<JET_SESID, JET_TABLEID, string>> ColumnRetrievers = new List<Func<JET_SESID, JET_TABLEID, string>>();

                    JET_SESID Sesid = objClsdb.dbSessid;
                    object objColumnRef = null;

                    // Maps a tag name such as "n1009" or "s3a06" to a value that the code turns
                    // into an int with Convert.ToInt32 and uses as an index into lstColumnValues,
                    // so the positions must match the order in which the fetched string lists its
                    // values.
                    Hashtable ColumnDicTags = new Hashtable();

                    // In debug mode the chosen column list is replaced by every column recorded
                    // for this table in tblDictionary, looked up by the lower-cased table name; a
                    // table with no entry throws KeyNotFoundException and the outer catch returns
                    // an empty string.
                    if (DEBUG_APPLICATION)
                    {
                        List<string> lstTableColumn = tblDictionary[sBodyTableName.ToLower()];
                        Columns = lstTableColumn.ToArray();
                    }


                    // Builds the retrievers and the tag map from the session, database and column
                    // names; the fetch and every tag lookup below read what this call writes
                    // through the ref arguments, so it has to run first.
                    SetColumnNames(Sesid, objClsdb.dbDbid, sBodyTableName, Columns, ref ColumnRetrievers, ref objColumnRef, ref ColumnDicTags, false);



                    // Everything from the fetch to the end of the per-type branches is wrapped
                    // here, so an exception in any branch stops that branch, keeps whatever
                    // HashConCalTask entries were already written, and returns the current
                    // sBodyText.
                    try
                    {
                    try
                    {

                        // Pulls all bound column values of the record with the seek bytes as one
                        // string; if the fetch throws, the body becomes empty instead of aborting,
                        // and the later split and lookups then work on an empty string.
                        sBodyText = GetDynamicBodyIds201020032007(Sesid, objClsdb.dbDbid, sBodyTableName, ColumnRetrievers, bSeek);

                    }
                    catch
                    {
                        
                        sBodyText = "";
                    }



                    // With the "attkey" prefix the raw fetched string is the result and no
                    // per-type processing takes place.
                    if (sPrefix != "attkey")
                    {
                        // The fetched text is cut at each ^STRSEP^ marker; the resulting list
                        // positions are what the ColumnDicTags values point at, and
                        // AssignArrayValue receives this list for all contact, calendar and task
                        // lookups.
                        List<string> lstColumnValues = Util.LowMemSplit(sBodyText, "^STRSEP^", false);

                        // In debug mode the full tag map and value list go to
                        // GetContactCalendarDataFromAllColumns before any type-specific handling.
                        if (DEBUG_APPLICATION)
                        {
                            GetContactCalendarDataFromAllColumns(ColumnDicTags, lstColumnValues);

                        }
                        // Both sides are lower-cased before comparing, so "mailbody", "MailBody"
                        // and "MAILBODY" all select this branch.
                        if (sDataType.ToLower() == "MailBody".ToLower())
                        {

                            // An empty value list skips body selection entirely and the raw
                            // fetched string stays as the return value.
                            if (lstColumnValues.Count >= 1)
                            {

                                // GetCodePageFromBody is handed the tag map and values here,
                                // before the decoding step further down that reads the
                                // CodePageValue field.
                                GetCodePageFromBody(ColumnDicTags, lstColumnValues);

                                // The raw string is cleared so that each candidate below is tried
                                // only while the body is still empty; candidates are checked in
                                // the order n1009, n1013, n683c, n81e9, n826f, f6659, s1000 and
                                // the first non-empty value wins.
                                sBodyText = string.Empty;







                                string sSepId;

                                // Each candidate follows the same rule: the tag must be in the
                                // map, its position text must be non-empty, and the position must
                                // be below the list count. Example: n1009 mapped to "4" with five
                                // values reads lstColumnValues[4]; with only four values the
                                // candidate is skipped. Non-numeric position text makes
                                // Convert.ToInt32 throw, which ends in the inner catch.
                                if (ColumnDicTags.ContainsKey("n1009"))
                                {
                                    sSepId = ColumnDicTags["n1009"].ToString();
                                    if (!string.IsNullOrEmpty(sSepId))
                                    {
                                        int iSepId = Convert.ToInt32(sSepId);
                                        if (lstColumnValues.Count > iSepId)
                                        {

                                            sBodyText = lstColumnValues[iSepId].ToString();
                                        }
                                    }

                                }


                                string sSepIdA1013;
                                // Second candidate, consulted only when the n1009 column was
                                // absent, out of range or empty.
                                if (string.IsNullOrEmpty(sBodyText))
                                {

                                    if (ColumnDicTags.ContainsKey("n1013"))
                                    {
                                        sSepIdA1013 = ColumnDicTags["n1013"].ToString();

                                        if (!string.IsNullOrEmpty(sSepIdA1013))
                                        {
                                            int iSepId = Convert.ToInt32(sSepIdA1013);
                                            if (lstColumnValues.Count > iSepId)
                                            {

                                                sBodyText = lstColumnValues[iSepId].ToString();
                                            }
                                        }

                                    }
                                }






                                // Third candidate, n683c, tried only if both earlier candidates
                                // produced nothing.
                                if (string.IsNullOrEmpty(sBodyText))
                                {
                                    string sSepId683C;
                                    if (ColumnDicTags.ContainsKey("n683c"))
                                    {
                                        sSepId683C = ColumnDicTags["n683c"].ToString();
                                        if (!string.IsNullOrEmpty(sSepId683C))
                                        {
                                            int iSepId = Convert.ToInt32(sSepId683C);
                                            if (lstColumnValues.Count > iSepId)
                                            {

                                                sBodyText = lstColumnValues[iSepId].ToString();
                                            }
                                        }

                                    }
                                }
                                // Fourth candidate, n81e9, under the same presence,
                                // numeric-position and range checks.
                                if (string.IsNullOrEmpty(sBodyText))
                                {
                                    string sSepId81E9;
                                    if (ColumnDicTags.ContainsKey("n81e9"))
                                    {
                                        sSepId81E9 = ColumnDicTags["n81e9"].ToString();
                                        if (!string.IsNullOrEmpty(sSepId81E9))
                                        {
                                            int iSepId = Convert.ToInt32(sSepId81E9);
                                            if (lstColumnValues.Count > iSepId)
                                            {

                                                sBodyText = lstColumnValues[iSepId].ToString();
                                            }
                                        }

                                    }

                                }

                                // Fifth candidate, n826f, again only while the body is still
                                // empty.
                                if (string.IsNullOrEmpty(sBodyText))
                                {
                                    string sSepId826f;
                                    if (ColumnDicTags.ContainsKey("n826f"))
                                    {
                                        sSepId826f = ColumnDicTags["n826f"].ToString();
                                        if (!string.IsNullOrEmpty(sSepId826f))
                                        {
                                            int iSepId = Convert.ToInt32(sSepId826f);
                                            if (lstColumnValues.Count > iSepId)
                                            {

                                                sBodyText = lstColumnValues[iSepId].ToString();
                                            }
                                        }

                                    }
                                }

                                // Sixth candidate uses the f6659 tag; its value goes through
                                // exactly the same decoding path as the n-prefixed candidates.
                                if (string.IsNullOrEmpty(sBodyText))
                                {
                                    string sTextFsepId;
                                    if (ColumnDicTags.ContainsKey("f6659"))
                                    {
                                        sTextFsepId = ColumnDicTags["f6659"].ToString();
                                        if (!string.IsNullOrEmpty(sTextFsepId))
                                        {
                                            int iSepId = Convert.ToInt32(sTextFsepId);
                                            if (lstColumnValues.Count > iSepId)
                                            {

                                                sBodyText = lstColumnValues[iSepId].ToString();
                                            }
                                        }

                                    }
                                }
                                // Only the last candidate, s1000, can mark the body as UTF-16;
                                // every other candidate is decoded with a code page, UTF-8 or the
                                // HTML charset below.
                                bool bIsUnicode = false;
                                string sBodyUnicodeId;

                                if (string.IsNullOrEmpty(sBodyText))
                                {
                                    if (ColumnDicTags.ContainsKey("s1000"))
                                    {
                                        sBodyUnicodeId = ColumnDicTags["s1000"].ToString();
                                        if (!string.IsNullOrEmpty(sBodyUnicodeId))
                                        {
                                            int iSepId = Convert.ToInt32(sBodyUnicodeId);
                                            if (lstColumnValues.Count > iSepId)
                                            {

                                                sBodyText = lstColumnValues[iSepId].ToString();


                                                // The flag is raised only when s1000 actually
                                                // yielded text, so an empty s1000 value leaves the
                                                // body empty and the flag false.
                                                if (!string.IsNullOrEmpty(sBodyText))
                                                {
                                                    bIsUnicode = true;
                                                }

                                            }

                                        }


                                    }

                                }

                                string tmpSubject = string.Empty;

                                // Whatever candidate was chosen is passed through
                                // ConvertUnicodeSubject first, and its output in tmpSubject
                                // replaces the body; tmpSubject is then cleared because the UTF-8
                                // path below reuses it as its output buffer.
                                if (!string.IsNullOrEmpty(sBodyText))
                                {
                                    Util.ConvertUnicodeSubject(sBodyText, ref tmpSubject, true);
                                    sBodyText = tmpSubject;
                                    tmpSubject = string.Empty;

                                }


                                if (!string.IsNullOrEmpty(sBodyText))
                                {
                                    // A body made only of hex digits is treated as encoded bytes
                                    // and decoded; any other non-empty body is treated as text
                                    // that only needs newline and null-character handling.
                                    if (Util.OnlyHexInString(sBodyText))
                                    {
                                        // The raw bytes are kept in their own variable because
                                        // three later steps read them: the first decoding, the
                                        // re-decoding with an HTML charset, and the lzfu
                                        // conversion.
                                        byte[] sBytesBodyText = Util.StringToByteArray(sBodyText);

                                        // s1000 bytes are read with Encoding.Unicode, the .NET
                                        // UTF-16 little-endian encoding, ignoring CodePageValue
                                        // and any HTML charset.
                                        if (bIsUnicode)
                                        {
                                            sBodyText = System.Text.Encoding.Unicode.GetString(sBytesBodyText);
                                        }

                                        else
                                        {


                                            // A null byte array from the conversion yields an
                                            // empty body rather than an exception.
                                            if (sBytesBodyText != null)
                                            {

                                                // A known code page takes priority; Util.GetEncoding
                                                // turns the CodePageValue text into the encoding
                                                // used for the bytes.
                                                if (!string.IsNullOrEmpty(CodePageValue))
                                                {
                                                    sBodyText = Util.GetEncoding(CodePageValue).GetString(sBytesBodyText);
                                                }
                                                else
                                                {


                                                    // Without a code page the bytes are read as UTF-8
                                                    // and that text again goes through
                                                    // ConvertUnicodeSubject, with tmpSubject as the
                                                    // output.
                                                    tmpSubject = string.Empty;
                                                    string charSetText;

                                                    charSetText = System.Text.Encoding.UTF8.GetString(sBytesBodyText);
                                                    Util.ConvertUnicodeSubject(charSetText, ref tmpSubject, true);
                                                    sBodyText = tmpSubject;



                                                }

                                                // Once some text exists, its HTML is searched for a
                                                // declared charset; the result is stored in the
                                                // static HTMLCharSet field, so it stays visible to
                                                // other ClsData code after this call returns.
                                                if (!string.IsNullOrEmpty(sBodyText))
                                                {
                                                    bool bIsze = true;
                                                    HTMLCharSet = Util.RetrieveCharsetFromHtml(sBodyText, ref bIsze, 3);

                                                    // A declared charset other than "unicode" (compared
                                                    // lower-cased) re-decodes the same raw bytes,
                                                    // replacing the code-page or UTF-8 result; a charset
                                                    // of "unicode" keeps the earlier decoding.
                                                    if (!string.IsNullOrEmpty(HTMLCharSet))
                                                    {
                                                        if (HTMLCharSet.ToLower() != "unicode")
                                                        {
                                                            sBodyText = Util.GetEncoding(HTMLCharSet).GetString(sBytesBodyText);
                                                        }
                                                    }
                                                }


                                            }
                                            else
                                            {
                                                sBodyText = "";
                                            }
                                        }

                                        // Null characters are replaced with nothing; the
                                        // StringBuilder gets twice the text length as capacity,
                                        // and an empty body gives capacity zero without error.
                                        sBodyText = Util.StringBuilderReplaceOne(new StringBuilder(sBodyText, sBodyText.Length * 2), "\0", ""); 


                                        // The lzfu test looks only at the first ten characters, or
                                        // at the whole body when it is shorter; a six-character
                                        // body is tested in full.
                                        string sFirstTenchar = "";
                                        if (sBodyText.Length >= 10)
                                        {
                                            sFirstTenchar = sBodyText.Substring(0, 10);
                                        }
                                        else
                                        {
                                            sFirstTenchar = sBodyText;
                                        }

                                        // When "lzfu" appears in that prefix in any letter case,
                                        // the body is rebuilt from the raw bytes, not from the
                                        // decoded text, by GetLzfuData with ApplicationStartupPath
                                        // and sAppData, and null characters are stripped from that
                                        // result as well.
                                        if (sFirstTenchar.ToLower().Contains("lzfu"))
                                        {
                                            sBodyText = Util.GetLzfuData(sBytesBodyText, ApplicationStartupPath, sAppData);
                                            sBodyText = Util.StringBuilderReplaceOne(new StringBuilder(sBodyText, sBodyText.Length * 2), "\0", ""); 

                                        }

                                        // Newlines become <br> only after decoding and the lzfu
                                        // step, so the lzfu check above sees the decoded text
                                        // before this replacement.
                                        sBodyText = Util.ReplaceNewlines(sBodyText, "<br>");
                                


                                    }

                                    else if (!string.IsNullOrEmpty(sBodyText))
                                    {
                                        // Plain-text bodies get the same two steps in the opposite
                                        // order: newlines are replaced first, then null characters
                                        // are removed.
                                        sBodyText = Util.ReplaceNewlines(sBodyText, "<br>");
                                        sBodyText = Util.StringBuilderReplaceOne(new StringBuilder(sBodyText, sBodyText.Length * 2), "\0", ""); 

                          
                                    }
                                    else
                                    {
                                        sBodyText = "";
                                    }

                                }
                               

                            }
                            // The value list is cleared once the body has been built, since the
                            // mail branch reads nothing more from it.
                            lstColumnValues.Clear();

                        }
                        else if (sDataType.ToLower() == "Contacts".ToLower())
                        {
                            // Each call copies the value of one tag into one HashConCalTask key,
                            // using the same list and map. Several tags target the same key, for
                            // example EMAIL, ADDRESS and BSTREET, and how a later value combines
                            // with an earlier one for the same key is settled inside
                            // AssignArrayValue, so the order of these calls matters. The last flag
                            // is true only for the EMAIL, EMAILMEMBERGRP, EMAIL2, PAGER and
                            // BIRTHDAY calls.
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a06", ref HashConCalTask, "FNAME", false,false); 
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a11", ref HashConCalTask, "LNAME", false,false);

                         
                          
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8016", ref HashConCalTask, "NAME", false,false);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a44", ref HashConCalTask, "MIDNAME", false,false);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a45", ref HashConCalTask, "TITLE", false,false);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a05", ref HashConCalTask, "SUFFIX", false,false);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a1c", ref HashConCalTask, "HOMEPHONE", false,false);
                        
                            // E-mail candidates all feed the single EMAIL key; the cleanup further
                            // down then reduces that value to one mailbox or clears it.
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8010", ref HashConCalTask, "EMAIL", false, true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8013", ref HashConCalTask, "EMAIL", false, true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s801f", ref HashConCalTask, "EMAIL", false, true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s81b0", ref HashConCalTask, "EMAIL", false, true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s81ae", ref HashConCalTask, "EMAIL", false, true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s81af", ref HashConCalTask, "EMAIL", false, true);

                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8014", ref HashConCalTask, "EMAIL", false,true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8011", ref HashConCalTask, "EMAIL", false, true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8010", ref HashConCalTask, "EMAIL", false,true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8013", ref HashConCalTask, "EMAIL", false,true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s800b", ref HashConCalTask, "EMAIL", false,true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3003", ref HashConCalTask, "EMAIL", false,true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s818b", ref HashConCalTask, "EMAIL", false,true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s818c", ref HashConCalTask, "EMAIL", false,true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "n818d", ref HashConCalTask, "EMAIL", false,true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s802c", ref HashConCalTask, "EMAIL", false,true);

                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s803b", ref HashConCalTask, "EMAIL", false,true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s818e", ref HashConCalTask, "EMAIL", false,true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s818f", ref HashConCalTask, "EMAIL", false,true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8237", ref HashConCalTask, "EMAIL", false,true);
                            // The mn-prefixed tags feed EMAILMEMBERGRP, a key kept apart from
                            // EMAIL and only passed through ConvertAndReAssignHashValues
                            // afterwards.
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "mn80f4", ref HashConCalTask, "EMAILMEMBERGRP", false, true);

                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "mn810a", ref HashConCalTask, "EMAILMEMBERGRP", false,true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "mn810b", ref HashConCalTask, "EMAILMEMBERGRP", false,true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "mn811c", ref HashConCalTask, "EMAILMEMBERGRP", false,true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "mn81a9", ref HashConCalTask, "EMAILMEMBERGRP", false,true);

                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a09", ref HashConCalTask, "MOBILEPHONE", false,false); 
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a08", ref HashConCalTask, "BUSINESSPHONE", false,false); 
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a24", ref HashConCalTask, "FAX", false,false); 

                            // ADDRESS collects six tags and ADDRESSH two; whether either ends up
                            // with text decides below if the home-address fallback runs.
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a15", ref HashConCalTask, "ADDRESS", false,false);
                          
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s80af", ref HashConCalTask, "ADDRESS", false,false);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s800d", ref HashConCalTask, "ADDRESS", false,false);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a29", ref HashConCalTask, "ADDRESS", false,false);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8008", ref HashConCalTask, "ADDRESS", false,false);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s80ae", ref HashConCalTask, "ADDRESS", false,false);


                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s800f", ref HashConCalTask, "ADDRESSH", false,false);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s800a", ref HashConCalTask, "ADDRESSH", false,false);

                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8012", ref HashConCalTask, "FILEAS", false,false); 

                            // BSTREET reads four of the same tags as ADDRESS, so the same raw
                            // column value can end up under both keys.
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a29", ref HashConCalTask, "BSTREET", false,false);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8008", ref HashConCalTask, "BSTREET", false,false);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s80ae", ref HashConCalTask, "BSTREET", false,false);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a15", ref HashConCalTask, "BSTREET", false,false);

                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a27", ref HashConCalTask, "BCITY", false,false); 
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a28", ref HashConCalTask, "BSTATE", false,false); 
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a2a", ref HashConCalTask, "BPOSTCODE", false,false); 
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a26", ref HashConCalTask, "BCOUNTRY", false,false); 
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a17", ref HashConCalTask, "JOBTITLE", false,false); 
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s818d", ref HashConCalTask, "EMAILTYPE", false,false); 
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8144", ref HashConCalTask, "USER1", false,false); 
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a0a", ref HashConCalTask, "INITIALS", false,false); 

                            // Home address parts; HSTREET shares s800a with ADDRESSH.
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a5d", ref HashConCalTask, "HSTREET", false,false);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s800a", ref HashConCalTask, "HSTREET", false,false);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a59", ref HashConCalTask, "HCITY", false,false); 
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a5c", ref HashConCalTask, "HSTATE", false,false); 
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a5b", ref HashConCalTask, "HPOSTCODE", false,false); 
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a5a", ref HashConCalTask, "HCOUNTRY", false,false); 
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8296", ref HashConCalTask, "SENSITIVITY", false,false); 
                            // CATEGORIES draws on three ms-prefixed tags and is converted later,
                            // after the e-mail and phone cleanup.
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "ms8003", ref HashConCalTask, "CATEGORIES", false,false);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "ms8025", ref HashConCalTask, "CATEGORIES", false,false);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "ms80e0", ref HashConCalTask, "CATEGORIES", false,false);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t3a41", ref HashConCalTask, "ANNIVERSARY", false,false); 
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s818f", ref HashConCalTask, "EMAIL2", false, true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8190", ref HashConCalTask, "EMAIL2", false, true);
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a21", ref HashConCalTask, "PAGER", false, true);

                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t3a42", ref HashConCalTask, "BIRTHDAY", false, true);


                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t3a42", ref HashConCalTask, "BIRTHDAY", false,true);
                            // The flag becomes true only when ADDRESS or ADDRESSH holds non-empty
                            // text; a key that exists with an empty value counts as no address.
                            bool bPrimaryOrWorkAddress = false;
                            if (HashConCalTask.ContainsKey("ADDRESS"))

                            {
                                if (!string.IsNullOrEmpty(HashConCalTask["ADDRESS"].ToString()))
                                {
                                    bPrimaryOrWorkAddress = true;
                                }
                            }

                            if (HashConCalTask.ContainsKey("ADDRESSH"))
                            {
                                if (!string.IsNullOrEmpty(HashConCalTask["ADDRESSH"].ToString()))
                                {
                                    bPrimaryOrWorkAddress = true;
                                }
                            }

                            // Without a primary or home address, five home-address part tags are
                            // copied into ADDRESS with the first flag set to true, unlike every
                            // other contact call.
                            if (!bPrimaryOrWorkAddress)
                            {
                                Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a5a", ref HashConCalTask, "ADDRESS", true,false);
                                Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a5b", ref HashConCalTask, "ADDRESS", true,false);
                                Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a5c", ref HashConCalTask, "ADDRESS", true,false);
                                Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a5f", ref HashConCalTask, "ADDRESS", true,false);
                                Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a59", ref HashConCalTask, "ADDRESS", true,false);
                            }





                            // COMPANY is assigned before the conversions so that
                            // ConvertAndReAssignHashValues below also covers it.
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s3a16", ref HashConCalTask, "COMPANY", false,false); 


                            // Name parts are then derived from the subject passed in by the caller
                            // and written into the same table.
                            SplitContactFnameMNameLNameFromSubject(sSubject,ref HashConCalTask);


                            // Each listed key is passed through ConvertAndReAssignHashValues only
                            // after all tag copies and the subject split, so the conversion sees
                            // the combined value of every tag that fed that key.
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





                            // E-mail cleanup works on a local copy with null characters removed;
                            // that copy is written back only when the SMTP branch runs or when the
                            // value is cleared below.
                            if (HashConCalTask.ContainsKey("EMAIL"))
                            {
                                string strEmails = HashConCalTask["EMAIL"].ToString();

                                strEmails = strEmails.Replace("\0", "");

                                if ((strEmails.Contains("@")) && (strEmails.ToUpper().Contains("SMTP")))
                                {

                                    // The text after the last "SMTP" (any case) is kept and all
                                    // leading colons are trimmed. Example: a value that holds
                                    // other routing text followed by "SMTP:" and the mailbox keeps
                                    // just the mailbox part.
                                    int j = strEmails.ToUpper().LastIndexOf("SMTP");
                                    strEmails = strEmails.Substring(j + "SMTP".Length).TrimStart(':');
                                    HashConCalTask["EMAIL"] = strEmails;
                                }



                                // A remaining "/" or a missing "@" empties EMAIL; both tests use
                                // the local copy, so a value that never had an SMTP part is judged
                                // by its null-stripped form.
                                if (strEmails.Contains("/"))
                                {
                                    HashConCalTask["EMAIL"] = "";
                                }


                                if (!strEmails.Contains("@"))
                                {
                                    HashConCalTask["EMAIL"] = "";
                                }

                            }



                            // The four phone keys get a second pass with
                            // MustConvertAndReAssignHashValues after the ordinary conversion they
                            // already received above.
                            Util.MustConvertAndReAssignHashValues(ref HashConCalTask, "MOBILEPHONE");
                            Util.MustConvertAndReAssignHashValues(ref HashConCalTask, "BUSINESSPHONE");
                            Util.MustConvertAndReAssignHashValues(ref HashConCalTask, "HOMEPHONE");
                            Util.MustConvertAndReAssignHashValues(ref HashConCalTask, "FAX");


                            Util.ConvertAndReAssignHashValues(ref HashConCalTask, "CATEGORIES");

                            Util.ConvertAndReAssignHashValues(ref HashConCalTask, "FILEAS");

                            // FILEAS is cleared entirely as soon as any character has one of the
                            // three listed code points; the scan stops at the first such
                            // character.
                            string sFileAs = string.Empty;
                            if (HashConCalTask.ContainsKey("FILEAS"))
                            {
                                sFileAs = HashConCalTask["FILEAS"].ToString();
                                if (!string.IsNullOrEmpty(sFileAs))
                                {

                                    foreach (char c in sFileAs)
                                    {
                                        if (((int)c == 11855) || ((int)c == 11842) || ((int)c == 11843))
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

                            // Calendar location is a fallback chain: each next tag is consulted
                            // only while the previous call returned an empty string, and all of
                            // them target CALLOCATION.
                            sTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s89bd", ref HashConCalTask, "CALLOCATION", false,false);
                            if (string.IsNullOrEmpty(sTime))
                            {
                                sTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8004", ref HashConCalTask, "CALLOCATION", false,false);

                            }
                            if (string.IsNullOrEmpty(sTime))
                            {
                                sTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8009", ref HashConCalTask, "CALLOCATION", false,false);

                            }
                            if (string.IsNullOrEmpty(sTime))
                            {
                                sTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8019", ref HashConCalTask, "CALLOCATION", false,false);
                        
                            }
                            if (string.IsNullOrEmpty(sTime))
                            {
                                sTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8048", ref HashConCalTask, "CALLOCATION", false,false);
                            
                            }
                            if (string.IsNullOrEmpty(sTime))
                            {
                                sTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8049", ref HashConCalTask, "CALLOCATION", false,false);
                            
                            }
                            if (string.IsNullOrEmpty(sTime))
                            {
                                sTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s810c", ref HashConCalTask, "CALLOCATION", false,false);
                              
                            }
                            if (string.IsNullOrEmpty(sTime))
                            {
                                sTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s812c", ref HashConCalTask, "CALLOCATION", false,false);

                            }
                            if (string.IsNullOrEmpty(sTime))
                            {
                                sTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s81e1", ref HashConCalTask, "CALLOCATION", false,false);
                            
                            }
                            if (string.IsNullOrEmpty(sTime))
                            {
                                sTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8208", ref HashConCalTask, "CALLOCATION", false,false);

                            }



                            // The location value is converted once, after the chain has settled on
                            // a tag.
                            Util.ConvertAndReAssignHashValues(ref HashConCalTask, "CALLOCATION");



                       


                            // Start date chain over t-prefixed tags into CALSTDATE, stopping at
                            // the first tag that returns text; the raw value is turned into a date
                            // string further down.
                            sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t60", ref HashConCalTask, "CALSTDATE", false,false);
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t10c3", ref HashConCalTask, "CALSTDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8005", ref HashConCalTask, "CALSTDATE", false,false);

                           
                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t800b", ref HashConCalTask, "CALSTDATE", false,false);
                          
                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8032", ref HashConCalTask, "CALSTDATE", false,false);

                         
                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t803b", ref HashConCalTask, "CALSTDATE", false,false);

                         
                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t803d", ref HashConCalTask, "CALSTDATE", false,false);


                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t803f", ref HashConCalTask, "CALSTDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t808e", ref HashConCalTask, "CALSTDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t80c5", ref HashConCalTask, "CALSTDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t80c6", ref HashConCalTask, "CALSTDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t80ca", ref HashConCalTask, "CALSTDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t80cc", ref HashConCalTask, "CALSTDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8100", ref HashConCalTask, "CALSTDATE", false,false);

                            }





                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8134", ref HashConCalTask, "CALSTDATE", false,false);

                            }




                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t814e", ref HashConCalTask, "CALSTDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8170", ref HashConCalTask, "CALSTDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8178", ref HashConCalTask, "CALSTDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t817a", ref HashConCalTask, "CALSTDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t818f", ref HashConCalTask, "CALSTDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8197", ref HashConCalTask, "CALSTDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8199", ref HashConCalTask, "CALSTDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81ad", ref HashConCalTask, "CALSTDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81b2", ref HashConCalTask, "CALSTDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81b3", ref HashConCalTask, "CALSTDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81b4", ref HashConCalTask, "CALSTDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81ba", ref HashConCalTask, "CALSTDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81bb", ref HashConCalTask, "CALSTDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81bc", ref HashConCalTask, "CALSTDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81bd", ref HashConCalTask, "CALSTDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81be", ref HashConCalTask, "CALSTDATE", false,false);

                          
                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81c8", ref HashConCalTask, "CALSTDATE", false,false);

                            }





                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81ef", ref HashConCalTask, "CALSTDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sStartTime))
                            {
                                sStartTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t820d", ref HashConCalTask, "CALSTDATE", false,false);

                            }





                            // End date chain into CALENDDATE, with the same first-non-empty rule;
                            // a few tags such as t81ad and t81b4 also appear in the start chain.
                            sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t61", ref HashConCalTask, "CALENDDATE", false,false);
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t10c4", ref HashConCalTask, "CALENDDATE", false,false);
                            }



                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t803c", ref HashConCalTask, "CALENDDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t803e", ref HashConCalTask, "CALENDDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8040", ref HashConCalTask, "CALENDDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t808f", ref HashConCalTask, "CALENDDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8097", ref HashConCalTask, "CALENDDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8102", ref HashConCalTask, "CALENDDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t814d", ref HashConCalTask, "CALENDDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t816b", ref HashConCalTask, "CALENDDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8173", ref HashConCalTask, "CALENDDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8177", ref HashConCalTask, "CALENDDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8179", ref HashConCalTask, "CALENDDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t818a", ref HashConCalTask, "CALENDDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8196", ref HashConCalTask, "CALENDDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8198", ref HashConCalTask, "CALENDDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81ab", ref HashConCalTask, "CALENDDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81ac", ref HashConCalTask, "CALENDDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81ad", ref HashConCalTask, "CALENDDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81b4", ref HashConCalTask, "CALENDDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81ba", ref HashConCalTask, "CALENDDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81bb", ref HashConCalTask, "CALENDDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81bc", ref HashConCalTask, "CALENDDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81bd", ref HashConCalTask, "CALENDDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81c2", ref HashConCalTask, "CALENDDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81c3", ref HashConCalTask, "CALENDDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81c9", ref HashConCalTask, "CALENDDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81cb", ref HashConCalTask, "CALENDDATE", false,false);

                            }

                            if (string.IsNullOrEmpty(sEndTime))
                            {
                                sEndTime = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t820e", ref HashConCalTask, "CALENDDATE", false,false);
                            }



                            // DecideCalNoEndDate reads the tag map and values; the bool is stored
                            // as "True" or "False", and the ContainsKey guard is needed because
                            // Hashtable.Add throws ArgumentException when the key already exists.
                            bool bNOEND = DecideCalNoEndDate(ColumnDicTags, lstColumnValues);

                            if (!HashConCalTask.ContainsKey("NOENDDATE"))
                            {
                                HashConCalTask.Add("NOENDDATE", bNOEND.ToString());
                            }


                          
                            // CATEGORY for calendar items comes only from ms80e0.
                            Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "ms80e0", ref HashConCalTask, "CATEGORY", false,false);
                            Util.ConvertAndReAssignHashValues(ref HashConCalTask, "CATEGORY");
                           

                            // Recurrence data chain over b-prefixed tags into RECURRENCE; the
                            // first test is always true since the variable was just set empty.
                            string sCalRecurrenceID = string.Empty;
                            string sTimeZone = string.Empty;
                            string sRecursFreq = string.Empty;
                            if (string.IsNullOrEmpty(sCalRecurrenceID))
                            {
                                sCalRecurrenceID = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "b8004", ref HashConCalTask, "RECURRENCE", false, false);
                            }

                            if (string.IsNullOrEmpty(sCalRecurrenceID))
                            {
                                sCalRecurrenceID = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "b8045", ref HashConCalTask, "RECURRENCE", false, false);

                            }


                            if (string.IsNullOrEmpty(sCalRecurrenceID))
                            {
                                sCalRecurrenceID = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "b80fa", ref HashConCalTask, "RECURRENCE", false, false);

                            }
                            if (string.IsNullOrEmpty(sCalRecurrenceID))
                            {
                                sCalRecurrenceID = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "b8121", ref HashConCalTask, "RECURRENCE", false, false);

                            }
                            if (string.IsNullOrEmpty(sCalRecurrenceID))
                            {
                                sCalRecurrenceID = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "b81fe", ref HashConCalTask, "RECURRENCE", false, false);

                            }
                            if (string.IsNullOrEmpty(sCalRecurrenceID))
                            {
                                sCalRecurrenceID = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "b8223", ref HashConCalTask, "RECURRENCE", false, false);

                            }
                            Util.ConvertAndReAssignHashValues(ref HashConCalTask, "RECURRENCE");




                            // RECURRENCEVAL is what the recurrence adjustment further down reads;
                            // an empty result from all six tags skips that adjustment.
                            string sCalRecurrenceVALUESTART = string.Empty;
                     
                            if (string.IsNullOrEmpty(sCalRecurrenceVALUESTART))
                            {
                                sCalRecurrenceVALUESTART = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s81bf", ref HashConCalTask, "RECURRENCEVAL", false, false);

                            }
                            if (string.IsNullOrEmpty(sCalRecurrenceVALUESTART))
                            {
                                sCalRecurrenceVALUESTART = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s81e6", ref HashConCalTask, "RECURRENCEVAL", false, false);

                            }
                            if (string.IsNullOrEmpty(sCalRecurrenceVALUESTART))
                            {
                                sCalRecurrenceVALUESTART = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s81fd", ref HashConCalTask, "RECURRENCEVAL", false, false);

                            }
                            if (string.IsNullOrEmpty(sCalRecurrenceVALUESTART))
                            {
                                sCalRecurrenceVALUESTART = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s81fe", ref HashConCalTask, "RECURRENCEVAL", false, false);

                            }
                            if (string.IsNullOrEmpty(sCalRecurrenceVALUESTART))
                            {
                                sCalRecurrenceVALUESTART = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8042", ref HashConCalTask, "RECURRENCEVAL", false, false);

                            }
                            if (string.IsNullOrEmpty(sCalRecurrenceVALUESTART))
                            {
                                sCalRecurrenceVALUESTART = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8223", ref HashConCalTask, "RECURRENCEVAL", false, false);

                            }
                            Util.ConvertAndReAssignHashValues(ref HashConCalTask, "RECURRENCEVAL");


                            // Time zone chain over five s-prefixed tags into TIMEZONE.
                            if (string.IsNullOrEmpty(sTimeZone))
                            {
                                sTimeZone = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8051", ref HashConCalTask, "TIMEZONE", false,false);

                            }
                            if (string.IsNullOrEmpty(sTimeZone))
                            {

                                sTimeZone = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s81da", ref HashConCalTask, "TIMEZONE", false, false);
                            }
                            if (string.IsNullOrEmpty(sTimeZone))
                            {
                                sTimeZone = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8201", ref HashConCalTask, "TIMEZONE", false, false);
                            }

                            if (string.IsNullOrEmpty(sTimeZone))
                            {

                                    sTimeZone = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8214", ref HashConCalTask, "TIMEZONE", false,false);
                            }
                            if (string.IsNullOrEmpty(sTimeZone))
                            {

                                sTimeZone = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8215", ref HashConCalTask, "TIMEZONE", false,false);
                            }

                             // AssignRecurrenceFrequency gets the table, map, list and frequency
                             // variable by reference, and sTimeZone is re-read from the table
                             // afterwards, becoming empty when no TIMEZONE key exists.
                             AssignRecurrenceFrequency(ref HashConCalTask, ref ColumnDicTags, ref lstColumnValues,ref sRecursFreq);

                            if (HashConCalTask.ContainsKey("TIMEZONE"))
                            {
                                sTimeZone = HashConCalTask["TIMEZONE"].ToString();
                            }
                            else
                            {
                                sTimeZone = "";
                            }
                  

                            Util.ConvertAndReAssignHashValues(ref HashConCalTask, "TIMEZONE");


                        


                            // Both dates start at 0, and 0 is the marker for "no usable date" in
                            // the conversion step below.
                            long lCalstrDate = 0;
                            long lCaleDate = 0;


                            // A CALENDDATE that is empty or not a valid Int64 leaves the end date
                            // at 0 instead of throwing.
                            if (HashConCalTask.ContainsKey("CALENDDATE"))
                            {
                                sEndTime = HashConCalTask["CALENDDATE"].ToString();
                                if (string.IsNullOrEmpty(sEndTime))
                                {
                                    lCaleDate = 0;

                                }
                                else
                                {
                                    try
                                    {

                                        lCaleDate = Convert.ToInt64(sEndTime);
                                    }
                                    catch
                                    {
                                        lCaleDate = 0;
                                    }
                                    
                                }

                            }

                            // The same rule applies to CALSTDATE: empty or non-numeric text gives
                            // 0.
                            if (HashConCalTask.ContainsKey("CALSTDATE"))
                            {
                                sStartTime = HashConCalTask["CALSTDATE"].ToString();
                                if (string.IsNullOrEmpty(sStartTime))
                                {
                                    lCalstrDate = 0;

                                }
                                else
                                {
                                    try
                                    {
                                        lCalstrDate = Convert.ToInt64(sStartTime);
                                    }
                                    catch
                                    {
 
                                        lCalstrDate = 0;
                                    }
                                }
                            }

                         
                            String EndTimeStr = "";
                            String StartTimeStr = "";

                            // Only non-zero numbers go through ConvertCalendarDate; a 0 leaves the
                            // date string empty, which the gap-filling step below treats as
                            // missing.
                            if (lCaleDate != 0)
                            {
                                EndTimeStr = Util.ConvertCalendarDate(lCaleDate.ToString(), "");
                            }
                            if (lCalstrDate != 0)
                            {
                                StartTimeStr = Util.ConvertCalendarDate(lCalstrDate.ToString(), "");
                            }






                            // A missing start is set to 30 minutes before the end. Example: end
                            // 14:00 with no start gives start 13:30. With both missing, both stay
                            // empty.
                            if (string.IsNullOrEmpty(StartTimeStr))
                            {
                                if (!string.IsNullOrEmpty(EndTimeStr))
                                {
                                    // This parse, like the one for a missing end, runs outside the
                                    // try below, so an unparsable date string ends in the inner
                                    // catch and the rest of the calendar processing is abandoned.
                                    DateTime dtCalendar = Convert.ToDateTime(EndTimeStr);

                                    dtCalendar = dtCalendar.AddMinutes(-30);
                                    StartTimeStr = dtCalendar.ToString();

                                }
                            }
                            else if (string.IsNullOrEmpty(EndTimeStr) && !string.IsNullOrEmpty(StartTimeStr))
                            {

                                // A missing end is set to 30 minutes after the start; start 09:00
                                // gives end 09:30.
                                DateTime dtCalendar = Convert.ToDateTime(StartTimeStr);
                                dtCalendar = dtCalendar.AddMinutes(30);
                                EndTimeStr = dtCalendar.ToString();

                            }




                            try
                            {
                                // Equal start and end moves the start 30 minutes earlier: 10:00
                                // and 10:00 become 09:30 to 10:00. An end before the start swaps
                                // them: start 11:00 and end 10:00 become 10:00 to 11:00. Parse
                                // failures here are swallowed and the strings stay as they were.
                                if ((!string.IsNullOrEmpty(StartTimeStr)) && (!string.IsNullOrEmpty(EndTimeStr)))
                                {
                                    DateTime dtCalendarStart = Convert.ToDateTime(StartTimeStr);
                                    DateTime dtCalendarEnd = Convert.ToDateTime(EndTimeStr);

                                    if (DateTime.Compare(dtCalendarEnd, dtCalendarStart) == 0)
                                    {
                                        dtCalendarStart = dtCalendarEnd.AddMinutes(-30);
                                        StartTimeStr = dtCalendarStart.ToString();
                                    }
                                    else if (DateTime.Compare(dtCalendarEnd, dtCalendarStart) <= 0)
                                    {
                                        string sTemp = StartTimeStr;
                                        StartTimeStr = EndTimeStr;
                                        EndTimeStr = sTemp;
                                    }


                                }
                            }
                            catch
                            {
                            }


                            // The adjusted strings replace the raw numeric values in the table,
                            // and are written as empty strings when no date was found.
                            HashConCalTask["CALSTDATE"] = StartTimeStr.ToString();
                            HashConCalTask["CALENDDATE"] = EndTimeStr.ToString();
                           

                            // st and et keep the adjusted start and end, and the recurrence
                            // helpers below read them before the table entries are overwritten.
                            if (HashConCalTask.ContainsKey("RECURRENCEVAL"))
                            {
                                string rd = HashConCalTask["RECURRENCEVAL"].ToString();
                                string st = StartTimeStr;
                                string et = EndTimeStr;
                                if (!string.IsNullOrEmpty(rd))
                                {

                                    string sResult;
                                    string sInterval;

                                    sResult = "";
                                    sInterval = "";

                                    // The recurrence data yields a pattern code and, through the
                                    // ref argument, an interval; INTERVAL is added only when the
                                    // interval is non-empty and no INTERVAL key exists yet.
                                    sResult = Util.GetRecurrencePatternFromRecurrenceData(rd, ref sInterval);
                                    if ((!string.IsNullOrEmpty(sInterval)) && (!HashConCalTask.ContainsKey("INTERVAL")))
                                    {
                                        HashConCalTask.Add("INTERVAL", sInterval);
                                    }
                                    // The pattern code, converted to Int32 text and parsed, is
                                    // stored under SENSITIVITY only when it is at most 6 and not
                                    // 0; for example 3 is stored and 7 is ignored.
                                    if ((!string.IsNullOrEmpty(sResult)) && (int.Parse(Util.ConvertToType("Int32", sResult)) <= 6) && (int.Parse(Util.ConvertToType("Int32", sResult)) != 0))
                                    {
                                        if (HashConCalTask.ContainsKey("SENSITIVITY"))
                                        {
                                            HashConCalTask["SENSITIVITY"] = sResult;
                                        }
                                        else
                                        {
                                            HashConCalTask.Add("SENSITIVITY", sResult);
                                        }
                                    }


                                    // Start and end are recomputed from the recurrence data, with
                                    // true for the start and false for the end, and written back
                                    // as DateTime.ToString text in the current culture.
                                    DateTime dateTime2 = Util.GetTimeFromRecurrenceData(rd, st, true);
                                    HashConCalTask["CALSTDATE"] = dateTime2.ToString();


                                    DateTime dateTime3 = Util.GetTimeFromRecurrenceData(rd, et, false);
                                    HashConCalTask["CALENDDATE"] = dateTime3.ToString();



                                }
                               


                            }


                        }
                        else if (sDataType.ToLower() == "tasks".ToLower())
                        {

                            // Task branch: each date, owner, subject, reminder and category value
                            // comes from a fallback chain in which a tag is tried only while the
                            // previous ones returned an empty string.
                            string sStartDate = "";
                            string sDueDate = "";
                          
                 

                            // STARTDATE chain over thirteen t-prefixed tags; the first non-empty
                            // result wins.
                            sStartDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8205", ref HashConCalTask, "STARTDATE", false,false); 
                            if (string.IsNullOrEmpty(sStartDate))
                            {
                                sStartDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t811e", ref HashConCalTask, "STARTDATE", false,false); 

                            }
                            if (string.IsNullOrEmpty(sStartDate))
                            {
                                sStartDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8095", ref HashConCalTask, "STARTDATE", false,false); 

                            }
                            if (string.IsNullOrEmpty(sStartDate))
                            {
                                sStartDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8096", ref HashConCalTask, "STARTDATE", false,false); 

                            }

                            if (string.IsNullOrEmpty(sStartDate))
                            {
                                sStartDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t1091", ref HashConCalTask, "STARTDATE", false,false); 

                            }

                            if (string.IsNullOrEmpty(sStartDate))
                            {

                                sStartDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8151", ref HashConCalTask, "STARTDATE", false,false);

                            }
                            if (string.IsNullOrEmpty(sStartDate))
                            {

                                sStartDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81b7", ref HashConCalTask, "STARTDATE", false,false);
                            }


                            if (string.IsNullOrEmpty(sStartDate))
                            {

                                sStartDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8144", ref HashConCalTask, "STARTDATE", false,false); 

                            }
                            if (string.IsNullOrEmpty(sStartDate))
                            {

                                sStartDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t814a", ref HashConCalTask, "STARTDATE", false,false); 

                            }
                            if (string.IsNullOrEmpty(sStartDate))
                            {

                                sStartDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81bc", ref HashConCalTask, "STARTDATE", false,false); 

                            }
                            if (string.IsNullOrEmpty(sStartDate))
                            {

                                sStartDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8198", ref HashConCalTask, "STARTDATE", false,false); 

                            }
                            if (string.IsNullOrEmpty(sStartDate))
                            {

                                sStartDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t80e9", ref HashConCalTask, "STARTDATE", false,false); 

                            }
                            if (string.IsNullOrEmpty(sStartDate))
                            {

                                sStartDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8110", ref HashConCalTask, "STARTDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sStartDate))
                            {
                                sStartDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8111", ref HashConCalTask, "STARTDATE", false,false);
                            }







                            // DUEDATE chain; t8032 and t8033 also feed REMINDERDATE further down,
                            // so one column can fill both keys.
                            sDueDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8206", ref HashConCalTask, "DUEDATE", false,false);
                            if (string.IsNullOrEmpty(sDueDate))
                            {
                                sDueDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t811f", ref HashConCalTask, "DUEDATE", false,false); 
                            }

                            if (string.IsNullOrEmpty(sDueDate))
                            {
                                sDueDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8032", ref HashConCalTask, "DUEDATE", false,false);  
                            }

                            if (string.IsNullOrEmpty(sDueDate))
                            {

                                sDueDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8033", ref HashConCalTask, "DUEDATE", false,false); 

                            }
                            if (string.IsNullOrEmpty(sDueDate))
                            {

                                sDueDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8094", ref HashConCalTask, "DUEDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sDueDate))
                            {

                                sDueDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8097", ref HashConCalTask, "DUEDATE", false,false);
                            }

                            if (string.IsNullOrEmpty(sDueDate))
                            {

                                sDueDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8150", ref HashConCalTask, "DUEDATE", false,false);
                            }

                            if (string.IsNullOrEmpty(sDueDate))
                            {

                                sDueDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81b8", ref HashConCalTask, "DUEDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sDueDate))
                            {

                                sDueDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8145", ref HashConCalTask, "DUEDATE", false,false); 
                            }



                            if (string.IsNullOrEmpty(sDueDate))
                            {

                                sDueDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81bd", ref HashConCalTask, "DUEDATE", false,false);
                            }





                            if (string.IsNullOrEmpty(sDueDate))
                            {

                                sDueDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8199", ref HashConCalTask, "DUEDATE", false,false);
                            }




                            if (string.IsNullOrEmpty(sDueDate))
                            {

                                sDueDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t80ea", ref HashConCalTask, "DUEDATE", false,false);
                            }
                            if (string.IsNullOrEmpty(sDueDate))
                            {

                                sDueDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8111", ref HashConCalTask, "DUEDATE", false,false);
                            }



                            if (string.IsNullOrEmpty(sDueDate))
                            {

                                sDueDate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8112", ref HashConCalTask, "DUEDATE", false,false);
                            }





                            // OWNER chain over five s-prefixed tags, converted once after the
                            // chain.
                            string sOwner = string.Empty;

                            if (string.IsNullOrEmpty(sOwner))
                            {
                                sOwner = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s822b", ref HashConCalTask, "OWNER", false,false); 
                            }
                            if (string.IsNullOrEmpty(sOwner))
                            {
                                sOwner = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8122", ref HashConCalTask, "OWNER", false,false); 
                            }
                            if (string.IsNullOrEmpty(sOwner))
                            {
                                sOwner = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8016", ref HashConCalTask, "OWNER", false,false); 
                            }
                            if (string.IsNullOrEmpty(sOwner))
                            {
                                 sOwner = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s822e", ref HashConCalTask, "OWNER", false,false); 
                            }
                            if (string.IsNullOrEmpty(sOwner))
                            {
                                sOwner = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s8296", ref HashConCalTask, "OWNER", false,false); 
                            }
                            Util.ConvertAndReAssignHashValues(ref HashConCalTask, "OWNER");



                            // The subject argument is replaced here only inside this method; the
                            // caller's string is unaffected because strings are passed by value.
                            // s70 is tried before s10f3.
                            sSubject = string.Empty;
                            if (string.IsNullOrEmpty(sSubject))
                            {
                                sSubject = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s70", ref HashConCalTask, "SUBJECT", false,false); 
                                // Subject
                            }
                            if (string.IsNullOrEmpty(sSubject))
                            {
                                sSubject = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s10f3", ref HashConCalTask, "SUBJECT", false,false); 
                                // Subject
                            }
 
                            Util.ConvertAndReAssignHashValues(ref HashConCalTask, "SUBJECT");




                            string tskStartDate = "";
                            string tskDueDate = "";
                            string taskReminder = "";
                            string sTaskEnddate = string.Empty;
                              string CategoryTmp = string.Empty;
                            string sValue = string.Empty;
                            string sReminderdate = string.Empty;

                            // REMINDER comes from the single tag s82c0.
                            if (string.IsNullOrEmpty(taskReminder))
                            {
                                taskReminder = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "s82c0", ref HashConCalTask, "REMINDER", false,false); 
 
                            }
                            Util.ConvertAndReAssignHashValues(ref HashConCalTask, "REMINDER");

                            // COMPLETEDDATE chain over five t-prefixed tags, turned into a date
                            // string at the end of the branch.
                            if (string.IsNullOrEmpty(sTaskEnddate))
                            {
                                sTaskEnddate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t809b", ref HashConCalTask, "COMPLETEDDATE", false,false); 
                            }
                            if (string.IsNullOrEmpty(sTaskEnddate))
                            {
                                sTaskEnddate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t81b9", ref HashConCalTask, "COMPLETEDDATE", false,false); 
                            }
                            if (string.IsNullOrEmpty(sTaskEnddate))
                            {
                                sTaskEnddate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t814a", ref HashConCalTask, "COMPLETEDDATE", false,false); 
                            }

                            if (string.IsNullOrEmpty(sTaskEnddate))
                            {
                                sTaskEnddate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t83ca", ref HashConCalTask, "COMPLETEDDATE", false,false); 
                            }

                            if (string.IsNullOrEmpty(sTaskEnddate))
                            {
                                sTaskEnddate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8286", ref HashConCalTask, "COMPLETEDDATE", false,false);
                            }
                            // REMINDERDATE chain over four t-prefixed tags.
                            if (string.IsNullOrEmpty(sReminderdate))
                            {
                                sReminderdate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8032", ref HashConCalTask, "REMINDERDATE", false,false); 
                                // reminder date
                            }
                            if (string.IsNullOrEmpty(sReminderdate))
                            {
                                sReminderdate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8033", ref HashConCalTask, "REMINDERDATE", false,false); 
                                // reminder date
                            }

                            if (string.IsNullOrEmpty(sReminderdate))
                            {
                                sReminderdate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8005", ref HashConCalTask, "REMINDERDATE", false,false); 
                                // reminder date
                            }
                            if (string.IsNullOrEmpty(sReminderdate))
                            {

                                sReminderdate = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "t8006", ref HashConCalTask, "REMINDERDATE", false,false); 
                                // reminder date
                            }

                            // CATEGORY for tasks tries four ms-prefixed tags and is converted once
                            // after the chain.
                            if (string.IsNullOrEmpty(CategoryTmp))
                            {
                                CategoryTmp = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "ms80db", ref HashConCalTask, "CATEGORY", false,false); 
                            }
                            if (string.IsNullOrEmpty(CategoryTmp))
                            {
                                CategoryTmp = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "ms8003", ref HashConCalTask, "CATEGORY", false,false); 
                            }
                            if (string.IsNullOrEmpty(CategoryTmp))
                            {
                                CategoryTmp = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "ms80e0", ref HashConCalTask, "CATEGORY", false,false); 
                            }

                            if (string.IsNullOrEmpty(CategoryTmp))
                            {
                                CategoryTmp = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "ms8008", ref HashConCalTask, "CATEGORY", false,false); 
                            }
                            Util.ConvertAndReAssignHashValues(ref HashConCalTask, "CATEGORY");
                            // PERVALUE chain mixes d-prefixed and l-prefixed tags; its result
                            // drives PERCOMPLETE and STATUS below.
                            if (string.IsNullOrEmpty(sValue))
                            {
                                sValue = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "d8121", ref HashConCalTask, "PERVALUE", false,false);
                            }



                            if (string.IsNullOrEmpty(sValue))
                            {
                                sValue = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "d8213", ref HashConCalTask, "PERVALUE", false,false);
                            }



                            if (string.IsNullOrEmpty(sValue))
                            {
                                sValue = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "d809a", ref HashConCalTask, "PERVALUE", false,false);
                            }
                            if (string.IsNullOrEmpty(sValue))
                            {
                                sValue = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "l80cb", ref HashConCalTask, "PERVALUE", false,false);
                            }
                            if (string.IsNullOrEmpty(sValue))
                            {
                                sValue = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "l8098", ref HashConCalTask, "PERVALUE", false,false);
                            }
                            if (string.IsNullOrEmpty(sValue))
                            {
                                sValue = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "l8146", ref HashConCalTask, "PERVALUE", false,false);
                            }
                            if (string.IsNullOrEmpty(sValue))
                            {
                                sValue = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "l8120", ref HashConCalTask, "PERVALUE", false,false);
                            }
                            if (string.IsNullOrEmpty(sValue))
                            {
                                sValue = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "le79", ref HashConCalTask, "PERVALUE", false,false);
                            }
                            if (string.IsNullOrEmpty(sValue))
                            {
                                sValue = Util.AssignArrayValue(ref lstColumnValues, ref ColumnDicTags, "l67b1", ref HashConCalTask, "PERVALUE", false,false);
                            }
                            // PERVALUE is read as a double fraction: 0 gives "0" and "Not
                            // started", values between 0 and 1 give the truncated percentage and
                            // "In progress" (0.255 gives 25), and exactly 1 gives "100" and
                            // "Completed". Other values add neither key. A non-numeric value, or
                            // an existing PERCOMPLETE or STATUS key that makes Add throw, ends in
                            // the inner catch.
                            if (HashConCalTask != null && HashConCalTask.ContainsKey("PERVALUE"))
                            {
                                sValue = HashConCalTask["PERVALUE"].ToString();
                                double sDouble = Convert.ToDouble(sValue);
                                if (sDouble == 0)
                                {

                                    HashConCalTask.Add("PERCOMPLETE", "0");
                                    HashConCalTask.Add("STATUS", "Not started");
                                }

                                else if (sDouble > 0 && sDouble < 1)
                                {
                                    int sTempCmp = (int)(sDouble * 100);
                                    HashConCalTask.Add("PERCOMPLETE", sTempCmp.ToString());
                                    HashConCalTask.Add("STATUS", "In progress");
                                }

                                else if (sDouble == 1)
                                {
                                    HashConCalTask.Add("PERCOMPLETE", "100");
                                    HashConCalTask.Add("STATUS", "Completed");
                                }
                            }

                            else
                            {
                                // Without PERVALUE the task is recorded as not started at 0
                                // percent, using Add, so existing STATUS or PERCOMPLETE keys would
                                // make it throw.
                                HashConCalTask.Add("STATUS", "Not started");
                                HashConCalTask.Add("PERCOMPLETE", "0");
                            }


                            // Each task date is converted only when it consists of digits only, so
                            // text that is already a date string is left untouched.
                            if (HashConCalTask.ContainsKey("DUEDATE"))
                            {
                                string sDuedate = HashConCalTask["DUEDATE"].ToString();
                                tskDueDate = HashConCalTask["DUEDATE"].ToString();
                                if (Util.IsDigitsOnly(tskDueDate))
                                {
                                    tskDueDate = Util.ConvertCalendarDate(tskDueDate, "");
                                }
                                HashConCalTask["DUEDATE"] = tskDueDate;
                            }


                            if (HashConCalTask.ContainsKey("STARTDATE"))
                            {
                                tskStartDate = HashConCalTask["STARTDATE"].ToString();
                                if (Util.IsDigitsOnly(tskStartDate))
                                {
                                    tskStartDate = Util.ConvertCalendarDate(tskStartDate, "");
                                }

                                HashConCalTask["STARTDATE"] = tskStartDate;
                            }
                            // COMPLETEDDATE uses the tskDueDate variable as scratch space, after
                            // DUEDATE has already been written back.
                            if (HashConCalTask.ContainsKey("COMPLETEDDATE"))
                            {
                                string sCompletedDate = HashConCalTask["COMPLETEDDATE"].ToString();
                                tskDueDate = HashConCalTask["COMPLETEDDATE"].ToString();
                                if (Util.IsDigitsOnly(tskDueDate))
                                {
                                    tskDueDate = Util.ConvertCalendarDate(tskDueDate, "");
                                }
                                HashConCalTask["COMPLETEDDATE"] = tskDueDate;
                            }
                            // REMINDERDATE reuses tskStartDate the same way, after STARTDATE has
                            // been stored.
                            if (HashConCalTask.ContainsKey("REMINDERDATE"))
                            {
                                tskStartDate = HashConCalTask["REMINDERDATE"].ToString();
                                if (Util.IsDigitsOnly(tskStartDate))
                                {
                                    tskStartDate = Util.ConvertCalendarDate(tskStartDate, "");
                                }
                                HashConCalTask["REMINDERDATE"] = tskStartDate;
                            }

                        }

                    }

                }
            
            
                catch
                {
                    
                }
            
            
            
            }

            catch
            {
                
            }
            // Returns the decoded body for mail, the raw joined column string for the other data
            // types and for "attkey", or whatever value sBodyText held when an exception was
            // caught.
            return sBodyText;

        }
    }
}
