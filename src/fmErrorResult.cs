using System.Data;
using System.Windows.Forms;

namespace ParseXML
{
    /// <summary>
    /// This shows the warnings table that frmParse builds after a conversion. The table is bound
    /// as it is, so its DefaultView filter decides which rows are listed.
    /// </summary>
    public partial class fmErrorResult : Form
    {
        public fmErrorResult(DataTable dtError)
        {
            InitializeComponent();

            dgvError.DataSource = dtError;
        }

        /// <summary>
        /// This disposes designer components along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
