/*
 * Checks that a PST, or a file given as an OST, opens in frmMainEDB as it should. The tests either
 * build the PST with SamplePst or Redemption, or write a non-PST file. The window's private click
 * handlers are invoked through reflection to load a folder and select a row, and then the preview
 * controls' text, the item grid and the attachment list are read back. A file that is not a PST
 * must leave an error message, set ClsData's error flags and produce an empty tree.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ObleZo.Tests
{
    public class PstSourceTests : IDisposable
    {
        private readonly string sDir = Path.Combine(Path.GetTempPath(), "psttests-" + Guid.NewGuid().ToString("N"));

        public PstSourceTests() { Directory.CreateDirectory(sDir); }

        /// <summary>
        /// Deletes recursively, removing the PSTs written by the tests.
        /// </summary>
        public void Dispose() { Directory.Delete(sDir, true); }

        private static void Call(Form frm, string sMethod, params object[] args)
        {
            // Throws a NullReferenceException if no private instance method has this name.
            frm.GetType().GetMethod(sMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frm, args);
        }

        /// <summary>
        /// Searches nested controls too and takes the first match. If none is found, indexing the
        /// empty result throws.
        /// </summary>
        private static T Find<T>(Form frm, string sName) where T : Control => (T)frm.Controls.Find(sName, true)[0];

        // A left click on the folder's name, then on the item's row; the preview's boxes as "name=text".
        private static string[] Preview(frmMainEDB frm, TreeNode node, int nRow, params string[] sBoxes)
        {
            Call(frm, "TreeViewObleZo_NodeMouseClick", node.TreeView, new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, node.Bounds.X + 2, node.Bounds.Y + 2));
            DataGridView list = Find<DataGridView>(frm, "listMailView");
            // Clears the selection so that the chosen row is the only selected one when the cell
            // click handler runs.
            list.ClearSelection();
            list.Rows[nRow].Selected = true;
            // Simulates a left click on column 3 of row nRow, which fills the preview for that
            // item.
            Call(frm, "listMailView_CellMouseClick", list, new DataGridViewCellMouseEventArgs(3, nRow, 1, 1, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
            return sBoxes.Select(s => s + "=" + Find<Control>(frm, s).Text).ToArray();
        }

        [Fact]
        public void PstShowsItsFolderTreeItemsAndPreviews()
        {
            string sPst = Path.Combine(sDir, "box.pst");
            SamplePst.Create(sPst);
            using (frmMainEDB frm = SamplePst.OpenMain("PST", sPst))
            {
                frm.Show();
                TreeNode nodeFile = Find<TreeView>(frm, "TreeViewObleZo").Nodes[0].Nodes[0];
                // The top node is labelled with the file path and has the store box as its child.
                // The folders are listed in the order Calendar, Contacts, Inbox, Tasks, which the
                // indexes below rely on.
                Assert.Equal(sPst + " > box: Calendar Contacts Inbox Tasks", nodeFile.Parent.Text + " > " + nodeFile.Text + ": " + string.Join(" ", nodeFile.Nodes.Cast<TreeNode>().Select(n => n.Text)));
                TreeNode nodeInbox = nodeFile.Nodes[2];
                Assert.Equal("Sub", nodeInbox.Nodes.Cast<TreeNode>().Single().Text);

                // The body holds non-ASCII characters, so the preview must keep Unicode text
                // intact.
                Assert.Equal(new[] { "txtMailFrom=a@x.org", "txtMailTo=Bob", "txtMailSub=Hi", "txtMailDate=" + SamplePst.Sent, "RichTextBox=Hello ✓ Grüße" },
                    Preview(frm, nodeInbox, 0, "txtMailFrom", "txtMailTo", "txtMailSub", "txtMailDate", "RichTextBox"));
                Assert.Equal("report.txt", Find<ListView>(frm, "lstMailAttach").Items.Cast<ListViewItem>().Single().Text);
                // Cells 2, 3 and 4 hold sender, subject and recipient for each mail.
                Assert.Equal(new[] { "a@x.org|Hi|Bob", "c@x.org|Second|Bob" }, Find<DataGridView>(frm, "listMailView").Rows.Cast<DataGridViewRow>().Select(r => r.Cells[2].Value + "|" + r.Cells[3].Value + "|" + r.Cells[4].Value));
                Assert.Equal(new[] { "RichTextBox=Second body\n" }, Preview(frm, nodeInbox, 1, "RichTextBox"));
                // Moving to a mail without attachments must empty the list rather than keep
                // report.txt.
                Assert.Empty(Find<ListView>(frm, "lstMailAttach").Items);

                // Nodes[1] is Contacts in the order checked above, as Nodes[0] is Calendar and
                // Nodes[3] is Tasks below.
                Assert.Equal(new[] { "txtContactName=John", "txtContactLName=Smith", "txtContactEmail=j@a.com", "txtCompany=Acme", "txtContactMPhone=111", "txtContactHPhone=222", "txtContactBPhone=333", "txtContactAddress=1 Main St" },
                    Preview(frm, nodeFile.Nodes[1], 0, "txtContactName", "txtContactLName", "txtContactEmail", "txtCompany", "txtContactMPhone", "txtContactHPhone", "txtContactBPhone", "txtContactAddress"));
                // The sample appointment ends one hour after it starts, and the task below is due
                // one day after it starts.
                Assert.Equal(new[] { "txtCalSub=Meet", "txtCalLoc=Room 1", "txtCalStTime=" + SamplePst.Start, "txtCalEndTime=" + SamplePst.Start.AddHours(1) },
                    Preview(frm, nodeFile.Nodes[0], 0, "txtCalSub", "txtCalLoc", "txtCalStTime", "txtCalEndTime"));
                Assert.Equal(new[] { "txtTaskSub=Do it", "txtTasksStDate=" + SamplePst.Start, "txtTasksDueDate=" + SamplePst.Start.AddDays(1), "txtTasksStatus=in progress" },
                    Preview(frm, nodeFile.Nodes[3], 0, "txtTaskSub", "txtTasksStDate", "txtTasksDueDate", "txtTasksStatus"));
            }
        }

        [Fact]
        public void PreviewOfABodyWithOnlyAMetaTagShowsItsText()
        {
            string sPst = Path.Combine(sDir, "meta.pst");
            Redemption.RDOSession objSession = RedemptionLoader.new_RDOSession();
            Redemption.RDOPstStore objStore = objSession.LogonPstStore(sPst, 1, "Box");
            Redemption.RDOMail objMail = objSession.GetFolderFromID(objStore.IPMRootFolder.EntryID, objStore.EntryID, 0).Folders.Add("Inbox", "IPF.Note").Items.Add("IPM.Note");
            // An HTML body made only of a meta tag and text, with no html or body element.
            objMail.Subject = "Invoice"; objMail.HTMLBody = "<meta charset=utf-8>Invoice number 3 is due."; objMail.SentOn = objMail.ReceivedTime = SamplePst.Sent;
            objMail.Save();
            using (frmMainEDB frm = SamplePst.OpenMain("PST", sPst))
            {
                frm.Show();
                // This store has only Inbox, so the third level holds that single folder.
                Assert.Equal(new[] { "RichTextBox=Invoice number 3 is due." }, Preview(frm, Find<TreeView>(frm, "TreeViewObleZo").Nodes[0].Nodes[0].Nodes[0], 0, "RichTextBox"));
            }
        }

        [Fact]
        public void FileThatIsNotAPstIsRefused()
        {
            string sPath = Path.Combine(sDir, "bad.ost");
            // Plain text instead of a PST structure, so opening it as an OST must fail.
            File.WriteAllText(sPath, "not a personal folders file");
            // The helper is created before the form, so the error box shown while opening is
            // closed and its text recorded.
            using (MessageBoxes boxes = new MessageBoxes())
            using (frmMainEDB frm = SamplePst.OpenMain("OST", sPath))
            {
                Assert.True(ClsData.FileOpenErrorOST);
                Assert.False(ClsData.DisplayVCPlusRedistMsg);
                Assert.Contains("Unable to open the OST file", boxes.All);
                // A refused file must add no node to the tree.
                Assert.Empty(Find<TreeView>(frm, "TreeViewObleZo").Nodes);
            }
        }
    }
}
