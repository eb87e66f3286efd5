/*
 * Runs the main window's export-all path end to end against an Exchange target. The constructor
 * writes a sample EDB whose first mailbox gains a bulk folder of 35 mails, points OBLEZO_MAILSTORE
 * at a store with one folder per target account, and opens the main window on that EDB. Export
 * ticks folders in the tree, starts the backend as a separate mono process, and answers the
 * export-type, sign-in and mailbox-grid dialogs from a polling timer. Stored then lists what
 * reached the store with item ids masked. Tests assert on that listing, on file contents, on the
 * trace file, or on the static selection state the grid leaves in ClsData.
 */
extern alias pst;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ObleZo.Tests.EdbMaker;
using Xunit;

namespace ObleZo.Tests
{
    // Export to Office 365 / a live Exchange server as the program joins it: the main window's export with the
    // target type, the sign-in and a target mailbox per row; ObleZoPST.exe, in a process of its own, uploads to the
    // mailbox store of the EWS and PowerShell stand-ins (OBLEZO_MAILSTORE, one folder per mailbox).
    public class ExchangeExportTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test, so the unique folder keeps each test's store and EDB
        /// files apart; Dispose deletes it.
        /// </summary>
        private readonly string sDir = Path.Combine(Path.GetTempPath(), "exchtests-" + Guid.NewGuid().ToString("N"));
        private readonly string sStore;
        private frmMainEDB objMain;

        public ExchangeExportTests()
        {
            sStore = Path.Combine(sDir, "store");
            // Only these two account folders exist, matching the two targets the tests map rows
            // to.
            Directory.CreateDirectory(Path.Combine(sStore, "admin@example.com"));
            Directory.CreateDirectory(Path.Combine(sStore, "alice@example.com"));
            // Set before the window opens so the export path reads this test's store; Dispose
            // clears it again.
            Environment.SetEnvironmentVariable("OBLEZO_MAILSTORE", sStore);
            new frmLogin(null).Dispose(); // the trial licence every run starts with
            SampleMailbox[] mailboxes = SampleEdb.Demo();
            SampleFolder objBulk = new SampleFolder("Bulk");
            // 35 items is more than the trial cap, so the theory can check that this folder stops
            // near MAX_DEMO_MAIL_CNT.
            for (int i = 0; i < 35; i++)
                objBulk.Items.Add(new SampleItem { Subject = "Bulk " + i, From = "Dan <dan@example.com>", To = "alice@example.com", Body = "n" });
            // Added to the first demo mailbox, the node Export reaches through Nodes[0].Nodes[0].
            mailboxes[0].Folders.Add(objBulk);
            string sEdb = Path.Combine(sDir, "sample.edb");
            SampleEdb.Write(sEdb, EdbLayout.Ex2010, mailboxes);
            // The window reads these statics while loading; clearing the tree and table lists
            // keeps an earlier test's EDB out of this one.
            ClsData.APPLICATION_TYPE = "EDB";
            ClsData.dtEsedbTree.Clear();
            ClsData.LstOnlyTables.Clear();
            // frmMainEDB's constructor shows frmChooseDB modally; the timer fills in the path and
            // hides the dialog, which ends its modal loop so the constructor can finish.
            Answer(f => { if (f is frmChooseDB) { ((frmChooseDB)f).Edbpath = sEdb; f.Hide(); } }, () => objMain = new frmMainEDB());
            objMain.Show();
        }

        public void Dispose()
        {
            objMain.Dispose();
            Environment.SetEnvironmentVariable("OBLEZO_MAILSTORE", null);
            Util.DeleteFolder(sDir);
        }

        /// <summary>
        /// Searches the whole control tree and takes the first match; an absent name throws at [0],
        /// so a renamed control fails the test at once.
        /// </summary>
        private static T Find<T>(Form form, string sName) where T : Control { return (T)form.Controls.Find(sName, true)[0]; }

        // Runs action while a timer hands every visible dialog once to answer (message boxes go to MessageBoxes).
        private static void Answer(Action<Form> answer, Action action)
        {
            // A WinForms timer ticks on the UI thread, so it keeps running inside the modal loops
            // that action opens; without it each ShowDialog would block the test.
            using (Timer objTimer = new Timer { Interval = 50 })
            {
                objTimer.Tick += (s, e) =>
                {
                    // Tag marks a form as handled, so a dialog still open on the next tick is not
                    // answered twice; message-box forms are left to MessageBoxes.
                    Form objForm = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal && f.Tag == null && !f.GetType().Name.Contains("MessageBox"));
                    if (objForm == null)
                        return;
                    objForm.Tag = "answered";
                    answer(objForm);
                };
                objTimer.Start();
                // The timer lives only while action runs; a dialog opened after action returns
                // gets no answer.
                action();
            }
        }

        // Ticks the folders and exports them to sType ("365", mailboxes listed through EWS, or "LIVE", through
        // PowerShell) as admin@example.com, each folder to its target mailbox; ObleZoPST.exe is started as PSTEXE_DEBUG_APPLICATION
        // expects (the program would kill every ObleZoPST.exe on the machine and start its own).
        private void Export(string sType, params string[] sFolderTarget)
        {
            // The first mailbox under the tree's root; its child nodes are folders, found by
            // display text.
            TreeNode nodeMailbox = Find<TreeView>(objMain, "TreeViewObleZo").Nodes[0].Nodes[0];
            // sFolderTarget alternates folder and target, so only even indices name folders;
            // ("Inbox", a, "Calendar", b) ticks Inbox and Calendar. Single throws if a name is
            // missing or appears twice.
            for (int i = 0; i < sFolderTarget.Length; i += 2)
                nodeMailbox.Nodes.Cast<TreeNode>().Single(n => n.Text == sFolderTarget[i]).StateImageIndex = 1;
            // Set only for this export and cleared at its end.
            ClsData.PSTEXE_DEBUG_APPLICATION = true;
            // The pst alias's assembly is the backend executable; running it through mono as its
            // own process means it shares no statics with the test, and it is killed below if it
            // outlives the wait.
            Process objBackend = Process.Start(new ProcessStartInfo("mono", "\"" + typeof(pst::ObleZo.ClsData).Assembly.Location + "\"") { UseShellExecute = false });
            using (new MessageBoxes())
            {
                Answer(f =>
                {
                    // The dialogs come in turn: export type, then sign-in, then the mailbox grid,
                    // and any other modal form is handled as the grid.
                    if (f is frmExportType)
                        Find<RadioButton>(f, sType == "365" ? "rad365" : "radLive").Checked = true;
                    else if (f is frmExchangeLogin)
                    {
                        Find<TextBox>(f, "txtUserName").Text = "admin@example.com";
                        Find<TextBox>(f, "txtPassword").Text = "secret";
                        Find<TextBox>(f, "txtDomain").Text = "https://exchange.example.com/owa";
                        // The EWS listing is chosen only for "365"; for "LIVE" it stays unchecked,
                        // so the mailboxes are listed the other way.
                        Find<RadioButton>(f, "radListEWS").Checked = sType == "365";
                    }
                    else
                        foreach (DataGridViewRow row in Find<DataGridView>(f, "lstMailboxes").Rows)
                            row.Cells[2].Value = sFolderTarget[Array.IndexOf(sFolderTarget, row.Cells[1].Value.ToString().Split('\\').Last()) + 1];
                    // Picks the button by dialog type: Continue, Connect, or the grid's Export.
                    Find<Button>(f, f is frmExportType ? "btnContinue" : f is frmExchangeLogin ? "btnConnect" : "cmdExport").PerformClick();
                    // Closes a dialog that the click left open, so its modal call returns and the
                    // next dialog can appear.
                    if (f.Visible)
                        f.Close();
                }, () => objMain.mnuExportAllMailboxes_Click(null, EventArgs.Empty));
                // The closing message, then "::END" that ends the backend.
                for (int i = 0; i < 600 && !objBackend.HasExited; i++)
                {
                    // DoEvents keeps the UI thread pumping so the closing message can show and be
                    // captured; 600 rounds of 50 ms give the backend about 30 seconds.
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }
            }
            // Killed only when the wait ran out, so a backend that hangs does not outlive the
            // test.
            if (!objBackend.HasExited)
                objBackend.Kill();
            ClsData.PSTEXE_DEBUG_APPLICATION = false;
        }

        // The store's files below sStore, item ids as "#", sorted.
        private string[] Stored()
        {
            // Paths are relative to the store, and the expected values take '/' as the separator.
            // Any run of 32 hex digits becomes #, so a generated id in a name like <id>_report.txt
            // reads #_report.txt; the ordinal sort fixes the order.
            return Directory.GetFiles(sStore, "*", SearchOption.AllDirectories)
                .Select(f => Regex.Replace(f.Substring(sStore.Length + 1), "[0-9a-f]{32}", "#")).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        [Theory]
        [InlineData("365")]
        [InlineData("LIVE")]
        public void FoldersAndItemsArriveInTheMailboxOfTheirRowAndTheTrialCapHolds(string sType)
        {
            // Three pairs: Inbox goes to the second account, while Calendar and the bulk folder go
            // to the admin account.
            Export(sType, "Inbox", "alice@example.com", "Calendar", "admin@example.com", "Bulk", "admin@example.com");
            string[] sFiles = Stored();
            // The bulk folder is checked separately because its count is capped rather than fixed;
            // the other four files are one calendar item, two Inbox mails and a _report file whose
            // text is checked below.
            Assert.Equal(new[] { "admin@example.com/Calendar/#.txt", "alice@example.com/Inbox/#.txt", "alice@example.com/Inbox/#.txt", "alice@example.com/Inbox/#_report.txt" },
                sFiles.Where(f => !f.Contains("/Bulk/")));
            // Of the 35 bulk mails, between MAX_DEMO_MAIL_CNT and one more must arrive.
            Assert.InRange(sFiles.Count(f => f.StartsWith("admin@example.com/Bulk/")), ClsData.MAX_DEMO_MAIL_CNT, ClsData.MAX_DEMO_MAIL_CNT + 1);
            string sText = string.Join("\n", Directory.GetFiles(sStore, "*.txt", SearchOption.AllDirectories).Select(File.ReadAllText));
            Assert.Contains("Subject: Hello Alice", sText);
            Assert.Contains("Subject: Team meeting", sText);
            // Single also proves that exactly one _report file reached the store.
            Assert.Equal("quarterly numbers\r\n", File.ReadAllText(Directory.GetFiles(sStore, "*_report.txt", SearchOption.AllDirectories).Single()));
        }

        [Fact]
        public void ContactKeepsItsEmailAddressAndPhones()
        {
            Export("365", "Contacts", "alice@example.com");
            string sText = File.ReadAllText(Directory.GetFiles(Path.Combine(sStore, "alice@example.com", "Contacts")).Single());
            // Contact fields are written as bracketed key/value pairs; the test matches the first
            // email slot and the business phone.
            Assert.Contains("EmailAddresses: [EmailAddress1, john.smith@example.com]", sText);
            Assert.Contains("[BusinessPhone, 555 0100 123]", sText);
        }

        // A click refused for a row with no target, then Calendar unchecked and Contacts given another target: the
        // second click takes the rows and targets as they now stand.
        [Fact]
        public void SecondExportClickTakesTheRowsAsTheyNowStand()
        {
            // Three folders are ticked directly and getAllMailboxes is called instead of the menu,
            // so no export-type or sign-in dialog runs; the two statics below give the target type
            // and the account list the grid offers.
            TreeNode nodeMailbox = Find<TreeView>(objMain, "TreeViewObleZo").Nodes[0].Nodes[0];
            foreach (TreeNode node in nodeMailbox.Nodes.Cast<TreeNode>().Where(n => n.Text == "Calendar" || n.Text == "Contacts" || n.Text == "Inbox"))
                node.StateImageIndex = 1;
            // Cleared again after the dialog so that later tests see no target type.
            ClsData.OFFICE365_LIVEEXCHANGE = "365";
            ClsData.LST_365_EXCH_MAILBOX = new System.Collections.Generic.List<string> { "admin@example.com", "alice@example.com" };
            string sContacts = "";
            using (MessageBoxes boxes = new MessageBoxes())
            {
                Answer(f =>
                {
                    DataGridViewRow[] rows = Find<DataGridView>(f, "lstMailboxes").Rows.Cast<DataGridViewRow>().ToArray();
                    // Finds a row by the end of its source path; Single throws if two rows end
                    // alike.
                    Func<string, DataGridViewRow> row = s => rows.Single(r => r.Cells[1].Value.ToString().EndsWith(s));
                    // Inbox still has no target, so this first click is refused with the message
                    // asserted after the dialog.
                    row("Calendar").Cells[2].Value = row("Contacts").Cells[2].Value = "alice@example.com";
                    Find<Button>(f, "cmdExport").PerformClick();
                    // Unchecking column 0 drops Calendar from the selection; Contacts and Inbox
                    // now both go to the admin account.
                    row("Calendar").Cells[0].Value = false;
                    row("Contacts").Cells[2].Value = row("Inbox").Cells[2].Value = "admin@example.com";
                    // Lower-cased, as the key is looked up in MultipleMailboxes365Hash.
                    sContacts = row("Contacts").Cells[1].Value.ToString().ToLower();
                    Find<Button>(f, "cmdExport").PerformClick();
                }, () => objMain.getAllMailboxes(false));
                // StartsWith, since the second click may add further messages after the refusal.
                Assert.StartsWith("One or more corresponding Mailboxes from 'OFFICE 365' has not been selected.", boxes.All);
            }
            ClsData.OFFICE365_LIVEEXCHANGE = "";
            // Only Contacts and Inbox appear, each as path####number####, which shows the second
            // click rebuilt the list and left out the unchecked row.
            Assert.Matches("^[^#]*Contacts####[0-9]+####[^#]*Inbox####[0-9]+####$", ClsData.sMultipleMailboxes.ToString());
            Assert.Equal("admin@example.com", ClsData.MultipleMailboxes365Hash[sContacts]);
        }

        [Fact]
        public void MailToTwoPeopleKeepsEachAsARecipient()
        {
            // A separate source holding one folder and one item with two recipients separated by a
            // semicolon.
            SampleMailbox mailbox = new SampleMailbox("Alice Example");
            mailbox.Folders.Add(new SampleFolder("Team"));
            mailbox.Folders[0].Items.Add(new SampleItem { Subject = "For both", From = "Dan <dan@example.com>", To = "alice@example.com; bob@example.com", Body = "n" });
            string sEdb = Path.Combine(sDir, "team.edb");
            SampleEdb.Write(sEdb, EdbLayout.Ex2010, mailbox);
            // Replaces the window from the constructor with one opened on this EDB; the store and
            // its account folders stay as they are.
            objMain.Dispose();
            ClsData.dtEsedbTree.Clear();
            ClsData.LstOnlyTables.Clear();
            Answer(f => { if (f is frmChooseDB) { ((frmChooseDB)f).Edbpath = sEdb; f.Hide(); } }, () => objMain = new frmMainEDB());
            objMain.Show();
            Export("365", "Team", "alice@example.com");
            string sText = File.ReadAllText(Directory.GetFiles(Path.Combine(sStore, "alice@example.com", "Team")).Single());
            // Both addresses must survive, joined by "; " as in the source.
            Assert.Contains("ToRecipients: alice@example.com; bob@example.com", sText);
        }

        [Fact]
        public void AnItemTheServerDoesNotSaveIsTraced()
        {
            // alice's Inbox takes no new item: it leads where no file can be made, even by root.
            Process.Start("ln", "-s /proc/self \"" + Path.Combine(sStore, "alice@example.com", "Inbox") + "\"").WaitForExit();
            // The export then cannot save the item in that folder, and the failure has to reach
            // the trace file.
            Export("365", "Inbox", "alice@example.com");
            // The trace lives under the application data folder rather than sDir, so it may hold
            // lines from earlier runs; matching this run's unique store path keeps those from
            // counting.
            string sTrace = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObleZo", "mailtrace.txt");
            Assert.Contains(File.ReadAllLines(sTrace), s => s.Contains("Error in Import365OnlineServer 1 : ") && s.Contains(sStore));
        }

        [Fact]
        public void UnknownUserIsRefusedAndNothingIsExported()
        {
            // Only two dialogs are expected: the export type, and the sign-in that is cancelled
            // after its refused Connect.
            using (MessageBoxes boxes = new MessageBoxes())
            {
                Answer(f =>
                {
                    if (f is frmExportType)
                        Find<RadioButton>(f, "rad365").Checked = true;
                    else
                    {
                        // An account the sign-in rejects; the domain box keeps the value the
                        // dialog starts with.
                        Find<TextBox>(f, "txtUserName").Text = "nobody@example.com";
                        Find<TextBox>(f, "txtPassword").Text = "secret";
                    }
                    Find<Button>(f, f is frmExportType ? "btnContinue" : "btnConnect").PerformClick();
                    // A failed Connect leaves the sign-in open, and Cancel ends it so the export
                    // call can return.
                    if (f is frmExchangeLogin)
                        Find<Button>(f, "btnCancel").PerformClick();
                }, () =>
                {
                    // Ticks the first mailbox node itself rather than a folder under it.
                    Find<TreeView>(objMain, "TreeViewObleZo").Nodes[0].Nodes[0].StateImageIndex = 1;
                    objMain.mnuExportAllMailboxes_Click(null, EventArgs.Empty);
                });
                // Equal, not Contains: the refusal must be the only message shown.
                Assert.Equal("Unable to connect. Reason: The request failed. The remote server returned an error: (401) Unauthorized.", boxes.All);
            }
            // A refused sign-in leaves no target type set, and nothing in the store.
            Assert.Equal("", ClsData.OFFICE365_LIVEEXCHANGE);
            Assert.Empty(Stored());
        }
    }
}
