using System.Windows.Forms;

namespace ParseXML
{
    partial class frmParse
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panelTop;
        private System.Windows.Forms.Panel panelCenter;
        private System.Windows.Forms.Button btnExportXML;
        private System.Windows.Forms.Button btnChooseFile;
        private System.Windows.Forms.TextBox txtFileName;
        private System.Windows.Forms.ComboBox cbType;
        private LinkLabel linkLabel1;
        private CheckBox chk9234;
        private Button btnExportExcel;
        private CheckBox chkDecode;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmParse));
            this.panelTop = new System.Windows.Forms.Panel();
            this.btnExportExcel = new System.Windows.Forms.Button();
            this.chk9234 = new System.Windows.Forms.CheckBox();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.cbType = new System.Windows.Forms.ComboBox();
            this.btnExportXML = new System.Windows.Forms.Button();
            this.btnChooseFile = new System.Windows.Forms.Button();
            this.txtFileName = new System.Windows.Forms.TextBox();
            this.panelCenter = new System.Windows.Forms.Panel();
            this.chkDecode = new System.Windows.Forms.CheckBox();
            this.panelTop.SuspendLayout();
            this.SuspendLayout();
            this.panelTop.Controls.Add(this.chkDecode);
            this.panelTop.Controls.Add(this.btnExportExcel);
            this.panelTop.Controls.Add(this.chk9234);
            this.panelTop.Controls.Add(this.linkLabel1);
            this.panelTop.Controls.Add(this.cbType);
            this.panelTop.Controls.Add(this.btnExportXML);
            this.panelTop.Controls.Add(this.btnChooseFile);
            this.panelTop.Controls.Add(this.txtFileName);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(660, 76);
            this.panelTop.TabIndex = 0;
            // 
            // btnExportExcel
            // 
            this.btnExportExcel.Enabled = false;
            this.btnExportExcel.Location = new System.Drawing.Point(556, 30);
            this.btnExportExcel.Name = "btnExportExcel";
            this.btnExportExcel.Size = new System.Drawing.Size(92, 23);
            this.btnExportExcel.TabIndex = 6;
            this.btnExportExcel.Text = "Xuất file Excel";
            this.btnExportExcel.UseVisualStyleBackColor = true;
            this.btnExportExcel.Click += new System.EventHandler(this.btnExportExcel_Click);
            // 
            // chk9234
            // 
            this.chk9234.AutoSize = true;
            this.chk9234.Location = new System.Drawing.Point(448, 55);
            this.chk9234.Name = "chk9234";
            this.chk9234.Size = new System.Drawing.Size(98, 17);
            this.chk9234.TabIndex = 5;
            this.chk9234.Text = "Xuất kèm 9234";
            this.chk9234.UseVisualStyleBackColor = true;
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(284, 57);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(0, 13);
            this.linkLabel1.TabIndex = 4;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // cbType
            // 
            this.cbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbType.FormattingEnabled = true;
            this.cbType.Items.AddRange(new object[] {
            "Tất cả",
            "Báo cáo 9324",
            "Báo cáo tổng hợp",
            "Báo cáo checkout"});
            this.cbType.Location = new System.Drawing.Point(287, 30);
            this.cbType.Name = "cbType";
            this.cbType.Size = new System.Drawing.Size(155, 21);
            this.cbType.TabIndex = 3;
            // 
            // btnExportXML
            // 
            this.btnExportXML.Enabled = false;
            this.btnExportXML.Location = new System.Drawing.Point(448, 30);
            this.btnExportXML.Name = "btnExportXML";
            this.btnExportXML.Size = new System.Drawing.Size(92, 23);
            this.btnExportXML.TabIndex = 2;
            this.btnExportXML.Text = "Xuất file XML";
            this.btnExportXML.UseVisualStyleBackColor = true;
            this.btnExportXML.Click += new System.EventHandler(this.btnExportXML_Click);
            // 
            // btnChooseFile
            // 
            this.btnChooseFile.Location = new System.Drawing.Point(13, 29);
            this.btnChooseFile.Name = "btnChooseFile";
            this.btnChooseFile.Size = new System.Drawing.Size(98, 23);
            this.btnChooseFile.TabIndex = 1;
            this.btnChooseFile.Text = "Chọn file dữ liệu";
            this.btnChooseFile.UseVisualStyleBackColor = true;
            this.btnChooseFile.Click += new System.EventHandler(this.btnChooseFile_Click);
            // 
            // txtFileName
            // 
            this.txtFileName.Location = new System.Drawing.Point(13, 4);
            this.txtFileName.Name = "txtFileName";
            this.txtFileName.Size = new System.Drawing.Size(635, 20);
            this.txtFileName.TabIndex = 0;
            this.txtFileName.TextChanged += new System.EventHandler(this.txtFileName_TextChanged);
            // 
            // panelCenter
            // 
            this.panelCenter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelCenter.Location = new System.Drawing.Point(0, 76);
            this.panelCenter.Name = "panelCenter";
            this.panelCenter.Size = new System.Drawing.Size(660, 3);
            this.panelCenter.TabIndex = 1;
            // 
            // chkDecode
            // 
            this.chkDecode.AutoSize = true;
            this.chkDecode.Checked = true;
            this.chkDecode.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkDecode.Location = new System.Drawing.Point(557, 54);
            this.chkDecode.Name = "chkDecode";
            this.chkDecode.Size = new System.Drawing.Size(102, 17);
            this.chkDecode.TabIndex = 7;
            this.chkDecode.Text = "Decode base64";
            this.chkDecode.UseVisualStyleBackColor = true;
            // 
            // frmParse
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(660, 79);
            this.Controls.Add(this.panelCenter);
            this.Controls.Add(this.panelTop);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmParse";
            this.Text = "Parse XML";
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
