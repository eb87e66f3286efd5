/*
 * Drives PST exports end to end and reads the results back. Each test builds a source (a sample
 * EDB, a PST written through Redemption, or a run of generated mails); Export opens it in the main
 * window, ticks its first node, sets the output folder and runs the context-menu export while a
 * timer answers the dialogs. The backend's entry point runs meanwhile on a thread in this same
 * process, so its statics can be tuned directly. ReadBack runs pffexport over the written PST and
 * flattens its folders and items into one line that can be compared. The constructor points
 * XDG_CONFIG_HOME at a per-test folder and sets the debug backend flag, and Dispose restores both.
 */
extern alias pst;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ObleZo.Tests.EdbMaker;
using Xunit;

namespace ObleZo.Tests
{
    // Export to PST as the program joins it: the main window opens the source, its context menu's export asks the
    // target (frmExportType) and the selection (frmMultipleMailbox) and stages the items; the backend's loop
    // (ObleZoPST.exe's Main, run in-process as the debug mode's externally started helper) writes the PST, which
    // pffexport reads back. The program starts as the trial (frmLogin).
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// Unique per test instance, so the outputs of different tests never mix; Dispose deletes
        /// it.
        /// </summary>
        private readonly string sDir = Path.Combine(Path.GetTempPath(), "exporttests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved before the constructor changes it, so Dispose can put it back.
        /// </summary>
        private readonly string sConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        /// <summary>
        /// The default PST location; ReadOutput expects exactly one PST here.
        /// </summary>
        private string Out => Path.Combine(sDir, "out");

        public ExportTests()
        {
            Directory.CreateDirectory(Out);
            // Configuration written during the test goes to sDir and is deleted along with it.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", sDir);
            new frmLogin(null).Dispose();
            ClsData.LstOnlyTables.Clear();
            // Stays on for the whole test; Dispose turns it off.
            ClsData.PSTEXE_DEBUG_APPLICATION = true;
        }

        public void Dispose()
        {
            ClsData.PSTEXE_DEBUG_APPLICATION = false;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", sConfig);
            Util.DeleteFolder(sDir);
        }

        /// <summary>
        /// Recursive, so the node and every folder below it get state 1.
        /// </summary>
        private static void Check(TreeNode node)
        {
            node.StateImageIndex = 1;
            foreach (TreeNode child in node.Nodes)
                Check(child);
        }

        // A new PST at sPath; its top folder.
        private static Redemption.RDOFolder NewPst(string sPath)
        {
            Redemption.RDOSession objSession = RedemptionLoader.new_RDOSession();
            // Creates the PST file at sPath with the display name Box; its root folder is then
            // fetched by the store's entry ids.
            Redemption.RDOPstStore objStore = objSession.LogonPstStore(sPath, 1, "Box");
            return objSession.GetFolderFromID(objStore.IPMRootFolder.EntryID, objStore.EntryID, 0);
        }

        // frmMultipleMailbox's controls from "name=value" pairs (check boxes and radio buttons 1).
        private static Action<Form> Set(string sSettings) => form =>
        {
            // Pairs are split on spaces and then on '=', so values cannot hold spaces: "chkSubj=1
            // txtSubject=REPORT" ticks chkSubj and types REPORT. An unknown name throws at [0].
            foreach (string[] kv in sSettings.Split(' ').Select(s => s.Split('=')))
            {
                Control c = form.Controls.Find(kv[0], true)[0];
                if (c is CheckBox || c is RadioButton)
                    c.GetType().GetProperty("Checked").SetValue(c, kv[1] == "1");
                else if (c is DateTimePicker)
                    ((DateTimePicker)c).Value = DateTime.Parse(kv[1]);
                else
                    c.Text = kv[1];
            }
        };

        // Opens the source, checks its first mailbox (or file) node (unless bCheck is false), sets the PST location
        // and exports from the context menu; frmExportType keeps PST, setup fills frmMultipleMailbox before its Export
        // click, other dialogs (the PST location browser) are cancelled. Returns the messages shown.
        private string Export(string sType, string sSource, string sLocation, Action<Form> setup = null, bool bCheck = true, Action<frmMainEDB> prepare = null)
        {
            // Running the backend's Main on a thread shares this process's statics, which lets a
            // test set pst::ObleZo.ClsData values directly; the thread starts only once the window
            // is ready.
            Thread objBackend = new Thread(() => typeof(pst::ObleZo.ClsData).Assembly.EntryPoint.Invoke(null, null));
            using (MessageBoxes boxes = new MessageBoxes())
            using (System.Windows.Forms.Timer objTimer = new System.Windows.Forms.Timer { Interval = 20 })
            {
                objTimer.Tick += (s, e) =>
                {
                    // ToList, because clicking can open or close forms while the list is read.
                    // Nothing marks a form as answered, so a modal form that stays visible is
                    // handled again on the next tick.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal && !f.GetType().Name.Contains("MessageBox")).ToList())
                    {
                        // frmChooseDB appears while the main window opens; hiding it lets its
                        // modal call return.
                        if (form is frmChooseDB)
                        {
                            ((frmChooseDB)form).Edbpath = sSource;
                            form.Hide();
                        }
                        else if (form is frmExportType)
                            ((Button)form.AcceptButton).PerformClick();
                        else if (form is frmMultipleMailbox)
                        {
                            // setup runs before the click, so the control values it sets are the
                            // ones the export reads.
                            setup?.Invoke(form);
                            ((Button)form.Controls.Find("cmdExport", true)[0]).PerformClick();
                        }
                        else
                            form.Close();
                    }
                };
                objTimer.Start();
                using (frmMainEDB frm = SamplePst.OpenMain(sType, sSource))
                {
                    prepare?.Invoke(frm);
                    TreeView tree = (TreeView)frm.Controls.Find("TreeViewObleZo", true)[0];
                    // Selects the first node under the root, which the context-menu export then
                    // acts on.
                    tree.SelectedNode = tree.Nodes[0].Nodes[0];
                    if (bCheck)
                        Check(tree.SelectedNode);
                    // The empty and missing locations fed in here are what the stop test checks.
                    frm.Controls.Find("textPSTLocation", true)[0].Text = sLocation;
                    // Started after the window and location are ready, just before the export
                    // begins.
                    objBackend.Start();
                    try
                    {
                        // The menu handler may return while the export is still running; the loop
                        // below waits only once a message mentions continuing with the export, for
                        // at most 60 seconds, pumping events meanwhile.
                        frm.mnuExportAllMailboxes_Click(null, EventArgs.Empty);
                        // A started export's closing message comes from its own thread, which then ends the backend.
                        for (Stopwatch sw = Stopwatch.StartNew(); objBackend.IsAlive && boxes.All.Contains("continue with the export") && sw.Elapsed.TotalSeconds < 60; Thread.Sleep(10))
                            Application.DoEvents();
                    }
                    finally
                    {
                        // Abort stops a backend that is still looping, for example when the export
                        // was refused before anything was staged.
                        objBackend.Abort();
                        // That thread's close of the progress window does not always arrive under Mono.
                        foreach (FrmProgress objProgress in Application.OpenForms.OfType<FrmProgress>().ToList())
                            objProgress.Close();
                    }
                }
                // Every message-box text of the run, so callers can assert on a refusal or on the
                // closing summary.
                return boxes.All;
            }
        }

        // The folders of the PST below its root as pffexport reads them: "folder: item, item" (subjects, or a contact's
        // name, with the attachments' names and text).
        private static string ReadBack(string sPst)
        {
            // The path without its extension is pffexport's target, and it writes into that path
            // plus ".export".
            string sOut = Path.ChangeExtension(sPst, null);
            using (Process p = Process.Start(new ProcessStartInfo("pffexport", "-q -t \"" + sOut + "\" \"" + sPst + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Reading the output to its end before waiting keeps a full pipe from stalling
                // pffexport.
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
            // pffexport puts an item into a folder named by its kind and number (Message00001), its attachments below it.
            string sRoot = Path.Combine(sOut + ".export", "Top of Personal Folders") + Path.DirectorySeparatorChar;
            // Item folders end in a letter and five digits, for example Message00001.
            Func<string, bool> isItem = d => Regex.IsMatch(d, @"[A-Za-z]\d{5}$");
            Func<string, string> item = d =>
            {
                // The item's own text file, skipping the recipients and conversation-index files;
                // Subject, or Display name for a contact, gives its label.
                string[] lines = File.ReadAllLines(Directory.GetFiles(d, "*.txt").First(f => !Regex.IsMatch(f, "(Recipients|ConversationIndex).txt$")));
                string sAttachments = Path.Combine(d, "Attachments");
                // Split(':')[1] keeps only the text between the first and second colon.
                return (lines.FirstOrDefault(l => l.StartsWith("Subject:")) ?? lines.First(l => l.StartsWith("Display name:"))).Split(':')[1].Trim()
                    + string.Concat((Directory.Exists(sAttachments) ? Directory.GetFiles(sAttachments) : new string[0]).Select(a => " [" + Path.GetFileName(a) + "=" + File.ReadAllText(a).Trim() + "]"));
            };
            // Folder paths relative to the root, with item folders and anything below them
            // removed, sorted, each followed by its sorted item labels; an empty subfolder reads
            // "Inbox/Sub: ".
            return string.Join(" | ", Directory.GetDirectories(sRoot, "*", SearchOption.AllDirectories).Select(d => d.Substring(sRoot.Length))
                .Where(d => !Regex.IsMatch(d, @"[A-Za-z]\d{5}(/|$)")).OrderBy(d => d)
                .Select(d => d + ": " + string.Join(", ", Directory.GetDirectories(sRoot + d).Where(isItem).Select(item).OrderBy(s => s))));
        }

        /// <summary>
        /// Single throws if the export wrote no PST or more than one.
        /// </summary>
        private string ReadOutput() { return ReadBack(Directory.GetFiles(Out, "*.pst").Single()); }

        // The sample EDB (SampleEdb.Demo with an empty Inbox\Sub) in the given layout.
        private string DemoEdb(EdbLayout layout)
        {
            // Mails("EDB") uses the same file name, so a test builds its source with one or the
            // other.
            string sPath = Path.Combine(sDir, "box.edb");
            SampleMailbox[] mailboxes = SampleEdb.Demo();
            // An empty subfolder, so every demo export expects "Inbox/Sub:" with nothing after the
            // colon.
            mailboxes[0].Folders[0].Subfolders.Add(new SampleFolder("Sub"));
            SampleEdb.Write(sPath, layout, mailboxes);
            return sPath;
        }

        // A source whose only folder, Inbox, holds the mails "Mail 01" to "Mail [n]": an EDB (2010 layout) or a PST
        // (each mail with the attachment big.bin when given).
        private string Mails(string sType, int nMails, byte[] attachment = null)
        {
            string sPath = Path.Combine(sDir, "box." + sType.ToLower());
            SampleMailbox mailbox = new SampleMailbox("Box");
            mailbox.Folders.Add(new SampleFolder("Inbox"));
            for (int i = 1; i <= nMails; i++)
                mailbox.Folders[0].Items.Add(new SampleItem { Subject = "Mail " + i.ToString("00"), From = "a@x.org", To = "b@y.org", Body = "Text " + i, Date = new DateTime(2024, 3, 1).AddHours(i) });
            if (sType == "EDB")
            {
                SampleEdb.Write(sPath, EdbLayout.Ex2010, mailbox);
                return sPath;
            }
            // For a PST source, Redemption writes the mails directly, with sent and received times
            // taken from the samples.
            Redemption.RDOFolder objInbox = NewPst(sPath).Folders.Add("Inbox", "IPF.Note");
            foreach (SampleItem it in mailbox.Folders[0].Items)
            {
                Redemption.RDOMail objMail = objInbox.Items.Add("IPM.Note");
                objMail.Subject = it.Subject;
                objMail.Body = it.Body;
                objMail.SentOn = objMail.ReceivedTime = it.Date;
                if (attachment != null)
                {
                    // The attachment bytes are written to a file in sDir and attached by path
                    // under the name big.bin.
                    File.WriteAllBytes(Path.Combine(sDir, "big.bin"), attachment);
                    objMail.Attachments.Add(Path.Combine(sDir, "big.bin"), 1, 1, "big.bin");
                }
                objMail.Save();
            }
            return sPath;
        }

        [Theory]
        [InlineData("EDB", EdbLayout.Ex2007)]
        [InlineData("EDB", EdbLayout.Ex2010)]
        [InlineData("EDB", EdbLayout.Ex2013)]
        [InlineData("PST", EdbLayout.Ex2007)]
        public void ExportGivesThePstItsSourceHad(string sType, EdbLayout layout)
        {
            // The PST source comes from SamplePst.Create; the layout only matters for the EDB
            // cases.
            string sSource = Path.Combine(sDir, "box.pst");
            if (sType == "EDB")
                sSource = DemoEdb(layout);
            else
                SamplePst.Create(sSource);
            // Both samples hold five items, but different ones, so each gets its own expected
            // line.
            Assert.Contains("Total mails exported: 5.", Export(sType, sSource, Out));
            Assert.Equal(sType == "EDB"
                ? "Calendar: Team meeting | Contacts: John Smith | Inbox: Hello Alice, Report attached [1_report.txt=quarterly numbers] | Inbox/Sub:  | Tasks: Write summary"
                : "Calendar: Meet | Contacts: John Smith | Inbox: Hi [1_report.txt=attachment text], Second | Inbox/Sub:  | Tasks: Do it", ReadOutput());
            // The session report is written under the application's startup folder, not the output
            // folder.
            string sReport = File.ReadAllText(Path.Combine(Application.StartupPath, "Session", "Report.txt"));
            Assert.Contains("Source: " + sSource, sReport);
            Assert.Contains("Inbox: 2 items exported", sReport);
        }

        /// <summary>
        /// Each case sets frmMultipleMailbox's filter controls: an include on subject that ignores
        /// case (REPORT keeps only the report mail), an exclude by date after a cutoff, and an
        /// exclude by attachment name. Folders with no matching item list nothing after the colon.
        /// </summary>
        [Theory]
        [InlineData("chkIncludeExclude=1 chkSubj=1 txtSubject=REPORT", "Calendar:  | Contacts:  | Inbox: Report attached [1_report.txt=quarterly numbers] | Inbox/Sub:  | Tasks: ")]
        [InlineData("chkIncludeExclude=1 radExclude=1 chkAfterDate=1 dtpickAfterDate=2024-03-05", "Calendar: Team meeting | Contacts: John Smith | Inbox: Hello Alice | Inbox/Sub:  | Tasks: Write summary")]
        [InlineData("chkIncludeExclude=1 radExclude=1 chkAttach=1 txtAttach=report", "Calendar: Team meeting | Contacts: John Smith | Inbox: Hello Alice | Inbox/Sub:  | Tasks: Write summary")]
        public void FilterKeepsOnlyTheItemsItShould(string sSettings, string sExpected)
        {
            // Set fills in the filter controls before Export clicks cmdExport.
            Export("EDB", DemoEdb(EdbLayout.Ex2010), Out, Set(sSettings));
            Assert.Equal(sExpected, ReadOutput());
        }

        [Fact]
        public void SubjectFilterWithOneDateFilterTakesBoth()
        {
            // Include: "report" and after 1 January, which every item is; exclude: "hello" and after 5 March, which none is.
            string sEdb = DemoEdb(EdbLayout.Ex2010);
            Export("EDB", sEdb, Out, Set("chkIncludeExclude=1 chkSubj=1 txtSubject=REPORT chkAfterDate=1 dtpickAfterDate=2024-01-01"));
            Assert.Equal("Calendar:  | Contacts:  | Inbox: Report attached [1_report.txt=quarterly numbers] | Inbox/Sub:  | Tasks: ", ReadOutput());
            // The second run writes to its own folder, because Out already holds the first PST.
            string sOut2 = Path.Combine(sDir, "out2");
            Directory.CreateDirectory(sOut2);
            Export("EDB", sEdb, sOut2, Set("chkIncludeExclude=1 radExclude=1 chkSubj=1 txtSubject=hello chkAfterDate=1 dtpickAfterDate=2024-03-05"));
            Assert.Equal("Calendar: Team meeting | Contacts: John Smith | Inbox: Hello Alice, Report attached [1_report.txt=quarterly numbers] | Inbox/Sub:  | Tasks: Write summary", ReadBack(Directory.GetFiles(sOut2, "*.pst").Single()));
        }

        [Fact]
        public void SplitStartsASecondFilePastTheSize()
        {
            // The backend weighs the PST every 1000 items (its count set to 999 here) against the size in GB: with
            // 0 GB, below the spin box's 1, the first item already passes it.
            pst::ObleZo.ClsData.RecordCountVal = 999;
            // The static is set inside setup, after the split box is ticked and just before
            // cmdExport is clicked.
            Export("EDB", Mails("EDB", 3), Out, f => { Set("chkSplitPST=1")(f); ClsData.nPstSplitSize = 0; });
            // The backend takes the staged items in no set order.
            Assert.Matches("^Inbox: Mail 0[1-3]$", ReadBack(Path.Combine(Out, "Box.pst")));
            Assert.Matches("^Inbox: Mail 0[1-3], Mail 0[1-3]$", ReadBack(Path.Combine(Out, "Box(1).pst")));
        }

        [Theory]
        [InlineData("EDB")]
        [InlineData("PST")]
        public void TrialStopsAt30(string sType)
        {
            // EDB and PST sources stop at the same cap with the same message.
            Assert.Contains("only export upto 30 mails.\n\nTotal mails exported: 30.", Export(sType, Mails(sType, 35), Out));
            // Exactly mails 01 to 30 must arrive, none of 31 to 35.
            Assert.Equal("Inbox: " + string.Join(", ", Enumerable.Range(1, 30).Select(i => "Mail " + i.ToString("00"))), ReadOutput());
        }

        [Fact]
        public void PstItemKeepsItsTimesAndAnAttachmentPast5MB()
        {
            // Just over 5 MB of random bytes from a fixed seed, so every run writes the same data.
            byte[] attachment = new byte[5 * 1024 * 1024 + 1024];
            new Random(13).NextBytes(attachment);
            Assert.Contains("Total mails exported: 1.", Export("PST", Mails("PST", 1, attachment), Out));
            Assert.StartsWith("Inbox: Mail 01 [1_big.bin=", ReadOutput());
            // Byte equality with the file pffexport wrote proves the large attachment is whole.
            Assert.Equal(attachment, File.ReadAllBytes(Directory.GetFiles(Out, "1_big.bin", SearchOption.AllDirectories).Single()));
            string sItem = File.ReadAllText(Directory.GetFiles(Out, "OutlookHeaders.txt", SearchOption.AllDirectories).Single());
            // The sample's local time in UTC, formatted as pffexport prints it in the invariant
            // culture.
            string sTime = new DateTime(2024, 3, 1, 1, 0, 0).ToUniversalTime().ToString("MMM dd, yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            Assert.Matches("Client submit time:\\s+" + sTime, sItem);
            Assert.Matches("Delivery time:\\s+" + sTime, sItem);
        }

        // With the Mail view, Inbox's contacts folder Addresses is not shown; Archive, listed after it, stays in Inbox.
        [Fact]
        public void FolderAfterAHiddenSiblingKeepsItsPath()
        {
            string sPst = Path.Combine(sDir, "box.pst");
            Redemption.RDOFolder objInbox = NewPst(sPst).Folders.Add("Inbox", "IPF.Note");
            objInbox.Folders.Add("Addresses", "IPF.Contact");
            Redemption.RDOMail objMail = objInbox.Folders.Add("Archive", "IPF.Note").Items.Add("IPM.Note");
            objMail.Subject = "Kept";
            objMail.Save();
            // prepare calls the bar's protected OnMouseUp at y = ButtonHeight + 5, which lands on
            // its second button, before the tree is read.
            Export("PST", sPst, Out, prepare: frm =>
            {
                OutlookStyleControls.OutlookBar bar = (OutlookStyleControls.OutlookBar)frm.Controls.Find("outlookBar2", true)[0];
                bar.GetType().GetMethod("OnMouseUp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(bar, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, bar.ButtonHeight + 5, 0) });
            });
            // Addresses is absent, and Archive stays below Inbox.
            Assert.Equal("Inbox:  | Inbox/Archive: Kept", ReadOutput());
        }

        // The export's waiting thread hands its closing message to the window's thread.
        [Fact]
        public void ClosingMessageIsShownOnTheWindowsThread()
        {
            int nBoxes = 0, nOtherThread = 0;
            using (System.Windows.Forms.Timer objTimer = new System.Windows.Forms.Timer { Interval = 1 })
            {
                objTimer.Tick += (s, e) =>
                {
                    try
                    {
                        // Tag marks a box as counted; InvokeRequired is true only for a box whose
                        // handle belongs to another thread than the timer's UI thread.
                        foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox") && f.IsHandleCreated && f.Tag == null).ToList())
                        {
                            f.Tag = "seen";
                            nBoxes++;
                            nOtherThread += f.InvokeRequired ? 1 : 0;
                        }
                    }
                    catch (InvalidOperationException) { } // the list changed while it was read
                };
                objTimer.Start();
                Assert.Contains("Total mails exported: 2.", Export("EDB", Mails("EDB", 2), Out));
            }
            // At least two boxes were seen, and none of them was created off the UI thread.
            Assert.True(nBoxes >= 2);
            Assert.Equal(0, nOtherThread);
        }

        [Fact]
        public void RtfBodyThatQuotesAHeaderIsConverted()
        {
            string sPst = Path.Combine(sDir, "box.pst");
            Redemption.RDOMail objMail = NewPst(sPst).Folders.Add("Inbox", "IPF.Note").Items.Add("IPM.Note");
            objMail.Subject = "Forwarded";
            // An RTF body whose text holds a line that looks like a mail header.
            objMail.RTFBody = @"{\rtf1\ansi\ansicpg1252 Forwarded note\par Received: from mx.example.org\par See you}";
            objMail.SentOn = objMail.ReceivedTime = new DateTime(2024, 3, 1);
            objMail.Save();
            Assert.Contains("Total mails exported: 1.", Export("PST", sPst, Out));
            Assert.Equal("Inbox: Forwarded", ReadOutput());
            // Message.* are the body files pffexport writes; the plain text must be there and the
            // raw RTF control word must not.
            string sBody = string.Concat(Directory.GetFiles(Out, "Message.*", SearchOption.AllDirectories).Select(File.ReadAllText));
            Assert.Contains("See you", sBody);
            Assert.DoesNotContain(@"\rtf1", sBody);
        }

        [Fact]
        public void JournalEntryReachesThePst()
        {
            string sPst = Path.Combine(sDir, "box.pst");
            // Stored with the IPM.Activity class in a folder of type IPF.Journal.
            Redemption.RDOMail objEntry = NewPst(sPst).Folders.Add("Journal", "IPF.Journal").Items.Add("IPM.Activity");
            objEntry.Subject = "Call with Bob";
            objEntry.Body = "Talked about the plan.";
            objEntry.SentOn = objEntry.ReceivedTime = new DateTime(2024, 3, 1);
            objEntry.Save();
            Assert.Contains("Total mails exported: 1.", Export("PST", sPst, Out));
            // pffexport counts the entry but writes out no item of the class the export gives it (IPM.Journal).
            using (Process p = Process.Start(new ProcessStartInfo("pffexport", "-t \"" + Path.Combine(sDir, "j") + "\" \"" + Directory.GetFiles(Out, "*.pst").Single() + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
                Assert.Contains("item 1 out of 1 of type: IPM.Journal.", p.StandardOutput.ReadToEnd());
        }

        [Fact]
        public void NothingCheckedOrNoPstLocationStopsTheExport()
        {
            string sEdb = DemoEdb(EdbLayout.Ex2010);
            // bCheck false leaves every node unchecked; Equal proves that refusal is the only
            // message.
            Assert.Equal("Select (Check) one or more Mailboxes / Folders that you wish to export.", Export("EDB", sEdb, Out, null, false));
            // Both a blank location and a folder that does not exist refuse the export.
            Assert.Contains("PST location cannot be empty.", Export("EDB", sEdb, ""));
            Assert.Contains("PST location '" + Path.Combine(sDir, "none") + "' does not exists.", Export("EDB", sEdb, Path.Combine(sDir, "none")));
            // None of the three refused runs wrote anything to Out.
            Assert.Empty(Directory.GetFiles(Out));
        }
    }
}
