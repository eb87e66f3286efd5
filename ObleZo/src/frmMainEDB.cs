/*
 * Shows one selected message row from a DataRow in the form's preview pane, filling the header
 * boxes, the attachment list, the body control and, when a contact, calendar or task panel is
 * chosen, that panel's boxes. DisplayMailBodyAttchmentsOnUIOST reads the item through OstToPst
 * using a native message handle built from the row's SEEKKEY. DisplayMailBodyAttchmentsOnUI reads
 * it through objClsdb in one of three table layouts chosen by nVno (2003, 2010 or 2013). Both
 * methods collect the item's fields into a Hashtable of named entries (FNAME, CALSTDATE, DUEDATE
 * and so on) before copying them into the panel's text boxes, and both update ClsData save-as
 * state. When ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf is set, the details are written into
 * ClsData.REDEMPTION_OBJPARAM before the body is loaded and its attachments are deleted from that
 * hash only after the load.
 */
namespace ObleZo
{
    using Microsoft.Exchange.WebServices.Data;
    using Microsoft.Win32;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.Text;
    using System.Web;
    using System.Windows.Forms;

    public partial class frmMainEDB : Form
    {
        /// <summary>
        /// Fills the preview for an item read through OstToPst; spanel picks the extra panel
        /// ("contactdata", "calendardata", "taskdata", or anything else for mail only), and
        /// HashConCalTask is the caller's table, cleared and refilled here so the caller sees the
        /// fields that were shown. Every exception, including a bad SEEKKEY, is swallowed by the
        /// outer catch, so a failure leaves the pane partly filled with no message.
        /// </summary>
        private void DisplayMailBodyAttchmentsOnUIOST(DataRow dRow, string spanel, ref Hashtable HashConCalTask)
        {
            try
            {
                string sBody = string.Empty;
                string sAttch = string.Empty;
                ClsData.CalDataSubject = string.Empty;
                ClsData.SaveAsEmlMhtMsgConCalType = string.Empty;
                // The row's character set is kept in ClsData.sCharSet for other code to read, and
                // a missing CHARSET becomes "utf-8".
                ClsData.sCharSet = dRow["CHARSET"].ToString();

                if (string.IsNullOrEmpty(ClsData.sCharSet))
                {
                    ClsData.sCharSet = "utf-8";
                }

                string sDTSentVal = dRow["DTSENT"].ToString();
                string sDTRecVal = dRow["DTRECVD"].ToString();

                if (string.IsNullOrEmpty(sDTSentVal) || sDTSentVal == "0")
                {
                    DateTime dt = DateTime.Now;
                    sDTSentVal = dt.ToString();
                }

                if (string.IsNullOrEmpty(sDTRecVal) || sDTRecVal == "0")
                {
                    sDTRecVal = System.DateTime.Now.ToString();
                }

                Util.AvoidEmailWithMoreThan5MBBodyContent(dRow);

                string sLocalMessageId = dRow["SEEKKEY"].ToString();
                string sBodyType = dRow["MBNUM"].ToString();

                // A row without a SEEKKEY has no message to read, so the method returns before any
                // box, list or ClsData save-as field beyond the ones reset above is touched.
                if (string.IsNullOrEmpty(sLocalMessageId))
                {
                    return;
                }

                // Convert.ToInt64 throws on a non-numeric or out-of-range key, and the outer catch
                // then ends the whole display silently.
                IntPtr ptrMessage = new IntPtr(Convert.ToInt64(sLocalMessageId));

                // The body is read with the MBNUM value as its body type, and the attachment names
                // come back as one string that is normalized further down.
                sBody = OstToPst.GetBodyForAnyMessage(ptrMessage, sBodyType, false);
                sAttch = OstToPst.GetAttachmentForAnyMessage(ptrMessage, false);

                // Clearing happens only after the message handle is built and read, so an early
                // return above leaves the caller's previous table contents in place.
                HashConCalTask.Clear();

                // The raw TYPE value is mapped by Util.GetPSTMailType, and the branches below
                // match on lowercase substrings in order: contact or distlist first, then the
                // calendar group, then task. A type containing "meeting" goes to
                // GetAppointmentOST, and one matching none of them leaves the table empty, so the
                // panel code below sets nothing from it.
                string sMailIpmType = dRow["TYPE"].ToString();
                sMailIpmType = Util.GetPSTMailType(sMailIpmType);

                if (sMailIpmType.ToLower().Contains("contact") || sMailIpmType.ToLower().Contains("distlist"))
                {
                    OstToPst.GetContactDetailsOST(ptrMessage, ref HashConCalTask);
                }
                else if (sMailIpmType.ToLower().Contains("calendar") || sMailIpmType.ToLower().Contains("namedview") || sMailIpmType.ToLower().Contains("configuration") || sMailIpmType.ToLower().Contains("appointment") || sMailIpmType.ToLower().Contains("meeting") || sMailIpmType.ToLower().Contains("schedule"))
                {
                    OstToPst.GetAppointmentOST(ptrMessage, ref HashConCalTask);
                }
                else if (sMailIpmType.ToLower().Contains("task"))
                {
                    OstToPst.GetTasksOST(ptrMessage, ref HashConCalTask);
                }

                // A null body is turned into an empty string so the Unicode check, the HTML
                // encoding and the body control all get a string.
                if (string.IsNullOrEmpty(sBody))
                {
                    sBody = "";
                }

                // When Util.VerifyUnicode accepts the body, it is replaced by its HTML-encoded
                // form from Util.ConvertToHTMLEncode before display.
                if (Util.VerifyUnicode(sBody))
                {
                    string sHtmlEncodeValue = string.Empty;
                    Util.ConvertToHTMLEncode(sBody, ref sHtmlEncodeValue);

                    sBody = sHtmlEncodeValue;
                    sHtmlEncodeValue = string.Empty;
                }

                // Attachment names arrive separated by '#'; the separators become commas and
                // backspace characters are removed so AddToAttachmentList gets a comma-separated
                // list.
                sAttch = sAttch.Replace('#', ',');
                sAttch = sAttch.Replace("\b", "");

                if (sAttch == "#")
                {
                    sAttch = sAttch.Replace("#", "");
                }
                else
                {
                    sAttch = sAttch.Replace('#', ',');
                }

                lstMailAttach.Visible = true;
                AddToAttachmentList(sAttch, ref lstMailAttach);

                // The date box shows the raw DTSENT value from the row.
                txtMailDate.Text = dRow["DTSENT"].ToString();
                txtMailFrom.Text = dRow["FROM"].ToString();

                // A non-empty REPLY value is put in front of the subject with one space, so REPLY
                // "RE:" and SUBJECT "Budget" give "RE: Budget"; this joined text is also used for
                // the panel fallbacks and the save-as subject.
                string sSubject = dRow["REPLY"].ToString();

                if (string.IsNullOrEmpty(sSubject))
                {
                    sSubject = dRow["SUBJECT"].ToString();
                }
                else
                {
                    sSubject = sSubject + " " + dRow["SUBJECT"].ToString();
                }

                txtMailSub.Text = sSubject.ToString();
                txtMailTo.Text = dRow["TO"].ToString();
                ClsData.SaveAsEmlMhtMsgConCal = "mail";

                // Each box in this panel is set only when its key is in the table; boxes whose
                // keys are missing are not cleared here and keep whatever text they already had.
                if (spanel == "contactdata" && HashConCalTask != null)
                {
                    if (HashConCalTask.ContainsKey("FNAME"))
                    {
                        txtContactName.Text = HashConCalTask["FNAME"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("LNAME"))
                    {
                        txtContactLName.Text = HashConCalTask["LNAME"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("HOMEPHONE"))
                    {
                        txtContactMPhone.Text = HashConCalTask["HOMEPHONE"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("MOBILEPHONE"))
                    {
                        txtContactHPhone.Text = HashConCalTask["MOBILEPHONE"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("BUSINESSPHONE"))
                    {
                        txtContactBPhone.Text = HashConCalTask["BUSINESSPHONE"].ToString();
                    }

                    // An ADDRESS entry is used only when it is non-empty; otherwise ADDRESSH fills
                    // the address box if present.
                    if (HashConCalTask.ContainsKey("ADDRESS") && !string.IsNullOrEmpty(HashConCalTask["ADDRESS"].ToString()))
                    {
                        txtContactAddress.Text = HashConCalTask["ADDRESS"].ToString();
                    }
                    else if (HashConCalTask.ContainsKey("ADDRESSH"))
                    {
                        txtContactAddress.Text = HashConCalTask["ADDRESSH"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("COMPANY"))
                    {
                        txtCompany.Text = HashConCalTask["COMPANY"].ToString();
                    }

                    // The contact name falls back in order: FNAME, then NAME, then the subject,
                    // each used only while the name box is still empty.
                    if (string.IsNullOrEmpty(txtContactName.Text) && HashConCalTask.ContainsKey("NAME"))
                    {
                        txtContactName.Text = HashConCalTask["NAME"].ToString();
                    }

                    // The subject becomes the name only when it has neither '@' nor '-'; "Jane
                    // Doe" is taken, while "jane@host" is left for the e-mail box below.
                    if (string.IsNullOrEmpty(txtContactName.Text) && !string.IsNullOrEmpty(sSubject))
                    {
                        if (sSubject.Contains("@") == false)
                        {
                            if (sSubject.Contains("-") == false)
                            {
                                txtContactName.Text = sSubject;
                            }
                        }
                    }

                    string Rcpt = string.Empty;
                    if (HashConCalTask.ContainsKey("EMAIL"))
                    {
                        Rcpt = HashConCalTask["EMAIL"].ToString();
                    }

                    // Unlike the other boxes, the e-mail box is always assigned, so it becomes
                    // empty when the table has no EMAIL entry.
                    txtContactEmail.Text = (Rcpt);

                    // An empty e-mail box takes the subject when the subject contains '@'.
                    if (string.IsNullOrEmpty(txtContactEmail.Text) && !string.IsNullOrEmpty(sSubject))
                    {
                        if (sSubject.Contains("@"))
                        {
                            txtContactEmail.Text = sSubject;
                        }
                    }
                }
                else if (spanel == "calendardata" && HashConCalTask != null)
                {
                    if (HashConCalTask.ContainsKey("CALLOCATION"))
                    {
                        txtCalLoc.Text = HashConCalTask["CALLOCATION"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("CALSTDATE"))
                    {
                        txtCalStTime.Text = HashConCalTask["CALSTDATE"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("CALENDDATE"))
                    {
                        txtCalEndTime.Text = HashConCalTask["CALENDDATE"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("RECURRENCEVAL"))
                    {
                        txtCalRef.Text = HashConCalTask["RECURRENCEVAL"].ToString();
                    }

                    // The calendar subject box always gets the joined subject, whether or not the
                    // table had entries.
                    txtCalSub.Text = sSubject;
                }
                else if (spanel == "taskdata" && HashConCalTask != null)
                {
                    if (HashConCalTask.ContainsKey("STARTDATE"))
                    {
                        txtTasksStDate.Text = HashConCalTask["STARTDATE"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("DUEDATE"))
                    {
                        txtTasksDueDate.Text = HashConCalTask["DUEDATE"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("OWNER"))
                    {
                        txtTasksOwner.Text = HashConCalTask["OWNER"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("STATUS"))
                    {
                        txtTasksStatus.Text = HashConCalTask["STATUS"].ToString();
                    }

                    // The task's own SUBJECT entry is preferred; the joined row subject is only a
                    // fallback when the box ends up empty.
                    if (HashConCalTask.ContainsKey("SUBJECT"))
                    {
                        txtTaskSub.Text = HashConCalTask["SUBJECT"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("CATEGORY"))
                    {
                        txtTasksCategory.Text = HashConCalTask["CATEGORY"].ToString();
                    }

                    if (string.IsNullOrEmpty(txtTaskSub.Text))
                    {
                        txtTaskSub.Text = sSubject;
                    }
                }

                // The subject and mapped item type are stored in ClsData for the save-as code, and
                // the type goes through the same GetPSTMailType mapping used for the branch choice
                // above.
                ClsData.CalDataSubject = sSubject;
                ClsData.SaveAsEmlMhtMsgConCalType = dRow["TYPE"].ToString();
                ClsData.SaveAsEmlMhtMsgConCalType = Util.GetPSTMailType(ClsData.SaveAsEmlMhtMsgConCalType);

                // With the save-as option on, the row's details are written into
                // ClsData.REDEMPTION_OBJPARAM and the subject is kept for naming the saved file;
                // with it off, the save-as kind set to "mail" above is cleared.
                if (Util.ReturnBoolean(ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf))
                {
                    ClsData.AssignMailContactCalToHashWriteDetails(dRow, ref ClsData.REDEMPTION_OBJPARAM);
                    this.sEmlMHTFileNameSubject = sSubject.ToString();
                }
                else
                {
                    ClsData.SaveAsEmlMhtMsgConCal = "";
                }

                // Tasks and plain mail pass "MAIL" to the body loader, while contacts and calendar
                // items pass an empty string.
                string sConatactCalender_Mail = "";

                if (spanel != "contactdata" && spanel != "calendardata")
                {
                    sConatactCalender_Mail = "MAIL";
                }

                // The body goes by reference, and the local copy is emptied right after the call.
                LoadEmailBodyToSpecificControlOST(ref sBody, sConatactCalender_Mail);
                sBody = string.Empty;

                // Attachments listed in REDEMPTION_OBJPARAM are deleted only after the body has
                // been loaded, matching the write done before the load.
                if (Util.ReturnBoolean(ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf))
                {
                    Util.DeleteAttachmentsFromHash(ClsData.REDEMPTION_OBJPARAM);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fills the preview for an item stored in objClsdb, where nVno selects the 2003, 2010 or
        /// 2013 table layout, bSeekKey addresses the item in the 2003 layout and sMailKey in the
        /// other two. Other nVno values read no body or attachments, so only the header boxes and
        /// the panel boxes are filled. Results go into the form's own HashConCalTask field, and any
        /// exception is swallowed by the outer catch.
        /// </summary>
        private void DisplayMailBodyAttchmentsOnUI(DataRow dRow, int nVno, string spanel, byte[] bSeekKey, string sMailKey)
        {
            try
            {
                string sRawBody = string.Empty;
                string sBody = string.Empty;
                string sAttch = string.Empty;
                string sTableName = string.Empty;
                string sPrefixTableName = string.Empty;
                string sMsgClass = string.Empty;
                string sAttStat = string.Empty;
                // The field table and the HTML code page are reset first so nothing from the
                // previously shown item leaks into this one.
                this.HashConCalTask.Clear();
                ClsData.HTMLCODEPAGE = "";
                ClsData.CalDataSubject = string.Empty;
                ClsData.SaveAsEmlMhtMsgConCalType = string.Empty;

                // DTUNKNOWN stands in for both dates only when both are empty, and an empty
                // received date then copies the sent date.
                string sDTSentVal = dRow["DTSENT"].ToString();
                string sDTRecVal = dRow["DTRECVD"].ToString();
                string sDTUnknown = dRow["DTUNKNOWN"].ToString();

                if (string.IsNullOrEmpty(sDTRecVal) && string.IsNullOrEmpty(sDTSentVal))
                {
                    sDTSentVal = sDTUnknown;
                    sDTRecVal = sDTUnknown;
                }
                if (string.IsNullOrEmpty(sDTRecVal) && !string.IsNullOrEmpty(sDTSentVal))
                {
                    sDTRecVal = sDTSentVal;
                }

                // dt starts as the current time and is replaced by the received date when that
                // text parses; a parse failure is ignored and keeps the current time. dt is used
                // only for the calendar time fallbacks further down.
                System.DateTime dt = System.DateTime.Now;

                try
                {
                    if (!string.IsNullOrEmpty(sDTRecVal))
                    {
                        dt = Convert.ToDateTime(sDTRecVal);
                    }
                }
                catch
                {
                }

                // The return value decides below whether the body is read at all; when it is true
                // the body is left empty but attachments are still gathered.
                bool bAvoid = Util.AvoidEmailWithMoreThan5MBBodyContent(dRow);

                // The save-as option switches the attachment writers to bCompressed = false, which
                // also adds a second GetAttachmentDetails2013 call in the 2013 layout.
                bool bCompressed = true;

                if (Util.ReturnBoolean(ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf))
                {
                    bCompressed = false;
                }

                if (nVno == 2003)
                {
                    if (bAvoid == false)
                    {
                        // In the 2003 layout the mail body call also returns the raw body through
                        // sRawBody, which is where the attachment data is looked for.
                        string sMailSubject = dRow["SUBJECT"].ToString();
                        sBody = ClsData.GetBodyContent20032007(ref this.objClsdb, bSeekKey, ref sRawBody, 
                            "MailBody", ref this.HashConCalTask, "Msg", false, sDTSentVal, sDTRecVal, sMailSubject);
                    }
                    else
                    {
                        sBody = "";
                    }

                    // Attachments are only looked for when the raw body is non-empty and
                    // Util.OnlyHexInString accepts it.
                    if (!string.IsNullOrEmpty(sRawBody))
                    {
                        bool bFound = false;


                        // Checking whether body contains BINARY DATA
                        if (Util.OnlyHexInString(sRawBody))
                        {
                            // When debugapplicationattachment.txt exists in the application's
                            // startup folder, every listed table is tried instead of one chosen
                            // table, each success is traced, and a "DONE" box is shown.
                            if (File.Exists(Util.FormatFolderPath(Application.StartupPath) + "debugapplicationattachment.txt"))
                            {
                                foreach (String skeys in ClsData.HashListOfTables.Keys)
                                {
                                    string sTablename = skeys.ToLower();

                                    // A table is tried only when its lowercase name has at least
                                    // three characters and "1-" appears within them, so "1-23abc"
                                    // is tried and "x1-2" is not.
                                    if (!string.IsNullOrEmpty(sTablename) && sTablename.Length >= 3 && sTablename.Substring(0, 3).Contains("1-"))
                                    {
                                        sAttch = ClsData.WriteAttachmentDataInTmpLocFor20032007(ref objClsdb, sRawBody, sTablename, bCompressed);

                                        if (!string.IsNullOrEmpty(sAttch))
                                        {
                                            Util.WriteTrace("Forensic attachment key : " + sTablename);
                                        }
                                    }
                                }

                                MessageBox.Show("DONE");
                            }
                            else
                            {
                                // In normal runs one attachment table is picked by
                                // Util.DecideAttachmentTable from "1-23", and only that table is
                                // written out.
                                string sAttachmentTable = Util.DecideAttachmentTable("1-23", false, ref bFound);
                                sAttch = ClsData.WriteAttachmentDataInTmpLocFor20032007(ref objClsdb, sRawBody, sAttachmentTable, bCompressed);
                            }
                        }
                    }

                    // Embedded attachment names from ClsData.sEmbeddedAttachments are added after
                    // the others with a comma between them, or used alone when no attachment was
                    // found.
                    if (!string.IsNullOrEmpty(ClsData.sEmbeddedAttachments))
                    {
                        if (!string.IsNullOrEmpty(sAttch))
                        {
                            sAttch = sAttch + "," + ClsData.sEmbeddedAttachments;
                        }
                        else
                        {
                            sAttch = ClsData.sEmbeddedAttachments;
                        }
                    }
                }
                else if (nVno == 2010)
                {
                    // The 2010 body table name is looked up from the tree with the "body" prefix,
                    // and the same table is used for both the body and the attachment key.
                    sPrefixTableName = Util.GetTableNamePrefix(2010, "body");
                    this.GetTableNameFromTree(2010, sPrefixTableName, ref sTableName);

                    string sMailSubject = dRow["SUBJECT"].ToString();

                    if (bAvoid == false)
                    {
                        sBody = ClsData.GetBodyContent2010(ref objClsdb, sTableName, sMailKey, "2010", "body", 
                            "MailBody", ref this.HashConCalTask, sDTSentVal, sDTRecVal, sMailSubject);
                    }
                    else
                    {
                        sBody = "";
                    }

                    // The "attkey"/"Attachment" request returns the value that
                    // WriteAttachmentDataInTmpLocFor2010 then uses to write the attachments out;
                    // this happens even when the body was skipped.
                    sMsgClass = ClsData.GetBodyContent2010(ref objClsdb, sTableName, sMailKey, 
                        "2010", "attkey", "Attachment", ref this.HashConCalTask, sDTSentVal, sDTRecVal, sMailSubject);
                    sAttch = ClsData.WriteAttachmentDataInTmpLocFor2010(ref objClsdb, sMsgClass, sTableName, bCompressed);
                }
                else if (nVno == 2013)
                {
                    sPrefixTableName = Util.GetTableNamePrefix(2013, "body");
                    // MBNUM, lowercased, selects the table in the 2013 layout; the same value is
                    // used with the body prefix here and with the attachment prefix below.
                    sMsgClass = dRow["MBNUM"].ToString().ToLower();
                    // ATTSTAT is lowercased here, so the attachment names parsed from it are
                    // lowercase when they are looked up.
                    sAttStat = dRow["ATTSTAT"].ToString().ToLower();
                    sTableName = this.GetTableName(sMsgClass, 2013, sPrefixTableName);

                    if (bAvoid == false)
                    {
                        sBody = ClsData.GetDynamicBodyContent2013(ref objClsdb, sTableName, sMailKey, "MailBody");
                    }
                    else
                    {
                        sBody = "";
                    }

                    string sAttachtablename = "";
                    string sPrefixAttachmentTblName = "";
                    sPrefixAttachmentTblName = Util.GetTableNamePrefix(2013, "attachment");
                    sAttachtablename = this.GetTableName(sMsgClass, 2013, sPrefixAttachmentTblName);
                    // ATTSTAT holds a count followed by names, joined by "^split^", with empty
                    // parts dropped; "2^split^ab12^split^cd34" gives a count of 2 and the names
                    // "ab12" and "cd34".
                    string[] strAttachName = sAttStat.Split(new string[] { "^split^" }, StringSplitOptions.RemoveEmptyEntries);

                    // An ATTSTAT with no entries lists no attachments. A count larger than the
                    // number of names lists the names there are.
                    if (sAttStat.ToLower().ToString() != "false" && strAttachName.Length > 0)
                    {
                        int iCount = 0;
                        try
                        {
                            // A count that is not a number throws here and the inner catch leaves
                            // the attachment text empty.
                            iCount = Convert.ToInt32(strAttachName[0]);
                            StringBuilder sb = new StringBuilder();
                            string s = string.Empty;

                            // Index 0 holds the count, so names start at index 1, and the loop
                            // stops at whichever comes first, the count or the end of the array.
                            for (int i = 1; i <= iCount && i < strAttachName.Length; i++)
                            {
                                // Entries containing "full" are skipped and produce no attachment.
                                if (!strAttachName[i].ToString().ToLower().Contains("full"))
                                {
                                    // Each name is padded on the right with '0' to 16 characters
                                    // before the lookup, so "ab12" becomes "ab12000000000000"; a
                                    // name already 16 or more characters long is unchanged.
                                    string AttachmentName = strAttachName[i].ToString().PadRight(16, '0');
                                    s = string.Empty;

                                    // The first lookup always passes true, and only its non-empty
                                    // result goes into the list, each followed by a comma.
                                    ClsData.GetAttachmentDetails2013(ref objClsdb, sAttachtablename, AttachmentName, true, ref s);

                                    if (!string.IsNullOrEmpty(s))
                                    {
                                        sb.Append(s);
                                        sb.Append(",");
                                    }
                                    // With the save-as option on, the attachment is looked up
                                    // again uncompressed; that result lands in s but is not added
                                    // to the list.
                                    if (bCompressed == false)
                                    {
                                        ClsData.GetAttachmentDetails2013(ref objClsdb, sAttachtablename, AttachmentName, bCompressed, ref s);
                                    }
                                }
                            }

                            // The trailing comma left by the loop is trimmed, so two found
                            // attachments give "a,b" rather than "a,b,".
                            sAttch = sb.ToString();
                            if (!string.IsNullOrEmpty(sAttch))
                            {
                                sAttch = sAttch.TrimEnd(',');
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                // A null body becomes an empty string, and a body accepted by VerifyUnicode is
                // HTML-encoded before display.
                if (string.IsNullOrEmpty(sBody))
                {
                    sBody = "";
                }

                if (Util.VerifyUnicode(sBody))
                {
                    string sHtmlEncodeValue = string.Empty;
                    Util.ConvertToHTMLEncode(sBody, ref sHtmlEncodeValue);
                    sBody = sHtmlEncodeValue;
                    sHtmlEncodeValue = string.Empty;
                }

                // For the calendar panel, a body containing "BEGIN:" is not shown, so the body
                // control gets an empty string.
                if (spanel == "calendardata" && sBody.Contains("BEGIN:"))
                {
                    sBody = "";
                }

                // '#' separators become commas and backspace characters are removed before the
                // names go to the list boxes.
                sAttch = sAttch.Replace('#', ',');
                sAttch = sAttch.Replace("\b", "");

                if (sAttch == "#")
                {
                    sAttch = sAttch.Replace("#", "");
                }
                else
                {
                    sAttch = sAttch.Replace('#', ',');
                }
                // The mail attachment list is filled for every item; the panel switches below fill
                // the panel's own list with the same names.
                lstMailAttach.Visible = true;
                AddToAttachmentList(sAttch, ref lstMailAttach);

                txtMailDate.Text = dRow["DTSENT"].ToString();
                txtMailFrom.Text = dRow["FROM"].ToString();

                // REPLY, when present, is put in front of the subject with one space; the joined
                // text feeds the header, the name, e-mail and subject fallbacks, and the save-as
                // subject.
                string sSubject = dRow["REPLY"].ToString();

                if (string.IsNullOrEmpty(sSubject))
                {
                    sSubject = dRow["SUBJECT"].ToString();
                }
                else
                {
                    sSubject = sSubject + " " + dRow["SUBJECT"].ToString();
                }

                txtMailSub.Text = sSubject.ToString();
                txtMailTo.Text = dRow["TO"].ToString();
                ClsData.SaveAsEmlMhtMsgConCal = "mail";

                // For the 2003 layout each panel reads the item again with its own kind
                // ("contacts", "calendar", "tasks") to fill HashConCalTask, and contact and
                // calendar items set their save-as kind.
                if (nVno == 2003)
                {
                    switch (spanel)
                    {
                        case "contactdata":
                            {
                                lstContactAttachment.Visible = true;
                                AddToAttachmentList(sAttch, ref lstContactAttachment);
                                ClsData.GetBodyContent20032007(ref objClsdb, bSeekKey, ref sRawBody, 
                                    "contacts", ref this.HashConCalTask, "Msg", false, sDTSentVal, sDTRecVal, sSubject);
                                ClsData.SaveAsEmlMhtMsgConCal = "contact";
                                break;
                            }
                        case "calendardata":
                            {
                                lstCalAttach.Visible = true;
                                AddToAttachmentList(sAttch, ref lstCalAttach);
                                // The calendar case computes a table name from the row's SELFLDID
                                // with the 2003 layout.
                                string sSelfFolderId = dRow["SELFLDID"].ToString();
                                sTableName = this.GetTableName(sSelfFolderId, 2003);
                                ClsData.GetBodyContent20032007(ref objClsdb, bSeekKey, ref sRawBody, "calendar", ref this.HashConCalTask, 
                                    "Msg", false, sDTSentVal, sDTRecVal, sSubject);

                                // Empty CALSTDATE and CALENDDATE entries are removed so the
                                // display code below does not copy an empty value into the time
                                // boxes.
                                if (this.HashConCalTask.ContainsKey("CALSTDATE") && string.IsNullOrEmpty(this.HashConCalTask["CALSTDATE"].ToString()))
                                {
                                    this.HashConCalTask.Remove("CALSTDATE");
                                }
                                if (this.HashConCalTask.ContainsKey("CALENDDATE") && string.IsNullOrEmpty(this.HashConCalTask["CALENDDATE"].ToString()))
                                {
                                    this.HashConCalTask.Remove("CALENDDATE");
                                }

                                ClsData.SaveAsEmlMhtMsgConCal = "calendar";
                                break;
                            }
                        // Tasks leave the save-as kind at "mail" in every layout.
                        case "taskdata":
                            {
                                lstTasksAttach.Visible = true;
                                AddToAttachmentList(sAttch, ref lstTasksAttach);
                                ClsData.GetBodyContent20032007(ref objClsdb, bSeekKey, ref sRawBody, 
                                    "tasks", ref this.HashConCalTask, "Msg", false, sDTSentVal, sDTRecVal, sSubject);
                                break;
                            }
                        default:
                            {
                                lstMailAttach.Visible = true;
                                AddToAttachmentList(sAttch, ref lstMailAttach);
                                break;
                            }
                    }
                }
                if (nVno == 2010)
                {
                    // The 2010 body table is looked up again the same way as above, and each panel
                    // re-reads the item with its own kind ("Contacts", "Calendar", "Tasks").
                    sPrefixTableName = Util.GetTableNamePrefix(2010, "body");
                    this.GetTableNameFromTree(2010, sPrefixTableName, ref sTableName);

                    switch (spanel)
                    {
                        case "contactdata":
                            {
                                lstContactAttachment.Visible = true;
                                AddToAttachmentList(sAttch, ref lstContactAttachment);
                                ClsData.GetBodyContent2010(ref objClsdb, sTableName, sMailKey, 
                                    "2010", "body", "Contacts", ref this.HashConCalTask, sDTSentVal, sDTRecVal, sSubject);
                                ClsData.SaveAsEmlMhtMsgConCal = "contact";
                                break;
                            }
                        case "calendardata":
                            {
                                lstCalAttach.Visible = true;
                                AddToAttachmentList(sAttch, ref lstCalAttach);
                                ClsData.GetBodyContent2010(ref objClsdb, sTableName, sMailKey, 
                                    "2010", "body", "Calendar", ref this.HashConCalTask, sDTSentVal, sDTRecVal, sSubject);
                                ClsData.SaveAsEmlMhtMsgConCal = "calendar";
                                break;
                            }
                        case "taskdata":
                            {
                                lstTasksAttach.Visible = true;
                                AddToAttachmentList(sAttch, ref lstTasksAttach);
                                ClsData.GetBodyContent2010(ref objClsdb, sTableName, sMailKey, 
                                    "2010", "body", "Tasks", ref this.HashConCalTask, sDTSentVal, sDTRecVal, sSubject);
                                break;
                            }
                        default:
                            {
                                lstMailAttach.Visible = true;
                                AddToAttachmentList(sAttch, ref lstMailAttach);
                                break;
                            }
                    }
                }
                // The 2013 layout has no task reader.
                if (nVno == 2013)
                {
                    switch (spanel)
                    {
                        case "contactdata":
                            {
                                lstContactAttachment.Visible = true;
                                AddToAttachmentList(sAttch, ref lstContactAttachment);
                                // In the 2013 layout contact fields come back as one raw string
                                // that SplitContactData breaks into HashConCalTask entries; an
                                // empty result leaves the table empty. sTableName is the 2013 body
                                // table chosen above.
                                string sRawData = ClsData.GetBodyAndAttachmentData2013(nVno.ToString(), ref objClsdb, 
                                    sTableName, "", sMailKey, "", false, "Contacts");

                                if (!string.IsNullOrEmpty(sRawData))
                                {
                                    ClsData.SplitContactData(sRawData, ref this.HashConCalTask,sSubject);
                                }

                                ClsData.SaveAsEmlMhtMsgConCal = "contact";
                                break;
                            }
                        case "calendardata":
                            {
                                lstCalAttach.Visible = true;
                                AddToAttachmentList(sAttch, ref lstCalAttach);

                                // CalendarData2013 fills the calendar entries directly from the
                                // body table, using the item key and both row dates.
                                ClsData.CalendarData2013(sMailKey, sTableName, this.objClsdb,
                                    sDTSentVal, sDTRecVal, ref this.HashConCalTask);
                                ClsData.SaveAsEmlMhtMsgConCal = "calendar";
                                break;
                            }
                        default:
                            {
                                lstMailAttach.Visible = true;
                                AddToAttachmentList(sAttch, ref lstMailAttach);
                                break;
                            }
                    }
                }

                // The contact boxes follow the same rules as the OST path: each box is set only
                // when its key is present, ADDRESS is preferred over ADDRESSH when non-empty, and
                // the e-mail box is always assigned.
                if (spanel == "contactdata" && HashConCalTask != null)
                {
                    if (HashConCalTask.ContainsKey("FNAME"))
                    {
                        txtContactName.Text = HashConCalTask["FNAME"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("LNAME"))
                    {
                        txtContactLName.Text = HashConCalTask["LNAME"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("HOMEPHONE"))
                    {
                        txtContactMPhone.Text = HashConCalTask["HOMEPHONE"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("MOBILEPHONE"))
                    {
                        txtContactHPhone.Text = HashConCalTask["MOBILEPHONE"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("BUSINESSPHONE"))
                    {
                        txtContactBPhone.Text = HashConCalTask["BUSINESSPHONE"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("ADDRESS") && !string.IsNullOrEmpty(HashConCalTask["ADDRESS"].ToString()))
                    {
                        txtContactAddress.Text = HashConCalTask["ADDRESS"].ToString();
                    }
                    else if (HashConCalTask.ContainsKey("ADDRESSH"))
                    {
                        txtContactAddress.Text = HashConCalTask["ADDRESSH"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("COMPANY"))
                    {
                        txtCompany.Text = HashConCalTask["COMPANY"].ToString();
                    }

                    if (string.IsNullOrEmpty(txtContactName.Text) && HashConCalTask.ContainsKey("NAME"))
                    {
                        txtContactName.Text = HashConCalTask["NAME"].ToString();
                    }

                    // The subject becomes the contact name only when the box is still empty and
                    // the subject contains neither '@' nor '-'.
                    if (string.IsNullOrEmpty(txtContactName.Text) && !string.IsNullOrEmpty(sSubject))
                    {
                        if (sSubject.Contains("@") == false)
                        {
                            if (sSubject.Contains("-") == false)
                            {
                                txtContactName.Text = sSubject;
                            }
                        }
                    }

                    string Rcpt = string.Empty;
                    if (HashConCalTask.ContainsKey("EMAIL"))
                    {
                        Rcpt = HashConCalTask["EMAIL"].ToString();
                    }

                    txtContactEmail.Text = (Rcpt);                    

                    // An empty e-mail box takes the subject when the subject contains '@'.
                    if (string.IsNullOrEmpty(txtContactEmail.Text) && !string.IsNullOrEmpty(sSubject))
                    {
                        if (sSubject.Contains("@"))
                        {
                            txtContactEmail.Text = sSubject;
                        }
                    }
                }
                else if (spanel == "calendardata" && HashConCalTask != null)
                {
                    if (HashConCalTask.ContainsKey("CALLOCATION"))
                    {
                        txtCalLoc.Text = HashConCalTask["CALLOCATION"].ToString();
                    }

                    // A start value made only of digits is turned into readable date text by
                    // Util.ConvertCalendarDate; any other value is shown as stored.
                    if (HashConCalTask.ContainsKey("CALSTDATE"))
                    {
                        string sCalDate = HashConCalTask["CALSTDATE"].ToString();                        
                        if (Util.IsDigitsOnly(sCalDate))
                        {
                            sCalDate = Util.ConvertCalendarDate(sCalDate);
                            txtCalStTime.Text=sCalDate;
                        }
                        else
                        {
                            txtCalStTime.Text = HashConCalTask["CALSTDATE"].ToString();
                        }
                    }

                    // dt is rounded down to a five-minute mark with zero seconds: 10:37:42 has 37
                    // % 5 = 2, so it becomes 10:35:42 and then 10:35:00; 10:35:20 loses only its
                    // seconds. This runs even when the start box was already filled, because the
                    // end fallback below also uses dt.
                    try 
                    {
                        DateTime dtCreation = dt;
                        int nMinutePortion = dtCreation.Minute;
                        int nSecondPortion = dtCreation.Second;

                        if ((nMinutePortion % 5 != 0) || (nSecondPortion != 0))
                        {
                            // This value is the number of minutes past the last five-minute mark,
                            // and it is subtracted only when it is non-zero.
                            nMinutePortion = nMinutePortion % 5;
                            nSecondPortion = 0;

                            if (nMinutePortion > 0)
                            {
                                dtCreation = dtCreation.AddMinutes(-1 * nMinutePortion);
                            }

                            // The seconds are taken from the value after the minute change, which
                            // keeps the same seconds, so the result lands exactly on :00.
                            dtCreation = dtCreation.AddSeconds(-1 * dtCreation.Second);
                        }

                        dt = dtCreation;
                    }
                    catch
                    {
                    }

                    // With no start time from the item, the rounded received date, or the rounded
                    // current time when none parsed, is shown instead.
                    if (string.IsNullOrEmpty(txtCalStTime.Text))
                    {
                        txtCalStTime.Text = dt.ToString();
                    }

                    if (HashConCalTask.ContainsKey("CALENDDATE"))
                    {
                        string sCalDate = HashConCalTask["CALENDDATE"].ToString();

                        if (Util.IsDigitsOnly(sCalDate))
                        {
                            sCalDate = Util.ConvertCalendarDate(sCalDate);
                            txtCalEndTime.Text = sCalDate;
                        }
                        else
                        {
                            txtCalEndTime.Text = HashConCalTask["CALENDDATE"].ToString();
                        }
                    }

                    // With no end time from the item, the end is the rounded dt plus 30 minutes; a
                    // rounded 10:35:00 shows as 11:05:00.
                    if (string.IsNullOrEmpty(txtCalEndTime.Text))
                    {
                        DateTime dtCreation = dt;
                        dtCreation = dtCreation.AddMinutes(30);
                        txtCalEndTime.Text = dtCreation.ToString();
                    }

                    if (HashConCalTask.ContainsKey("RECURRENCEVAL"))
                    {
                        txtCalRef.Text = HashConCalTask["RECURRENCEVAL"].ToString();
                    }

                    txtCalSub.Text = sSubject;
                }
                else if (spanel == "taskdata" && HashConCalTask != null)
                {
                    if (HashConCalTask.ContainsKey("STARTDATE"))
                    {
                        txtTasksStDate.Text = HashConCalTask["STARTDATE"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("DUEDATE"))
                    {
                        txtTasksDueDate.Text = HashConCalTask["DUEDATE"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("OWNER"))
                    {
                        txtTasksOwner.Text = HashConCalTask["OWNER"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("STATUS"))
                    {
                        txtTasksStatus.Text = HashConCalTask["STATUS"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("SUBJECT"))
                    {
                        txtTaskSub.Text = HashConCalTask["SUBJECT"].ToString();
                    }

                    if (HashConCalTask.ContainsKey("CATEGORY"))
                    {
                        txtTasksCategory.Text = HashConCalTask["CATEGORY"].ToString();
                    }

                    // The task subject from the table is preferred, and the joined row subject
                    // fills the box only when it is still empty.
                    if (string.IsNullOrEmpty(txtTaskSub.Text))
                    {
                        txtTaskSub.Text = sSubject;
                    }
                }

                // The subject and the mapped TYPE value go into ClsData for the save-as code, the
                // same as in the OST path.
                ClsData.CalDataSubject = sSubject;
                ClsData.SaveAsEmlMhtMsgConCalType = dRow["TYPE"].ToString();
                ClsData.SaveAsEmlMhtMsgConCalType = Util.GetPSTMailType(ClsData.SaveAsEmlMhtMsgConCalType);

                // With the save-as option on, the row details are written into REDEMPTION_OBJPARAM
                // before the body is loaded; with it off, the save-as kind is cleared.
                if (Util.ReturnBoolean(ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf))
                {
                    ClsData.AssignMailContactCalToHashWriteDetails(dRow, ref ClsData.REDEMPTION_OBJPARAM);
                    this.sEmlMHTFileNameSubject = sSubject.ToString();
                }
                else
                {
                    ClsData.SaveAsEmlMhtMsgConCal = "";
                }

                // Contacts and calendar items pass an empty string to the body loader, and
                // everything else, tasks included, passes "MAIL".
                string sConatactCalender_Mail = "";

                if (spanel != "contactdata" && spanel != "calendardata")
                {
                    sConatactCalender_Mail = "MAIL";
                }

                // The body goes by reference, and the local copy is cleared after the call.
                LoadEmailBodyToSpecificControl(ref sBody, sConatactCalender_Mail);
                sBody = string.Empty;

                // Attachments held in REDEMPTION_OBJPARAM are deleted only after the body has been
                // loaded, closing the write done before the load.
                if (Util.ReturnBoolean(ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf))
                {
                    Util.DeleteAttachmentsFromHash(ClsData.REDEMPTION_OBJPARAM);
                }
            }
            catch
            {
            }
        }
    }
}
