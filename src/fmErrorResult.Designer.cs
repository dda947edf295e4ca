using System.Windows.Forms;

namespace ParseXML
{
    partial class fmErrorResult
    {
        private System.ComponentModel.IContainer components = null;
        private DataGridView dgvError;

        private void InitializeComponent()
        {
            this.dgvError = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dgvError)).BeginInit();
            this.SuspendLayout();
            // 
            // dgvError
            // 
            this.dgvError.AllowUserToAddRows = false;
            this.dgvError.AllowUserToDeleteRows = false;
            this.dgvError.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvError.Location = new System.Drawing.Point(0, 0);
            this.dgvError.Name = "dgvError";
            this.dgvError.ReadOnly = true;
            this.dgvError.Size = new System.Drawing.Size(800, 450);
            this.dgvError.TabIndex = 0;
            // 
            // fmErrorResult
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.dgvError);
            this.Name = "fmErrorResult";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Danh sách hồ sơ cảnh báo";
            ((System.ComponentModel.ISupportInitialize)(this.dgvError)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
