/*
 * Runs the EDB viewer end to end through its own forms: each case builds a database with
 * SampleEdb.Write in a fresh temporary folder, opens it with Continue, then drives the tree and
 * the item list by invoking their protected mouse handlers and reads what the controls show. The
 * steps run in that order (write, open, ListFolder, Preview), because each one needs the window
 * the one before left up. The open frmMainEDB is found as the single visible one in
 * Application.OpenForms, so every case hides its window and Dispose hides any that are left; the
 * static tables of ClsData are emptied before each case.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ObleZo.Tests.EdbMaker;
using Xunit;

namespace ObleZo.Tests
{
    // The EDB jobs as the program joins them: Continue on frmEDBOST with EDB ticked builds frmMainEDB, whose constructor
    // gets the file from frmChooseDB, opens it and builds the tree; a click on a folder lists its items, on an item
    // previews it.
    public class EdbTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per case, so each case gets its own folder and cases that all
        /// write sample.edb never share a file.
        /// </summary>
        private readonly string sDir = Path.Combine(Path.GetTempPath(), "edbtests-" + Guid.NewGuid().ToString("N"));

        public EdbTests()
        {
            Directory.CreateDirectory(sDir);
            // One program run opens one EDB: the tree table and table list start empty.
            ClsData.dtEsedbTree.Clear();
            ClsData.LstOnlyTables.Clear();
            Environment.SetEnvironmentVariable("OBLEZO_SMTP_PORT", "1");
        }

        public void Dispose()
        {
            // A failed case leaves its window up; the next one looks for the visible one.
            foreach (frmMainEDB form in Application.OpenForms.OfType<frmMainEDB>().ToList())
                form.Hide();
            Util.DeleteFolder(sDir);
            // Cleared so the value set in the constructor does not outlive the case.
            Environment.SetEnvironmentVariable("OBLEZO_SMTP_PORT", null);
        }

        // frmChooseDB is modal: while it is up, a timer does what its Continue button does after "Yes".
        private static frmEDBOST Continue(string sEdb)
        {
            frmEDBOST objEdbOst = new frmEDBOST();
            objEdbOst.Show();
            // Ticking EDB picks the branch of Continue that goes through frmChooseDB to
            // frmMainEDB.
            Find<CheckBox>(objEdbOst, "chkEDBExport").Checked = true;
            // A Windows Forms timer ticks on the UI thread, so it still fires inside the modal
            // loop of frmChooseDB while PerformClick below has not returned. Ticks that come
            // before the dialog is up do nothing, and using disposes the timer once the click is
            // done.
            using (Timer objTimer = new Timer { Interval = 20 })
            {
                objTimer.Tick += (s, e) =>
                {
                    frmChooseDB objChoose = Application.OpenForms.OfType<frmChooseDB>().FirstOrDefault(f => f.Visible);
                    if (objChoose == null)
                        return;
                    // The path is set before the dialog goes, so Continue reads it as the user's
                    // choice; hiding a modal form ends its ShowDialog.
                    objChoose.Edbpath = sEdb;
                    objChoose.Hide();
                };
                objTimer.Start();
                // Returns only after the whole chain has run: the dialog, then the opening of the
                // file and the tree, or a refusal.
                Find<Button>(objEdbOst, "btnContinue").PerformClick();
            }
            return objEdbOst;
        }

        /// <summary>
        /// Searches every nested control by name and takes the first match; a missing name throws
        /// here as an index error rather than giving null later.
        /// </summary>
        private static T Find<T>(Form form, string sName) where T : Control { return (T)form.Controls.Find(sName, true)[0]; }

        private static void Raise(Control control, string sMethod, EventArgs e)
        {
            // Calls a protected handler such as OnNodeMouseClick by reflection, which raises the
            // control's event to the form's handlers as a real click would.
            control.GetType().GetMethod(sMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
            // Lets queued messages run before the caller reads the list or the preview.
            Application.DoEvents();
        }

        [Theory]
        [InlineData(EdbLayout.Ex2003)]
        [InlineData(EdbLayout.Ex2007)]
        [InlineData(EdbLayout.Ex2010)]
        [InlineData(EdbLayout.Ex2013)]
        public void EdbShowsMailboxFoldersItemsAndMail(EdbLayout layout)
        {
            SampleMailbox[] mailboxes = SampleEdb.Demo();
            // Projects under Inbox checks that a second folder level is kept in the tree.
            mailboxes[0].Folders[0].Subfolders.Add(new SampleFolder("Projects"));
            string sEdb = Path.Combine(sDir, "sample.edb");
            SampleEdb.Write(sEdb, layout, mailboxes);
            frmEDBOST objEdbOst = Continue(sEdb);
            Assert.False(objEdbOst.Visible);
            frmMainEDB form = Application.OpenForms.OfType<frmMainEDB>().Single(f => f.Visible);
            TreeView tree = Find<TreeView>(form, "TreeViewObleZo");
            // Nodes[0] is the top node; its only child must be the one mailbox of Demo.
            TreeNode nodeMailbox = tree.Nodes[0].Nodes.Cast<TreeNode>().Single();
            Assert.Equal("Alice Example", nodeMailbox.Text);
            // Neither the root folder nor Top of Information Store is a node here: the four Demo
            // folders sit straight under the mailbox. They are sorted, so the tree's own order is
            // not checked.
            Assert.Equal("Calendar Contacts Inbox Tasks", string.Join(" ", nodeMailbox.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(s => s)));
            TreeNode nodeInbox = nodeMailbox.Nodes.Cast<TreeNode>().Single(n => n.Text == "Inbox");
            Assert.Equal("Projects", nodeInbox.Nodes.Cast<TreeNode>().Single().Text);

            // The click point is two pixels inside the node's bounds.
            Raise(tree, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(nodeInbox, MouseButtons.Left, 1, nodeInbox.Bounds.X + 2, nodeInbox.Bounds.Y + 2));
            DataGridView list = Find<DataGridView>(form, "listMailView");
            Assert.Equal("Hello Alice|Report attached", string.Join("|", list.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["clSubject"].Value).OrderBy(s => s)));

            DataGridViewRow row = list.Rows.Cast<DataGridViewRow>().Single(r => r.Cells["clSubject"].Value.ToString() == "Report attached");
            // Only this row is selected before the click, so the preview is of this item.
            list.ClearSelection();
            row.Selected = true;
            Raise(list, "OnCellMouseClick", new DataGridViewCellMouseEventArgs(3, row.Index, 2, 2, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
            // The HTML body of Report attached is shown as its text, without the markup.
            Assert.Equal("See the report.", Find<RichTextBox>(form, "RichTextBox").Text.Trim());
            Assert.Equal("report.txt", Find<ListView>(form, "lstMailAttach").Items.Cast<ListViewItem>().Single().Text);
            form.Hide();
        }

        // A 2013 contact whose address carries the EXM1 tag shows the address without it.
        [Fact]
        public void Edb2013ContactAddressLosesItsExm1Tag()
        {
            SampleMailbox mailbox = SampleEdb.Demo()[0];
            // The tag goes into the contact's e-mail, which Blob2013 writes into PropertyBlob.
            mailbox.Folders.Single(f => f.Name == "Contacts").Items[0].Email = "EXM1john.smith@example.com";
            frmMainEDB form = OpenFolder(EdbLayout.Ex2013, mailbox, "Contacts");
            Preview(form, "John Smith");
            Assert.Equal("john.smith@example.com", Find<TextBox>(form, "txtContactEmail").Text);
            form.Hide();
        }

        // A folded From header: its continuation line (below it) joins the sender, and the To header keeps only its own line.
        [Theory]
        [InlineData(EdbLayout.Ex2010)]
        [InlineData(EdbLayout.Ex2013)]
        public void FoldedFromHeaderJoinsItsOwnNextLine(EdbLayout layout)
        {
            SampleMailbox mailbox = new SampleMailbox("Box");
            mailbox.Folders.Add(new SampleFolder("Inbox"));
            // The sender spans two lines (CRLF, then a tab), so the From header that Headers
            // writes is folded, and To follows on the next header line.
            mailbox.Folders[0].Items.Add(new SampleItem { Subject = "Folded", From = "alice@x.org (Alice\r\n\tExample)", To = "bob@y.org", Body = "Text" });
            frmMainEDB form = OpenFolder(layout, mailbox, "Inbox");
            DataGridViewRow row = Find<DataGridView>(form, "listMailView").Rows.Cast<DataGridViewRow>().Single();
            // The window is hidden before the assertion, so a failure does not leave it up.
            form.Hide();
            // The fold reads back as one space, and the To line is not taken into the sender.
            Assert.Equal("alice@x.org (Alice Example)|bob@y.org", row.Cells["clFrom"].Value + "|" + row.Cells["clTo"].Value);
        }

        // A folder table without the name and class columns gives five fields a folder: the mailbox still takes its
        // name from the mailbox table.
        [Fact]
        public void MailboxIsShownWhenItsFolderTableHasNoNameColumn()
        {
            string sEdb = Path.Combine(sDir, "sample.edb");
            string sColumns = SampleEdb.FolderColumns;
            // FolderColumns is static and read by Write, so the change holds only for this Write;
            // finally puts it back for later cases, even when Write throws.
            SampleEdb.FolderColumns = "L3600:Long L3601:Long Q6748:Binary Q6749:Binary Q674a:Binary";
            try
            {
                SampleEdb.Write(sEdb, EdbLayout.Ex2007, SampleEdb.Demo());
            }
            finally
            {
                SampleEdb.FolderColumns = sColumns;
            }
            // Opened in a MessageBoxes scope, as in the refused-file case, which reads the shown
            // texts from All.
            using (new MessageBoxes())
                Continue(sEdb);
            frmMainEDB form = Application.OpenForms.OfType<frmMainEDB>().Single(f => f.Visible);
            form.Hide();
            Assert.Equal("Alice Example", Find<TreeView>(form, "TreeViewObleZo").Nodes[0].Nodes.Cast<TreeNode>().Single().Text);
        }

        // Writes the mailbox, opens it and lists its folder sFolder.
        private frmMainEDB OpenFolder(EdbLayout layout, SampleMailbox mailbox, string sFolder)
        {
            string sEdb = Path.Combine(sDir, "sample.edb");
            SampleEdb.Write(sEdb, layout, mailbox);
            Continue(sEdb);
            frmMainEDB form = Application.OpenForms.OfType<frmMainEDB>().Single(f => f.Visible);
            ListFolder(form, sFolder);
            return form;
        }

        private static void ListFolder(frmMainEDB form, string sFolder)
        {
            TreeView tree = Find<TreeView>(form, "TreeViewObleZo");
            // Nodes[0].Nodes[0] is the first mailbox, so this serves single-mailbox samples.
            // Single throws when the folder name is missing or repeated.
            TreeNode node = tree.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == sFolder);
            Raise(tree, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, node.Bounds.X + 2, node.Bounds.Y + 2));
        }

        private static DataGridViewRow Preview(frmMainEDB form, string sSubject)
        {
            DataGridView list = Find<DataGridView>(form, "listMailView");
            // The subject must be unique in the listed folder.
            DataGridViewRow row = list.Rows.Cast<DataGridViewRow>().Single(r => r.Cells["clSubject"].Value.ToString() == sSubject);
            list.ClearSelection();
            row.Selected = true;
            Raise(list, "OnCellMouseClick", new DataGridViewCellMouseEventArgs(3, row.Index, 2, 2, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
            // The row is returned so a case can read its sender and recipient cells.
            return row;
        }

        // A 2013 item whose HasAttachments is unset has an empty attachment state: it is shown with no attachments.
        [Fact]
        public void Edb2013MailWithNoAttachmentStateIsShown()
        {
            SampleMailbox mailbox = SampleEdb.Demo()[0];
            // HasAttachments is written as null for the first Inbox mail, Hello Alice, which has
            // no attachments.
            mailbox.Folders[0].Items[0].NoAttachmentFlag = true;
            frmMainEDB form = OpenFolder(EdbLayout.Ex2013, mailbox, "Inbox");
            Preview(form, "Hello Alice");
            // RichTextBox gives line ends as \n, so the CRLF in the body reads back as one
            // newline.
            Assert.Equal("First test mail.\nSecond line.", Find<RichTextBox>(form, "RichTextBox").Text.Trim());
            Assert.Empty(Find<ListView>(form, "lstMailAttach").Items);
            form.Hide();
        }

        // An item listed in its folder whose body record is missing: the next item's record (a greater key) must
        // not stand in for it, neither for its sender and recipients in the list nor for its body in the preview.
        [Theory]
        [InlineData(EdbLayout.Ex2007)]
        [InlineData(EdbLayout.Ex2010)]
        public void ItemWithoutItsRecordGetsNoOtherItemsSenderOrBody(EdbLayout layout)
        {
            var inbox = new SampleFolder("Inbox");
            // ListedOnly gives the item a list row and a key but no Msg or Body row. Keys are
            // handed out in order, so the next item holds the next greater key, which is the
            // record that must not stand in.
            inbox.Items.Add(new SampleItem { Subject = "Lost record", From = "dan@example.com", ListedOnly = true });
            inbox.Items.Add(new SampleItem { Subject = "Hello Alice", From = "Bob Sender <bob@example.com>", To = "carol@example.com", Body = "Second mail." });
            var mailbox = new SampleMailbox("Alice Example");
            mailbox.Folders.Add(inbox);
            frmMainEDB form = OpenFolder(layout, mailbox, "Inbox");
            DataGridViewRow row = Preview(form, "Lost record");
            // Bob is the next item's sender and Carol its recipient; neither may show in this row.
            Assert.DoesNotContain("bob", row.Cells["clFrom"].Value.ToString());
            Assert.DoesNotContain("carol", row.Cells["clTo"].Value.ToString());
            // The preview must be empty, with no trace of Second mail.
            Assert.Equal("", Find<RichTextBox>(form, "RichTextBox").Text.Trim());
            form.Hide();
        }

        // A contact's address stored with its "SMTP:" prefix, and a task's reminder date (converted as its start is).
        [Theory]
        [InlineData(EdbLayout.Ex2007)]
        [InlineData(EdbLayout.Ex2010)]
        public void ContactAddressLosesItsPrefixAndTaskReminderIsADate(EdbLayout layout)
        {
            var contacts = new SampleFolder("Contacts", "IPF.Contact");
            // The e-mail goes into S8010 with its SMTP: prefix.
            contacts.Items.Add(new SampleItem { Kind = ItemKind.Contact, Subject = "John Smith", GivenName = "John", Surname = "Smith", Email = "SMTP:john.smith@example.com" });
            var tasks = new SampleFolder("Tasks", "IPF.Task");
            DateTime start = new DateTime(2024, 3, 7, 9, 0, 0);
            // The reminder equals the start, so both dates must read back as the same text.
            tasks.Items.Add(new SampleItem { Kind = ItemKind.Task, Subject = "Write summary", Start = start, Due = start.AddDays(1), Reminder = start });
            var mailbox = new SampleMailbox("Alice Example");
            mailbox.Folders.AddRange(new[] { contacts, tasks });
            frmMainEDB form = OpenFolder(layout, mailbox, "Contacts");
            Preview(form, "John Smith");
            Assert.Equal("john.smith@example.com", Find<TextBox>(form, "txtContactEmail").Text);
            ListFolder(form, "Tasks");
            Preview(form, "Write summary");
            // The reminder has no text box: it is read from the form's private HashConCalTask
            // table under REMINDERDATE.
            var hash = (System.Collections.Hashtable)typeof(frmMainEDB).GetField("HashConCalTask", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            // Checked as non-empty first, so the equality below cannot pass with two empty values.
            Assert.NotEqual("", Find<TextBox>(form, "txtTasksStDate").Text);
            Assert.Equal(Find<TextBox>(form, "txtTasksStDate").Text, hash["REMINDERDATE"]);
            form.Hide();
        }

        // Text and long text columns in the single-byte code page (1252): folder names, subjects, senders and
        // attachment names.
        [Theory]
        [InlineData(EdbLayout.Ex2007)]
        [InlineData(EdbLayout.Ex2010)]
        public void SingleByteTextColumnsAreRead(EdbLayout layout)
        {
            SampleMailbox mailbox = SampleEdb.Demo()[0];
            // With 1252, this mailbox's text columns turn single-byte, and so do those of Msg and
            // 1-23, which take the highest code page of all mailboxes.
            mailbox.TextCodepage = 1252;
            frmMainEDB form = OpenFolder(layout, mailbox, "Inbox");
            DataGridView list = Find<DataGridView>(form, "listMailView");
            Assert.Equal("Hello Alice|Report attached", string.Join("|", list.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["clSubject"].Value).OrderBy(s => s)));
            // Shows that a single-byte sender address is read into the row returned by Preview.
            Assert.Contains("carol@example.com", Preview(form, "Report attached").Cells["clFrom"].Value.ToString());
            Assert.Equal("report.txt", Find<ListView>(form, "lstMailAttach").Items.Cast<ListViewItem>().Single().Text);
            form.Hide();
        }

        [Fact]
        public void FileThatIsNoEdbIsRefusedAndTheSourceCanBeChosenAgain()
        {
            string sFile = Path.Combine(sDir, "notes.edb");
            // Plain text under an .edb name: opening it must fail and be reported.
            File.WriteAllText(sFile, new string('x', 9000));
            frmEDBOST objEdbOst;
            using (MessageBoxes boxes = new MessageBoxes())
            {
                objEdbOst = Continue(sFile);
                Assert.Contains("Unable to open the Exchange Server database (EDB) file", boxes.All);
            }
            // The source form stays shown and enabled, so another file or source can be picked.
            Assert.True(objEdbOst.Visible && objEdbOst.Enabled);
            Assert.DoesNotContain(Application.OpenForms.OfType<frmMainEDB>(), f => f.Visible);
            objEdbOst.Hide();
        }
    }
}
