/*
 * A borderless dialog shows a grid of mailboxes or folders with a tick column, a source-name
 * column and a target drop-down column, plus include/exclude filters and a PST split size. The
 * constructor resets shared selection and filter state on ClsData, loads the saved split settings,
 * and labels the grid and button from ClsData.OFFICE365_LIVEEXCHANGE and ClsData.APPLICATION_TYPE.
 * The split handlers write their values to small files and mirror them into ClsData. The export
 * click rebuilds ClsData.sMultipleMailboxes and ClsData.MultipleMailboxes365Hash from the ticked
 * rows, checks that each has a target in Office 365 or Live Exchange mode, copies the filter
 * settings into ClsData and closes. The close picture closes the dialog without copying the
 * filters.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using ObleZo.Properties;

namespace ObleZo
{
    /// <summary>
    /// FormBorderStyle is None, so the Paint handler draws the border and the MouseDown handler
    /// lets the user drag the window.
    /// </summary>
    public class frmMultipleMailbox : Form
    {
        /// <summary>
        /// The Win32 non-client left-button-down message and the caption hit-test code; sending
        /// them together makes Windows start a caption drag.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;

        private System.ComponentModel.IContainer components = null;
        private Label lblMessageTitle;
        private Panel pnl_TopRight;
        private PictureBox pic_Close;
        private Button cmdExport;
        public CheckBox chkSelectAll;
        private Panel panelIncludeExclude;
        private CheckBox chkIncludeExclude;
        private GroupBox grpIncludeExclude;
        private CheckBox chkSubj;
        private CheckBox chkBeforeDate;
        private CheckBox chkAfterDate;
        private TextBox txtSubject;
        private RadioButton radExclude;
        private RadioButton radInclude;
        private DateTimePicker dtpickBeforeDate;
        private DateTimePicker dtpickAfterDate;
        private Label label4;
        private NumericUpDown numPSTSize;
        private CheckBox chkSplitPST;
        /// <summary>
        /// Column 0 holds the tick, column 1 the source name (its Tag is also read on export), and
        /// column 2 the target combo; handlers below index cells by these positions.
        /// </summary>
        public DataGridView lstMailboxes;
        private DataGridViewCheckBoxColumn colCheck;
        private DataGridViewTextBoxColumn clFrom;
        private DataGridViewComboBoxColumn colCombo;
        private CheckBox chkAttach;
        private TextBox txtAttach;


        /// <summary>
        /// Called only from MultipleMailbox_MouseDown to hand a left click to the window manager as
        /// a caption drag.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        
        public frmMultipleMailbox()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Only the before, after and subject flags are cleared here; IncludeExcludeAttachCheck
            // is set only by the export click.
            ClsData.IncludeExcludeBeforeCheck = false;
            ClsData.IncludeExcludeAfterCheck = false;
            ClsData.IncludeExcludeSubjCheck = false;

            grpIncludeExclude.Enabled = false;
            chkIncludeExclude.Checked = false;

            if (chkSplitPST.Checked)
            {
                numPSTSize.Enabled = true;
            }
            else
            {
                numPSTSize.Enabled = false;
            }

            // Assigning Value fires numPSTSize_ValueChanged when the stored size differs from the
            // designer's 100, and that handler rewrites pstsznew.dat and sets bPstSplit to true. A
            // stored size outside the box's range of 1 to the default maximum of 100 makes the
            // assignment throw.
            int nPstsz = Util.ReadSplitPSTSize(ClsData.sAppData);
            numPSTSize.Value = nPstsz;
            ClsData.nPstSplitSize = nPstsz;

            // If the saved value differs from the current check state, chkSplitPST_CheckedChanged
            // runs, rewrites chkpst.dat, sets bPstSplit and re-enables or disables the size box;
            // if it matches, no handler runs.
            chkSplitPST.Checked = Util.ReadPSTSplitCheckBox(ClsData.sAppData);


            ClsData.MultipleMailboxes365Hash.Clear();
            // Length is set to zero before Capacity, because a StringBuilder rejects a Capacity
            // smaller than its current Length.
            ClsData.sMultipleMailboxes.Length = 0;
            ClsData.sMultipleMailboxes.Capacity = 0;


            // Any mode other than "LIVE" or "365" is treated as a PST export, so the target column
            // is hidden and its values are never checked on export.
            if ((ClsData.OFFICE365_LIVEEXCHANGE != "LIVE") && (ClsData.OFFICE365_LIVEEXCHANGE != "365"))
            {
                //EDB/MSG/EDBX
                lstMailboxes.Columns[2].Visible = false;
                lstMailboxes.Columns[1].HeaderText = @"Mailbox / folders from your " + ClsData.APPLICATION_TYPE;
                lblMessageTitle.Text = "Mailboxes / folders selected for PST export";
                cmdExport.Text = "Export " + ClsData.APPLICATION_TYPE + " to PST";
            }
            else
            {
                lstMailboxes.Columns[2].Visible = true;

                // Inside each target mode, the source header and button text follow
                // APPLICATION_TYPE; any value other than "OST" or "PST" gets the EDB wording.
                if (ClsData.OFFICE365_LIVEEXCHANGE == "365")
                {

                    if (ClsData.APPLICATION_TYPE == "OST")
                    {
                        //OST
                        lstMailboxes.Columns[1].HeaderText = @"Mailbox / folders from your OST [Source]";
                        cmdExport.Text = "Export OST to Office 365";

                    }
                    else if (ClsData.APPLICATION_TYPE == "PST")
                    {
                        //PST
                        lstMailboxes.Columns[1].HeaderText = @"Mailbox / folders from your PST [Source]";
                        cmdExport.Text = "Export PST to Office 365";
                    }
                    else //EDB
                    {
                        lstMailboxes.Columns[1].HeaderText = @"Mailbox / folders from your EDB [Source]";
                        cmdExport.Text = "Export EDB to Office 365";
                    }

                    lstMailboxes.Columns[2].HeaderText = @"Select Office 365 Mailbox [Target]";
                    lblMessageTitle.Text = "Mailboxes / folders selected for Office 365 export";
                }
                else if (ClsData.OFFICE365_LIVEEXCHANGE == "LIVE")
                {
                    
                    if (ClsData.APPLICATION_TYPE == "OST")
                    {
                        //OST
                        lstMailboxes.Columns[1].HeaderText = @"Mailbox / folders from your OST [Source]";
                        cmdExport.Text = "Export OST to Live Exchange";

                    }
                    else if (ClsData.APPLICATION_TYPE == "PST")
                    {
                        //PST
                        lstMailboxes.Columns[1].HeaderText = @"Mailbox / folders from your PST [Source]";
                        cmdExport.Text = "Export PST to Live Exchange";
                    }
                    else //EDB
                    {
                        lstMailboxes.Columns[1].HeaderText = @"Mailbox / folders from your EDB [Source]";
                        cmdExport.Text = "Export EDB to Live Exchange";
                    }

                    lstMailboxes.Columns[2].HeaderText = @"Select Live Exchange Server Mailbox [Target]";
                    lblMessageTitle.Text = "Mailboxes / folders selected for Live Exchange Server export";
                }
            }
        }

        

        /// <summary>
        /// The settings folder is sAppData with the fixed token removed; the old chkpst.dat is
        /// deleted and a new one written, holding "1" or "0" in UTF-16.
        /// </summary>
        private void chkSplitPST_CheckedChanged(object sender, EventArgs e)
        {
            string path = Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", ""));
            
            Util.DeleteFile(path + "chkpst.dat");

            if (chkSplitPST.Checked)
            {
                numPSTSize.Enabled = true;

                Util.WriteFile(path , "chkpst.dat", "1", Encoding.Unicode);

                ClsData.bPstSplit = true;
            }
            else
            {
                numPSTSize.Enabled = false;
                Util.WriteFile(path, "chkpst.dat", "0", Encoding.Unicode);
                ClsData.bPstSplit = false;
            }

            // The size is copied even when splitting is turned off; the -1 that marks no splitting
            // is set only by the close picture and the export click.
            ClsData.nPstSplitSize = (int)numPSTSize.Value;
        }

        /// <summary>
        /// Fires for arrow clicks and for the constructor's assignment of the saved size; the
        /// decimal is written as text, so a value of 25 is stored as "25".
        /// </summary>
        private void numPSTSize_ValueChanged(object sender, EventArgs e)
        {
            string path = Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", ""));
            
            Util.DeleteFile(path + "pstsznew.dat");

            Util.WriteFile(path, "pstsznew.dat", numPSTSize.Value.ToString(), Encoding.Unicode);

            // Any change of size marks splitting as on, whatever the split check box shows at that
            // moment.
            ClsData.bPstSplit = true;
            ClsData.nPstSplitSize = (int)numPSTSize.Value;
        }



        /// <summary>
        /// Closing here resets the mode and the filter switch; the selection holders keep whatever
        /// the last export click built.
        /// </summary>
        private void pic_Close_Click(object sender, EventArgs e)
        {
            ClsData.IncludeExcludeSelected = false;

            if (chkSplitPST.CheckState == CheckState.Unchecked)
            {
                ClsData.nPstSplitSize = -1;
            }

            ClsData.OFFICE365_LIVEEXCHANGE = "";

            Close();
        }

        private void MultipleMailbox_Paint(object sender, PaintEventArgs e)
        {
            // The bottom strip starts at Height - 1 and is four pixels tall, so only its top row
            // lands inside the form; with a height of 536 it covers rows 535 to 538 and only row
            // 535 is drawn.
            Rectangle recBottom = new Rectangle(0, (this.Height) - 1, this.Width, 4);
            Rectangle recLeft = new Rectangle(0, 0, 1, this.Height);
            Rectangle recTop = new Rectangle(0, 0, this.Width, 1);
            Rectangle recRight = new Rectangle((this.Width) - 1, 0, 1, this.Height);

            SolidBrush fillBrush = new SolidBrush(Color.Black);

            e.Graphics.FillRectangle(fillBrush, recBottom);
            e.Graphics.FillRectangle(fillBrush, recLeft);
            e.Graphics.FillRectangle(fillBrush, recTop);
            e.Graphics.FillRectangle(fillBrush, recRight);
            fillBrush.Dispose();
        }

        /// <summary>
        /// Releasing mouse capture before sending the caption message lets Windows take over the
        /// drag; any exception from the interop calls is ignored.
        /// </summary>
        private void MultipleMailbox_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Left)
                {
                    ReleaseCapture();
                    SendMessage(Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Also fires when other code sets the public chkSelectAll.Checked.
        /// </summary>
        private void chkSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            if (chkSelectAll.Checked)
            {
                foreach (DataGridViewRow row in lstMailboxes.Rows)
                {
                    DataGridViewCheckBoxCell chk = (DataGridViewCheckBoxCell)row.Cells[0];
                    chk.Value = true;

                    // Every row's combo gets the full LST_365_EXCH_MAILBOX list, skipping names it
                    // already holds, so ticking Select All again adds no duplicates. The list is
                    // filled even when the target column is hidden.
                    DataGridViewComboBoxCell cmb = (DataGridViewComboBoxCell)row.Cells[2];

                    foreach (string sVal in ClsData.LST_365_EXCH_MAILBOX)
                    {
                        if (!cmb.Items.Contains(sVal))
                        {
                            cmb.Items.Add(sVal);
                        }
                    }

                }
            }
            else
            {
                // Unticking only clears the ticks; the combo items and any chosen targets stay.
                foreach (DataGridViewRow row in lstMailboxes.Rows)
                {
                    DataGridViewCheckBoxCell chk = (DataGridViewCheckBoxCell)row.Cells[0];
                    chk.Value = false;
                }
            }
        }

        /// <summary>
        /// Outcome flags: bSelected means some row is ticked, bNoSelect means a ticked row has no
        /// target, and bNOSelectWithValue means an earlier ticked row did have one. Example in
        /// "365" mode: A ticked with a target, B ticked without one, C ticked. A is appended and
        /// hashed, B is appended but the scan breaks before hashing it, and C is not reached. The
        /// "one or more" message is then shown and B's combo is opened.
        /// </summary>
        private void cmdExport_Click(object sender, EventArgs e)
        {
            bool bSelected = false;
            bool bNoSelect = false;
            bool bNOSelectWithValue = false;
            DataGridViewRow nosel365 = null;
            // Each click builds the rows and targets afresh, so a row unchecked or a target
            // changed after a failed click is not kept from that click.
            ClsData.sMultipleMailboxes.Length = 0;
            ClsData.MultipleMailboxes365Hash.Clear();

            try
            {
                foreach (DataGridViewRow row in lstMailboxes.Rows)
                {
                    DataGridViewCheckBoxCell chk = (DataGridViewCheckBoxCell)row.Cells[0];
                    // Convert.ToBoolean returns false for a null cell value, so a tick cell that
                    // was never set counts as unticked.
                    if (Convert.ToBoolean(chk.Value))
                    {
                        bSelected = true;
                        // Each chosen row is stored as name####tag####, once. A null Tag throws
                        // here, and the outer catch ends the scan.
                        if (!(ClsData.sMultipleMailboxes.ToString().Contains(row.Cells[1].Value + "####" + row.Cells[1].Tag.ToString() + "####")))
                        {
                            ClsData.sMultipleMailboxes.Append(row.Cells[1].Value).Append("####").Append(row.Cells[1].Tag.ToString()).Append("####");
                        }

                        if (ClsData.OFFICE365_LIVEEXCHANGE == "LIVE" || ClsData.OFFICE365_LIVEEXCHANGE == "365")
                        {
                            if (row.Cells[2].Value == null)
                            {
                                bNoSelect = true;
                                nosel365 = row;
                                // The scan stops at the first checked row with no target, so later
                                // rows are not added on this click.
                                break;
                            }
                            else
                            {
                                bNOSelectWithValue = true;
                            }
                        }

                        // This inner catch ignores failures such as a null source name in column
                        // 1. That row stays in sMultipleMailboxes but gets no entry in the hash.
                        try
                        {
                            if (ClsData.MultipleMailboxes365Hash != null)
                            {
                                // Keys are lower-case source names. A name already present keeps
                                // the target of its first row. The value is column 2 as it stands,
                                // which is null when nothing is picked.
                                if(!ClsData.MultipleMailboxes365Hash.ContainsKey(row.Cells[1].Value.ToString().ToLower()))
                                {
                                    ClsData.MultipleMailboxes365Hash.Add(row.Cells[1].Value.ToString().ToLower(), row.Cells[2].Value);
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // The flags keep the values set before the throw, and those values alone decide
                // the outcome below.
                Util.WriteTrace(ex.ToString());
            }

            if (!bSelected)
            {
                MessageBox.Show(this, "Select the Mailboxes / Folders that you wish to export to PST", "Select the Mailboxes / Folders");
                //bSelected will return false if the Checkbox in front of Mailbox/folsers is not checked.
                return; //no selection done, check out from here
            }

            // The message wording depends on whether an earlier ticked row already had a target
            // chosen.
            if (bNoSelect)
            {
                if (ClsData.OFFICE365_LIVEEXCHANGE == "LIVE")
                {
                    if (bNOSelectWithValue)
                    {
                        MessageBox.Show("One or more corresponding Mailboxes from 'LIVE EXCHANGE SERVER' has not been selected.\n\nSelect the corresponding Mailboxes from 'LIVE EXCHANGE SERVER' to which you would like to Export Mailboxes from your EDB file", "ObleZo");
                    }
                    else
                    {
                        MessageBox.Show("Select the corresponding Mailboxes from 'LIVE EXCHANGE SERVER' to which you would like to Export Mailboxes from your EDB file", "ObleZo");
                    }
                }
                else if (ClsData.OFFICE365_LIVEEXCHANGE == "365")
                {
                    if (bNOSelectWithValue)
                    {
                        MessageBox.Show("One or more corresponding Mailboxes from 'OFFICE 365' has not been selected.\n\nSelect the corresponding Mailboxes from 'OFFICE 365' to which you would like to Export Mailboxes from your EDB file", "ObleZo");
                    }
                    else
                    {
                        MessageBox.Show(this, "Select the corresponding Mailboxes from 'OFFICE 365' to which you would like to Export Mailboxes from your EDB file", "ObleZo");
                    }
                }

                // Tries to open the drop-down so the user can pick the missing target at once; if
                // the editing control is not a ComboBox, the cast throws and the catch ignores it.
                if (nosel365 != null)
                {
                    if (ClsData.OFFICE365_LIVEEXCHANGE == "LIVE" || ClsData.OFFICE365_LIVEEXCHANGE == "365")
                    {
                        try
                        {
                            nosel365.Cells[2].Selected = true;
                            lstMailboxes.BeginEdit(true);
                            ComboBox cmb = (ComboBox)lstMailboxes.EditingControl;
                            cmb.DroppedDown = true;
                        }
                        catch
                        {

                            //No action if <Select...> field is not set for one or more mailboxes for Exchange/Office 365 export.
                        }
                    }
                }
                return; //no selection done, check out from here
            }

            if (bSelected)
            {
                
                // With the filter switch off, the group is disabled and its four boxes have been
                // unchecked by chkIncludeExclude_CheckedChanged, so every Check flag below ends
                // false.
                if (chkSubj.Checked)
                {
                    //Include / Exclude Feature .... subject

                    ClsData.IncludeExcludeSubject = txtSubject.Text;
                    // The subject text is stored as typed, with no trimming and no check for an
                    // empty box.
                    ClsData.IncludeExcludeSubjCheck = true;
                }
                else
                {
                    //Include / Exclude Feature .... subject

                    ClsData.IncludeExcludeSubjCheck = false;
                }

                if (chkAttach.Checked)
                {
                    ClsData.IncludeExcludeAttachments = txtAttach.Text;
                    ClsData.IncludeExcludeAttachCheck = true;
                }
                else
                {
                    ClsData.IncludeExcludeAttachCheck = false;
                }
                
                if (chkBeforeDate.Checked)
                {

                    // Date drops the time part, so a picker value of 14:30 on a day is stored as
                    // midnight of that same day.
                    DateTime dtBeforeDate = dtpickBeforeDate.Value;
                    ClsData.IncludeExcludeBeforeDate = dtBeforeDate.Date;
                    ClsData.IncludeExcludeBeforeCheck = true;
                }
                else
                {
                    //Include / Exclude Feature .... Before date;

                    ClsData.IncludeExcludeBeforeCheck = false;
                }

                if (chkAfterDate.Checked)
                {
                    DateTime dtAfterDate = dtpickAfterDate.Value;
                    ClsData.IncludeExcludeAfterDate = dtAfterDate.Date;
                    ClsData.IncludeExcludeAfterCheck = true;
                }
                else
                {
                    //Include / Exclude Feature .... After date;

                    ClsData.IncludeExcludeAfterCheck = false;
                }


                // -1 tells the exporter not to split; otherwise nPstSplitSize keeps the value from
                // the size box.
                if (chkSplitPST.CheckState == CheckState.Unchecked)
                {
                    ClsData.nPstSplitSize = -1;
                }

                Close();
                //OK click, Export to PST OK
            }
            else
            {
                MessageBox.Show(this, "Select the Mailboxes / Folders that you wish to export to PST", "Select the Mailboxes / Folders");
            }
            
        }

        /// <summary>
        /// Turning the switch on selects Include, and radInclude_CheckedChanged then sets
        /// IncludeExclude to 1. Turning it off sets IncludeExclude to 0. Both branches clear all
        /// four filters, so each new use starts from a blank set.
        /// </summary>
        private void chkIncludeExclude_CheckedChanged(object sender, EventArgs e)
        {
            if (chkIncludeExclude.Checked)
            {
                grpIncludeExclude.Enabled = true;

                radInclude.Checked = true;
                ClsData.IncludeExcludeSelected = true;

                // Unchecking a box fires its handler, which disables its picker or text box. The
                // explicit Enabled = false lines cover the case where the box was already
                // unchecked and no event fires.
                chkAfterDate.Checked = false;
                dtpickAfterDate.Enabled = false;

                dtpickBeforeDate.Enabled = false;

                txtSubject.Enabled = false;

                chkBeforeDate.Checked = false;

                // Unchecking the subject and attachment boxes runs their handlers, which also
                // empty the text boxes.
                chkSubj.Checked = false;

                chkAttach.Checked = false;
                txtAttach.Enabled = false;

            }
            else
            {
                grpIncludeExclude.Enabled = false;

                radInclude.Checked = false;
                ClsData.IncludeExcludeSelected = false;
                ClsData.IncludeExclude = 0;

                chkAfterDate.Checked = false;
                dtpickAfterDate.Enabled = false;

                dtpickBeforeDate.Enabled = false;

                txtSubject.Enabled = false;

                chkBeforeDate.Checked = false;

                chkSubj.Checked = false;

                chkAttach.Checked = false;
                txtAttach.Enabled = false;
            }
        }

        /// <summary>
        /// IncludeExclude codes: 1 for include and 2 for exclude; chkIncludeExclude_CheckedChanged
        /// sets 0 when the filters are off.
        /// </summary>
        private void radInclude_CheckedChanged(object sender, EventArgs e)
        {
            if (radInclude.Checked)
            {
                ClsData.IncludeExclude = 1;
            }
        }

        private void radExclude_CheckedChanged(object sender, EventArgs e)
        {
            if (radExclude.Checked)
            {
                ClsData.IncludeExclude = 2;
            }
        }

        /// <summary>
        /// Each date picker is enabled only while its check box is ticked; the export click reads a
        /// picker only when its box is checked.
        /// </summary>
        private void chkAfterDate_CheckedChanged(object sender, EventArgs e)
        {
            if (chkAfterDate.Checked)
            {
                dtpickAfterDate.Enabled = true;
            }
            else
            {
                dtpickAfterDate.Enabled = false;
            }
        }

        private void chkBeforeDate_CheckedChanged(object sender, EventArgs e)
        {
            if (chkBeforeDate.Checked)
            {
                dtpickBeforeDate.Enabled = true;
            }
            else
            {
                dtpickBeforeDate.Enabled = false;
            }
        }

        /// <summary>
        /// Clearing the text on uncheck means that ticking the box again starts with an empty
        /// subject.
        /// </summary>
        private void chkSubj_CheckedChanged(object sender, EventArgs e)
        {
            if (chkSubj.Checked)
            {
                txtSubject.Enabled = true;
            }
            else
            {
                txtSubject.Enabled = false;
                txtSubject.Text = "";
            }
        }

        /// <summary>
        /// Works the same way as the subject box: unticking disables the text box and empties it.
        /// </summary>
        private void chkAttach_CheckedChanged(object sender, EventArgs e)
        {
            if (chkAttach.Checked)
            {
                txtAttach.Enabled = true;
            }
            else
            {
                txtAttach.Enabled = false;
                txtAttach.Text = "";
            }
        }

        /// <summary>
        /// Header clicks arrive with RowIndex -1 and are ignored. A click anywhere in a row selects
        /// the whole row, and a click in column 0 flips the tick in code, with a null value
        /// counting as false.
        /// </summary>
        private void lstMailboxes_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex == -1)
            {
                return;
            }
            lstMailboxes.Rows[e.RowIndex].Selected = true;
            if ( e.ColumnIndex == 0 )
            {
                if (lstMailboxes.RowCount > 0)
                {
                    if (e.RowIndex >= 0)
                    {
                        DataGridViewCheckBoxCell chk = (DataGridViewCheckBoxCell)lstMailboxes.Rows[e.RowIndex].Cells[0];

                        if (Convert.ToBoolean(chk.Value))
                        {
                            chk.Value = false;
                        }
                        else
                        {
                            chk.Value = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entering a combo cell starts editing right away and opens its list, so one click is
        /// enough to choose a target.
        /// </summary>
        private void lstMailboxes_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            //the following will display the dropdown box as soon as the user selects the cell on col,so that they dont have to cliick twice.

            bool valid = e.RowIndex != -1 && !(e.ColumnIndex == -1);

            // The handler is attached only to lstMailboxes, so sender is that grid.
            var dataGridView = sender as DataGridView;

            if (dataGridView.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn)
            {
                if (valid)
                {
                    dataGridView.BeginEdit(true);

                    ((ComboBox)dataGridView.EditingControl).DroppedDown = true;
                }
            }
        }


        /// <summary>
        /// Disposes the designer's component container, when one exists, before the base form
        /// releases the controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Designer layout. numPSTSize is ReadOnly, which blocks typing but still lets the arrows
        /// change it within 1 to the default maximum of 100, starting at 100. chkSplitPST starts
        /// checked, and the four filter boxes start unchecked.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMultipleMailbox));
            this.lblMessageTitle = new System.Windows.Forms.Label();
            this.pnl_TopRight = new System.Windows.Forms.Panel();
            this.pic_Close = new System.Windows.Forms.PictureBox();
            this.chkSelectAll = new System.Windows.Forms.CheckBox();
            this.cmdExport = new System.Windows.Forms.Button();
            this.panelIncludeExclude = new System.Windows.Forms.Panel();
            this.grpIncludeExclude = new System.Windows.Forms.GroupBox();
            this.chkAttach = new System.Windows.Forms.CheckBox();
            this.txtAttach = new System.Windows.Forms.TextBox();
            this.chkSubj = new System.Windows.Forms.CheckBox();
            this.chkBeforeDate = new System.Windows.Forms.CheckBox();
            this.chkAfterDate = new System.Windows.Forms.CheckBox();
            this.txtSubject = new System.Windows.Forms.TextBox();
            this.radExclude = new System.Windows.Forms.RadioButton();
            this.radInclude = new System.Windows.Forms.RadioButton();
            this.dtpickBeforeDate = new System.Windows.Forms.DateTimePicker();
            this.dtpickAfterDate = new System.Windows.Forms.DateTimePicker();
            this.chkIncludeExclude = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.numPSTSize = new System.Windows.Forms.NumericUpDown();
            this.chkSplitPST = new System.Windows.Forms.CheckBox();
            this.lstMailboxes = new System.Windows.Forms.DataGridView();
            this.colCheck = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.clFrom = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colCombo = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.pnl_TopRight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pic_Close)).BeginInit();
            this.panelIncludeExclude.SuspendLayout();
            this.grpIncludeExclude.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numPSTSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lstMailboxes)).BeginInit();
            this.SuspendLayout();
            // 
            // lblMessageTitle
            // 
            this.lblMessageTitle.AutoSize = true;
            this.lblMessageTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblMessageTitle.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessageTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(113)))), ((int)(((byte)(188)))));
            this.lblMessageTitle.Location = new System.Drawing.Point(14, 19);
            this.lblMessageTitle.Name = "lblMessageTitle";
            this.lblMessageTitle.Size = new System.Drawing.Size(338, 19);
            this.lblMessageTitle.TabIndex = 77;
            this.lblMessageTitle.Text = "Mailboxes / Folders selected for PST export";
            // 
            // pnl_TopRight
            // 
            this.pnl_TopRight.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right))));
            this.pnl_TopRight.AutoSize = true;
            this.pnl_TopRight.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnl_TopRight.BackColor = System.Drawing.Color.Transparent;
            this.pnl_TopRight.Controls.Add(this.pic_Close);
            this.pnl_TopRight.Location = new System.Drawing.Point(821, 8);
            this.pnl_TopRight.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.pnl_TopRight.Name = "pnl_TopRight";
            this.pnl_TopRight.Size = new System.Drawing.Size(65, 16);
            this.pnl_TopRight.TabIndex = 84;
            // 
            // pic_Close
            // 
            this.pic_Close.Image = global::ObleZo.Properties.Resources.pic_Close_nor;
            this.pic_Close.Location = new System.Drawing.Point(54, 4);
            this.pic_Close.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.pic_Close.Name = "pic_Close";
            this.pic_Close.Size = new System.Drawing.Size(9, 9);
            this.pic_Close.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pic_Close.TabIndex = 2;
            this.pic_Close.TabStop = false;
            this.pic_Close.Click += new System.EventHandler(this.pic_Close_Click);
            // 
            // chkSelectAll
            // 
            this.chkSelectAll.AutoSize = true;
            this.chkSelectAll.Location = new System.Drawing.Point(12, 491);
            this.chkSelectAll.Name = "chkSelectAll";
            this.chkSelectAll.Size = new System.Drawing.Size(75, 19);
            this.chkSelectAll.TabIndex = 87;
            this.chkSelectAll.Text = "Select All";
            this.chkSelectAll.UseVisualStyleBackColor = true;
            this.chkSelectAll.CheckedChanged += new System.EventHandler(this.chkSelectAll_CheckedChanged);
            // 
            // cmdExport
            // 
            this.cmdExport.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.cmdExport.Location = new System.Drawing.Point(444, 491);
            this.cmdExport.Name = "cmdExport";
            this.cmdExport.Size = new System.Drawing.Size(198, 36);
            this.cmdExport.TabIndex = 86;
            this.cmdExport.Text = "Export To PST";
            this.cmdExport.UseVisualStyleBackColor = true;
            this.cmdExport.Click += new System.EventHandler(this.cmdExport_Click);
            // 
            // panelIncludeExclude
            // 
            this.panelIncludeExclude.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelIncludeExclude.Controls.Add(this.grpIncludeExclude);
            this.panelIncludeExclude.Controls.Add(this.chkIncludeExclude);
            this.panelIncludeExclude.Location = new System.Drawing.Point(648, 59);
            this.panelIncludeExclude.Name = "panelIncludeExclude";
            this.panelIncludeExclude.Size = new System.Drawing.Size(240, 340);
            this.panelIncludeExclude.TabIndex = 92;
            // 
            // grpIncludeExclude
            // 
            this.grpIncludeExclude.Controls.Add(this.chkAttach);
            this.grpIncludeExclude.Controls.Add(this.txtAttach);
            this.grpIncludeExclude.Controls.Add(this.chkSubj);
            this.grpIncludeExclude.Controls.Add(this.chkBeforeDate);
            this.grpIncludeExclude.Controls.Add(this.chkAfterDate);
            this.grpIncludeExclude.Controls.Add(this.txtSubject);
            this.grpIncludeExclude.Controls.Add(this.radExclude);
            this.grpIncludeExclude.Controls.Add(this.radInclude);
            this.grpIncludeExclude.Controls.Add(this.dtpickBeforeDate);
            this.grpIncludeExclude.Controls.Add(this.dtpickAfterDate);
            this.grpIncludeExclude.Location = new System.Drawing.Point(3, 45);
            this.grpIncludeExclude.Name = "grpIncludeExclude";
            this.grpIncludeExclude.Size = new System.Drawing.Size(230, 290);
            this.grpIncludeExclude.TabIndex = 108;
            this.grpIncludeExclude.TabStop = false;
            // 
            // chkAttach
            // 
            this.chkAttach.AutoSize = true;
            this.chkAttach.Location = new System.Drawing.Point(12, 179);
            this.chkAttach.Name = "chkAttach";
            this.chkAttach.Size = new System.Drawing.Size(200, 19);
            this.chkAttach.TabIndex = 119;
            this.chkAttach.Text = "Attachment Names containing...";
            this.chkAttach.UseVisualStyleBackColor = true;
            this.chkAttach.CheckedChanged += new System.EventHandler(this.chkAttach_CheckedChanged);
            // 
            // txtAttach
            // 
            this.txtAttach.Location = new System.Drawing.Point(9, 202);
            this.txtAttach.Name = "txtAttach";
            this.txtAttach.Size = new System.Drawing.Size(213, 21);
            this.txtAttach.TabIndex = 118;
            // 
            // chkSubj
            // 
            this.chkSubj.AutoSize = true;
            this.chkSubj.Location = new System.Drawing.Point(12, 124);
            this.chkSubj.Name = "chkSubj";
            this.chkSubj.Size = new System.Drawing.Size(136, 19);
            this.chkSubj.TabIndex = 117;
            this.chkSubj.Text = "Subject containing...";
            this.chkSubj.UseVisualStyleBackColor = true;
            this.chkSubj.CheckedChanged += new System.EventHandler(this.chkSubj_CheckedChanged);
            // 
            // chkBeforeDate
            // 
            this.chkBeforeDate.AutoSize = true;
            this.chkBeforeDate.Location = new System.Drawing.Point(12, 68);
            this.chkBeforeDate.Name = "chkBeforeDate";
            this.chkBeforeDate.Size = new System.Drawing.Size(100, 19);
            this.chkBeforeDate.TabIndex = 116;
            this.chkBeforeDate.Text = "Before Date...";
            this.chkBeforeDate.UseVisualStyleBackColor = true;
            this.chkBeforeDate.CheckedChanged += new System.EventHandler(this.chkBeforeDate_CheckedChanged);
            // 
            // chkAfterDate
            // 
            this.chkAfterDate.AutoSize = true;
            this.chkAfterDate.Location = new System.Drawing.Point(10, 15);
            this.chkAfterDate.Name = "chkAfterDate";
            this.chkAfterDate.Size = new System.Drawing.Size(88, 19);
            this.chkAfterDate.TabIndex = 115;
            this.chkAfterDate.Text = "After Date...";
            this.chkAfterDate.UseVisualStyleBackColor = true;
            this.chkAfterDate.CheckedChanged += new System.EventHandler(this.chkAfterDate_CheckedChanged);
            // 
            // txtSubject
            // 
            this.txtSubject.Location = new System.Drawing.Point(9, 147);
            this.txtSubject.Name = "txtSubject";
            this.txtSubject.Size = new System.Drawing.Size(213, 21);
            this.txtSubject.TabIndex = 113;
            // 
            // radExclude
            // 
            this.radExclude.AutoSize = true;
            this.radExclude.Location = new System.Drawing.Point(114, 244);
            this.radExclude.Name = "radExclude";
            this.radExclude.Size = new System.Drawing.Size(68, 19);
            this.radExclude.TabIndex = 112;
            this.radExclude.TabStop = true;
            this.radExclude.Text = "Exclude";
            this.radExclude.UseVisualStyleBackColor = true;
            this.radExclude.CheckedChanged += new System.EventHandler(this.radExclude_CheckedChanged);
            // 
            // radInclude
            // 
            this.radInclude.AutoSize = true;
            this.radInclude.Location = new System.Drawing.Point(38, 244);
            this.radInclude.Name = "radInclude";
            this.radInclude.Size = new System.Drawing.Size(65, 19);
            this.radInclude.TabIndex = 111;
            this.radInclude.TabStop = true;
            this.radInclude.Text = "Include";
            this.radInclude.UseVisualStyleBackColor = true;
            this.radInclude.CheckedChanged += new System.EventHandler(this.radInclude_CheckedChanged);
            // 
            // dtpickBeforeDate
            // 
            this.dtpickBeforeDate.Location = new System.Drawing.Point(9, 90);
            this.dtpickBeforeDate.Name = "dtpickBeforeDate";
            this.dtpickBeforeDate.Size = new System.Drawing.Size(213, 21);
            this.dtpickBeforeDate.TabIndex = 109;
            // 
            // dtpickAfterDate
            // 
            this.dtpickAfterDate.Location = new System.Drawing.Point(9, 36);
            this.dtpickAfterDate.Name = "dtpickAfterDate";
            this.dtpickAfterDate.Size = new System.Drawing.Size(213, 21);
            this.dtpickAfterDate.TabIndex = 107;
            // 
            // chkIncludeExclude
            // 
            this.chkIncludeExclude.AutoSize = true;
            this.chkIncludeExclude.Location = new System.Drawing.Point(7, 19);
            this.chkIncludeExclude.Name = "chkIncludeExclude";
            this.chkIncludeExclude.Size = new System.Drawing.Size(208, 19);
            this.chkIncludeExclude.TabIndex = 107;
            this.chkIncludeExclude.Text = "Include / Exclude Filters for export";
            this.chkIncludeExclude.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.chkIncludeExclude.UseVisualStyleBackColor = true;
            this.chkIncludeExclude.CheckedChanged += new System.EventHandler(this.chkIncludeExclude_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(842, 423);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(24, 15);
            this.label4.TabIndex = 95;
            this.label4.Text = "GB";
            // 
            // numPSTSize
            // 
            this.numPSTSize.Location = new System.Drawing.Point(788, 420);
            this.numPSTSize.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numPSTSize.Name = "numPSTSize";
            this.numPSTSize.ReadOnly = true;
            this.numPSTSize.Size = new System.Drawing.Size(46, 21);
            this.numPSTSize.TabIndex = 94;
            this.numPSTSize.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.numPSTSize.ValueChanged += new System.EventHandler(this.numPSTSize_ValueChanged);
            // 
            // chkSplitPST
            // 
            this.chkSplitPST.AutoSize = true;
            this.chkSplitPST.Checked = true;
            this.chkSplitPST.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSplitPST.Location = new System.Drawing.Point(660, 423);
            this.chkSplitPST.Name = "chkSplitPST";
            this.chkSplitPST.Size = new System.Drawing.Size(122, 19);
            this.chkSplitPST.TabIndex = 93;
            this.chkSplitPST.Text = "Split PST file after";
            this.chkSplitPST.UseVisualStyleBackColor = true;
            this.chkSplitPST.CheckedChanged += new System.EventHandler(this.chkSplitPST_CheckedChanged);
            // 
            // lstMailboxes
            // 
            this.lstMailboxes.AllowUserToAddRows = false;
            this.lstMailboxes.AllowUserToDeleteRows = false;
            this.lstMailboxes.AllowUserToOrderColumns = true;
            this.lstMailboxes.AllowUserToResizeRows = false;
            this.lstMailboxes.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.lstMailboxes.BackgroundColor = System.Drawing.Color.White;
            this.lstMailboxes.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.lstMailboxes.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.lstMailboxes.ColumnHeadersHeight = 28;
            this.lstMailboxes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.lstMailboxes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colCheck,
            this.clFrom,
            this.colCombo});
            this.lstMailboxes.Location = new System.Drawing.Point(11, 59);
            this.lstMailboxes.MultiSelect = false;
            this.lstMailboxes.Name = "lstMailboxes";
            this.lstMailboxes.RowHeadersVisible = false;
            this.lstMailboxes.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.lstMailboxes.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.lstMailboxes.ShowCellErrors = false;
            this.lstMailboxes.ShowCellToolTips = false;
            this.lstMailboxes.ShowEditingIcon = false;
            this.lstMailboxes.ShowRowErrors = false;
            this.lstMailboxes.Size = new System.Drawing.Size(631, 426);
            this.lstMailboxes.TabIndex = 96;
            this.lstMailboxes.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.lstMailboxes_CellClick);
            this.lstMailboxes.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.lstMailboxes_CellEnter);
            // 
            // colCheck
            // 
            this.colCheck.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colCheck.FillWeight = 27F;
            this.colCheck.HeaderText = "";
            this.colCheck.MinimumWidth = 27;
            this.colCheck.Name = "colCheck";
            this.colCheck.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colCheck.Width = 27;
            // 
            // clFrom
            // 
            this.clFrom.FillWeight = 140F;
            this.clFrom.HeaderText = "Mailbox / folders from your EDB [Source]";
            this.clFrom.MinimumWidth = 140;
            this.clFrom.Name = "clFrom";
            this.clFrom.ReadOnly = true;
            // 
            // colCombo
            // 
            this.colCombo.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.colCombo.FillWeight = 140F;
            this.colCombo.HeaderText = "Select Office 365 / Exchange Server Mailbox [Target]";
            this.colCombo.MaxDropDownItems = 4;
            this.colCombo.MinimumWidth = 140;
            this.colCombo.Name = "colCombo";
            // 
            // frmMultipleMailbox
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.AliceBlue;
            this.ClientSize = new System.Drawing.Size(897, 536);
            this.Controls.Add(this.lstMailboxes);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.numPSTSize);
            this.Controls.Add(this.chkSplitPST);
            this.Controls.Add(this.panelIncludeExclude);
            this.Controls.Add(this.chkSelectAll);
            this.Controls.Add(this.cmdExport);
            this.Controls.Add(this.pnl_TopRight);
            this.Controls.Add(this.lblMessageTitle);
            this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmMultipleMailbox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.MultipleMailbox_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MultipleMailbox_MouseDown);
            this.pnl_TopRight.ResumeLayout(false);
            this.pnl_TopRight.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pic_Close)).EndInit();
            this.panelIncludeExclude.ResumeLayout(false);
            this.panelIncludeExclude.PerformLayout();
            this.grpIncludeExclude.ResumeLayout(false);
            this.grpIncludeExclude.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numPSTSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lstMailboxes)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
