/*
 * Exports the mailbox and folder data the user selected to a PST file, Office 365 or a Live
 * Exchange server, and handles the tree, folder-picker and stop events around that export.
 * ExportMailboxAndShowProgress checks for Outlook and for a valid destination, resets shared
 * ClsData flags, and rebuilds the DAT, INFO and TCPSEQ work folders. It then starts a background
 * thread that waits while OPER_START is true, and runs the export on the calling thread, writing
 * numbered message files and calling MailsToOutlook. Clearing OPER_START, either at the end of the
 * export or through btnStop_Click, lets the waiting thread close the progress dialog and report
 * the result from the CANCEL_OPERATION family of flags. After that it writes a closing message
 * file and a cancel.opr marker.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Microsoft.Exchange.WebServices.Data;
using System.Web;
using System.Security.Cryptography.X509Certificates;

namespace ObleZo
{
    public partial class frmMainEDB : Form
    {
        /// <summary>
        /// Runs the whole export synchronously on the calling thread, while a separate thread only
        /// waits and reports. When bMutlipleExport is true, every path and key pair in
        /// ClsData.sMultipleMailboxes is exported in turn, after a prelude of control message
        /// files. When it is false, MailsToOutlook is called once for the node that is already
        /// selected and no prelude is written here. Any exception ends in the catch block, which
        /// marks a started run as cancelled.
        /// </summary>
        private void ExportMailboxAndShowProgress(bool bMutlipleExport)
        {
            try
            {
                // An export already flagged as started makes this call return at once, so a second
                // run cannot begin while the first holds the work folders.
                if (OPER_START)
                {
                    ClsData.CANCEL_OPERATION = false;
                    return;
                }

                // Subfolder names under the app-data root, built from ClsData.sAppData with a
                // fixed substring removed. The DAT path travels inside DATPATH messages, INFO
                // holds the start.opr and cancel.opr markers, and TCPSEQ holds the numbered
                // message files.
                string TEMPDATPATH = "DAT";
                string TEMPINFOPATH = "INFO";
                string TEMPTCPSEQPATH = "TCPSEQ";

                // Only a file whose content is exactly "1" overrides the installed-Outlook check
                // below. If the file is missing or holds anything else while Outlook is not
                // detected, a PST export stops with the dependency warning.
                string OUTLOOK_EXIST_STATUS = Util.ReadTxtFile(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + "redmpoutlook.dat", Encoding.UTF8);
                if (!Util.IsOutlookInstalled())
                {
                    if (OUTLOOK_EXIST_STATUS != "1")
                    {
                        // The Outlook requirement applies only to the PST target. Office 365 and
                        // Live Exchange exports go on without Outlook.
                        if (ClsData.OFFICE365_LIVEEXCHANGE == "PST")
                        {
                            MessageBox.Show("There is issue in binding Outlook. " + ClsData.APPLICATION_TYPE + " To PST extraction may not be complete if Outlook is not installed and the Outlook profile is not configured on your computer.\n\n1. Ensure that you have Outlook installed on your computer.\n\n2. Ensure that you have at least one Outlook Profile configured on your computer.\n\n3. After configuring the Outlook, you must re-install the ObleZo application.\n\nNote: ObleZo requires Microsoft Outlook for extracting mail items from your Exchange database (EDB) file to PST.\n\nIf the problem still persists after installing and configuring the Outlook then please start the Outlook and close it.\n\nYou may send the error report to  ObleZo Technical support using 'Report Error' option. Refer FAQ (https://www.oblezo.example/pages/faq.html) for details.", "Outlook Dependency Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            ClsData.CANCEL_OPERATION = false;
                            return;
                        }
                    }
                }

                // An "outlookissue" marker file in the app-data root blocks PST export even when
                // Outlook is detected and the override flag is set.
                if (File.Exists(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + "outlookissue") && ClsData.OFFICE365_LIVEEXCHANGE == "PST")
                {
                    MessageBox.Show("There is issue in binding Outlook. " + ClsData.APPLICATION_TYPE + " To PST extraction may not be complete if Outlook is not installed and the Outlook profile is not configured on your computer.\n\n1. Ensure that you have Outlook installed on your computer.\n\n2. Ensure that you have at least one Outlook Profile configured on your computer.\n\n3. After configuring the Outlook, you must re-install the ObleZo application.\n\nNote: ObleZo requires Microsoft Outlook for extracting mail items from your Exchange database (EDB) file to PST.\n\nIf the problem still persists after installing and configuring the Outlook then please start the Outlook and close it.\n\nYou may send the error report to  ObleZo Technical support using 'Report Error' option. Refer FAQ (https://www.oblezo.example/pages/faq.html) for details.", "Outlook Dependency Issue", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    ClsData.CANCEL_OPERATION = false;
                    return;
                }

                // These per-run flags are static state that the export routines set during a run
                // and that the background thread reads to pick its result message. Resetting them
                // here keeps values from the previous run out of the new one.
                ClsData.DISK_IO_ERROR = false;
                ClsData.UnlockChilkat = false;
                ClsData.nLimitMailCntTrailVersion = 0;
                ClsData.DEMO_APP_EXPORT_STOP = false;
                ClsData.B_CO_E_WRONGOSFORAPP = false;
                ClsData.REPORT_HEADER = false;

                // The background thread sets isProcessRunning when it starts and clears it only
                // after the result message is dismissed. This check therefore covers the whole
                // run, including the reporting step.
                if (isProcessRunning)
                {
                    MessageBox.Show(this, "Email extraction operation is underway.", "ObleZo");
                    return;
                }

                // Chooses the trial notice by product type and its allow flag. For example,
                // APPLICATION_TYPE "EDB" with bAllowPSTSave false and target "365" shows the
                // Office 365 limit notice. These notices only inform the user; the method then
                // continues with the export.
                if (!bAllowPSTSave && ClsData.APPLICATION_TYPE == "EDB")
                {
                    if (ClsData.OFFICE365_LIVEEXCHANGE == "PST" && !ClsData.bPSTAllowedFull)
                    {
                        MessageBox.Show(this, "Your EDB Recovery license is trial license and with this, you can only recover upto " + ClsData.MAX_DEMO_MAIL_CNT + " mails. \n\nHowever, you can extract " + ClsData.MAX_DEMO_MAIL_CNT + " mails from each and every folders.\n\nVisit www.oblezo.example to upgrade your account and get 50% discount.", "ObleZo");
                    }
                    else if (ClsData.OFFICE365_LIVEEXCHANGE == "365")
                    {
                        MessageBox.Show(this, "For your EDB Recovery license, you can only export upto " + ClsData.MAX_DEMO_MAIL_CNT + " mails to your Office 365. \n\nHowever, you can export " + ClsData.MAX_DEMO_MAIL_CNT + " mails from each and every folders.\n\nVisit www.oblezo.example to upgrade your account and get 50% discount.", "ObleZo");
                    }
                    else if (ClsData.OFFICE365_LIVEEXCHANGE == "LIVE")
                    {
                        MessageBox.Show(this, "For your EDB Recovery license, you can only export upto " + ClsData.MAX_DEMO_MAIL_CNT + " mails to your Live Exchange Server. \n\nHowever, you can export " + ClsData.MAX_DEMO_MAIL_CNT + " mails from each and every folders.\n\nVisit www.oblezo.example to upgrade your account and get 50% discount.", "ObleZo");
                    }
                }
                else if (!bOSTAllowPSTSave && ClsData.APPLICATION_TYPE == "OST")
                {
                    if (ClsData.OFFICE365_LIVEEXCHANGE == "PST" && !ClsData.bPSTAllowedFullOST)
                    {
                        MessageBox.Show(this, "Your OST Recovery license is trial license and with this, you can only recover upto " + ClsData.MAX_DEMO_MAIL_CNT + " mails. \n\nHowever, you can extract " + ClsData.MAX_DEMO_MAIL_CNT + " mails from each and every folders.\n\nVisit www.oblezo.example to upgrade your account and get 50% discount.", "ObleZo");
                    }
                    else if (ClsData.OFFICE365_LIVEEXCHANGE == "365")
                    {
                        MessageBox.Show(this, "For your OST Recovery license, you can only export upto " + ClsData.MAX_DEMO_MAIL_CNT + " mails to your Office 365. \n\nHowever, you can export " + ClsData.MAX_DEMO_MAIL_CNT + " mails from each and every folders.\n\nVisit www.oblezo.example to upgrade your account and get 50% discount.", "ObleZo");
                    }
                    else if (ClsData.OFFICE365_LIVEEXCHANGE == "LIVE")
                    {
                        MessageBox.Show(this, "For your OST Recovery license, you can only export upto " + ClsData.MAX_DEMO_MAIL_CNT + " mails to your Live Exchange Server. \n\nHowever, you can export " + ClsData.MAX_DEMO_MAIL_CNT + " mails from each and every folders.\n\nVisit www.oblezo.example to upgrade your account and get 50% discount.", "ObleZo");
                    }
                }
                else if (!bOutlookAllowPSTSave && ClsData.APPLICATION_TYPE == "PST")
                {
                    if (ClsData.OFFICE365_LIVEEXCHANGE == "PST" && !ClsData.bPSTAllowedFullOutlook)
                    {
                        MessageBox.Show(this, "Your PST Recovery license is trial license and with this, you can only recover upto " + ClsData.MAX_DEMO_MAIL_CNT + " mails. \n\nHowever, you can extract " + ClsData.MAX_DEMO_MAIL_CNT + " mails from each and every folders.\n\nVisit www.oblezo.example to upgrade your account and get 50% discount.", "ObleZo");
                    }
                    else if (ClsData.OFFICE365_LIVEEXCHANGE == "365")
                    {
                        MessageBox.Show(this, "For your PST Recovery license, you can only export upto " + ClsData.MAX_DEMO_MAIL_CNT + " mails to your Office 365. \n\nHowever, you can export " + ClsData.MAX_DEMO_MAIL_CNT + " mails from each and every folders.\n\nVisit www.oblezo.example to upgrade your account and get 50% discount.", "ObleZo");
                    }
                    else if (ClsData.OFFICE365_LIVEEXCHANGE == "LIVE")
                    {
                        MessageBox.Show(this, "For your PST Recovery license, you can only export upto " + ClsData.MAX_DEMO_MAIL_CNT + " mails to your Live Exchange Server. \n\nHowever, you can export " + ClsData.MAX_DEMO_MAIL_CNT + " mails from each and every folders.\n\nVisit www.oblezo.example to upgrade your account and get 50% discount.", "ObleZo");
                    }
                }

                // The PST target needs a non-empty folder path that exists. The folder picker has
                // already tested that folder for write access.
                if (ClsData.OFFICE365_LIVEEXCHANGE == "PST")
                {
                    InitialMsgBeforeExport("PST");
                    if (string.IsNullOrEmpty(textPSTLocation.Text.Trim()))
                    {
                        MessageBox.Show(this, "Unable to continue the export operation. Reason: PST location cannot be empty.", "ObleZo");
                        return;
                    }

                    if (!Directory.Exists(textPSTLocation.Text))
                    {
                        MessageBox.Show(this, "Unable to continue the export operation. Reason: PST location '" + textPSTLocation.Text + "' does not exists.", "ObleZo");
                        return;
                    }
                }

                // sLocation serves both as the confirmation text and as the target check. Any
                // OFFICE365_LIVEEXCHANGE value other than "PST", "365" or "LIVE" leaves it empty
                // and ends the call after ClearStatus.
                string sLocation = "";
                if (ClsData.OFFICE365_LIVEEXCHANGE == "PST")
                {
                    sLocation = "PST file.";
                }
                else if (ClsData.OFFICE365_LIVEEXCHANGE == "365")
                {
                    sLocation = "Office 365.";
                }
                else if (ClsData.OFFICE365_LIVEEXCHANGE == "LIVE")
                {
                    sLocation = "Live Exchange Server.";
                }

                if (string.IsNullOrEmpty(sLocation))
                {
                    ClearStatus();
                    return;
                }

                // Answering No leaves OPER_START false and the work folders untouched, so nothing
                // from this run has to be undone.
                if (MessageBox.Show(this, "Selected folders will be exported to " + sLocation + "\n\nWould you like to continue with the export operation?", "ObleZo", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    ClearStatus();
                    return;
                }

                ClsData.NewMailboxExport = true;
                // The dialog is created here but shown only after the background thread starts. It
                // is passed by ref into MailsToOutlook, and the waiting thread later closes it.
                FrmProgress progressDialog = new FrmProgress();
                // The destination is captured once. Each loop pass copies it back into
                // ClsData.PstFilepath, so a value changed by one export does not carry into the
                // next.
                string sFilePath = textPSTLocation.Text;

                ClearStatus();
                // From here on, the background thread waits on this flag, and the catch block
                // treats any exception as a cancelled run.
                OPER_START = true;

                // Deletes the stale cancel.opr first, then removes DAT, INFO, TCPSEQ and sAppData.
                // Markers and numbered files left by an earlier run are gone before the new
                // sequence starts.
                Util.DeleteFile(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath(TEMPINFOPATH) + "cancel.opr");
                Util.DeleteFolder(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath(TEMPDATPATH));
                Util.DeleteFolder(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath(TEMPINFOPATH));
                Util.DeleteFolder(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath(TEMPTCPSEQPATH));
                Util.DeleteFolder(ClsData.sAppData);

                // Recreates the folders straight away, because the sequence-name file and the
                // message files below are written into them.
                Directory.CreateDirectory(ClsData.sAppData);
                Directory.CreateDirectory(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath(TEMPDATPATH));
                Directory.CreateDirectory(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath(TEMPINFOPATH));
                Directory.CreateDirectory(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath(TEMPTCPSEQPATH));

                ClsData.TcpServerMsgCnt = "";
                ClsData.TcpServerMsgPST = "";

                // Removes the "success" marker from the previous run, so only this run can produce
                // a new one.
                Util.DeleteFile(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + "success");

                ClsData.bConnectionVerified = false;
                Util.DeleteFile(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + "tcpseqname");
                // Starts a new message sequence. The base name is a fresh GUID with path-special
                // characters removed, and the index starts at 0. Each message file is
                // TCPSEQ\<name><index>, with the index incremented before each write, so the first
                // file is <name>1. The base name is saved in tcpseqname.
                ClsData.TCP_FILE_INDX_SEQUENCE = 0;
                ClsData.TCP_FILE_NAME_SEQUENCE = Util.RemoveWindowsFilePathSepcialChars(Guid.NewGuid().ToString(), false);

                Util.binary_writer_encode(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + "tcpseqname", ClsData.TCP_FILE_NAME_SEQUENCE, Encoding.UTF8);

                // This thread does no export work. It marks the run as active, keeps the progress
                // dialog indeterminate, waits for OPER_START to clear, and then reports the
                // outcome.
                Thread backgroundThread = new Thread(new ThreadStart(delegate
                {
                    isProcessRunning = true;
                    progressDialog.SetIndeterminate(true);

                    int count = 0;

                    // Polls every 10 ms. The counter reaches 50 on the 50th pass (about 500 ms),
                    // triggers DoEvents and resets to 1. After that, DoEvents runs every 49
                    // passes.
                    do
                    {
                        Thread.Sleep(10);
                        count++;
                        if (count % 50 == 0)
                        {
                            System.Windows.Forms.Application.DoEvents();
                            count = 1;
                        }
                    } while (OPER_START);

                    Thread.Sleep(2);
                    // The close is posted with BeginInvoke and not waited for, so the result
                    // message below may appear before the dialog has gone.
                    if (progressDialog.InvokeRequired)
                    {
                        progressDialog.BeginInvoke(new Action(() =>
                        {
                            progressDialog.Close();
                        }));
                    }

                    // Picks one outcome message. CANCEL_OPERATION with DISK_IO_ERROR takes
                    // precedence, so a disk error reports free space even when
                    // B_CO_E_WRONGOSFORAPP is also set. Cancel without the OS flag reports a user
                    // stop, and cancel with it asks for 64-bit Outlook. Every branch sets
                    // bShowPopup to true, so the closing step runs after each outcome.
                    bool bShowPopup = false;

                    if (ClsData.CANCEL_OPERATION && ClsData.DISK_IO_ERROR)
                    {
                        bShowPopup = true;
                        // Invoke blocks this thread until the user dismisses the box. All later
                        // steps, including clearing isProcessRunning, happen only after that.
                        this.Invoke(new Action(() => MessageBox.Show(this, "Export operation has been stopped. Reason: Ensure that you have enough free disk space to export Mailbox data to the below location. \n\nLocation: " + sPSTFilePath, "ObleZo")));
                    }
                    else if (ClsData.CANCEL_OPERATION && !ClsData.B_CO_E_WRONGOSFORAPP)
                    {
                        bShowPopup = true;
                        this.Invoke(new Action(() => MessageBox.Show(this, "Export operation has been stopped. Reason: Operation has been cancelled by the user.", "ObleZo")));
                    }
                    else if (ClsData.CANCEL_OPERATION && ClsData.B_CO_E_WRONGOSFORAPP)
                    {
                        bShowPopup = true;
                        this.Invoke(new Action(() => MessageBox.Show(this, "Export operation has been stopped. Install Microsoft Outlook 64-bit version on your computer and try again!\n\nNote: After upgrading to Microsoft Outlook 64-bit, for the ObleZo application compatibility, download and install ObleZo again from https://www.oblezo.example", "ObleZo - Microsoft Outlook 64-bit")));
                    }
                    else
                    {
                        // A run that was not cancelled reports through the same licence selectors
                        // used before the export. TotalPSTitems gives the count of exported mails
                        // in each message.
                        bShowPopup = true;

                        if (!bAllowPSTSave && ClsData.APPLICATION_TYPE == "EDB")
                        {
                            if (ClsData.OFFICE365_LIVEEXCHANGE == "PST" && !ClsData.bPSTAllowedFull)
                            {
                                this.Invoke(new Action(() => MessageBox.Show(this, "Your EDB Recovery license is FREE trial license and you can only export upto 30 mails.\n\nTotal mails exported: " + TotalPSTitems.ToString() + ". \n\nUpgrade your trial account now and export all the emails from your Mailbox / Folders.\n\nVisit \"https://www.oblezo.example\" to Upgrade your account with FLAT 50% discount offer!", "ObleZo")));
                            }
                            else if (ClsData.OFFICE365_LIVEEXCHANGE == "365")
                            {
                                this.Invoke(new Action(() => MessageBox.Show(this, "For your EDB Recovery license, you can only export upto 30 mails to your Office 365.\n\nTotal mails exported: " + TotalPSTitems.ToString() + ". \n\nUpgrade your trial account now and export all the emails from your Mailbox / Folders.\n\nVisit \"https://www.oblezo.example\" to Upgrade your account with FLAT 50% discount offer!", "ObleZo")));
                            }
                            else if (ClsData.OFFICE365_LIVEEXCHANGE == "LIVE")
                            {
                                this.Invoke(new Action(() => MessageBox.Show(this, "For your EDB Recovery license, you can only export upto 30 mails to your Live Exchange Server.\n\nTotal mails exported: " + TotalPSTitems.ToString() + ". \n\nUpgrade your trial account now and export all the emails from your Mailbox / Folders.\n\nVisit \"https://www.oblezo.example\" to Upgrade your account with FLAT 50% discount offer!", "ObleZo")));
                            }
                            else if (ClsData.OFFICE365_LIVEEXCHANGE == "PST" && ClsData.bPSTAllowedFull)
                            {
                                this.Invoke(new Action(() => MessageBox.Show(this, "Export operation has been completed.\n\nTotal mails exported: " + TotalPSTitems.ToString(), "ObleZo")));
                            }
                        }
                        else if (!bOSTAllowPSTSave && ClsData.APPLICATION_TYPE == "OST")
                        {
                            if (ClsData.OFFICE365_LIVEEXCHANGE == "PST" && !ClsData.bPSTAllowedFullOST)
                            {
                                this.Invoke(new Action(() => MessageBox.Show(this, "Your OST Recovery license is FREE trial license and you can only export upto 30 mails.\n\nTotal mails exported: " + TotalPSTitems.ToString() + ". \n\nUpgrade your trial account now and export all the emails from your Mailbox / Folders.\n\nVisit \"https://www.oblezo.example\" to Upgrade your account with FLAT 50% discount offer!", "ObleZo")));
                            }
                            else if (ClsData.OFFICE365_LIVEEXCHANGE == "365")
                            {
                                this.Invoke(new Action(() => MessageBox.Show(this, "For your OST Recovery license, you can only export upto 30 mails to your Office 365.\n\nTotal mails exported: " + TotalPSTitems.ToString() + ". \n\nUpgrade your trial account now and export all the emails from your Mailbox / Folders.\n\nVisit \"https://www.oblezo.example\" to Upgrade your account with FLAT 50% discount offer!", "ObleZo")));
                            }
                            else if (ClsData.OFFICE365_LIVEEXCHANGE == "LIVE")
                            {
                                this.Invoke(new Action(() => MessageBox.Show(this, "For your OST Recovery license, you can only export upto 30 mails to your Live Exchange Server.\n\nTotal mails exported: " + TotalPSTitems.ToString() + ". \n\nUpgrade your trial account now and export all the emails from your Mailbox / Folders.\n\nVisit \"https://www.oblezo.example\" to Upgrade your account with FLAT 50% discount offer!", "ObleZo")));
                            }
                            else if (ClsData.OFFICE365_LIVEEXCHANGE == "PST" && ClsData.bPSTAllowedFullOST)
                            {
                                this.Invoke(new Action(() => MessageBox.Show(this, "Export operation has been completed.\n\nTotal mails exported: " + TotalPSTitems.ToString(), "ObleZo")));
                            }
                        }
                        else if (!bOutlookAllowPSTSave && ClsData.APPLICATION_TYPE == "PST")
                        {
                            if (ClsData.OFFICE365_LIVEEXCHANGE == "PST" && !ClsData.bPSTAllowedFullOutlook)
                            {
                                this.Invoke(new Action(() => MessageBox.Show(this, "Your PST Recovery license is FREE trial license and you can only export upto 30 mails.\n\nTotal mails exported: " + TotalPSTitems.ToString() + ". \n\nUpgrade your trial account now and export all the emails from your Mailbox / Folders.\n\nVisit \"https://www.oblezo.example\" to Upgrade your account with FLAT 50% discount offer!", "ObleZo")));
                            }
                            else if (ClsData.OFFICE365_LIVEEXCHANGE == "365")
                            {
                                this.Invoke(new Action(() => MessageBox.Show(this, "For your PST Recovery license, you can only export upto 30 mails to your Office 365.\n\nTotal mails exported: " + TotalPSTitems.ToString() + ". \n\nUpgrade your trial account now and export all the emails from your Mailbox / Folders.\n\nVisit \"https://www.oblezo.example\" to Upgrade your account with FLAT 50% discount offer!", "ObleZo")));
                            }
                            else if (ClsData.OFFICE365_LIVEEXCHANGE == "LIVE")
                            {
                                this.Invoke(new Action(() => MessageBox.Show(this, "For your PST Recovery license, you can only export upto 30 mails to your Live Exchange Server.\n\nTotal mails exported: " + TotalPSTitems.ToString() + ". \n\nUpgrade your trial account now and export all the emails from your Mailbox / Folders.\n\nVisit \"https://www.oblezo.example\" to Upgrade your account with FLAT 50% discount offer!", "ObleZo")));
                            }
                            else if (ClsData.OFFICE365_LIVEEXCHANGE == "PST" && ClsData.bPSTAllowedFullOutlook)
                            {
                                this.Invoke(new Action(() => MessageBox.Show(this, "Export operation has been completed.\n\nTotal mails exported: " + TotalPSTitems.ToString(), "ObleZo")));
                            }
                        }
                        else
                        {
                            // Reached when the product's allow flag is set, or when
                            // APPLICATION_TYPE is none of the three types, giving the plain
                            // completion message.
                            this.Invoke(new Action(() => MessageBox.Show(this, "Export operation has been completed.\n\nTotal mails exported: " + TotalPSTitems.ToString(), "ObleZo")));
                        }
                    }

                    if (bShowPopup)
                    {
                        // The closing message names the DAT folder and ends in "::END". It takes
                        // the next index after the last message file this run wrote, so its file
                        // name follows every earlier one in the sequence.
                        string sCloseData = "::DATPATH::" + Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath(TEMPDATPATH) + "::END";

                        ClsData.TCP_FILE_INDX_SEQUENCE++;
                        Util.binary_writer_encode(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath(TEMPTCPSEQPATH) + ClsData.TCP_FILE_NAME_SEQUENCE + ClsData.TCP_FILE_INDX_SEQUENCE.ToString(), sCloseData, Encoding.UTF8);

                        // An empty cancel.opr in INFO marks the end of the run. It is written
                        // after the closing message file.
                        Util.WriteTxtFile(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath(TEMPINFOPATH) + "cancel.opr", "", Encoding.UTF8);
                    }

                    // Cleared only after the result box is closed, so a new export is refused
                    // until the user has seen the outcome.
                    isProcessRunning = false;

                    // The View Log button is shown only while Session\Report.txt exists under the
                    // startup folder. Both branches set Visible through Invoke.
                    if (File.Exists(Util.FormatFolderPath(Application.StartupPath) + Util.FormatFolderPath("Session") + "Report.txt"))
                    {
                        this.Invoke(new Action(() => btnViewLog.Visible = true)); // Mono shows no change made off the UI thread
                    }
                    else
                    {
                        this.Invoke(new Action(() => btnViewLog.Visible = false));
                    }
                }));

                // The waiting thread starts before the dialog is shown and before any export work,
                // so OPER_START is already true when it begins polling.
                Util.WriteTrace("Before starting backgroundThread");
                backgroundThread.Start();
                Util.WriteTrace("Called start backgroundThread");

                // Parents the progress dialog to the main form window, then positions and shows it
                // without blocking, so the export below can run.
                SetParent(progressDialog.Handle, this.Handle);
                ProgressScreenLocation(progressDialog);
                progressDialog.Show();
                
                ClsData.PstFilepath = sFilePath;
                // Splits on "####" and drops empty entries, giving alternating path and key
                // entries. For example, "A####kA####B####kB" yields [A, kA, B, kB], which the loop
                // handles as two passes: i=0 reads A and kA, and i=2 reads B and kB.
                string sAllMailboxs = ClsData.sMultipleMailboxes.ToString();

                string[] splitBuildArr = sAllMailboxs.Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries);

                if (bMutlipleExport)
                {
                    // Writes the prelude in order: the DEMOVER file with the product's
                    // b100MailsAllowed flag, the SPLITPSTSIZE file with nPstSplitSize, then the
                    // DATPATH start message. With one of the three product types these are files
                    // <name>1, <name>2 and <name>3.
                    ClsData.TCP_FILE_INDX_SEQUENCE++;
                    if (ClsData.APPLICATION_TYPE == "EDB")
                    {
                        Util.binary_writer_encode(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath(TEMPTCPSEQPATH) + ClsData.TCP_FILE_NAME_SEQUENCE + ClsData.TCP_FILE_INDX_SEQUENCE.ToString(), "::DEMOVER::" + ClsData.b100MailsAllowedEDB.ToString(), Encoding.UTF8);
                    }
                    else if (ClsData.APPLICATION_TYPE == "OST")
                    {
                        Util.binary_writer_encode(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath(TEMPTCPSEQPATH) + ClsData.TCP_FILE_NAME_SEQUENCE + ClsData.TCP_FILE_INDX_SEQUENCE.ToString(), "::DEMOVER::" + ClsData.b100MailsAllowedOST.ToString(), Encoding.UTF8);
                    }
                    else if (ClsData.APPLICATION_TYPE == "PST")
                    {
                        Util.binary_writer_encode(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath(TEMPTCPSEQPATH) + ClsData.TCP_FILE_NAME_SEQUENCE + ClsData.TCP_FILE_INDX_SEQUENCE.ToString(), "::DEMOVER::" + ClsData.b100MailsAllowedPST.ToString(), Encoding.UTF8);
                    }

                    Thread.Sleep(2);

                    ClsData.TCP_FILE_INDX_SEQUENCE++;
                    Util.binary_writer_encode(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath(TEMPTCPSEQPATH) + ClsData.TCP_FILE_NAME_SEQUENCE + ClsData.TCP_FILE_INDX_SEQUENCE.ToString(), "::SPLITPSTSIZE::" + ClsData.nPstSplitSize.ToString(), Encoding.UTF8);

                    Thread.Sleep(2);
                    // The target tag is built into the message. For target "365" the message ends
                    // "::365FROMCLIENT::NEW", and for a PST export it ends "::PSTFROMCLIENT::NEW".
                    string sMsg = "::DATPATH::" + Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath(TEMPDATPATH) + "::" + ClsData.OFFICE365_LIVEEXCHANGE + "FROMCLIENT::NEW";

                    // The same start message is kept in SocketNewData. start.opr is written to
                    // INFO before the numbered copy of the message.
                    ClsData.SocketNewData = sMsg;
                    Util.binary_writer_encode(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath(TEMPINFOPATH) + "start.opr", "", Encoding.UTF8);

                    Thread.Sleep(2);

                    ClsData.TCP_FILE_INDX_SEQUENCE++;
                    Util.binary_writer_encode(Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", "")) + Util.FormatFolderPath(TEMPTCPSEQPATH) + ClsData.TCP_FILE_NAME_SEQUENCE + ClsData.TCP_FILE_INDX_SEQUENCE.ToString(), sMsg, Encoding.UTF8);

                    Thread.Sleep(2);

                    Util.WriteTrace("Export selected splitBuildArr cnt: " + splitBuildArr.Length.ToString());
                    for (int i = 0; i < splitBuildArr.Length; i++)
                    {
                        ClsData.PstFilepath = sFilePath;
                        sAllMailboxs = splitBuildArr[i].ToString();

                        // Entries in the split list come in pairs: a mailbox or folder path
                        // followed by the key used to look up its exclude list. The loop always
                        // advances past the key here, so the next pass starts on the following
                        // path; a path whose key is in the exclude table is not exported.
                        string sNodeExcludeList = splitBuildArr[++i].ToString();
                        if (!ClsData.HASH_TREE_UNCHECK_SUBFOLDERS_EXCLUDE_LIST.ContainsKey(sNodeExcludeList))
                        {
                            // The root node text is passed as the mail store, so each path is
                            // looked up under the first top-level node of the tree.
                            string sSELMAILSTORE = TreeViewObleZo.Nodes[0].Text;
                            TreeNode treeNode = null;

                            if (ClsData.APPLICATION_TYPE == "EDB")
                            {
                                Util.WriteTrace("EDB Recovery : Selected Mailbox / Folders For Export: " + sAllMailboxs);
                            }
                            else if (ClsData.APPLICATION_TYPE == "OST")
                            {
                                Util.WriteTrace("OST Recovery : Selected Mailbox / Folders For Export: " + sAllMailboxs);
                            }
                            else if (ClsData.APPLICATION_TYPE == "PST")
                            {
                                Util.WriteTrace("PST Recovery : Selected Mailbox / Folders For Export: " + sAllMailboxs);
                            }

                            // Searches the tree for the node that matches the path and its exclude
                            // key, and returns it through treeNode. A null result means no match,
                            // and that entry is skipped without a message.
                            SelectMailboxFoldersForExport(TreeViewObleZo.Nodes, sSELMAILSTORE, sAllMailboxs, sNodeExcludeList, ref treeNode);

                            if (treeNode != null)
                            {
                                // The found node is selected first because MailsToOutlook exports
                                // from the selected node, writing to ClsData.PstFilepath and
                                // updating progressDialog.
                                SetSelTreeNode(treeNode);
                                Util.WriteTrace("Called MailsToOutlook");
                                MailsToOutlook(ClsData.PstFilepath, ref progressDialog, null);
                            }

                            // Cancellation is checked only after each entry finishes. A stop
                            // request takes effect at the next entry boundary, and the remaining
                            // entries are skipped.
                            if (ClsData.CANCEL_OPERATION)
                            {
                                ClsData.MAPI_MAXI_MUM_LIMIT = false;
                                break;
                            }

                            // Resetting the trial counter and stop flag after each entry applies
                            // the trial limit to each entry on its own, matching the per-folder
                            // wording of the trial notices.
                            ClsData.nLimitMailCntTrailVersion = 0;
                            ClsData.DEMO_APP_EXPORT_STOP = false;
                        }
                    }
                }
                else
                {
                    Util.WriteTrace("Called MailsToOutlook in else");
                    // The single-entry path uses the destination set in ClsData.PstFilepath just
                    // before the branch.
                    MailsToOutlook(ClsData.PstFilepath, ref progressDialog, null);
                }

                // Clearing OPER_START releases the background wait loop, which then shows the
                // result message. The catch block clears it too, so a failure does not leave the
                // dialog open for ever, and a failure after the start is reported as stopped.
                OPER_START = false;
            }
            catch (Exception ex)
            {
                // Logs the full exception. If the failure happened after OPER_START was set,
                // CANCEL_OPERATION makes the waiting thread report a stopped run. Before that
                // point no thread is waiting, so nothing is reported.
                Util.WriteTrace("Error ExportMailboxAndShowProgress: " + ex.ToString());
                if (OPER_START)
                {
                    ClsData.CANCEL_OPERATION = true;
                }
                OPER_START = false;
            }
        }

        /// <summary>
        /// Selects the clicked node first, so both the context menu and the open action work on it.
        /// bMouseRightClick comes from the MouseDown handler, which runs before this click event.
        /// </summary>
        private void TreeViewObleZo_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            try
            {
                TreeViewObleZo.SelectedNode = e.Node;

                if (bMouseRightClick)
                {
                    // Lets pending messages run before the context menu appears at the cursor
                    // position.
                    Application.DoEvents();

                    if (e.Node.Text.ToLower().IndexOf(".edb") >= 0)
                    {
                        mnuExportAllMailboxes.Enabled = true;
                        contextMenuStrip1.Show(Cursor.Position);
                    }
                    else
                    {
                        mnuExportAllMailboxes.Enabled = true;
                        contextMenuStrip1.Show(Cursor.Position);
                    }
                }
                else
                {
                    // HitTest finds which part of the node was clicked. A click on the checkbox
                    // (StateImage) or the expander (PlusMinus) only toggles or expands; any other
                    // left click opens the node through the double-click handler.
                    TreeViewHitTestInfo Test = TreeViewObleZo.HitTest(e.X, e.Y);
                    if (e.Node != null && Test.Location != TreeViewHitTestLocations.StateImage && Test.Location != TreeViewHitTestLocations.PlusMinus)
                    {
                        TreeViewObleZo_MouseDoubleClick(sender, e);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Hands shutdown to CloseMainGUI and swallows any exception, so the closing form is not
        /// interrupted by an error.
        /// </summary>
        private void frmMainEDB_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                CloseMainGUI();
            }
            catch (Exception)
            {
            }
        }

        private void btnPSTLocation_Click(object sender, EventArgs e)
        {
            try
            {
                // The destination cannot change while an export runs, so the picker does nothing
                // while OPER_START is true.
                if (OPER_START)
                {
                    ClsData.CANCEL_OPERATION = false;
                    return;
                }

                folderBrowserDialog1.Description = "Select the PST file location where you wish to store the recovered emails.";
                if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
                {
                    // The chosen folder is tested by writing a probe file. On success the probe is
                    // deleted. On failure the path is cleared and the choice starts again, so the
                    // new folder is tested the same way.
                    if (!Util.WriteFile(folderBrowserDialog1.SelectedPath.Trim(), "tempfile", "Permission", Encoding.Unicode))
                    {
                        textPSTLocation.Text = "";
                        MessageBox.Show(this, "Selected location is not having required permission. Select a new location again!", "ObleZo");
                        btnPSTLocation_Click(sender, e);
                    }
                    else
                    {
                        textPSTLocation.Text = folderBrowserDialog1.SelectedPath.ToString();
                        // The probe file sits directly in the chosen folder under the name
                        // "tempfile". It is deleted once the folder is accepted, so the test
                        // leaves nothing behind.
                        FileInfo fiProbeFile = new FileInfo(textPSTLocation.Text + "\\tempfile");
                        fiProbeFile.Delete();
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Only shows an information message; it starts no export and is ignored while one is
        /// running.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            try
            {
                if (OPER_START)
                {
                    ClsData.CANCEL_OPERATION = false;
                    return;
                }

                MessageBox.Show(this, "Export the Mailbox / Folder data to a PST file and view the complete items.", "ObleZo", MessageBoxButtons.OK);
            }
            catch
            {

            }
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            try
            {
                // A stop is offered only while an export is active. Confirming it sets
                // CANCEL_OPERATION and clears OPER_START, which releases the waiting thread at
                // once. The export loop stops at the next entry boundary.
                if (OPER_START)
                {
                    if (MessageBox.Show(this, "Would you like to stop the email export operation?", "ObleZo", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        ClsData.CANCEL_OPERATION = true;
                        OPER_START = false;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Records whether the right button was pressed. MouseDown fires before NodeMouseClick, and
        /// NodeMouseClick reads the flag to decide between showing the context menu and opening the
        /// node.
        /// </summary>
        private void TreeViewObleZo_MouseDown(object sender, MouseEventArgs e)
        {
            bMouseRightClick = false;
            if (e.Button != MouseButtons.Right)
            {
                return;
            }
            bMouseRightClick = true;
        }
    }
}
