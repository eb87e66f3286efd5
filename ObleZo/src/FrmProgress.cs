/*
 * Gives the exporter a window without a close box. Its four setters change the location, item and
 * count labels or switch the bar between marquee and block style, and each is marshalled through
 * RunOnFormThread.
 */
using System.Windows.Forms;

namespace ObleZo
{
    /// <summary>
    /// The export progress window: the PST location, the item being exported and the count. The
    /// export calls the setters from worker threads too, so each one runs on the window's thread.
    /// </summary>
    public class FrmProgress : Form
    {
        public FrmProgress()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Invoke blocks the calling worker until the change has run. Before the window's handle
        /// exists, InvokeRequired is false, so the change runs on the caller's thread.
        /// </summary>
        private void RunOnFormThread(MethodInvoker method)
        {
            if (this.InvokeRequired)
                this.Invoke(method);
            else
                method();
        }

        public void SetDisplayLocation(string sLocation)
        {
            RunOnFormThread(delegate { lblDisplayLocation.Text = sLocation; });
        }

        public void SetIndeterminate(bool bIndeterminate)
        {
            // Marquee animates without a value, at the speed set in InitializeComponent.
            RunOnFormThread(delegate { progressBar1.Style = bIndeterminate ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks; });
        }

        public void SetlblFileFolderName(string sName)
        {
            RunOnFormThread(delegate { lblFileFolderName.Text = sName; });
        }

        public void SetlblTotalItems(string sTotal)
        {
            RunOnFormThread(delegate { lblTotalItems.Text = sTotal; });
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblDisplayLocation = new System.Windows.Forms.Label();
            this.lblFileFolderName = new System.Windows.Forms.Label();
            this.lblTotalItems = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblTitle.ForeColor = System.Drawing.Color.Indigo;
            this.lblTitle.Location = new System.Drawing.Point(12, 12);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(436, 20);
            this.lblTitle.Text = "Export operation is underway. Please wait...";
            // 
            // lblDisplayLocation
            // 
            this.lblDisplayLocation.AutoEllipsis = true;
            this.lblDisplayLocation.Location = new System.Drawing.Point(12, 40);
            this.lblDisplayLocation.Name = "lblDisplayLocation";
            this.lblDisplayLocation.Size = new System.Drawing.Size(436, 18);
            // 
            // lblFileFolderName
            // 
            this.lblFileFolderName.AutoEllipsis = true;
            this.lblFileFolderName.Location = new System.Drawing.Point(12, 62);
            this.lblFileFolderName.Name = "lblFileFolderName";
            this.lblFileFolderName.Size = new System.Drawing.Size(436, 18);
            // 
            // lblTotalItems
            // 
            this.lblTotalItems.Location = new System.Drawing.Point(12, 84);
            this.lblTotalItems.Name = "lblTotalItems";
            this.lblTotalItems.Size = new System.Drawing.Size(436, 18);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 110);
            this.progressBar1.MarqueeAnimationSpeed = 30;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(436, 18);
            // 
            // FrmProgress
            // 
            this.BackColor = System.Drawing.Color.AliceBlue;
            this.ClientSize = new System.Drawing.Size(460, 142);
            this.ControlBox = false;
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblDisplayLocation);
            this.Controls.Add(this.lblFileFolderName);
            this.Controls.Add(this.lblTotalItems);
            this.Controls.Add(this.progressBar1);
            this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "FrmProgress";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// It is protected, unlike the other controls, so a derived form can reach the heading.
        /// </summary>
        protected System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblDisplayLocation;
        private System.Windows.Forms.Label lblFileFolderName;
        private System.Windows.Forms.Label lblTotalItems;
        private System.Windows.Forms.ProgressBar progressBar1;

        #endregion
    }
}
