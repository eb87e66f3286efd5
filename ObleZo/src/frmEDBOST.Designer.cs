namespace ObleZo
{
    partial class frmEDBOST
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEDBOST));
            this.btnContinue = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.lblTitle = new System.Windows.Forms.Label();
            this.chkEDBExport = new System.Windows.Forms.CheckBox();
            this.chkOSTExport = new System.Windows.Forms.CheckBox();
            this.btnOSTFile = new System.Windows.Forms.Button();
            this.txtOSTPath = new System.Windows.Forms.TextBox();
            this.btnPSTFile = new System.Windows.Forms.Button();
            this.txtPSTPath = new System.Windows.Forms.TextBox();
            this.chkPSTExport = new System.Windows.Forms.CheckBox();
            this.lblEdb = new System.Windows.Forms.Label();
            this.lblOST = new System.Windows.Forms.Label();
            this.lblPst = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.pnl_TopRight = new System.Windows.Forms.Panel();
            this.pic_Close = new System.Windows.Forms.PictureBox();
            this.pictEDB = new System.Windows.Forms.PictureBox();
            this.pictOST = new System.Windows.Forms.PictureBox();
            this.pictPST = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.toolTips = new System.Windows.Forms.ToolTip(this.components);
            this.pnl_TopRight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pic_Close)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictEDB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictOST)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictPST)).BeginInit();
            this.SuspendLayout();
            // 
            // btnContinue
            // 
            this.btnContinue.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.btnContinue.Location = new System.Drawing.Point(315, 338);
            this.btnContinue.Name = "btnContinue";
            this.btnContinue.Size = new System.Drawing.Size(117, 37);
            this.btnContinue.TabIndex = 11;
            this.btnContinue.Text = "Continue";
            this.toolTips.SetToolTip(this.btnContinue, "Continue");
            this.btnContinue.UseVisualStyleBackColor = true;
            this.btnContinue.Click += new System.EventHandler(this.btnContinue_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(22, 47);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(410, 13);
            this.label2.TabIndex = 45;
            this.label2.Text = "Line";
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.BackColor = System.Drawing.Color.AliceBlue;
            this.lblTitle.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblTitle.ForeColor = System.Drawing.Color.Indigo;
            this.lblTitle.Location = new System.Drawing.Point(22, 24);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(190, 16);
            this.lblTitle.TabIndex = 44;
            this.lblTitle.Text = "Select The Export Method";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // chkEDBExport
            // 
            this.chkEDBExport.AutoSize = true;
            this.chkEDBExport.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.chkEDBExport.ForeColor = System.Drawing.Color.Indigo;
            this.chkEDBExport.Location = new System.Drawing.Point(25, 76);
            this.chkEDBExport.Name = "chkEDBExport";
            this.chkEDBExport.Size = new System.Drawing.Size(257, 20);
            this.chkEDBExport.TabIndex = 46;
            this.chkEDBExport.Text = "Export Exchange Server EDB file";
            this.chkEDBExport.UseVisualStyleBackColor = true;
            this.chkEDBExport.CheckedChanged += new System.EventHandler(this.chkEDBExport_CheckedChanged);
            // 
            // chkOSTExport
            // 
            this.chkOSTExport.AutoSize = true;
            this.chkOSTExport.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.chkOSTExport.ForeColor = System.Drawing.Color.Indigo;
            this.chkOSTExport.Location = new System.Drawing.Point(25, 154);
            this.chkOSTExport.Name = "chkOSTExport";
            this.chkOSTExport.Size = new System.Drawing.Size(204, 20);
            this.chkOSTExport.TabIndex = 47;
            this.chkOSTExport.Text = "Export Exchange OST file";
            this.chkOSTExport.UseVisualStyleBackColor = true;
            this.chkOSTExport.CheckedChanged += new System.EventHandler(this.chkOSTExport_CheckedChanged);
            // 
            // btnOSTFile
            // 
            this.btnOSTFile.BackColor = System.Drawing.Color.Azure;
            this.btnOSTFile.Enabled = false;
            this.btnOSTFile.FlatAppearance.BorderColor = System.Drawing.Color.DarkGray;
            this.btnOSTFile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOSTFile.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnOSTFile.ForeColor = System.Drawing.Color.Navy;
            this.btnOSTFile.Location = new System.Drawing.Point(349, 192);
            this.btnOSTFile.Name = "btnOSTFile";
            this.btnOSTFile.Size = new System.Drawing.Size(83, 25);
            this.btnOSTFile.TabIndex = 50;
            this.btnOSTFile.Text = "Browse";
            this.toolTips.SetToolTip(this.btnOSTFile, "Browse for OST file");
            this.btnOSTFile.UseVisualStyleBackColor = false;
            this.btnOSTFile.Click += new System.EventHandler(this.btnOSTFile_Click);
            // 
            // txtOSTPath
            // 
            this.txtOSTPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtOSTPath.Enabled = false;
            this.txtOSTPath.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.txtOSTPath.Location = new System.Drawing.Point(24, 194);
            this.txtOSTPath.Name = "txtOSTPath";
            this.txtOSTPath.Size = new System.Drawing.Size(317, 22);
            this.txtOSTPath.TabIndex = 48;
            this.txtOSTPath.Enter += new System.EventHandler(this.txtOSTPath_Enter);
            this.txtOSTPath.Leave += new System.EventHandler(this.txtOSTPath_Leave);
            // 
            // btnPSTFile
            // 
            this.btnPSTFile.BackColor = System.Drawing.Color.Azure;
            this.btnPSTFile.Enabled = false;
            this.btnPSTFile.FlatAppearance.BorderColor = System.Drawing.Color.DarkGray;
            this.btnPSTFile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPSTFile.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnPSTFile.ForeColor = System.Drawing.Color.Navy;
            this.btnPSTFile.Location = new System.Drawing.Point(349, 284);
            this.btnPSTFile.Name = "btnPSTFile";
            this.btnPSTFile.Size = new System.Drawing.Size(83, 25);
            this.btnPSTFile.TabIndex = 53;
            this.btnPSTFile.Text = "Browse";
            this.toolTips.SetToolTip(this.btnPSTFile, "Browse for PST file");
            this.btnPSTFile.UseVisualStyleBackColor = false;
            this.btnPSTFile.Click += new System.EventHandler(this.btnPSTFile_Click);
            // 
            // txtPSTPath
            // 
            this.txtPSTPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtPSTPath.Enabled = false;
            this.txtPSTPath.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.txtPSTPath.Location = new System.Drawing.Point(25, 286);
            this.txtPSTPath.Name = "txtPSTPath";
            this.txtPSTPath.Size = new System.Drawing.Size(316, 22);
            this.txtPSTPath.TabIndex = 52;
            this.txtPSTPath.Enter += new System.EventHandler(this.txtPSTPath_Enter);
            this.txtPSTPath.Leave += new System.EventHandler(this.txtPSTPath_Leave);
            // 
            // chkPSTExport
            // 
            this.chkPSTExport.AutoSize = true;
            this.chkPSTExport.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.chkPSTExport.ForeColor = System.Drawing.Color.Indigo;
            this.chkPSTExport.Location = new System.Drawing.Point(25, 243);
            this.chkPSTExport.Name = "chkPSTExport";
            this.chkPSTExport.Size = new System.Drawing.Size(188, 20);
            this.chkPSTExport.TabIndex = 51;
            this.chkPSTExport.Text = "Export Outlook PST file";
            this.chkPSTExport.UseVisualStyleBackColor = true;
            this.chkPSTExport.CheckedChanged += new System.EventHandler(this.chkPSTExport_CheckedChanged);
            // 
            // lblEdb
            // 
            this.lblEdb.AutoSize = true;
            this.lblEdb.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblEdb.ForeColor = System.Drawing.Color.Indigo;
            this.lblEdb.Location = new System.Drawing.Point(25, 102);
            this.lblEdb.Name = "lblEdb";
            this.lblEdb.Size = new System.Drawing.Size(264, 14);
            this.lblEdb.TabIndex = 54;
            this.lblEdb.Text = "EDB to PST, EDB to Office 365, EDB to Live Exchange";
            // 
            // lblOST
            // 
            this.lblOST.AutoSize = true;
            this.lblOST.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblOST.ForeColor = System.Drawing.Color.Indigo;
            this.lblOST.Location = new System.Drawing.Point(25, 176);
            this.lblOST.Name = "lblOST";
            this.lblOST.Size = new System.Drawing.Size(267, 14);
            this.lblOST.TabIndex = 56;
            this.lblOST.Text = "OST to PST, OST to Office 365, OST to Live Exchange";
            // 
            // lblPst
            // 
            this.lblPst.AutoSize = true;
            this.lblPst.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblPst.ForeColor = System.Drawing.Color.Indigo;
            this.lblPst.Location = new System.Drawing.Point(25, 266);
            this.lblPst.Name = "lblPst";
            this.lblPst.Size = new System.Drawing.Size(261, 14);
            this.lblPst.TabIndex = 57;
            this.lblPst.Text = "PST to PST, PST to Office 365, PST to Live Exchange";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(22, 134);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(410, 13);
            this.label1.TabIndex = 58;
            this.label1.Text = "Line";
            this.label1.Visible = false;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(22, 224);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(410, 13);
            this.label3.TabIndex = 59;
            this.label3.Text = "Line";
            this.label3.Visible = false;
            // 
            // pnl_TopRight
            // 
            this.pnl_TopRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pnl_TopRight.AutoSize = true;
            this.pnl_TopRight.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnl_TopRight.BackColor = System.Drawing.Color.Transparent;
            this.pnl_TopRight.Controls.Add(this.pic_Close);
            this.pnl_TopRight.Location = new System.Drawing.Point(384, 12);
            this.pnl_TopRight.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.pnl_TopRight.Name = "pnl_TopRight";
            this.pnl_TopRight.Size = new System.Drawing.Size(65, 16);
            this.pnl_TopRight.TabIndex = 60;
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
            this.toolTips.SetToolTip(this.pic_Close, "Close");
            this.pic_Close.Click += new System.EventHandler(this.pic_Close_Click);
            // 
            // pictEDB
            // 
            this.pictEDB.BackColor = System.Drawing.Color.Transparent;
            this.pictEDB.Image = ((System.Drawing.Image)(resources.GetObject("pictEDB.Image")));
            this.pictEDB.Location = new System.Drawing.Point(288, 77);
            this.pictEDB.Name = "pictEDB";
            this.pictEDB.Size = new System.Drawing.Size(13, 13);
            this.pictEDB.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictEDB.TabIndex = 95;
            this.pictEDB.TabStop = false;
            this.toolTips.SetToolTip(this.pictEDB, "Recover and Export Exchange EDB file");
            this.pictEDB.Click += new System.EventHandler(this.pictEDB_Click);
            // 
            // pictOST
            // 
            this.pictOST.BackColor = System.Drawing.Color.Transparent;
            this.pictOST.Image = ((System.Drawing.Image)(resources.GetObject("pictOST.Image")));
            this.pictOST.Location = new System.Drawing.Point(236, 156);
            this.pictOST.Name = "pictOST";
            this.pictOST.Size = new System.Drawing.Size(13, 13);
            this.pictOST.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictOST.TabIndex = 96;
            this.pictOST.TabStop = false;
            this.toolTips.SetToolTip(this.pictOST, "Recover and Export OST file");
            this.pictOST.Click += new System.EventHandler(this.pictOST_Click);
            // 
            // pictPST
            // 
            this.pictPST.BackColor = System.Drawing.Color.Transparent;
            this.pictPST.Image = ((System.Drawing.Image)(resources.GetObject("pictPST.Image")));
            this.pictPST.Location = new System.Drawing.Point(216, 244);
            this.pictPST.Name = "pictPST";
            this.pictPST.Size = new System.Drawing.Size(13, 13);
            this.pictPST.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictPST.TabIndex = 97;
            this.pictPST.TabStop = false;
            this.toolTips.SetToolTip(this.pictPST, "Recover and Export PST file");
            this.pictPST.Click += new System.EventHandler(this.pictPST_Click);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(23, 315);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(410, 13);
            this.label4.TabIndex = 98;
            this.label4.Text = "Line";
            this.label4.Visible = false;
            // 
            // frmEDBOST
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.AliceBlue;
            this.ClientSize = new System.Drawing.Size(460, 396);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.pictPST);
            this.Controls.Add(this.pictOST);
            this.Controls.Add(this.pictEDB);
            this.Controls.Add(this.pnl_TopRight);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblPst);
            this.Controls.Add(this.lblOST);
            this.Controls.Add(this.lblEdb);
            this.Controls.Add(this.btnPSTFile);
            this.Controls.Add(this.txtPSTPath);
            this.Controls.Add(this.chkPSTExport);
            this.Controls.Add(this.btnOSTFile);
            this.Controls.Add(this.txtOSTPath);
            this.Controls.Add(this.chkEDBExport);
            this.Controls.Add(this.chkOSTExport);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.btnContinue);
            this.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmEDBOST";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Select the EDB to PST or OST / PST Export";
            this.Load += new System.EventHandler(this.frmEDBOST_Load);
            this.Shown += new System.EventHandler(this.frmEDBOST_Shown);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmEDBOST_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmEDBOST_MouseDown);
            this.pnl_TopRight.ResumeLayout(false);
            this.pnl_TopRight.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pic_Close)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictEDB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictOST)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictPST)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnContinue;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.CheckBox chkEDBExport;
        private System.Windows.Forms.CheckBox chkOSTExport;
        private System.Windows.Forms.Button btnOSTFile;
        private System.Windows.Forms.TextBox txtOSTPath;
        private System.Windows.Forms.Button btnPSTFile;
        private System.Windows.Forms.TextBox txtPSTPath;
        private System.Windows.Forms.CheckBox chkPSTExport;
        private System.Windows.Forms.Label lblEdb;
        private System.Windows.Forms.Label lblOST;
        private System.Windows.Forms.Label lblPst;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel pnl_TopRight;
        private System.Windows.Forms.PictureBox pic_Close;
        private System.Windows.Forms.PictureBox pictEDB;
        private System.Windows.Forms.PictureBox pictOST;
        private System.Windows.Forms.PictureBox pictPST;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ToolTip toolTips;
    }
}
