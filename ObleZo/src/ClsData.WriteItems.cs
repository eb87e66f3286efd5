/*
 * Turns mail, contact and calendar records read from a database into files and builds EML and MHT
 * copies of messages with the Chilkat library. Item properties are collected in the static
 * hashtable REDEMPTION_OBJPARAM through Util.AddItemsReadItemsfromHashTable.
 * AssignMailContactCalPropertiesNoRedmp fills header values from a DataRow. GetWriteDataNoRedmp
 * reads the body for the store version in vNo and hands it to WriteMailDataToPSTNoRedmp, which
 * writes the body to one file and the hashtable to a .bim, .bia or .bic file under a DAT folder,
 * then clears the table. Because the table is static and cleared only after a completed write, an
 * item's properties must be assigned before its write and items must be handled one at a time. The
 * two Chilkat methods load HTML or MIME text, apply subject, sender, recipients, date and
 * attachments from HashWriteDetails, and leave the saved paths in EMLFILENAME and MHTFILENAME.
 */
#pragma warning disable 1591

namespace ObleZo
{
    using System;
    using System.Collections;
    using System.Text;
    using System.IO;
    using System.Data;    
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Linq;
    using System.Text.RegularExpressions;

    public partial class ClsData
    {
        /// <summary>
        /// Copies one row's header columns into REDEMPTION_OBJPARAM and hands back the seek key,
        /// the combined subject and the attachment status. The dates come in by ref, are unified,
        /// and are written back, so the caller sees the merged value.
        /// </summary>
        public static void AssignMailContactCalPropertiesNoRedmp(DataRow dr, ref string sDateRecvd, ref string sDateSent, string sFldName, out string sSeekKey, out string sSubject, out string sAttStat)
        {
            // The out values are set to empty first so they are defined even when a column lookup
            // below throws; a failure partway leaves the later ones empty.
            sSeekKey = "";
            sSubject = "";
            sAttStat = "";

            try
            {
                // A column missing from the row makes the indexer throw, which the outer catch
                // traces. Any properties already stored for this item stay in the shared table.
                sSeekKey = dr["SEEKKEY"].ToString();
                                
                string sReadUnread = dr["UNREAD"].ToString();
                if (!string.IsNullOrEmpty(sReadUnread))
                {
                    // A column value of "0" or "false" (any case) is stored as UNREAD "true"; any
                    // other non-empty value, such as "1", is stored as "false".
                    if (sReadUnread == "0" || sReadUnread.ToLower() == "false")
                        Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "UNREAD", "true");
                    else
                        Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "UNREAD", "false");
                }
                else
                {
                    // An empty column, including a DBNull whose ToString is "", takes this branch
                    // and is stored as "true".
                    Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "UNREAD", "true");
                }

                string sPriority = dr["PRIORITY"].ToString();
                if (!string.IsNullOrEmpty(sPriority))
                {
                    try
                    {                        
                        // Non-numeric text such as "high", or a number too large for an int,
                        // throws here and the inner catch drops it. A value outside 0 to 9, such
                        // as 10 or -1, is also left out, so PRIORITY is then not set for this
                        // item.
                        int nPri = Convert.ToInt32(sPriority);
                        if (nPri >= 0 && nPri < 10)
                            Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "PRIORITY", nPri.ToString());
                    }
                    catch { }
                }
                
                // REPLY is placed in front of SUBJECT with a single space: REPLY "RE:" and SUBJECT
                // "Hello" give "RE: Hello", while an empty REPLY gives just "Hello".
                sSubject = dr["REPLY"].ToString();
                if (string.IsNullOrEmpty(sSubject))
                    sSubject = dr["SUBJECT"].ToString();
                else
                    sSubject = sSubject + " " + dr["SUBJECT"].ToString();
                
                Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "SUBJECT", sSubject);

                string sAutoNo = dr["AUTONO"].ToString();
                sAttStat = dr["ATTSTAT"].ToString();

                // The sent date wins when both are present. Sent "A" and received "B" both become
                // "A"; only received "B" makes both "B"; two empty values stay empty.
                if (!string.IsNullOrEmpty(sDateSent))
                    sDateRecvd = sDateSent;

                if (!string.IsNullOrEmpty(sDateRecvd))
                    sDateSent = sDateRecvd;

                Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "DATESENT", sDateSent);
                Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "DATERECEIVED", sDateRecvd);

                Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "FROM", dr["FROM"].ToString());
                Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "TO", dr["To"].ToString());

                Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "MAILSIZE", dr["MAILSIZE"].ToString());
                Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "ATTSTAT", dr["ATTSTAT"].ToString());
                                
                // The SENT flag depends only on the folder name and is set last, once the other
                // header values are in place.
                SetMailEditPropertyNoRedmp(sFldName);
            }
            catch (Exception ex)
            {                
                // Errors are only traced and not rethrown, so the caller goes on to write whatever
                // was stored before the failure.
                Util.WriteTrace("Error AssignMailContactCalPropertiesNoRedmp: " + ex.ToString());
            }
        }

        /// <summary>
        /// Marks an item as not sent only when its folder is Drafts. The comparison is on the whole
        /// trimmed name, so "\Drafts\" and "/drafts" match but "Inbox\Drafts" does not.
        /// </summary>
        private static void SetMailEditPropertyNoRedmp(string sFldName)
        {
            try
            {
                // A null folder name throws here; the empty catch then leaves SENT unset for this
                // item.
                sFldName = sFldName.Trim('\\', '/');
                if (!string.IsNullOrEmpty(sFldName) && sFldName.ToLower() == ("drafts"))
                    Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "SENT", "false");
                else
                    Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "SENT", "true");
            }
            catch { }
        }

        /// <summary>
        /// Splits the ATTACH value on ";" and, for each entry that exists as a file, passes the
        /// text after its last backslash to AddFileAttachment. All exceptions are swallowed, so a
        /// failure just stops adding further entries.
        /// </summary>
        public static void AddAttachmentsToChilkatFromHash(Hashtable HashWriteDetails, ref Chilkat.Email email)
        {
            try
            {
                if (HashWriteDetails != null && HashWriteDetails["ATTACH"] != null)
                {
                    string sAttach = HashWriteDetails["ATTACH"].ToString();
                    if (!string.IsNullOrEmpty(sAttach))
                    {
                        List<string> arrAttach = Util.LowMemSplit(sAttach, ";", true);
                        foreach (string sAttachPath in arrAttach)
                        {
                            if (!string.IsNullOrEmpty(sAttach) && File.Exists(sAttachPath))
                            {
                                string sAttName = string.Empty;
                                // The test lastIndex > 0 means that a path with no backslash, or
                                // one whose only backslash is its first character, leaves sAttName
                                // empty.
                                int lastIndex = sAttachPath.LastIndexOf(@"\");
                                if (lastIndex > 0)
                                    sAttName = sAttachPath.Substring(lastIndex + 1);
    
                                if(email != null)
                                    email.AddFileAttachment(sAttName);
                            }
                        }
                        arrAttach.Clear();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds an EML file and an MHT file for one message, either from an HTML file on disk or
        /// from MIME text in sHTMLData when bMHTData is set, and fills in the headers from
        /// HashWriteDetails. It follows the same steps as ChilkatOutlookEmbeddedData. bAttAdded
        /// reports whether any full-path attachment was added in the nSaveAsEmlMhtMsgHtmlTxtRtf
        /// step.
        /// </summary>
        public static void ChilkatOutlookEmbeddedDataMHT(string sInHtmlFilePath, string sInSaveEMLFilePath, string sHTMLData, Hashtable HashWriteDetails, ref bool bAttAdded, bool bPlainContent, bool bMHTData, bool bFromClient)
        {
            // With bMHTData the input is sHTMLData itself, so the file check applies only to the
            // HTML-file path.
            if(!bMHTData && !File.Exists(sInHtmlFilePath))
                return;

            // Both Chilkat objects are created before the try so that the catch block can dispose
            // them.
            Chilkat.Mht mht = new Chilkat.Mht();
            Chilkat.Email email = new Chilkat.Email();

            try
            {
                bAttAdded = false;
                bool success;

                // UnlockChilkat is static, so the unlock runs once per process. On failure
                // LastErrorText is traced and the method returns with no files written, leaving
                // EMLFILENAME and MHTFILENAME as the previous call left them.
                if (!UnlockChilkat)
                {
                    success = mht.UnlockComponent("<CHILKAT-UNLOCK-CODE>");
                    if (success != true)
                    {
                        Util.WriteTrace("Error in com dll" + mht.LastErrorText);
                        return ;
                    }                
                    UnlockChilkat = true;
                }
               
                string mime = string.Empty, sCharset = string.Empty;
                email.OverwriteExisting = true;
                // Excluding images that match "*" stops the Mht object from pulling any images
                // into the EML it builds.
                mht.ExcludeImagesMatching("*");
                mht.IgnoreMustRevalidate = true;

                // HTMLCharSet is static and is detected from sHTMLData only when empty.
                // WriteMailDataToPSTNoRedmp sets it on every write, so this call usually reuses
                // the charset of the last item written.
                if (string.IsNullOrEmpty(HTMLCharSet))
                {
                    bool isCharsetFound = true;
                    HTMLCharSet = Util.RetrieveCharsetFromHtml(sHTMLData, ref isCharsetFound, 3);
                }

                sCharset = HTMLCharSet;
                email.Charset = sCharset;

                // In the file path, Mht converts the HTML file and saves the EML, which is then
                // loaded back. In the other path, the MIME text is encoded with the detected
                // charset and parsed directly.
                if (!bMHTData)
                {
                    mht.GetAndSaveEML(sInHtmlFilePath, sInSaveEMLFilePath);
                    email.LoadEml(sInSaveEMLFilePath);                    
                }
                else
                {
                    // An unknown or empty charset name makes GetEncoding throw; the catch then
                    // disposes both objects and nothing is recorded.
                    byte[] arrHTML = System.Text.Encoding.GetEncoding(sCharset).GetBytes(sHTMLData);
                    email.SetFromMimeBytes2(arrHTML, sCharset);
                    // MIME that already declares a base64 or quoted-printable transfer encoding is
                    // saved as it is. Otherwise the charset is pinned and a quoted-printable
                    // Content-Transfer-Encoding header is added before the first save.
                    if ((email.HasHeaderMatching("Content-Transfer-Encoding", "base64", true)) || (email.HasHeaderMatching("Content-Transfer-Encoding", "quoted-printable", true)))
                        email.SaveEml(sInSaveEMLFilePath);
                    else
                    {
                        email.Charset = sCharset;
                        email.PreferredCharset = sCharset;
                        email.AddHeaderField2("Content-Transfer-Encoding", "quoted-printable");
                        email.SaveEml(sInSaveEMLFilePath);
                    }
                }

                // The header overrides are read under the exact keys "Subject", "From", "To",
                // "DateSent" and "ATTACH". A missing or null entry leaves the value loaded from
                // the MIME unchanged.
                if (HashWriteDetails != null && HashWriteDetails["Subject"] != null)
                    email.Subject = HashWriteDetails["Subject"].ToString();
                
                if (HashWriteDetails != null && HashWriteDetails["From"] != null)
                {
                    string sFrom = HashWriteDetails["From"].ToString();
                    if (!string.IsNullOrEmpty(sFrom))
                    {
                        // A sender without "@" gets "<@>" appended, so "Sales" becomes "Sales<@>";
                        // a value containing "@" is used as it is.
                        if (sFrom.IndexOf("@") == -1)
                            email.From = HashWriteDetails["From"].ToString() + "<@>";
                        else
                            email.From = HashWriteDetails["From"].ToString();
                    }
                }

                if (HashWriteDetails != null && HashWriteDetails["To"] != null)
                {
                    string sTo = HashWriteDetails["To"].ToString();
                    if (!string.IsNullOrEmpty(sTo))
                    {
                        sTo = sTo.Replace(";", ",");
                        string[] arrTo = sTo.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        StringBuilder sbTo = new StringBuilder();
                        foreach (string sEach in arrTo)
                        {
                            string sRecipient = sEach;
                            if (!string.IsNullOrEmpty(sRecipient) && sRecipient.IndexOf("@") == -1)
                                sRecipient = sRecipient + "<@>";

                            sbTo.Append(sRecipient);
                            sbTo.Append(",");
                        }
                        sTo = sbTo.ToString();
                        // Only the trailing comma added by the loop is removed.
                        sTo = sTo.TrimEnd(new char[] { ',' });
                        email.AddMultipleTo(sTo);
                    }
                }

                if (HashWriteDetails != null && HashWriteDetails["DateSent"] != null)
                {
                    if (!string.IsNullOrEmpty(HashWriteDetails["DateSent"].ToString()))
                    {
                        try
                        {
                            // Convert.ToDateTime parses with the current culture. Text it cannot
                            // parse is swallowed, and the email keeps the date it already had.
                            DateTime dateSent = Convert.ToDateTime(HashWriteDetails["DateSent"].ToString());
                            Chilkat.CkDateTime sendDate = new Chilkat.CkDateTime();
                            sendDate.SetFromDateTime(true, dateSent);
                            email.SetDt(sendDate);
                        }
                        catch { }
                    }
                }
                // When the nSaveAsEmlMhtMsgHtmlTxtRtf setting is on, every existing ATTACH file is
                // added by its full path. This is the only step that sets bAttAdded to true.
                if (Util.ReturnBoolean(nSaveAsEmlMhtMsgHtmlTxtRtf))
                {
                    if (HashWriteDetails != null && HashWriteDetails["ATTACH"] != null)
                    {
                        string sAttach = HashWriteDetails["ATTACH"].ToString();
                        if (!string.IsNullOrEmpty(sAttach))
                        {
                            List<string> arrAttach1 = Util.LowMemSplit(sAttach, ";", true);
                            foreach (string sAttachPath in arrAttach1)
                            {
                                if (!string.IsNullOrEmpty(sAttach) && File.Exists(sAttachPath))
                                {
                                    bAttAdded = true;
                                    email.AddFileAttachment(sAttachPath);
                                }
                            }
                            arrAttach1.Clear();
                        }
                    }
                }
                
                // For client calls the body is passed through WebBrowserIECharIssue, and neither
                // the hash attachments nor the final EML save are applied. The EML on disk is then
                // the one saved earlier, without the header values set later, while the MHT does
                // get them.
                if (bFromClient)
                {
                    email.Body = Util.WebBrowserIECharIssue(email.Body);
                }
                if (!bFromClient)
                    AddAttachmentsToChilkatFromHash(HashWriteDetails, ref email);

                // The MHT path replaces every ".eml" in the EML path, so "C:\out\a.eml" gives
                // "C:\out\a.mht"; a path without ".eml" maps to itself.
                email.CreateTempMht(sInSaveEMLFilePath.Replace(".eml", ".mht"));
                if (!bFromClient)
                    email.SaveEml(sInSaveEMLFilePath);

                // Attachments and related parts are dropped only after both files are written,
                // just before the objects are disposed.
                email.DropAttachments();
                email.DropRelatedItems();

                // These static names are set only on the success path, so after an exception they
                // still hold the previous message's files.
                EMLFILENAME = sInSaveEMLFilePath;
                MHTFILENAME = sInSaveEMLFilePath.Replace(".eml", ".mht");

                System.GC.Collect();
                if(email != null)
                {
                    email.Dispose();
                    email = null;
                }

                if (mht != null)
                {
                    mht.Dispose();
                    mht = null;
                }                
            }
            catch
            {
                // Every exception is swallowed here; a caller can tell that something failed only
                // from bAttAdded and the static file names staying unchanged.
                System.GC.Collect();
                if (email != null)
                {
                    email.Dispose();
                    email = null;
                }

                if (mht != null)
                {
                    mht.Dispose();
                    mht = null;
                }
            }            
        }

        /// <summary>
        /// Creates the EML and MHT files for one message in the same steps as
        /// ChilkatOutlookEmbeddedDataMHT: load from the HTML file or the MIME text, apply the
        /// header values, add the attachments, save both files, then dispose the objects.
        /// </summary>
        public static void ChilkatOutlookEmbeddedData(string sInHtmlFilePath, string sInSaveEMLFilePath, string sHTMLData, Hashtable HashWriteDetails, ref bool bAttAdded, bool bPlainContent, bool bMHTData, bool bFromClient)
        {
            if (!bMHTData && !File.Exists(sInHtmlFilePath))
                return;

            Chilkat.Mht mht = new Chilkat.Mht();
            Chilkat.Email email = new Chilkat.Email();

            try
            {
                bAttAdded = false;
                bool success;

                if (!UnlockChilkat)
                {
                    // The static UnlockChilkat flag is shared with the MHT variant, so an unlock
                    // done by either method covers both.
                    success = mht.UnlockComponent("<CHILKAT-UNLOCK-CODE>");
                    if (success != true)
                    {
                        Util.WriteTrace("Error in com dll" + mht.LastErrorText);
                        return;
                    }
                    UnlockChilkat = true;
                }

                string mime = string.Empty, sCharset = string.Empty;
                email.OverwriteExisting = true;
                mht.ExcludeImagesMatching("*");
                mht.IgnoreMustRevalidate = true;

                if (string.IsNullOrEmpty(HTMLCharSet))
                {
                    bool isCharsetFound = true;
                    // The third argument and the isCharsetFound result are passed the same way as
                    // in WriteMailDataToPSTNoRedmp; the found flag is not checked here.
                    HTMLCharSet = Util.RetrieveCharsetFromHtml(sHTMLData, ref isCharsetFound, 3);
                }

                sCharset = HTMLCharSet;
                email.Charset = sCharset;

                if (!bMHTData)
                {
                    mht.GetAndSaveEML(sInHtmlFilePath, sInSaveEMLFilePath);
                    email.LoadEml(sInSaveEMLFilePath);
                }
                else
                {
                    byte[] arrHTML = System.Text.Encoding.GetEncoding(sCharset).GetBytes(sHTMLData);
                    email.SetFromMimeBytes2(arrHTML, sCharset);
                    // The MIME headers are checked only after SetFromMimeBytes2 has parsed the
                    // bytes, so a transfer encoding the input already declares is kept.
                    if ((email.HasHeaderMatching("Content-Transfer-Encoding", "base64", true)) || (email.HasHeaderMatching("Content-Transfer-Encoding", "quoted-printable", true)))
                        email.SaveEml(sInSaveEMLFilePath);
                    else
                    {
                        email.Charset = sCharset;
                        email.PreferredCharset = sCharset;
                        email.AddHeaderField2("Content-Transfer-Encoding", "quoted-printable");
                        email.SaveEml(sInSaveEMLFilePath);
                    }
                }

                if (HashWriteDetails != null && HashWriteDetails["Subject"] != null)
                    email.Subject = HashWriteDetails["Subject"].ToString();

                if (HashWriteDetails != null && HashWriteDetails["From"] != null)
                {
                    string sFrom = HashWriteDetails["From"].ToString();
                    if (!string.IsNullOrEmpty(sFrom))
                    {
                        if (sFrom.IndexOf("@") == -1)
                            email.From = HashWriteDetails["From"].ToString() + "<@>";
                        else
                            email.From = HashWriteDetails["From"].ToString();
                    }
                }

                if (HashWriteDetails != null && HashWriteDetails["To"] != null)
                {
                    string sTo = HashWriteDetails["To"].ToString();
                    if (!string.IsNullOrEmpty(sTo))
                    {
                        sTo = sTo.Replace(";", ",");
                        string[] arrTo = sTo.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        StringBuilder sbTo = new StringBuilder();
                        foreach (string sEach in arrTo)
                        {
                            string sRecipient = sEach;
                            if (!string.IsNullOrEmpty(sRecipient) && sRecipient.IndexOf("@") == -1)
                                sRecipient = sRecipient + "<@>";

                            sbTo.Append(sRecipient);
                            sbTo.Append(",");
                        }
                        sTo = sbTo.ToString();
                        sTo = sTo.TrimEnd(new char[] { ',' });
                        email.AddMultipleTo(sTo);
                    }
                }

                if (HashWriteDetails != null && HashWriteDetails["DateSent"] != null)
                {
                    if (!string.IsNullOrEmpty(HashWriteDetails["DateSent"].ToString()))
                    {
                        try
                        {
                            // An empty DateSent is skipped by the check above, so parsing runs
                            // only on non-empty text.
                            DateTime dateSent = Convert.ToDateTime(HashWriteDetails["DateSent"].ToString());
                            Chilkat.CkDateTime sendDate = new Chilkat.CkDateTime();
                            sendDate.SetFromDateTime(true, dateSent);
                            email.SetDt(sendDate);
                        }
                        catch { }
                    }
                }
                //-------------------------------------------------------
                //ADDING ALTERNATE ATTACHMENTS TO EML / MHT
                //-------------------------------------------------------
                if (Util.ReturnBoolean(nSaveAsEmlMhtMsgHtmlTxtRtf))
                {
                    // ATTACH is split with LowMemSplit on ";", the same way
                    // AddAttachmentsToChilkatFromHash splits it, so both steps see the same
                    // entries.
                    if (HashWriteDetails != null && HashWriteDetails["ATTACH"] != null)
                    {
                        string sAttach = HashWriteDetails["ATTACH"].ToString();
                        if (!string.IsNullOrEmpty(sAttach))
                        {
                            List<string> arrAttach1 = Util.LowMemSplit(sAttach, ";", true);
                            foreach (string sAttachPath in arrAttach1)
                            {
                                if (!string.IsNullOrEmpty(sAttach) && File.Exists(sAttachPath))
                                {
                                    bAttAdded = true;
                                    email.AddFileAttachment(sAttachPath);
                                }
                            }
                            arrAttach1.Clear();
                        }
                    }
                }

                if (bFromClient)
                {
                    email.Body = Util.WebBrowserIECharIssue(email.Body);
                }
                // For non-client calls, AddAttachmentsToChilkatFromHash runs after the full-path
                // step, before the MHT and the final EML are written.
                if (!bFromClient)
                    AddAttachmentsToChilkatFromHash(HashWriteDetails, ref email);

                email.CreateTempMht(sInSaveEMLFilePath.Replace(".eml", ".mht"));
                if (!bFromClient)
                    email.SaveEml(sInSaveEMLFilePath);
                
                email.DropAttachments();
                email.DropRelatedItems();

                // These paths are what later steps read to find this message's output.
                EMLFILENAME = sInSaveEMLFilePath;
                MHTFILENAME = sInSaveEMLFilePath.Replace(".eml", ".mht");

                System.GC.Collect();
                if (email != null)
                {
                    email.Dispose();
                    email = null;
                }

                if (mht != null)
                {
                    mht.Dispose();
                    mht = null;
                }
            }
            catch
            {
                // The failure path disposes the same way as the success path and adds no trace
                // entry.
                System.GC.Collect();
                if (email != null)
                {
                    email.Dispose();
                    email = null;
                }

                if (mht != null)
                {
                    mht.Dispose();
                    mht = null;
                }
            }            
        }

        /// <summary>
        /// Rebuilds the email when the static sCharSet differs from the email's charset. The old
        /// charset name after sSearchIndxStr in the HTML is rewritten to sReplaceCharset,
        /// case-insensitively, and the email is reloaded through ChilkatEMLHeader with direct
        /// assignment. For example, with "charset=", current "UTF-8" and replacement
        /// "windows-1252", "charset=utf-8" becomes "charset=windows-1252".
        /// </summary>
        private static void ReassignCharsetForChilkat(string sInHtmlFilePath, string sReplaceCharset, string sSearchIndxStr, ref string sHTMLData, bool bPlainContent, bool bMHTData, Chilkat.Mht mht, ref Chilkat.Email email, ref string mime, ref bool success)
        {
            try
            {
                if (sCharSet != email.Charset)
                {
                    string sCurrentCharSet = email.Charset;
                    
                    if (email != null)
                    {
                        email.Dispose();
                        email = null;
                        // The ref mime is cleared together with the email, so the reload builds it
                        // again and does not reuse the old text.
                        mime = string.Empty;
                    }
                    
                    email = new Chilkat.Email();

                    // sSearchIndxStr and the current charset are joined into a regular expression
                    // pattern, so any regex special characters in them act as pattern syntax.
                    sHTMLData = System.Text.RegularExpressions.Regex.Replace(sHTMLData, sSearchIndxStr + sCurrentCharSet, sSearchIndxStr + sReplaceCharset, RegexOptions.IgnoreCase);
                    email.Charset = sReplaceCharset;

                    // success reports whether the reload parsed. The charset is assigned again
                    // after loading, so the email ends with sReplaceCharset.
                    success = ChilkatEMLHeader(sInHtmlFilePath, sHTMLData, bPlainContent, mht, ref email, ref mime, true, bMHTData);
                    email.Charset = sReplaceCharset;
                }
            }
            catch { }
        }

        /// <summary>
        /// Loads MIME into the ref email and returns whether SetFromMimeText succeeded. With
        /// bMHTData, sHTMLData is parsed as MIME. With bDriectAssignment, mime is first built by
        /// Mht from the HTML text (bPlainContent) or the HTML file, and that new text is left in
        /// the ref mime. Otherwise the caller's existing mime is parsed. An exception returns the
        /// result reached so far.
        /// </summary>
        private static bool ChilkatEMLHeader(string sInHtmlFilePath, string sHTMLData, bool bPlainContent, Chilkat.Mht mht, ref Chilkat.Email email, ref string mime, bool bDriectAssignment, bool bMHTData)
        {
            bool success = false;
            try
            {                                
                email.OverwriteExisting = true;
                // The settings are applied on every call because the Mht object comes from the
                // caller and may be reused.
                mht.ExcludeImagesMatching("*");
                mht.IgnoreMustRevalidate = true;
                if (bMHTData)
                    success = email.SetFromMimeText(sHTMLData);
                else
                {
                    if (bDriectAssignment)
                    {
                        if (bPlainContent)
                            mime = mht.HtmlToEML(sHTMLData);
                        else
                            mime = mht.GetEML(sInHtmlFilePath);

                        success = email.SetFromMimeText(mime);
                    }
                    else
                        success = email.SetFromMimeText(mime);
                }
                
                return success;
            }
            catch { return success; }
        }

        /// <summary>
        /// Writes one item to disk. The body goes to a file named by the global GUID under
        /// sAppData, and the property table goes to a file under the DAT folder, with an extension
        /// chosen by REDMOBJTYPE. The charset values, file paths and type-specific fields from
        /// HashConCalTask are merged into REDEMPTION_OBJPARAM first. Both tables are cleared after
        /// a completed write, so the next item starts empty.
        /// </summary>
        public static void WriteMailDataToPSTNoRedmp(string sMaildata, string sSubject, string sMailType, ref Hashtable HashWriteDetails, ref Hashtable HashConCalTask)
        {
            string sPSTLoc = string.Empty, sLoc = string.Empty, sFoldLoc = string.Empty;
            string sBody = sMaildata;
            // Dots at either end of the GUID are trimmed, so ".abc." becomes "abc". sFileName is
            // static and names both output files.
            sFileName = GlobalGuid.Trim(new char[] { '.' });

            // sdatFilePath is sAppData with that fixed folder segment taken out; the DAT folder
            // and REDEMPFILE are built from it.
            string sdatFilePath = Util.FormatFolderPath(sAppData.Replace("2defbd4a818b221", ""));
            sLoc = Util.FormatFolderPath(sAppData) + sFileName;            
            try
            {
                // A "unicode" charset is replaced. sCharSet "Unicode" with sCharSet2 "big5"
                // becomes "big5", while an empty or "unicode" sCharSet2 falls back to the system
                // default encoding's header name. A null sCharSet or sCharSet2 throws, and the
                // catch traces it.
                if (sCharSet.ToLower() == "unicode")
                {
                    if (sCharSet2.ToLower() != "unicode")
                    {
                        if (!string.IsNullOrEmpty(sCharSet2))
                            sCharSet = sCharSet2;
                        else
                            sCharSet = Encoding.Default.HeaderName;
                    }
                    else
                        sCharSet = Encoding.Default.HeaderName;
                }

                bool isCharsetFound = true;
                if (!string.IsNullOrEmpty(sBody))
                {
                    // When VerifyUnicode reports true, the body is rebuilt from the original
                    // sMaildata by ConvertToHTMLEncode before TextFormat runs.
                    if (Util.VerifyUnicode(sBody))
                    {
                        sBody = string.Empty;
                        Util.ConvertToHTMLEncode(sMaildata, ref sBody);
                    }
                    Util.TextFormat(ref sBody);
                }
                else
                    sBody = "";

                // Calendar data whose body contains "BEGIN:" is written with an empty body. This
                // works only because the caller passes the lower-case "calendardata".
                if (sMailType == "calendardata" && sBody.Contains("BEGIN:"))
                    sBody = "";

                // Reading with false returns the stored REDMOBJTYPE. CALENDAR maps to .bia,
                // CONTACT and DISTLIST to .bic, and every other type, including TASK and JOURNAL,
                // to .bim.
                string sRedmObject = Util.AddItemsReadItemsfromHashTable(false, ref REDEMPTION_OBJPARAM, true, "REDMOBJTYPE", "");
                string sAppend = ".bim";
                if (sRedmObject == "CALENDAR")
                    sAppend = ".bia";
                else if (sRedmObject == "CONTACT" || sRedmObject == "DISTLIST")
                    sAppend = ".bic";
                else if (sRedmObject == "MAIL")
                    sAppend = ".bim";

                // The charset is taken from the unformatted sMaildata and stored in the static
                // HTMLCharSet, which the Chilkat methods reuse.
                string sCharSetHTML = Util.RetrieveCharsetFromHtml(sMaildata, ref isCharsetFound, 3);
                HTMLCharSet = sCharSetHTML;
                // A meta charset tag is put in front only for mail with no detected charset and a
                // body over 20 characters. The body must have no "received:", "<?xml" or "<xml" in
                // its first 20 lower-cased characters, and no "mime-version:", "\rtf1\" or "\rtf\"
                // anywhere. So "<html><body>Hi there</body></html>" gets the tag, and a raw MIME
                // or RTF body does not.
                if (!isCharsetFound && sRedmObject == "MAIL" && !string.IsNullOrEmpty(sBody) 
                    && sBody.Length > 20 && !sBody.ToLower().Substring(0, 20).Contains("Received:".ToLower()) && !sBody.ToLower().Contains("mime-version:".ToLower()) && !sBody.ToLower().Substring(0, 20).Contains("<?xml".ToLower()) && !sBody.ToLower().Substring(0, 20).Contains("<xml".ToLower())
                    && !sBody.ToLower().Contains(@"\rtf1\") && !sBody.ToLower().Contains(@"\rtf\"))
                    sBody = "<meta charset=" + HTMLCharSet + ">" + sBody;

                Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "CHARSET1", sCharSet);
                Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "CHARSET2", sCharSet2);
                Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "HTMLCHARSET", sCharSetHTML);
                Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "CODEPAGE1", CodePageValue);
                Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "CODEPAGE2", CodePageValue2);

                // The DAT folder is created when it is missing, before the property file is
                // written into it.
                if (!Directory.Exists(sdatFilePath + "DAT"))
                    Directory.CreateDirectory(sdatFilePath + "DAT");

                Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "REDEMPFILE", Util.FormatFolderPath(sdatFilePath + "2defbd4a818b221") + sFileName);
                
                Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, "REDEMPGUID", sFileName);

                // Each name from MailContactCalParameters is passed with an empty value, so the
                // loop below can fill it.
                string[] arrMailContactCalParam = Util.MailContactCalParameters();
                foreach (string sCalContTaskParam in arrMailContactCalParam)
                {
                    if (!string.IsNullOrEmpty(sCalContTaskParam))                    
                        Util.AddItemsReadItemsfromHashTable(true, ref REDEMPTION_OBJPARAM, true, sCalContTaskParam, "");
                }

                // A HashConCalTask value is copied only when REDEMPTION_OBJPARAM already has that
                // key with an empty value. Keys it lacks are ignored, and non-empty values set
                // earlier are kept.
                foreach (string key in HashConCalTask.Keys)
                {
                    if (REDEMPTION_OBJPARAM.ContainsKey(key) && string.IsNullOrEmpty(REDEMPTION_OBJPARAM[key].ToString()))
                    {
                        REDEMPTION_OBJPARAM[key] = HashConCalTask[key];
                    }
                }

                // Outside the "PST" mode, characters failing IsLegalXmlChar are removed from every
                // non-empty property value and from the body. The keys are copied to a list first
                // because assigning to a Hashtable while enumerating its Keys would invalidate the
                // enumerator.
                if (OFFICE365_LIVEEXCHANGE != "PST")
                {
                    //TO REMOVE INVALID XML CHARACTER
                    StringBuilder sbRedemp = new StringBuilder();
                    List<string> hashKeys = REDEMPTION_OBJPARAM.Keys.Cast<string>().ToList();
                    foreach (string hashKey in hashKeys)
                    {
                        if (!string.IsNullOrEmpty(REDEMPTION_OBJPARAM[hashKey].ToString()))
                        {
                            string sHashValue = REDEMPTION_OBJPARAM[hashKey].ToString();
                            foreach (char c in sHashValue)
                            {
                                if (Util.IsLegalXmlChar(c))
                                    sbRedemp.Append(c);
                            }
                            sHashValue = sbRedemp.ToString();
                            // The builder is emptied after each value so that one value's
                            // characters do not carry into the next.
                            sbRedemp.Length = 0;
                            sbRedemp.Capacity = 0;                            
                            REDEMPTION_OBJPARAM[hashKey] = sHashValue;
                        }
                    }
                    
                    StringBuilder sbValue = new StringBuilder();
                    foreach (char c in sBody)
                    {
                        if (Util.IsLegalXmlChar(c))
                            sbValue.Append(c);
                    }
                    sBody = sbValue.ToString();
                }

                // The body file is written before the property file. The counters go up only after
                // both writes have returned without throwing.
                Util.binary_writer(sLoc, sBody);
                Util.WriteHashtableToFile(ref REDEMPTION_OBJPARAM, Util.FormatFolderPath(sdatFilePath + "DAT") + sFileName + sAppend);
                
                TOTAL_MAILS_EXPORTED++;
                TOTAL_MAILS_EXPORTED_FOLDERWISE++;

                // On an exception these clears are skipped and the error is only traced, so stale
                // values stay in the static table until something else clears it.
                if (HashConCalTask != null)
                    HashConCalTask.Clear();
                
                if (REDEMPTION_OBJPARAM != null)
                    REDEMPTION_OBJPARAM.Clear();
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error WriteMailDataToPSTNoRedmp: " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns DateRecvd parsed with the current culture, or dtRecvd when the key is missing,
        /// empty or cannot be parsed; for example, "not a date" returns dtRecvd unchanged.
        /// </summary>
        private static DateTime GetDateReceived(Hashtable HashWriteDetails, DateTime dtRecvd)
        {
            if (HashWriteDetails != null && HashWriteDetails["DateRecvd"] != null)
            {
                if (!string.IsNullOrEmpty(HashWriteDetails["DateRecvd"].ToString()))
                {
                    try
                    {
                        dtRecvd = Convert.ToDateTime(HashWriteDetails["DateRecvd"].ToString());
                    }
                    catch { }
                }
            }                
            return dtRecvd;
        }

        /// <summary>
        /// Reads one item's body, and the extra data for its type, with the reader for the vNo
        /// version ("2003", "2010" or "2013"), then writes it through WriteMailDataToPSTNoRedmp.
        /// Any other vNo leaves the body empty. Returns "includeexlude" when the attachment filter
        /// rejects the item and "" in every other case, including errors.
        /// </summary>
        public static string GetWriteDataNoRedmp(string vNo, string sSeekKey, string sBodyTableName, string sAttachmentTable, string sAttStat, ref ClsDatabase objClsdb, ref Hashtable HashWriteDetails,
                                                string sMBNum, string sType, string sSubject, string sSentTime, string sReceiveTime, string sFldName)
        {
            byte[] valueBytes = new byte[8];
            
            try
            {
                //=========================
                //BYTES STORED WITHIN MSG
                //=========================
                // A "bytes#N" key becomes the 8 bytes of N as a long, e.g. "bytes#258" gives 02 01
                // 00 00 00 00 00 00 on little-endian. A non-numeric N gives all zeros. Any other
                // key is used as its UTF-16 bytes.
                if (sSeekKey.Contains("bytes#"))
                {
                    // Splitting "bytes#258" gives "" and "258", so the number is always in the
                    // second part. Text after a further "bytes#" is not used.
                    string[] arrbytes = System.Text.RegularExpressions.Regex.Split(sSeekKey, "bytes#", RegexOptions.Singleline);
                    Int64 lVal = 0;
                    try
                    {
                        lVal = Convert.ToInt64(arrbytes[1]);
                    }
                    catch { }
                    valueBytes = BitConverter.GetBytes(lVal);
                }
                else
                {
                    valueBytes = System.Text.Encoding.Unicode.GetBytes(sSeekKey);
                }

                // The static attachment lists are reset before the readers run for this item.
                AttachFilelist = ""; sEmbeddedAttachments = "";
                string sRedemp = string.Empty;
                Hashtable htEmailBody = new Hashtable();
                // CALENDAR, TASK, JOURNAL and MAIL are matched case-sensitively; CONTACT and
                // DISTLIST match in any case. An unmatched value, such as "calendar", is passed on
                // unchanged and hits the default branches.
                string sType1 = Util.AddItemsReadItemsfromHashTable(false, ref REDEMPTION_OBJPARAM, true, "REDMOBJTYPE", "");
                if (sType1 == "CALENDAR")
                    sType1 = "calendardata";
                else if (sType1.ToUpper() == "CONTACT")
                    sType1 = "contactdata";
                else if (sType1.ToUpper() == "DISTLIST")
                    sType1 = "contactdata";
                else if (sType1 == "TASK")
                    sType1 = "taskdata";
                else if (sType1 == "JOURNAL")
                    sType1 = "journaldata";
                else if (sType1 == "MAIL")
                    sType1 = "maildata";

                bool bIncludeExcludeMailsAttachmentSelection = false;
                // For 2003 the mail body comes back in sRedemp and raw data in sValue. An all-hex
                // sValue is treated as attachment data and written to a temporary location, using
                // the table that DecideAttachmentTable picks.
                if (vNo == "2003")
                {
                    string sValue = "";
                    sRedemp = GetBodyContent20032007(ref objClsdb, valueBytes, ref sValue, "MailBody", ref htEmailBody, "Msg", false, sSentTime, sReceiveTime, sSubject);
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        bool bOnlyExcludingTempTables1 = false;
                        if (Util.OnlyHexInString(sValue))
                        {
                            string sAttachTable1 = Util.DecideAttachmentTable("1-23", false, ref bOnlyExcludingTempTables1);
                            WriteAttachmentDataInTmpLocFor20032007(ref objClsdb, sValue, sAttachTable1, false);
                        }
                    }
                    // The type-specific read only fills htEmailBody; its return value is
                    // discarded, and sValue is reused.
                    switch (sType1)
                    {
                        case "contactdata": GetBodyContent20032007(ref objClsdb, valueBytes, ref sValue, "contacts", ref htEmailBody, "Msg", false, sSentTime, sReceiveTime, sSubject); break;
                        case "calendardata": GetBodyContent20032007(ref objClsdb, valueBytes, ref sValue, "calendar", ref htEmailBody, "Msg", false, sSentTime, sReceiveTime, sSubject); break;
                        case "taskdata": GetBodyContent20032007(ref objClsdb, valueBytes, ref sValue, "tasks", ref htEmailBody, "Msg", false, sSentTime, sReceiveTime, sSubject); break;
                        case "journaldata": GetBodyContent20032007(ref objClsdb, valueBytes, ref sValue, "journal", ref htEmailBody, "Msg", false, sSentTime, sReceiveTime, sSubject); break;
                        default: break;
                    }
                }
                if (vNo == "2010")
                {   //2010 have all the attachments in attachment table only , so calling method first.
                    sRedemp = GetBodyAndAttachmentData2010(vNo, ref objClsdb, sBodyTableName, sSeekKey, false, ref htEmailBody, sSentTime, sReceiveTime);

                    // As in the 2003 branch, these calls only add type fields to htEmailBody and
                    // leave sRedemp as read above.
                    switch (sType1)
                    {
                        case "contactdata": GetBodyContent2010(ref objClsdb, sBodyTableName, sSeekKey, vNo, "body", "Contacts", ref htEmailBody, sSentTime, sReceiveTime, sSubject); break;
                        case "calendardata": GetBodyContent2010(ref objClsdb, sBodyTableName, sSeekKey, vNo, "body", "Calendar", ref htEmailBody, sSentTime, sReceiveTime, sSubject); break;
                        case "taskdata": GetBodyContent2010(ref objClsdb, sBodyTableName, sSeekKey, vNo, "body", "Tasks", ref htEmailBody, sSentTime, sReceiveTime, sSubject); break;
                        case "journaldata": GetBodyContent2010(ref objClsdb, sBodyTableName, sSeekKey, vNo, "body", "Journal", ref htEmailBody, sSentTime, sReceiveTime, sSubject); break;
                        default: break;
                    }
                }
                if (vNo == "2013")
                {
                    // For 2013, the contact text is read separately and split into fields, and
                    // calendar fields come from CalendarData2013. Tasks and journal items get no
                    // extra fields here.
                    sRedemp = GetBodyAndAttachmentData2013(vNo, ref objClsdb, sBodyTableName, sAttachmentTable, sSeekKey, sAttStat, false, "MailBody");
                    switch (sType1)
                    {
                        case "contactdata":
                            string sRedemp1 = GetBodyAndAttachmentData2013(vNo, ref objClsdb, sBodyTableName, "", sSeekKey, "", false, "Contacts");
                            if (!string.IsNullOrEmpty(sRedemp1))
                            {
                                SplitContactData(sRedemp1, ref htEmailBody, sSubject);
                            }
                            break;
                        case "calendardata":
                            CalendarData2013(sSeekKey, sBodyTableName, objClsdb, sSentTime, sReceiveTime, ref htEmailBody);
                            break;
                        default: break;
                    }
                }
                //--------------------------------------------------------
                //INCLUDE EXCLUDE ATTACHMENT
                //--------------------------------------------------------
                if (IncludeExcludeAttachCheck)
                {
                    // When ATTACH_INCLUDE is present, IncludeExcludeMailsAttachments decides
                    // through the ref flag; without it, IncludeExclude == 1 rejects the item. A
                    // rejected item returns before the write, so no files are made and
                    // REDEMPTION_OBJPARAM is not cleared here.
                    string strSelectedColl = "";
                    if (REDEMPTION_OBJPARAM != null && REDEMPTION_OBJPARAM.ContainsKey("ATTACH_INCLUDE"))
                    {
                        strSelectedColl = REDEMPTION_OBJPARAM["ATTACH_INCLUDE"].ToString();
                        IncludeExcludeMailsAttachments(strSelectedColl, ref bIncludeExcludeMailsAttachmentSelection);
                        if (bIncludeExcludeMailsAttachmentSelection)
                        {
                            return "includeexlude";
                        }
                    }
                    else if (IncludeExclude == 1)
                    {
                        return "includeexlude";
                    }
                }

                // sType1 is already the lower-case "...data" name, which the calendar check in the
                // writer compares with.
                WriteMailDataToPSTNoRedmp(sRedemp, sSubject, sType1, ref HashWriteDetails, ref htEmailBody);
                // The body text is released once the writer has returned.
                sRedemp = string.Empty;                
            }
            catch (Exception ex)
            {
                // Errors are traced and "" is returned, the same value as a normal write, so
                // callers cannot tell the two apart by the return value.
                Util.WriteTrace("Error in GetWriteData:: " + ex.ToString());
                return "";
            }
            return "";
        }
    }    
}
