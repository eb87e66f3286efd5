namespace ObleZo
{
    /// <summary>
    /// The progress window shown while a folder's items are listed: the progress window with its own
    /// title; the listing sets the item and the count (SetlblFileFolderName, SetlblTotalItems).
    /// </summary>
    public class frmLoadMailProgress : FrmProgress
    {
        public frmLoadMailProgress()
        {
            this.lblTitle.Text = "Mail items are being listed. Please wait...";
            SetIndeterminate(true);
        }
    }
}
