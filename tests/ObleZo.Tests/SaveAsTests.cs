extern alias pst;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MimeKit;
using ObleZo.Tests.EdbMaker;
using Xunit;

namespace ObleZo.Tests
{
    // Save As (J11) as the list's context menu joins it: the menu item sets the type, InitialMsgBeforeExport asks for the
    // folder, the item is rendered again into an EML, and ObleZoPST.exe makes the MSG, HTML, TXT or RTF from it (its
    // loop run in-process as the debug mode's externally started backend).
    public class SaveAsTests : IDisposable
    {
        private readonly string sDir = Path.Combine(Path.GetTempPath(), "saveastests-" + Guid.NewGuid().ToString("N"));
        private readonly string sConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly System.Windows.Forms.Timer objTimer = new System.Windows.Forms.Timer { Interval = 20 };
        private string sEdb, sFolder;

        public SaveAsTests()
        {
            Directory.CreateDirectory(sDir);
            // The app-data folder (commands to the backend) of this test alone.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", sDir);
            ClsData.APPLICATION_TYPE = "EDB";
            ClsData.dtEsedbTree.Clear();
            ClsData.LstOnlyTables.Clear();
            ClsData.PSTEXE_DEBUG_APPLICATION = true;
            // frmChooseDB and the folder browser are modal: the timer does what their buttons do.
            objTimer.Tick += (s, e) =>
            {
                foreach (Form objForm in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToArray())
                {
                    if (objForm is frmChooseDB objChoose)
                    {
                        objChoose.Edbpath = sEdb;
                        objChoose.Hide();
                    }
                    else if (objForm.GetType().Name == "DialogForm")
                    {
                        if (sFolder != null)
                            typeof(FolderBrowserDialog).GetField("selectedPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Get<FolderBrowserDialog>(Application.OpenForms.OfType<frmMainEDB>().Last(), "folderBrowserDialog1"), sFolder);
                        objForm.DialogResult = sFolder == null ? DialogResult.Cancel : DialogResult.OK;
                    }
                }
            };
            objTimer.Start();
        }

        public void Dispose()
        {
            ClsData.PSTEXE_DEBUG_APPLICATION = false;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", sConfig);
            objTimer.Dispose();
            Util.DeleteFolder(sDir);
        }

        private static T Get<T>(object o, string sName) => (T)o.GetType().GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        // The sample EDB's Inbox listed in a shown frmMainEDB.
        private frmMainEDB OpenInbox(SampleMailbox[] mailboxes)
        {
            sEdb = Path.Combine(sDir, "s.edb");
            SampleEdb.Write(sEdb, EdbLayout.Ex2007, mailboxes);
            frmMainEDB form = new frmMainEDB();
            form.Show();
            TreeNode nodeInbox = Get<TreeView>(form, "TreeViewObleZo").Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Inbox");
            typeof(frmMainEDB).GetMethod("TreeViewObleZo_MouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, new TreeNodeMouseClickEventArgs(nodeInbox, MouseButtons.Left, 2, 0, 0) });
            return form;
        }

        // Selects the item and clicks Save As > sType; the folder browser gives sFolder (is cancelled when null), the
        // backend runs when bBackend. The message boxes' text.
        private string SaveAs(frmMainEDB form, string sSubject, string sType, bool bBackend = false)
        {
            Thread objBackend = new Thread(() => typeof(pst::ObleZo.ClsData).Assembly.EntryPoint.Invoke(null, null));
            if (bBackend)
                objBackend.Start();
            DataGridView list = Get<DataGridView>(form, "listMailView");
            DataGridViewRow row = list.Rows.Cast<DataGridViewRow>().First(r => r.Cells["clSubject"].Value.ToString() == sSubject);
            list.ClearSelection();
            row.Selected = true;
            typeof(DataGridView).GetMethod("OnCellMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { new DataGridViewCellMouseEventArgs(3, row.Index, 2, 2, new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0)) });
            ContextMenuStrip menu = Get<ContextMenuStrip>(form, "contextMenuSaveAs");
            menu.Close();
            using (MessageBoxes boxes = new MessageBoxes())
            {
                menu.Items.OfType<ToolStripMenuItem>().Single().DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == sType).PerformClick();
                if (bBackend)
                    objBackend.Join();
                return boxes.All;
            }
        }

        [Theory]
        [InlineData("EML")]
        [InlineData("MHT")]
        [InlineData("MSG")]
        [InlineData("HTML")]
        [InlineData("TXT")]
        [InlineData("RTF")]
        public void MailSavedAsEachTypeKeepsSubjectSenderBodyAndAttachment(string sType)
        {
            sFolder = Path.Combine(sDir, "out");
            Directory.CreateDirectory(sFolder);
            frmMainEDB form = OpenInbox(SampleEdb.Demo());
            Assert.Equal(sType + " file saved successfully!", SaveAs(form, "Report attached", sType, sType != "EML" && sType != "MHT"));
            form.Hide();
            // Only the chosen type is left: the EML that MSG, HTML, TXT and RTF are made from is gone.
            string sFile = Directory.GetFiles(sFolder).Single();
            Assert.Equal("Report attached." + sType, Path.GetFileName(sFile));
            if (sType == "EML")
            {
                MimeMessage message = MimeMessage.Load(sFile);
                Assert.Equal("Report attached", message.Subject);
                Assert.Equal("carol@example.com", message.From.Mailboxes.Single().Address);
                Assert.Contains("See the report.", message.HtmlBody);
                Assert.Equal("report.txt", message.Attachments.Single().ContentDisposition.FileName);
            }
            else if (sType == "MSG")
            {
                using (MsgReader.Outlook.Storage.Message message = new MsgReader.Outlook.Storage.Message(sFile))
                {
                    Assert.Equal("Report attached", message.Subject);
                    Assert.Equal("carol@example.com", message.Sender.Email);
                    Assert.Contains("See the report.", message.BodyHtml);
                    Assert.Equal("report.txt", message.Attachments.Cast<MsgReader.Outlook.Storage.Attachment>().Single().FileName);
                }
            }
            else
            {
                Assert.Contains("See the report.", File.ReadAllText(sFile));
            }
        }

        [Fact]
        public void NoFolderOrAGoneOneStopsWithItsMessageAndNamesFallBackToAGuidOrAFreeName()
        {
            SampleMailbox[] mailboxes = SampleEdb.Demo();
            mailboxes[0].Folders[0].Items.Add(new SampleItem { Subject = new string('x', 300), From = "bob@example.com", To = "alice@example.com", Body = "Long." });
            frmMainEDB form = OpenInbox(mailboxes);
            sFolder = null;
            Assert.Equal("Unable to continue the export operation. Reason: MSG location cannot be empty.", SaveAs(form, "Report attached", "MSG"));
            sFolder = Path.Combine(sDir, "gone");
            Assert.Equal("Unable to continue the export operation. Reason: EML location '" + sFolder + "' does not exists.", SaveAs(form, "Report attached", "EML"));
            // A subject too long for a file name: the file is named after a GUID.
            Directory.CreateDirectory(sFolder);
            Assert.Equal("TXT file saved successfully!", SaveAs(form, new string('x', 300), "TXT", true));
            Assert.Matches("^[0-9a-f-]{36}\\.TXT$", Path.GetFileName(Directory.GetFiles(sFolder).Single()));
            // A file already there stays: the next one gets a free name.
            SaveAs(form, "Report attached", "MSG", true);
            SaveAs(form, "Report attached", "MSG", true);
            form.Hide();
            Assert.Equal(new[] { "Report attached(1).MSG", "Report attached.MSG" }, Directory.GetFiles(sFolder, "*.MSG").Select(Path.GetFileName).OrderBy(s => s));
        }
    }
}
