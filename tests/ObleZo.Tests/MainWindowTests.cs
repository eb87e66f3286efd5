/*
 * Builds a small PST with Redemption, opens it in frmMainEDB and drives the window's private
 * controls and handlers through reflection, checking the folder tree under each filter and folder
 * mode, the sort order of the item list, and how the PST output folder is chosen. Modal dialogs
 * are answered by a timer that hands each visible form to a callback. Each test gets its own temp
 * folder and form, and ClsData's static user-folder flag is set before the form opens.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ObleZo.Tests
{
    // The main window's own jobs on a PST opened as frmEDBOST opens it: the tree filter (J6), user / all folders (J7),
    // sorting the item list (J9) and the PST output folder (J12).
    public class MainWindowTests : IDisposable
    {
        /// <summary>
        /// A fresh directory per test class instance, so each xUnit test builds and deletes its own
        /// PST.
        /// </summary>
        private readonly string sDir = Path.Combine(Path.GetTempPath(), "mainwintests-" + Guid.NewGuid().ToString("N"));
        private readonly frmMainEDB frm;

        // Top of Personal Folders: Inbox (mail "Old", sent 1 Dec 2023, ~15 KB, and "New", sent 4 Mar 2024, ~6 KB) with
        // Projects (mail) holding Project Contacts, and Contacts, Calendar, Tasks and the system folder Sync Issues.
        public MainWindowTests()
        {
            Directory.CreateDirectory(sDir);
            string sPst = Path.Combine(sDir, "box.pst");
            Redemption.RDOSession objSession = RedemptionLoader.new_RDOSession();
            Redemption.RDOPstStore objStore = objSession.LogonPstStore(sPst, 1, "Box");
            Redemption.RDOFolder objRoot = objSession.GetFolderFromID(objStore.IPMRootFolder.EntryID, objStore.EntryID, 0);
            Redemption.RDOFolder objInbox = objRoot.Folders.Add("Inbox", "IPF.Note");
            foreach (var item in new[] { new { Subject = "Old", Sent = new DateTime(2023, 12, 1, 8, 0, 0), Size = 8000 }, new { Subject = "New", Sent = new DateTime(2024, 3, 4, 8, 0, 0), Size = 3000 } })
            {
                Redemption.RDOMail objMail = objInbox.Items.Add("IPM.Note");
                // The body lengths of 8000 and 3000 characters make the two mails' sizes differ in
                // digit count, which the size sort test relies on.
                objMail.Subject = item.Subject; objMail.Body = new string('x', item.Size); objMail.To = "Bob <b@y.org>"; objMail.SentOn = objMail.ReceivedTime = item.Sent;
                objMail.Save();
            }
            objInbox.Folders.Add("Projects", "IPF.Note").Folders.Add("Project Contacts", "IPF.Contact");
            objRoot.Folders.Add("Contacts", "IPF.Contact");
            objRoot.Folders.Add("Calendar", "IPF.Appointment");
            objRoot.Folders.Add("Tasks", "IPF.Task");
            objRoot.Folders.Add("Sync Issues", "IPF.Note");
            // The flag is static and is read when the form builds its tree, so it must be set
            // before OpenMain. Tests in the assembly run one at a time, so other classes do not
            // see it change midway.
            ClsData.ONLY_USER_FOLDER_DISPLAY = true;
            frm = SamplePst.OpenMain("PST", sPst);
            frm.Show();
        }

        /// <summary>
        /// The form that opened box.pst is disposed before the directory holding it is deleted.
        /// </summary>
        public void Dispose()
        {
            frm.Dispose();
            Util.DeleteFolder(sDir);
        }

        /// <summary>
        /// GetField returns null for a wrong name, so a renamed private field fails here with a
        /// NullReferenceException.
        /// </summary>
        private T Field<T>(string sName) => (T)typeof(frmMainEDB).GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm);

        /// <summary>
        /// Renders a subtree as Text[child,child], recursing into each child in order, e.g.
        /// Inbox[Projects[Project Contacts]].
        /// </summary>
        private static string Tree(TreeNode node) => node.Text + (node.Nodes.Count == 0 ? "" : "[" + string.Join(",", node.Nodes.Cast<TreeNode>().Select(Tree)) + "]");

        // While it lives, every open form is handed to fnAnswer on each tick, as a user would answer the modal ones.
        private static Timer Answer(Func<Form, bool> fnAnswer)
        {
            Timer objTimer = new Timer { Interval = 20 };
            // OpenForms is copied with ToList because answering can close a form while the
            // collection is being read. Any stops at the first form the callback handles, so at
            // most one form is answered per tick.
            objTimer.Tick += (s, e) => Application.OpenForms.Cast<Form>().ToList().Any(f => f.Visible && fnAnswer(f));
            objTimer.Start();
            return objTimer;
        }

        private static bool Click(Form objForm, string sButton)
        {
            // Only the form's direct controls are searched. A missing button gives false, so the
            // timer moves on to the next form.
            Button objButton = objForm.Controls.OfType<Button>().FirstOrDefault(b => b.Text == sButton);
            objButton?.PerformClick();
            return objButton != null;
        }

        [Fact]
        public void TreeFilterAndUserFolderChoiceBuildTheirTrees()
        {
            OutlookStyleControls.OutlookBar bar = Field<OutlookStyleControls.OutlookBar>("outlookBar2");
            MethodInfo onMouseUp = bar.GetType().GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance);
            Func<int, string> fnFilter = i =>
            {
                // A Y of i button heights plus 5 falls inside the i-th button of the bar, so
                // OnMouseUp picks filter i: 0 all kinds, 1 mail, 2 contacts, 3 calendar, 4 tasks.
                onMouseUp.Invoke(bar, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, i * bar.ButtonHeight + 5, 0) });
                return Tree(Field<TreeView>("TreeViewObleZo").Nodes[0].Nodes[0]);
            };
            // Only user folders: the top folder and system folders are hidden; a folder of the chosen kind below one of
            // another kind keeps its place under the nearest folder shown.
            Assert.Equal("box[Calendar,Contacts,Inbox[Projects[Project Contacts]],Tasks]", fnFilter(0));
            // Under the mail filter Projects stays under Inbox, but its contact subfolder is
            // dropped.
            Assert.Equal("box[Inbox[Projects]]", fnFilter(1));
            Assert.Equal("box[Contacts,Project Contacts]", fnFilter(2));
            Assert.Equal("box[Calendar]", fnFilter(3));
            Assert.Equal("box[Tasks]", fnFilter(4));

            // Checking All folders raises a question that must be answered Yes before the tree is
            // rebuilt.
            using (Answer(f => Click(f, "Yes")))
                Field<CheckBox>("chkAllFolders").Checked = true;
            Assert.False(Field<CheckBox>("chkOnlyUserFolders").Checked);
            Assert.Equal("box[Top of Personal Folders[Calendar,Contacts,Inbox[Projects[Project Contacts]],Sync Issues,Tasks]]", Tree(Field<TreeView>("TreeViewObleZo").Nodes[0].Nodes[0]));
            // Even with all folders shown, a kind filter drops Top of Personal Folders, since it
            // is not a calendar folder.
            Assert.Equal("box[Calendar]", fnFilter(3));

            Field<CheckBox>("chkAllFolders").Checked = false;
            Assert.True(Field<CheckBox>("chkOnlyUserFolders").Checked);
            Assert.Equal("box[Calendar,Contacts,Inbox[Projects[Project Contacts]],Tasks]", Tree(Field<TreeView>("TreeViewObleZo").Nodes[0].Nodes[0]));
        }

        [Fact]
        public void ItemListSortsDatesAsDatesAndSizesAsNumbers()
        {
            // Nodes[0] is the file node and its first child is the store node box, whose children
            // are the top folders.
            TreeNode nodeInbox = Field<TreeView>("TreeViewObleZo").Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Inbox");
            typeof(frmMainEDB).GetMethod("TreeViewObleZo_NodeMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(frm, new object[] { nodeInbox.TreeView, new TreeNodeMouseClickEventArgs(nodeInbox, MouseButtons.Left, 1, nodeInbox.Bounds.X + 2, nodeInbox.Bounds.Y + 2) });
            DataGridView list = Field<DataGridView>("listMailView");
            Func<string, ListSortDirection, string> fnSort = (sColumn, direction) =>
            {
                list.Sort(list.Columns[sColumn], direction);
                // Each row becomes Subject:value, and the rows are joined by spaces in their
                // displayed order.
                return string.Join(" ", list.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["clSubject"].Value + ":" + r.Cells[sColumn].Value));
            };
            Assert.Equal("Old:" + new DateTime(2023, 12, 1, 8, 0, 0) + " New:" + new DateTime(2024, 3, 4, 8, 0, 0), fnSort("clSentTime", ListSortDirection.Ascending));
            Assert.StartsWith("New:", fnSort("clSentTime", ListSortDirection.Descending));
            // Sizes shown as about 6 and 15: ascending puts New (one digit) before Old (two
            // digits), whereas a text sort would put "15" before "6".
            Assert.Matches("^New:[0-9] Old:[0-9]{2}$", fnSort("clSize", ListSortDirection.Ascending));
        }

        [Fact]
        public void UnwritableOutputFolderIsRefusedAndTheNextChoiceIsTested()
        {
            FolderBrowserDialog dlg = Field<FolderBrowserDialog>("folderBrowserDialog1");
            // /proc stands for a folder the process cannot write to.
            dlg.SelectedPath = "/proc";
            string sMessage = "";
            // The refusal is answered by choosing a folder that can be written.
            using (Answer(f =>
            {
                // Mono's message box keeps its text in the private msgbox_text field. Setting
                // SelectedPath before the box is closed makes the next folder dialog return sDir.
                if (f.GetType().Name.Contains("MessageBox"))
                {
                    sMessage = Convert.ToString(f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                    dlg.SelectedPath = sDir;
                }
                // OK answers both the message box and the folder dialog's form.
                return Click(f, "OK");
            }))
                Field<Button>("btnPSTLocation").PerformClick();
            Assert.Equal(sDir, Field<TextBox>("textPSTLocation").Text);
            // The write test on the chosen folder must not leave its probe file behind.
            Assert.False(File.Exists(Path.Combine(sDir, "tempfile")));
            Assert.Contains("not having required permission", sMessage);
        }
    }
}
