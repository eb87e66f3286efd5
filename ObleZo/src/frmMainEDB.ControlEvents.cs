/*
 * Event handlers for the main mailbox browser form: folder-group buttons and the two folder-filter
 * check boxes rebuild the tree through ClsMain.CreateTree, and the mail grid handlers paint header
 * icons, select a row and either open it or show a save-as menu. The shared settings these
 * handlers read and write live in static ClsData fields (ispub, sEDBPath,
 * ONLY_USER_FOLDER_DISPLAY, REDEMPTION_OBJPARAM, nSaveAsEmlMhtMsgHtmlTxtRtf). A custom sort
 * comparer orders the grid's date, size and text columns.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Globalization;

namespace ObleZo
{
    public partial class frmMainEDB : System.Windows.Forms.Form
    {

        #region "Events"
       
        private void outlookBar2_Click(object sender, OutlookStyleControls.OutlookBar.ButtonClickEventArgs e)
        {
            ClsMain main = new ClsMain();
            // IndexOf gives -1 if the button is not in the collection, and any index above 3 is
            // also unmatched; both reach the default case and load the "tasks" view.
            int index = this.outlookBar2.Buttons.IndexOf(e.SelectedButton);
            // When ClsData.ispub is true, every button shows the "all" tree.
            if (ClsData.ispub == true)
                index = 0;

            switch (index)
            {
                default:
                    main.CreateTree(ref TreeViewObleZo, ClsData.sEDBPath, "tasks");
                    break;
                case 0:
                    main.CreateTree(ref TreeViewObleZo, ClsData.sEDBPath, "all");
                    break;
                case 1:
                    main.CreateTree(ref TreeViewObleZo, ClsData.sEDBPath, "mail");
                    break;
                case 2:
                    main.CreateTree(ref TreeViewObleZo, ClsData.sEDBPath, "contacts");
                    break;
                case 3:
                    main.CreateTree(ref TreeViewObleZo, ClsData.sEDBPath, "calendar");
                    break;

            }
        }

        private void btnHelp_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The page opens through the shell, and any failure to start it is silently
                // ignored.
                System.Diagnostics.Process.Start("https://www.vendor.example/pages/faq.html");
            }
            catch { }
        }

      


        private void listMailView_CellPainting(object sender, System.Windows.Forms.DataGridViewCellPaintingEventArgs e)
        {
            System.Drawing.Point startpoint;
            int x;
            System.Drawing.Point checkboxpoint;
            int checkboxOffsetX;
            // RowIndex -1 is the column header row, so only the header cells of the first two
            // columns are custom painted; all other cells keep the grid's default painting.
            if ((e.ColumnIndex == 0) && (e.RowIndex == -1))
            {

                //Erase the header cell    
                e.PaintBackground(e.ClipBounds, false);
                //Draw the checkbox image at the center of the header cell       
                startpoint = e.CellBounds.Location;
                // Centers the icon horizontally, for example a 40 pixel wide cell and a 16 pixel
                // image give an offset of 12. The vertical offset is a fixed 8 pixels rather than
                // centered.
                x = (e.CellBounds.Width - this.imageList1.ImageSize.Width) / 2;
                startpoint.X += x;
                startpoint.Y += 8;
                // Image 9 of imageList1 goes in the first column header and image 23 in the
                // second.
                imageList1.Draw(e.Graphics, startpoint, 9);
                //Mark the event as handled, so no further events for Paint occur.       
                e.Handled = true;
            }


            if ((e.ColumnIndex == 1) && (e.RowIndex == -1))
            {

                //Erase the header cell    
                e.PaintBackground(e.ClipBounds, false);
                //Draw the checkbox image at the center of the header cell       
                checkboxpoint = e.CellBounds.Location;
                checkboxOffsetX = (e.CellBounds.Width - this.imageList1.ImageSize.Width) / 2;
                checkboxpoint.X += checkboxOffsetX;
                checkboxpoint.Y += 8;
                imageList1.Draw(e.Graphics, checkboxpoint, 23);
                //Mark the event as handled, so no further events for Paint occur.       
                e.Handled = true;
            }
        }

        private void listMailView_CellMouseClick(object sender, System.Windows.Forms.DataGridViewCellMouseEventArgs e)
        {
            int iSelRows = this.listMailView.SelectedRows.Count;

            // Only a single selected row is acted on; with none or several, the click does nothing
            // and the menu state below stays as it was.
            if (iSelRows == 0 || iSelRows > 1)
            {
                return;
            }


            System.Windows.Forms.DataGridViewRow dgRow = this.listMailView.SelectedRows[0];

            if (dgRow == null)
                return;

            // The row's Tag holds the key that identifies the item, and it is passed on to
            // listMailView_ClickEvent.
            string key = dgRow.Tag.ToString();
            // Save-as menu items, the stored subject and the shared Redemption parameter list are
            // reset on every click, so state from an earlier selection is never reused.
            this.saveAsToolStripMenuItem.Visible = false;
            sEmlMHTFileNameSubject = "";
            this.eMLToolStripMenuItem.Visible = false;
            ClsData.REDEMPTION_OBJPARAM.Clear();

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // A left click resets the save-as mode to 0 before the item is opened.
                ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf = 0;
                listMailView_ClickEvent(key);
            }
            else
            {
                // Any non-left button makes the save-as items visible and pops the context menu at
                // the mouse pointer.
                saveAsToolStripMenuItem.Visible = true;
                eMLToolStripMenuItem.Visible = true;
                this.contextMenuSaveAs.Show(System.Windows.Forms.Cursor.Position);
            }
        }

        private void listMailView_CellMouseDown(object sender, System.Windows.Forms.DataGridViewCellMouseEventArgs e)
        {
            // Runs before CellMouseClick, so a right click first selects the row under the pointer
            // and the click handler then works on that row; header clicks (RowIndex -1) are
            // ignored.
            if (this.listMailView.RowCount > 0 && e.RowIndex >= 0)
            {
                this.listMailView.Rows[e.RowIndex].Selected = true;
                this.listMailView.Focus();
            }
        }

        private void btnViewLog_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The report is looked up as Report.txt in the Session folder under the startup
                // directory, with the path pieces joined by Util.FormatFolderPath.
                if (System.IO.File.Exists(Util.FormatFolderPath(System.Windows.Forms.Application.StartupPath) + Util.FormatFolderPath("Session") + "Report.txt"))
                {
                    System.Diagnostics.Process.Start("notepad.exe", Util.FormatFolderPath(System.Windows.Forms.Application.StartupPath) + Util.FormatFolderPath("Session") + "Report.txt");
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Unable to open the file. Try again. \n\nNote: Ensure that you have performed the export operation and only the latest export operation report can be viewed.", "ObleZo");
                }
            }
            catch
            {
                // A failure to start the editor shows the same message as a missing file.
                System.Windows.Forms.MessageBox.Show("Unable to open the file. Try again. \n\nNote: Ensure that you have performed the export operation and only the latest export operation report can be viewed.", "ObleZo");
            }
        }
      

        private void chkOnlyUserFolders_CheckedChanged(object sender, System.EventArgs e)
        {
            ClsMain main = new ClsMain();
            // These two check boxes are kept opposite: setting Checked on one raises the other's
            // CheckedChanged, so the handlers call each other.
            if (chkOnlyUserFolders.CheckState == System.Windows.Forms.CheckState.Checked)
            {
                chkAllFolders.Checked = false;
                ClsData.ONLY_USER_FOLDER_DISPLAY = true;
                main.CreateTree(ref TreeViewObleZo, ClsData.sEDBPath, "all");
            }
            else
            {
                // Unchecking asks before showing system folders. Yes checks chkAllFolders and
                // rebuilds the full tree.
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("Would you like to display all the folders (Users and System folders) from your Mailboxes?", "ObleZo", System.Windows.Forms.MessageBoxButtons.YesNo);
                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    chkAllFolders.Checked = true;
                    ClsData.ONLY_USER_FOLDER_DISPLAY = false;
                    main.CreateTree(ref TreeViewObleZo, ClsData.sEDBPath, "all");
                }
                else
                {
                    // On No, rechecking chkOnlyUserFolders re-enters this handler through its
                    // checked branch, which sets the user-only flag and rebuilds the tree again.
                    chkAllFolders.Checked = false;
                    chkOnlyUserFolders.Checked = true;
                }
            }
        }

        private void chkAllFolders_CheckedChanged(object sender, System.EventArgs e)
        {
            if (chkAllFolders.CheckState == System.Windows.Forms.CheckState.Checked)
            {
                chkOnlyUserFolders.Checked = false;
            }
            else
            {
                // Unchecking this box rechecks chkOnlyUserFolders, whose handler then rebuilds the
                // tree with only user folders.
                chkOnlyUserFolders.Checked = true;
                ClsData.ONLY_USER_FOLDER_DISPLAY = true;
            }
        }

        private void listMailView_SortCompare(object sender, System.Windows.Forms.DataGridViewSortCompareEventArgs e)
        {
            try
            {
                //Sort the custom folder here to get the correct datetime order by string datetime
                string datetimeColumnName = string.Empty;
                // The two time columns are compared as parsed dates rather than text, so that day
                // and month order follow the values rather than the characters.
                if (e.Column.Name == "clReceivedTime")
                {
                    datetimeColumnName = "clReceivedTime";
                }
                else if (e.Column.Name == "clSentTime")
                {
                    datetimeColumnName = "clSentTime";
                }
                if (!string.IsNullOrEmpty(datetimeColumnName))
                {
                    // Each value must match either the current culture's short date plus long time
                    // pattern or the fixed "yyyy/MM/dd H:mm:ss" form.
                    string dateTimeFormatWithShortTime = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
                    string formatForyyyyMMdd = "yyyy'/'MM'/'dd H':'mm':'ss";
                    string[] datetimeFormats = { dateTimeFormatWithShortTime, formatForyyyyMMdd };

                    // An empty cell stays at 1 January of year 1, so empty times sort before every
                    // real time in ascending order.
                    DateTime d1 = new DateTime(1, 1, 1, 12, 0, 0, 0);
                    string dt1 = listMailView.Rows[e.RowIndex1].Cells[datetimeColumnName].Value.ToString();

                    string dt2 = listMailView.Rows[e.RowIndex2].Cells[datetimeColumnName].Value.ToString();
                    if (!string.IsNullOrEmpty(dt1))
                    {
                        // ParseExact throws on text matching neither format; the outer catch then
                        // swallows it, e.Handled stays false, and the grid falls back to its own
                        // comparison for that pair.
                        d1 = DateTime.ParseExact(dt1, datetimeFormats, CultureInfo.CurrentCulture, DateTimeStyles.None);
                    }
                    DateTime d2 = new DateTime(1, 1, 1, 12, 0, 0, 0);
                    if (!string.IsNullOrEmpty(dt2))
                    {
                        d2 = DateTime.ParseExact(dt2, datetimeFormats, CultureInfo.CurrentCulture, DateTimeStyles.None);
                    }
                    e.SortResult = System.DateTime.Compare(d1, d2);
                }
                else if (e.Column.Name == "clSize")
                {
                    Int64 nSize1 = 0;
                    Int64 nSize2 = 0;
                    try
                    {
                        // Text that is empty or not a plain integer leaves the size at 0.
                        // Comparing numerically puts "512" before "2048", where a text comparison
                        // would reverse them.
                        Int64.TryParse(Convert.ToString(listMailView.Rows[e.RowIndex1].Cells["clSize"].Value), out nSize1);
                        Int64.TryParse(Convert.ToString(listMailView.Rows[e.RowIndex2].Cells["clSize"].Value), out nSize2);
                    }
                    catch
                    {

                    }
                    e.SortResult = nSize1.CompareTo(nSize2);
                }
                else
                {
                    string str1 = "";
                    string str2 = "";
                    try
                    {
                        // A null cell makes ToString throw; the catch leaves that string, and any
                        // not yet read, as "", so null cells sort as empty text.
                        str1 = listMailView.Rows[e.RowIndex1].Cells[e.Column.Name].Value.ToString();
                        str2 = listMailView.Rows[e.RowIndex2].Cells[e.Column.Name].Value.ToString();
                        
                    }
                    catch
                    {

                    }
                    str1 = str1.Trim();
                    str2 = str2.Trim();
                    // String.CompareTo uses the current culture's rules, after both values are
                    // trimmed.
                    e.SortResult = str1.CompareTo(str2);
                }
                // We handled sorting for this column. 
                e.Handled = true;
            }
            catch { }
        }

        #endregion

        #region "Functions"
        #endregion

        private void frmMainEDB_Shown(object sender, System.EventArgs e)
        {
            // Brings the form to the foreground once it is first displayed.
            this.Activate();
        }


        private void lstTasksAttach_Click(object sender, System.EventArgs e)
        {
            // The attachment lists do not open attachments; each of the four click handlers only
            // shows this same notice.
            System.Windows.Forms.MessageBox.Show("Export Mailboxes / Folders to PST / Office 365 / Live Exchange Server to view the attachment", "ObleZo", System.Windows.Forms.MessageBoxButtons.OK);
        }

        private void lstCalAttach_Click(object sender, System.EventArgs e)
        {
            System.Windows.Forms.MessageBox.Show("Export Mailboxes / Folders to PST / Office 365 / Live Exchange Server to view the attachment", "ObleZo", System.Windows.Forms.MessageBoxButtons.OK);
        }

        private void lstContactAttachment_Click(object sender, System.EventArgs e)
        {
            System.Windows.Forms.MessageBox.Show("Export Mailboxes / Folders to PST / Office 365 / Live Exchange Server to view the attachment", "ObleZo", System.Windows.Forms.MessageBoxButtons.OK);
        }

        private void lstMailAttach_Click(object sender, System.EventArgs e)
        {
            System.Windows.Forms.MessageBox.Show("Export Mailboxes / Folders to PST / Office 365 / Live Exchange Server to view the attachment", "ObleZo", System.Windows.Forms.MessageBoxButtons.OK);
        }

        protected override void Dispose(bool disposing)
        {
            // Standard designer disposal: the components container is disposed only when called
            // from Dispose(), not from a finalizer, and the base form is always disposed
            // afterward.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
