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
            Util.DeleteFolder(sDir);
            Environment.SetEnvironmentVariable("OBLEZO_SMTP_PORT", null);
        }

        // frmChooseDB is modal: while it is up, a timer does what its Continue button does after "Yes".
        private static frmEDBOST Continue(string sEdb)
        {
            frmEDBOST objEdbOst = new frmEDBOST();
            objEdbOst.Show();
            Find<CheckBox>(objEdbOst, "chkEDBExport").Checked = true;
            using (Timer objTimer = new Timer { Interval = 20 })
            {
                objTimer.Tick += (s, e) =>
                {
                    frmChooseDB objChoose = Application.OpenForms.OfType<frmChooseDB>().FirstOrDefault(f => f.Visible);
                    if (objChoose == null)
                        return;
                    objChoose.Edbpath = sEdb;
                    objChoose.Hide();
                };
                objTimer.Start();
                Find<Button>(objEdbOst, "btnContinue").PerformClick();
            }
            return objEdbOst;
        }

        private static T Find<T>(Form form, string sName) where T : Control { return (T)form.Controls.Find(sName, true)[0]; }

        private static void Raise(Control control, string sMethod, EventArgs e)
        {
            control.GetType().GetMethod(sMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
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
            mailboxes[0].Folders[0].Subfolders.Add(new SampleFolder("Projects"));
            string sEdb = Path.Combine(sDir, "sample.edb");
            SampleEdb.Write(sEdb, layout, mailboxes);
            frmEDBOST objEdbOst = Continue(sEdb);
            Assert.False(objEdbOst.Visible);
            frmMainEDB form = Application.OpenForms.OfType<frmMainEDB>().Single(f => f.Visible);
            TreeView tree = Find<TreeView>(form, "TreeViewObleZo");
            TreeNode nodeMailbox = tree.Nodes[0].Nodes.Cast<TreeNode>().Single();
            Assert.Equal("Alice Example", nodeMailbox.Text);
            Assert.Equal("Calendar Contacts Inbox Tasks", string.Join(" ", nodeMailbox.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(s => s)));
            TreeNode nodeInbox = nodeMailbox.Nodes.Cast<TreeNode>().Single(n => n.Text == "Inbox");
            Assert.Equal("Projects", nodeInbox.Nodes.Cast<TreeNode>().Single().Text);

            Raise(tree, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(nodeInbox, MouseButtons.Left, 1, nodeInbox.Bounds.X + 2, nodeInbox.Bounds.Y + 2));
            DataGridView list = Find<DataGridView>(form, "listMailView");
            Assert.Equal("Hello Alice|Report attached", string.Join("|", list.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["clSubject"].Value).OrderBy(s => s)));

            DataGridViewRow row = list.Rows.Cast<DataGridViewRow>().Single(r => r.Cells["clSubject"].Value.ToString() == "Report attached");
            list.ClearSelection();
            row.Selected = true;
            Raise(list, "OnCellMouseClick", new DataGridViewCellMouseEventArgs(3, row.Index, 2, 2, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
            Assert.Equal("See the report.", Find<RichTextBox>(form, "RichTextBox").Text.Trim());
            Assert.Equal("report.txt", Find<ListView>(form, "lstMailAttach").Items.Cast<ListViewItem>().Single().Text);
            form.Hide();
        }

        // A 2013 item whose HasAttachments is unset has an empty attachment state: it is shown with no attachments.
        [Fact]
        public void Edb2013MailWithNoAttachmentStateIsShown()
        {
            SampleMailbox[] mailboxes = SampleEdb.Demo();
            mailboxes[0].Folders[0].Items[0].NoAttachmentFlag = true;
            string sEdb = Path.Combine(sDir, "sample.edb");
            SampleEdb.Write(sEdb, EdbLayout.Ex2013, mailboxes);
            Continue(sEdb);
            frmMainEDB form = Application.OpenForms.OfType<frmMainEDB>().Single(f => f.Visible);
            TreeView tree = Find<TreeView>(form, "TreeViewObleZo");
            TreeNode nodeInbox = tree.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Inbox");
            Raise(tree, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(nodeInbox, MouseButtons.Left, 1, nodeInbox.Bounds.X + 2, nodeInbox.Bounds.Y + 2));
            DataGridView list = Find<DataGridView>(form, "listMailView");
            DataGridViewRow row = list.Rows.Cast<DataGridViewRow>().Single(r => r.Cells["clSubject"].Value.ToString() == "Hello Alice");
            list.ClearSelection();
            row.Selected = true;
            Raise(list, "OnCellMouseClick", new DataGridViewCellMouseEventArgs(3, row.Index, 2, 2, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
            Assert.Equal("First test mail.\nSecond line.", Find<RichTextBox>(form, "RichTextBox").Text.Trim());
            Assert.Empty(Find<ListView>(form, "lstMailAttach").Items);
            form.Hide();
        }

        [Fact]
        public void FileThatIsNoEdbIsRefusedAndTheSourceCanBeChosenAgain()
        {
            string sFile = Path.Combine(sDir, "notes.edb");
            File.WriteAllText(sFile, new string('x', 9000));
            frmEDBOST objEdbOst;
            using (MessageBoxes boxes = new MessageBoxes())
            {
                objEdbOst = Continue(sFile);
                Assert.Contains("Unable to open the Exchange Server database (EDB) file", boxes.All);
            }
            Assert.True(objEdbOst.Visible && objEdbOst.Enabled);
            Assert.DoesNotContain(Application.OpenForms.OfType<frmMainEDB>(), f => f.Visible);
            objEdbOst.Hide();
        }
    }
}
