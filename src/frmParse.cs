/*
 * Converts a workbook of records (a TONGHOP summary sheet plus CTTHUOC, CTDV, XNGHIEM and DIENBIEN
 * detail sheets) into several XML layouts, and turns one of those layouts back into a workbook.
 * Choosing a file sets txtFileName, and its TextChanged handler enables the XML export for
 * .xls/.xlsx names and the Excel export for .xml names. btnExportXML_Click reads the sheets
 * through ReadDataFromExcelSheet and walks the TONGHOP rows keyed by ma_lk. It joins the detail
 * rows on that key and writes checkout, summary and 9324 files into a new folder beside the
 * executable. btnExportExcel_Click parses a summary file with GetXmlNodeFromString and
 * Base64Decode and saves five tables as .xlsx; resultForm carries warnings from an XML export to
 * the link handler.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Xml;

namespace ParseXML
{
    public partial class frmParse : Form
    {
        /// <summary>
        /// Written as the MACSKCB value inside THONGTINDONVI of both summary documents, and
        /// embedded in every summary and 9324 output file name, for example
        /// FileTongHop_9234_&lt;value&gt;.xml.
        /// </summary>
        private string MACSKCB_T = "56011";
        /// <summary>
        /// Holds the warnings window built at the end of an XML export. Each export closes and
        /// drops the previous one first, and linkLabel1_LinkClicked shows whatever instance is held
        /// here.
        /// </summary>
        fmErrorResult resultForm = null;

        public frmParse()
        {
            InitializeComponent();

            // The list is a DropDownList with four items, so starting at index 0 ("Tất cả") turns
            // on all three outputs. Without this the index would be -1, which passes the "< 2"
            // test for the 9324 output but neither of the other two tests.
            cbType.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs on every edit, including the one made by btnChooseFile_Click, so the two export
        /// buttons always follow the current path text.
        /// </summary>
        private void txtFileName_TextChanged(object sender, EventArgs e)
        {
            // Only the trimmed, upper-cased ending is compared: "D:\in\data.xlsx" becomes
            // "D:\IN\DATA.XLSX", which ends in XLSX, so the XML export is enabled.
            btnExportXML.Enabled = txtFileName.Text.Trim().ToUpper().EndsWith("XLS") || txtFileName.Text.Trim().ToUpper().EndsWith("XLSX");
            // No name ends in both XML and XLS or XLSX, so at most one export button is enabled at
            // a time, and both are off for any other ending.
            btnExportExcel.Enabled = txtFileName.Text.Trim().ToUpper().EndsWith("XML");
        }

        /// <summary>
        /// Builds every XML output from the workbook named in txtFileName. It reads the sheets,
        /// prepares six XmlDocument objects and the output folders, then makes one pass over the
        /// TONGHOP rows, adding each keyed row to the checkout, summary and 9324 trees as cbType
        /// selects. After the pass it counts warned rows, saves the documents built up during the
        /// pass, and offers to open the output folder.
        /// </summary>
        private void btnExportXML_Click(object sender, EventArgs e)
        {
            // Stays false here, so every block guarded by !isDebug runs.
            bool isDebug = false;

            // Clears the warning link left by an earlier run; the text is set again only after the
            // row pass finishes.
            linkLabel1.Text = String.Empty;

            // The old warnings window describes the previous input, so it is closed and released
            // before this run can build a new one.
            if (resultForm != null)
            {
                resultForm.Close();
                resultForm = null;
            }

            // A path that does not exist ends with a message and writes nothing.
            if (File.Exists(txtFileName.Text))
            {
                string fileName = txtFileName.Text.Trim();
                // Like the button-enabling check, this comparison ignores case.
                if (fileName.ToUpper().EndsWith("XLS") || fileName.ToUpper().EndsWith("XLSX"))
                {
                    // Created empty so every variable is assigned before the try block replaces it
                    // with sheet contents.
                    DataTable dtTongHop = new DataTable();
                    DataTable dtCTThuoc = new DataTable();
                    DataTable dtCTDVKT = new DataTable();
                    DataTable dtXNghiem = new DataTable();
                    DataTable dtDienBien = new DataTable();
                    DataTable dtError = new DataTable();
                    // Holds the last serialized payload before base64 encoding; each of the five
                    // payload blocks overwrites it.
                    string str9234 = "";

                    // Upper-case column names whose non-empty values become CDATA sections when
                    // chk9234 is ticked. Lookups trim and upper-case the caption first, so a
                    // caption "ho_ten " matches HO_TEN.
                    string[] TieuDeColumns = new string[7] { "HO_TEN", "DIA_CHI", "TEN_BENH", "TEN_DICH_VU", "TEN_THUOC", "HAM_LUONG", "LIEU_DUNG" };

                    try
                    {
                        // Sheet names are fixed: TONGHOP, CTTHUOC, CTDV, XNGHIEM and DIENBIEN.
                        // ReadDataFromExcelSheet swallows read errors and returns an empty table
                        // instead, so a sheet that cannot be read adds no rows rather than
                        // stopping the run.
                        dtTongHop = this.ReadDataFromExcelSheet("TONGHOP", txtFileName.Text);
                        // Added to the summary before the copy below, so dtError inherits it.
                        // Every column loop skips this caption, so warning text never reaches any
                        // XML.
                        dtTongHop.Columns.Add("CT_Lỗi", typeof(string));
                        dtCTThuoc = this.ReadDataFromExcelSheet("CTTHUOC", txtFileName.Text);
                        dtCTDVKT = this.ReadDataFromExcelSheet("CTDV", txtFileName.Text);
                        dtXNghiem = this.ReadDataFromExcelSheet("XNGHIEM", txtFileName.Text);
                        dtDienBien = this.ReadDataFromExcelSheet("DIENBIEN", txtFileName.Text);

                        // The copy keeps rows in the same order as dtTongHop, which lets the row
                        // pass reach each matching error row by the same index.
                        dtError = dtTongHop.Copy();
                        dtError.Columns.Add("T_Thuoc_1", typeof(string));
                        dtError.Columns.Add("T_Tongchi_1", typeof(string));
                        dtError.Columns.Add("t_bntt_1", typeof(string));
                        dtError.Columns.Add("t_bhtt_1", typeof(string));
                        // Left DBNull on rows that pass; rows given a warning get 0, and the
                        // "error = 0" filter after the pass counts only those.
                        dtError.Columns.Add("error", typeof(int));
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Lỗi đọc dữ liệu: ", ex.Message);
                        return;
                    }

                    // An empty summary sheet skips everything below without a message: no folders,
                    // no files, no warning link.
                    if (dtTongHop.Rows.Count > 0)
                    {
                        // Six documents: xmlTongHop holds the summary with nested XML,
                        // xmlTongHop_9234 the same summary with each payload base64-encoded,
                        // xmlCheckout is rebuilt per record, and the last three hold the 9324
                        // TONGHOP, Bang_CTTHUOC and Bang_CTDV copies.
                        XmlDocument xmlTongHop = new XmlDocument();
                        XmlDocument xmlTongHop_9234 = new XmlDocument();
                        XmlDocument xmlCheckout = new XmlDocument();
                        XmlDocument xmlCTTongHop_9234 = new XmlDocument();
                        XmlDocument xmlCTThuoc_9234 = new XmlDocument();
                        XmlDocument xmlCTDV_9234 = new XmlDocument();
                        XmlDeclaration xmldecl1 = xmlTongHop.CreateXmlDeclaration("1.0", "UTF-8", null);
                        // A new XmlDocument has no document element, so root is null, and every
                        // InsertBefore(..., root) below adds the node at the end of that
                        // document's children.
                        XmlElement root = xmlTongHop.DocumentElement;

                        // Each declaration goes in while its document is still empty, so it lands
                        // as the first node, ahead of the root element appended later.
                        xmlTongHop.InsertBefore(xmldecl1, root);
                        xmldecl1 = xmlTongHop_9234.CreateXmlDeclaration("1.0", "UTF-8", null);
                        xmlTongHop_9234.InsertBefore(xmldecl1, root);
                        xmldecl1 = xmlCheckout.CreateXmlDeclaration("1.0", "UTF-8", null);
                        xmlCheckout.InsertBefore(xmldecl1, root);

                        // The statements for the three detail documents are interleaved, but each
                        // node is created by the document it is added to; each of them gets a
                        // declaration and then a THONGTINCHITIET root.
                        XmlDeclaration xmldecl2 = xmlCTTongHop_9234.CreateXmlDeclaration("1.0", "UTF-8", null);
                        xmlCTTongHop_9234.InsertBefore(xmldecl2, root);
                        xmldecl2 = xmlCTThuoc_9234.CreateXmlDeclaration("1.0", "UTF-8", null);
                        XmlElement root_2 = xmlCTTongHop_9234.CreateElement(string.Empty, "THONGTINCHITIET", string.Empty);
                        xmlCTTongHop_9234.AppendChild(root_2);
                        xmlCTThuoc_9234.InsertBefore(xmldecl2, root);

                        XmlDeclaration xmldecl3 = xmlCTDV_9234.CreateXmlDeclaration("1.0", "UTF-8", null);
                        XmlElement root_3 = xmlCTThuoc_9234.CreateElement(string.Empty, "THONGTINCHITIET", string.Empty);
                        xmlCTThuoc_9234.AppendChild(root_3);
                        xmlCTDV_9234.InsertBefore(xmldecl3, root);

                        XmlElement root_4 = xmlCTDV_9234.CreateElement(string.Empty, "THONGTINCHITIET", string.Empty);
                        xmlCTDV_9234.AppendChild(root_4);

                        // Maps cbType to outputs. Index 0 "Tất cả" sets all three flags; index 1
                        // "Báo cáo 9324" only the 9324 detail files; index 2 "Báo cáo tổng hợp"
                        // only the summary pair; index 3 "Báo cáo checkout" only the per-record
                        // checkout files.
                        bool isOutputNotTTTongHop9234 = (cbType.SelectedIndex < 2);
                        bool isOutputTongHop = (cbType.SelectedIndex == 0 || cbType.SelectedIndex == 2);
                        bool isOutputCheckout = (cbType.SelectedIndex == 0 || cbType.SelectedIndex == 3);

                        // The folder name uses MMddyyyy_mmss, which has minutes and seconds but no
                        // hour, so the same name comes back at that minute and second of every
                        // hour on one day. The existing-file loops below keep a reused folder's
                        // files from being overwritten.
                        string directoryPath = string.Format("{0}/{1}", System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), DateTime.Now.ToString("MMddyyyy_mmss"));
                        string folder9324OutputPath = string.Format("{0}/9324", directoryPath);
                        // Folders are created only for the chosen outputs, so index 2 leaves no
                        // 9324 or checkout folder behind.
                        if (isOutputNotTTTongHop9234)
                        {
                            if (!System.IO.Directory.Exists(folder9324OutputPath))
                                System.IO.Directory.CreateDirectory(folder9324OutputPath);
                        }

                        string folder9324OutputPath_BCTH = string.Format("{0}/tonghop", directoryPath);
                        if (isOutputTongHop)
                        {
                            if (!System.IO.Directory.Exists(folder9324OutputPath_BCTH))
                                System.IO.Directory.CreateDirectory(folder9324OutputPath_BCTH);
                        }

                        string folder9324OutputPath_Checkout = string.Format("{0}/checkout", directoryPath);
                        if (isOutputCheckout)
                        {
                            if (!System.IO.Directory.Exists(folder9324OutputPath_Checkout))
                                System.IO.Directory.CreateDirectory(folder9324OutputPath_Checkout);
                        }

                        // Builds the same header in both summary documents: GIAMDINHHS holding
                        // THONGTINDONVI/MACSKCB, then THONGTINHOSO with NGAYLAP and DANHSACHHOSO,
                        // then an empty CHUKYDONVI. A node can only be appended within the
                        // document that created it, so every element is made twice.
                        XmlElement metaData = xmlTongHop.CreateElement(String.Empty, "DANHSACHHOSO", String.Empty);
                        XmlElement metaData_9234 = xmlTongHop_9234.CreateElement(String.Empty, "DANHSACHHOSO", String.Empty);
                        XmlElement metaData_date = xmlTongHop.CreateElement(String.Empty, "NGAYLAP", String.Empty);
                        XmlElement metaData_date9234 = xmlTongHop_9234.CreateElement(String.Empty, "NGAYLAP", String.Empty);
                        XmlElement metaData_thongtinhoso = xmlTongHop.CreateElement(String.Empty, "THONGTINHOSO", String.Empty);
                        XmlElement metaData_thongtinhoso9234 = xmlTongHop_9234.CreateElement(String.Empty, "THONGTINHOSO", String.Empty);
                        metaData_thongtinhoso.AppendChild(metaData_date);
                        metaData_thongtinhoso9234.AppendChild(metaData_date9234);
                        // Today's date as yyyyMMdd, eight digits with no separators, written into
                        // NGAYLAP.
                        XmlText ElementValue = xmlTongHop.CreateTextNode(DateTime.Now.ToString("yyyyMMdd"));
                        metaData_date.AppendChild(ElementValue);
                        metaData_thongtinhoso.AppendChild(metaData);
                        XmlText ElementValue9234 = xmlTongHop_9234.CreateTextNode(DateTime.Now.ToString("yyyyMMdd"));
                        metaData_date9234.AppendChild(ElementValue9234);
                        metaData_thongtinhoso9234.AppendChild(metaData_9234);
                        // The root is appended right after the declaration, so the saved file has
                        // the declaration first and GIAMDINHHS as its only root element.
                        XmlElement thongtindonvi = xmlTongHop.CreateElement(String.Empty, "GIAMDINHHS", String.Empty);
                        xmlTongHop.AppendChild(thongtindonvi);

                        // The attributes are emitted in this order, xsd then xsi;
                        // btnExportExcel_Click strips exactly this attribute string when reading
                        // such a file back, so changing the order or values would leave them in
                        // place there.
                        thongtindonvi.SetAttribute("xmlns:xsd", "http://www.w3.org/2001/XMLSchema");
                        thongtindonvi.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");

                        XmlElement thongtindonvi9234 = xmlTongHop_9234.CreateElement(String.Empty, "GIAMDINHHS", String.Empty);
                        xmlTongHop_9234.AppendChild(thongtindonvi9234);

                        thongtindonvi9234.SetAttribute("xmlns:xsd", "http://www.w3.org/2001/XMLSchema");
                        thongtindonvi9234.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                        
                        XmlElement MaCoSo = xmlTongHop.CreateElement(String.Empty, "THONGTINDONVI", String.Empty);
                        thongtindonvi.AppendChild(MaCoSo);
                        XmlElement MaCoSo9234 = xmlTongHop_9234.CreateElement(String.Empty, "THONGTINDONVI", String.Empty);
                        thongtindonvi9234.AppendChild(MaCoSo9234);

                        XmlElement MaCoSo_element = xmlTongHop.CreateElement(String.Empty, "MACSKCB", String.Empty);
                        MaCoSo.AppendChild(MaCoSo_element);
                        XmlText MaCoSo_value = xmlTongHop.CreateTextNode(MACSKCB_T);
                        MaCoSo_element.AppendChild(MaCoSo_value);
                        XmlElement MaCoSo_element9234 = xmlTongHop_9234.CreateElement(String.Empty, "MACSKCB", String.Empty);
                        MaCoSo9234.AppendChild(MaCoSo_element9234);
                        XmlText MaCoSo_value9234 = xmlTongHop_9234.CreateTextNode(MACSKCB_T);
                        MaCoSo_element9234.AppendChild(MaCoSo_value9234);
                        // These appends fix the order of GIAMDINHHS children as THONGTINDONVI,
                        // THONGTINHOSO, CHUKYDONVI. SOLUONGHOSO is inserted into THONGTINHOSO only
                        // after the pass, once the count is known.
                        thongtindonvi.AppendChild(metaData_thongtinhoso);
                        thongtindonvi9234.AppendChild(metaData_thongtinhoso9234);
                        XmlElement XmlElements_chuky = xmlTongHop.CreateElement(String.Empty, "CHUKYDONVI", String.Empty);
                        thongtindonvi.AppendChild(XmlElements_chuky);
                        XmlElement XmlElements_chuky9234 = xmlTongHop_9234.CreateElement(String.Empty, "CHUKYDONVI", String.Empty);
                        thongtindonvi9234.AppendChild(XmlElements_chuky9234);

                        // number_hoSo counts summary rows that have a ma_lk value and is written
                        // as SOLUONGHOSO before being reused as a file-name counter; the other two
                        // serve only as file-name counters.
                        int number_hoSo = 0;
                        int number_hoSo1 = 0;
                        int number_hoSo2 = 0;

                        // This single pass drives every output. Detail rows are fetched per
                        // summary row by key, so a detail row whose ma_lk matches no summary row
                        // is never written anywhere.
                        for (int row = 0; row < dtTongHop.Rows.Count; row++)
                        {
                            DataRow dataRow = dtTongHop.Rows[row];
                            // The same index works in dtError because it is a copy made after
                            // reading, with no rows added or removed since.
                            DataRow dataRowError = dtError.Rows[row];
                            // When the sheet has no ma_lk column, every row takes the else branch
                            // below, gets a warning and writes nothing.
                            if (dataRow.Table.Columns.Contains("ma_lk"))
                            {
                                // A blank cell comes back as DBNull, which is not null but turns
                                // into an empty string, so the IsNullOrEmpty test is what catches
                                // blank keys.
                                if (dataRow["ma_lk"] != null && !String.IsNullOrEmpty(dataRow["ma_lk"].ToString()))
                                {
                                    // Counted for every keyed row whatever cbType selects, so
                                    // SOLUONGHOSO always equals the number of keyed rows.
                                    number_hoSo = number_hoSo + 1;
                                    var ma_lk = dataRow["ma_lk"].ToString();
                                    
                                    // Stay null unless the checkout block fills them; the attach
                                    // step after the summary block tests for null, so with cbType
                                    // at index 2 nothing reaches the 9324 detail trees.
                                    XmlElement XmlElements = null;
                                    XmlElement XmlElements9234 = null;
                                    XmlElement XmlElementsThuoc = null;
                                    XmlElement XmlElementsThuoc9234 = null;
                                    XmlElement XmlElementsDVKT = null;
                                    XmlElement XmlElementsDVKT9234 = null;


                                    // Runs for indexes 0, 1 and 3. With index 1 the checkout tree
                                    // is still built, because the same loops fill the 9324 copies,
                                    // but it is never saved.
                                    if (isOutputCheckout || isOutputNotTTTongHop9234)
                                    {
                                        // A fresh document per record, so each checkout file holds
                                        // one CHECKOUT/THONGTINCHITIET with that record's TONGHOP
                                        // and, where rows match, its Bang_CTTHUOC and Bang_CTDV.
                                        xmlCheckout = new XmlDocument();
                                        XmlDeclaration xmldecl = xmlCheckout.CreateXmlDeclaration("1.0", "UTF-8", null);
                                        xmlCheckout.InsertBefore(xmldecl, root);
                                        XmlElement hoso = xmlCheckout.CreateElement(String.Empty, "CHECKOUT", String.Empty);
                                        xmlCheckout.AppendChild(hoso);
                                        XmlElement hoso_ThongTinchiTiet = xmlCheckout.CreateElement(String.Empty, "THONGTINCHITIET", String.Empty);
                                        hoso.AppendChild(hoso_ThongTinchiTiet);

                                        XmlElements = xmlCheckout.CreateElement(String.Empty, "TONGHOP", String.Empty);
                                        hoso_ThongTinchiTiet.AppendChild(XmlElements);
                                        // The plain copy of the summary is built in xmlCTTongHop_9234. It
                                        // is attached to root_2 only after the record is finished,
                                        // and only when 9324 output is wanted.
                                        XmlElements9234 = xmlCTTongHop_9234.CreateElement(String.Empty, "TONGHOP", String.Empty);

                                        // Columns are emitted in table order, one element per
                                        // usable column.
                                        for (int col = 0; col < dataRow.Table.Columns.Count; col++)
                                        {
                                            String columnName = dataRow.Table.Columns[col].Caption;
                                            // Skips blank captions, the added CT_Lỗi column, and
                                            // captions starting with "column" in any case, such as
                                            // "Column3".
                                            if (!String.IsNullOrEmpty(columnName) && columnName != "CT_Lỗi" && !columnName.ToLower().StartsWith("column"))
                                            {
                                                // Position in TieuDeColumns, or -1 when the column
                                                // is not one of the CDATA candidates.
                                                int index = Array.IndexOf(TieuDeColumns, columnName.Trim().ToUpper());
                                                // Names keep the caption's case; outer spaces are
                                                // trimmed before inner ones become underscores, so "
                                                // ten benh " gives "ten_benh" rather than
                                                // "_ten_benh_".
                                                XmlElement tongHop_ElementName = xmlCheckout.CreateElement(String.Empty, columnName.Trim().Replace(" ", "_"), String.Empty);
                                                XmlElement tongHop_ElementName9234 = xmlCTTongHop_9234.CreateElement(String.Empty, columnName.Trim().Replace(" ", "_"), String.Empty);
                                                // A blank cell gets no text child, so its element is
                                                // saved as an empty tag; the element itself is still
                                                // appended below.
                                                if (dataRow[columnName] != null && !String.IsNullOrEmpty(dataRow[columnName].ToString()))
                                                {
                                                    string cellValue = dataRow[columnName].ToString();
                                                    // With chk9234 ticked, text columns listed in
                                                    // TieuDeColumns are written as CDATA sections.
                                                    XmlCharacterData tongHop_ElementValue = xmlCheckout.CreateTextNode(cellValue);
                                                    // Example: a HO_TEN cell "A & B" is saved as
                                                    // <![CDATA[A & B]]> when ticked, and as escaped text
                                                    // A &amp; B when not.
                                                    if (index > -1 && chk9234.Checked)
                                                        tongHop_ElementValue = xmlCheckout.CreateCDataSection(cellValue);
                                                    tongHop_ElementName.AppendChild(tongHop_ElementValue);
                                                    // The 9324 copy always gets plain text, whatever
                                                    // chk9234 says.
                                                    XmlText tongHop_ElementValue9234 = xmlCTTongHop_9234.CreateTextNode(dataRow[columnName].ToString());
                                                    tongHop_ElementName9234.AppendChild(tongHop_ElementValue9234);
                                                }
                                                // Appended even when empty, so every record carries
                                                // the same elements in the same order.
                                                XmlElements.AppendChild(tongHop_ElementName);
                                                XmlElements9234.AppendChild(tongHop_ElementName9234);
                                            }
                                        }

                                        #region Data Thuoc
                                        // The inner loops repeat the summary's column handling for
                                        // each detail row: same caption filter, naming, CDATA rule
                                        // and blank-cell handling.
                                        if (dtCTThuoc.Rows.Count > 0)
                                        {
                                            // The key goes inside a quoted DataTable filter
                                            // expression, where a single quote must be doubled: a
                                            // key O'1 becomes the literal 'O''1'. Every row with
                                            // that key is returned.
                                            var resultCTThuoc = dtCTThuoc.Select(String.Format("ma_lk = '{0}'", ma_lk.Replace("'", "''")));
                                            if (resultCTThuoc.Length > 0)
                                            {
                                                // The Bang_CTTHUOC wrapper exists only when at least
                                                // one row matches, so records with no matching rows
                                                // get no such element.
                                                XmlElementsThuoc = xmlCheckout.CreateElement(String.Empty, "Bang_CTTHUOC", String.Empty);
                                                hoso_ThongTinchiTiet.AppendChild(XmlElementsThuoc);
                                                XmlElementsThuoc9234 = xmlCTThuoc_9234.CreateElement(String.Empty, "Bang_CTTHUOC", String.Empty);

                                                for (int thuocRow = 0; thuocRow < resultCTThuoc.Length; thuocRow++)
                                                {
                                                    XmlElement row_ElementName = xmlCheckout.CreateElement(String.Empty, "CTTHUOC", String.Empty);
                                                    XmlElementsThuoc.AppendChild(row_ElementName);
                                                    XmlElement row_ElementName9234 = xmlCTThuoc_9234.CreateElement(String.Empty, "CTTHUOC", String.Empty);
                                                    XmlElementsThuoc9234.AppendChild(row_ElementName9234);

                                                    DataRow rowValue = resultCTThuoc[thuocRow];

                                                    // All selected rows share the detail table's
                                                    // columns, so every CTTHUOC element carries the same
                                                    // child set.
                                                    for (int col = 0; col < rowValue.Table.Columns.Count; col++)
                                                    {
                                                        String columnName = rowValue.Table.Columns[col].Caption;
                                                        if (!String.IsNullOrEmpty(columnName) && columnName != "CT_Lỗi" && !columnName.ToLower().StartsWith("column"))
                                                        {
                                                            int index = Array.IndexOf(TieuDeColumns, columnName.Trim().ToUpper());
                                                            XmlElement ct_ElementName = xmlCheckout.CreateElement(String.Empty, columnName.Trim().Replace(" ", "_"), String.Empty);
                                                            XmlElement ct_ElementName9234 = xmlCTThuoc_9234.CreateElement(String.Empty, columnName.Trim().Replace(" ", "_"), String.Empty);
                                                            if (rowValue[columnName] != null && !String.IsNullOrEmpty(rowValue[columnName].ToString()))
                                                            {
                                                                string cellValue = rowValue[columnName].ToString();
                                                                XmlCharacterData thuoc_ElementValue = xmlCheckout.CreateTextNode(cellValue);
                                                                if (index > -1 && chk9234.Checked)
                                                                    thuoc_ElementValue = xmlCheckout.CreateCDataSection(cellValue);
                                                                ct_ElementName.AppendChild(thuoc_ElementValue);
                                                                XmlText thuoc_ElementValue9234 = xmlCTThuoc_9234.CreateTextNode(rowValue[columnName].ToString());
                                                                ct_ElementName9234.AppendChild(thuoc_ElementValue9234);
                                                            }
                                                            row_ElementName.AppendChild(ct_ElementName);
                                                            row_ElementName9234.AppendChild(ct_ElementName9234);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        #endregion

                                        #region Data DVKT
                                        // Same pattern as the CTTHUOC block, run against the CTDV
                                        // sheet, giving Bang_CTDV with one CTDV element per
                                        // matching row.
                                        if (dtCTDVKT.Rows.Count > 0)
                                        {
                                            var resultCTDVKT = dtCTDVKT.Select(String.Format("ma_lk = '{0}'", ma_lk.Replace("'", "''")));
                                            if (resultCTDVKT.Length > 0)
                                            {
                                                XmlElementsDVKT = xmlCheckout.CreateElement(String.Empty, "Bang_CTDV", String.Empty);
                                                hoso_ThongTinchiTiet.AppendChild(XmlElementsDVKT);
                                                XmlElementsDVKT9234 = xmlCTDV_9234.CreateElement(String.Empty, "Bang_CTDV", String.Empty);

                                                for (int dvktRow = 0; dvktRow < resultCTDVKT.Length; dvktRow++)
                                                {
                                                    XmlElement row_ElementName = xmlCheckout.CreateElement(String.Empty, "CTDV", String.Empty);
                                                    XmlElementsDVKT.AppendChild(row_ElementName);
                                                    XmlElement row_ElementName9234 = xmlCTDV_9234.CreateElement(String.Empty, "CTDV", String.Empty);
                                                    XmlElementsDVKT9234.AppendChild(row_ElementName9234);

                                                    DataRow rowValue = resultCTDVKT[dvktRow];

                                                    for (int col = 0; col < rowValue.Table.Columns.Count; col++)
                                                    {
                                                        String columnName = rowValue.Table.Columns[col].Caption;
                                                        if (!String.IsNullOrEmpty(columnName) && columnName != "CT_Lỗi" && !columnName.ToLower().StartsWith("column"))
                                                        {
                                                            int index = Array.IndexOf(TieuDeColumns, columnName.Trim().ToUpper());
                                                            XmlElement ct_ElementName = xmlCheckout.CreateElement(String.Empty, columnName.Trim().Replace(" ", "_"), String.Empty);
                                                            XmlElement ct_ElementName9234 = xmlCTDV_9234.CreateElement(String.Empty, columnName.Trim().Replace(" ", "_"), String.Empty);
                                                            if (rowValue[columnName] != null && !String.IsNullOrEmpty(rowValue[columnName].ToString()))
                                                            {
                                                                string cellValue = rowValue[columnName].ToString();
                                                                XmlCharacterData DVKT_ElementValue = xmlCheckout.CreateTextNode(cellValue);
                                                                if (index > -1 && chk9234.Checked)
                                                                    DVKT_ElementValue = xmlCheckout.CreateCDataSection(cellValue);
                                                                ct_ElementName.AppendChild(DVKT_ElementValue);
                                                                XmlText DVKT_ElementValue9234 = xmlCTDV_9234.CreateTextNode(rowValue[columnName].ToString());
                                                                ct_ElementName9234.AppendChild(DVKT_ElementValue9234);
                                                            }
                                                            row_ElementName.AppendChild(ct_ElementName);
                                                            row_ElementName9234.AppendChild(ct_ElementName9234);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        #endregion

                                        // Only indexes 0 and 3 save the checkout document.
                                        if (isOutputCheckout)
                                        {
                                            // Named after the key; if that name exists, a counter
                                            // from 1 is added, so a second record with key K gets
                                            // K_Checkout(1).xml and a third K_Checkout(2).xml.
                                            var sFileName = String.Format("{0}/{1}_Checkout.xml", folder9324OutputPath_Checkout, ma_lk);
                                            var count = 1;
                                            while (File.Exists(sFileName))
                                            {
                                                sFileName = String.Format("{0}/{1}_Checkout({2}).xml", folder9324OutputPath_Checkout, ma_lk, count++);
                                            }
                                            xmlCheckout.Save(sFileName);
                                        }
                                    }

                                    // TỔNG HỢP 9324
                                    if (isOutputTongHop)
                                    {
                                        // One HOSO per keyed row, added to DANHSACHHOSO in both
                                        // summary documents. Each gets a FILEHOSO labelled XML1
                                        // for the summary row, then XML2 to XML5 only for detail
                                        // sheets with matching rows, so a HOSO holds between one
                                        // and five FILEHOSO.
                                        XmlElement hoso_ = xmlTongHop.CreateElement(String.Empty, "HOSO", String.Empty);
                                        metaData.AppendChild(hoso_);
                                        XmlElement hoso_9234 = xmlTongHop_9234.CreateElement(String.Empty, "HOSO", String.Empty);
                                        metaData_9234.AppendChild(hoso_9234);
                                        XmlElement filehoso = xmlTongHop.CreateElement(String.Empty, "FILEHOSO", String.Empty);
                                        hoso_.AppendChild(filehoso);
                                        XmlElement filehoso_9234 = xmlTongHop_9234.CreateElement(String.Empty, "FILEHOSO", String.Empty);
                                        hoso_9234.AppendChild(filehoso_9234);
                                        XmlElement loaifilehoso = xmlTongHop.CreateElement(String.Empty, "LOAIHOSO", String.Empty);
                                        filehoso.AppendChild(loaifilehoso);
                                        // XML1 is always the first FILEHOSO in a HOSO;
                                        // btnExportExcel_Click depends on this, reading the first
                                        // FILEHOSO as the summary without checking its label.
                                        XmlText loaifilehoso_value = xmlTongHop.CreateTextNode("XML1");
                                        loaifilehoso.AppendChild(loaifilehoso_value);
                                        XmlElement loaifilehoso_9234 = xmlTongHop_9234.CreateElement(String.Empty, "LOAIHOSO", String.Empty);
                                        filehoso_9234.AppendChild(loaifilehoso_9234);
                                        XmlText loaifilehoso_value9234 = xmlTongHop_9234.CreateTextNode("XML1");
                                        loaifilehoso_9234.AppendChild(loaifilehoso_value9234);
                                        XmlElement noidungfilehoso = xmlTongHop.CreateElement(String.Empty, "NOIDUNGFILE", String.Empty);
                                        filehoso.AppendChild(noidungfilehoso);
                                        XmlElement noidungfilehoso_9234 = xmlTongHop_9234.CreateElement(String.Empty, "NOIDUNGFILE", String.Empty);
                                        filehoso_9234.AppendChild(noidungfilehoso_9234);
                                        // In the plain summary the row is nested as real XML under
                                        // NOIDUNGFILE, while the base64 document gets only encoded
                                        // text in its NOIDUNGFILE.
                                        XmlElement tonghop = xmlTongHop.CreateElement(String.Empty, "TONGHOP", String.Empty);
                                        noidungfilehoso.AppendChild(tonghop);

                                        for (int col = 0; col < dataRow.Table.Columns.Count; col++)
                                        {
                                            if (!isDebug)
                                            {
                                                String columnName = dataRow.Table.Columns[col].Caption;
                                                if (!String.IsNullOrEmpty(columnName) && columnName != "CT_Lỗi" && !columnName.ToLower().StartsWith("column"))
                                                {
                                                    // Unlike the checkout copy, names here are also
                                                    // upper-cased, so a caption "ma lk" becomes MA_LK.
                                                    XmlElement tonghop_ElementName = xmlTongHop.CreateElement(String.Empty, columnName.Trim().Replace(" ", "_").ToUpper(), String.Empty);
                                                    // DBNull is never null, so this branch runs for
                                                    // every cell; a blank cell gets an empty text node
                                                    // and is saved as an open and close tag pair rather
                                                    // than a self-closing tag.
                                                    if (dataRow[columnName] != null)
                                                    {
                                                        int index = Array.IndexOf(TieuDeColumns, columnName.Trim().ToUpper());
                                                        string cellValue = dataRow[columnName].ToString();

                                                        // Only these three columns, matched after trimming
                                                        // and upper-casing, have commas turned into dots:
                                                        // "1234,5" becomes "1234.5". Every other column
                                                        // keeps its text as read.
                                                        if (columnName.Trim().ToUpper() == "T_BHTT" || columnName.Trim().ToUpper() == "T_BNTT" || columnName.Trim().ToUpper() == "T_BNCCT")
                                                            cellValue = cellValue.Replace(",", ".");

                                                        XmlCharacterData tonghop_ElementValue = xmlTongHop.CreateTextNode(cellValue);
                                                        // The extra non-empty test keeps blank cells out of
                                                        // CDATA; otherwise the rule matches the checkout
                                                        // one.
                                                        if (index > -1 && chk9234.Checked && !String.IsNullOrEmpty(cellValue))
                                                            tonghop_ElementValue = xmlTongHop.CreateCDataSection(cellValue);
                                                        tonghop_ElementName.AppendChild(tonghop_ElementValue);
                                                    }
                                                    tonghop.AppendChild(tonghop_ElementName);
                                                }
                                            }
                                        }

                                        if (!isDebug && isOutputTongHop)
                                        {
                                            // Serializes the finished summary element, turns every
                                            // "TONGHOP" in that text into "TONG_HOP" (tags and any
                                            // cell text containing it), optionally prefixes the
                                            // declaration GetXmlNodeFromString removes, then
                                            // base64-encodes the UTF-8 bytes. For example
                                            // "<A>1</A>" encodes to "PEE+MTwvQT4=".
                                            str9234 = (chk9234.Checked ? "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" : "") + tonghop.OuterXml.Replace("TONGHOP", "TONG_HOP");
                                            byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(str9234);
                                            string returnValue = System.Convert.ToBase64String(toEncodeAsBytes);
                                            XmlText tonghop_ElementValue9234 = xmlTongHop_9234.CreateTextNode(returnValue);
                                            noidungfilehoso_9234.AppendChild(tonghop_ElementValue9234);
                                        }

                                        //CTHUOC 9324
                                        if (!isDebug)
                                        {
                                            // The four detail payloads share one shape: select the
                                            // sheet's rows by key, add a FILEHOSO with its label
                                            // to both summaries, build a DSACH_CHI_TIET_* list in
                                            // the plain one, then store its base64 form in the
                                            // other.
                                            if (dtCTThuoc.Rows.Count > 0)
                                            {
                                                var resultCTThuoc = dtCTThuoc.Select(String.Format("ma_lk = '{0}'", ma_lk.Replace("'", "''")));
                                                if (resultCTThuoc.Length > 0)
                                                {
                                                    // Labelled XML2; btnExportExcel_Click finds this
                                                    // block by that label, not by its position.
                                                    XmlElement filehoso_ = xmlTongHop.CreateElement(String.Empty, "FILEHOSO", String.Empty);
                                                    hoso_.AppendChild(filehoso_);
                                                    XmlElement filehoso_ctthuoc9234 = xmlTongHop_9234.CreateElement(String.Empty, "FILEHOSO", String.Empty);
                                                    hoso_9234.AppendChild(filehoso_ctthuoc9234);
                                                    XmlElement loaifilehoso_ = xmlTongHop.CreateElement(String.Empty, "LOAIHOSO", String.Empty);
                                                    filehoso_.AppendChild(loaifilehoso_);
                                                    XmlText loaifilehoso_value_ = xmlTongHop.CreateTextNode("XML2");
                                                    loaifilehoso_.AppendChild(loaifilehoso_value_);
                                                    XmlElement loaifilehoso_ctthuoc9234 = xmlTongHop_9234.CreateElement(String.Empty, "LOAIHOSO", String.Empty);
                                                    filehoso_ctthuoc9234.AppendChild(loaifilehoso_ctthuoc9234);
                                                    XmlText loaifilehoso_valuectthuoc9234 = xmlTongHop_9234.CreateTextNode("XML2");
                                                    loaifilehoso_ctthuoc9234.AppendChild(loaifilehoso_valuectthuoc9234);
                                                    XmlElement noidungfilehoso_ = xmlTongHop.CreateElement(String.Empty, "NOIDUNGFILE", String.Empty);
                                                    filehoso_.AppendChild(noidungfilehoso_);
                                                    XmlElement noidungfilehoso_ctthuoc9234 = xmlTongHop_9234.CreateElement(String.Empty, "NOIDUNGFILE", String.Empty);
                                                    filehoso_ctthuoc9234.AppendChild(noidungfilehoso_ctthuoc9234);
                                                    // List root for this record's CTTHUOC rows, with one
                                                    // CHI_TIET_THUOC child per row.
                                                    XmlElement tonghop_ = xmlTongHop.CreateElement(String.Empty, "DSACH_CHI_TIET_THUOC", String.Empty);
                                                    noidungfilehoso_.AppendChild(tonghop_);

                                                    for (int thuocRow = 0; thuocRow < resultCTThuoc.Length; thuocRow++)
                                                    {
                                                        XmlElement CHI_TIET_THUOC = xmlTongHop.CreateElement(String.Empty, "CHI_TIET_THUOC", String.Empty);
                                                        tonghop_.AppendChild(CHI_TIET_THUOC);
                                                        DataRow rowValue = resultCTThuoc[thuocRow];

                                                        for (int col = 0; col < rowValue.Table.Columns.Count; col++)
                                                        {
                                                            String columnName = rowValue.Table.Columns[col].Caption;
                                                            if (!String.IsNullOrEmpty(columnName) && columnName != "CT_Lỗi" && !columnName.ToLower().StartsWith("column"))
                                                            {
                                                                XmlElement ct_ElementName = xmlTongHop.CreateElement(String.Empty, columnName.Trim().Replace(" ", "_").ToUpper(), String.Empty);
                                                                if (rowValue[columnName] != null)
                                                                {
                                                                    int index = Array.IndexOf(TieuDeColumns, columnName.Trim().ToUpper());
                                                                    string cellValue = rowValue[columnName].ToString();

                                                                    if (columnName.Trim().ToUpper() == "T_BHTT" || columnName.Trim().ToUpper() == "T_BNTT" || columnName.Trim().ToUpper() == "T_BNCCT")
                                                                        cellValue = cellValue.Replace(",", ".");

                                                                    XmlCharacterData ct_ElementValue = xmlTongHop.CreateTextNode(cellValue);
                                                                    if (index > -1 && chk9234.Checked && !String.IsNullOrEmpty(cellValue))
                                                                        ct_ElementValue = xmlTongHop.CreateCDataSection(cellValue);
                                                                    ct_ElementName.AppendChild(ct_ElementValue);
                                                                }
                                                                CHI_TIET_THUOC.AppendChild(ct_ElementName);
                                                            }
                                                        }
                                                    }

                                                    if (isOutputTongHop)
                                                    {
                                                        // Detail payloads are encoded as built, with no tag
                                                        // renaming; only the summary payload gets the
                                                        // TONG_HOP rename.
                                                        str9234 = (chk9234.Checked ? "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" : "") + tonghop_.OuterXml;
                                                        byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(str9234);
                                                        string returnValue = System.Convert.ToBase64String(toEncodeAsBytes);
                                                        XmlText tonghop_ElementValue9234 = xmlTongHop_9234.CreateTextNode(returnValue);
                                                        noidungfilehoso_ctthuoc9234.AppendChild(tonghop_ElementValue9234);
                                                    }
                                                }
                                            }
                                        }

                                        //CTDVKT 9324
                                        if (!isDebug)
                                        {
                                            // XML3 carries the CTDV rows as DSACH_CHI_TIET_DVKT
                                            // with one CHI_TIET_DVKT per row.
                                            if (dtCTDVKT.Rows.Count > 0)
                                            {
                                                var resultCTDVKT = dtCTDVKT.Select(String.Format("ma_lk = '{0}'", ma_lk.Replace("'", "''")));
                                                if (resultCTDVKT.Length > 0)
                                                {
                                                    XmlElement filehoso_ = xmlTongHop.CreateElement(String.Empty, "FILEHOSO", String.Empty);
                                                    hoso_.AppendChild(filehoso_);
                                                    XmlElement filehoso_dvkt9234 = xmlTongHop_9234.CreateElement(String.Empty, "FILEHOSO", String.Empty);
                                                    hoso_9234.AppendChild(filehoso_dvkt9234);

                                                    XmlElement loaifilehoso_ = xmlTongHop.CreateElement(String.Empty, "LOAIHOSO", String.Empty);
                                                    filehoso_.AppendChild(loaifilehoso_);
                                                    XmlText loaifilehoso_value_ = xmlTongHop.CreateTextNode("XML3");
                                                    loaifilehoso_.AppendChild(loaifilehoso_value_);

                                                    XmlElement loaifilehoso_dvkt9234 = xmlTongHop_9234.CreateElement(String.Empty, "LOAIHOSO", String.Empty);
                                                    filehoso_dvkt9234.AppendChild(loaifilehoso_dvkt9234);
                                                    XmlText loaifilehoso_valuedvkt9234 = xmlTongHop_9234.CreateTextNode("XML3");
                                                    loaifilehoso_dvkt9234.AppendChild(loaifilehoso_valuedvkt9234);

                                                    XmlElement noidungfilehoso_ = xmlTongHop.CreateElement(String.Empty, "NOIDUNGFILE", String.Empty);
                                                    filehoso_.AppendChild(noidungfilehoso_);

                                                    XmlElement noidungfilehoso_dvkt9234 = xmlTongHop_9234.CreateElement(String.Empty, "NOIDUNGFILE", String.Empty);
                                                    filehoso_dvkt9234.AppendChild(noidungfilehoso_dvkt9234);

                                                    XmlElement tonghop_ = xmlTongHop.CreateElement(String.Empty, "DSACH_CHI_TIET_DVKT", String.Empty);
                                                    noidungfilehoso_.AppendChild(tonghop_);

                                                    for (int dvktRow = 0; dvktRow < resultCTDVKT.Length; dvktRow++)
                                                    {
                                                        XmlElement CHI_TIET_DVKT = xmlTongHop.CreateElement(String.Empty, "CHI_TIET_DVKT", String.Empty);
                                                        tonghop_.AppendChild(CHI_TIET_DVKT);
                                                        DataRow rowValue = resultCTDVKT[dvktRow];

                                                        for (int col = 0; col < rowValue.Table.Columns.Count; col++)
                                                        {
                                                            String columnName = rowValue.Table.Columns[col].Caption;
                                                            if (!String.IsNullOrEmpty(columnName) && columnName != "CT_Lỗi" && !columnName.ToLower().StartsWith("column"))
                                                            {
                                                                XmlElement ct_ElementName = xmlTongHop.CreateElement(String.Empty, columnName.Trim().Replace(" ", "_").ToUpper(), String.Empty);
                                                                if (rowValue[columnName] != null)
                                                                {
                                                                    int index = Array.IndexOf(TieuDeColumns, columnName.Trim().ToUpper());
                                                                    string cellValue = rowValue[columnName].ToString();

                                                                    if (columnName.Trim().ToUpper() == "T_BHTT" || columnName.Trim().ToUpper() == "T_BNTT" || columnName.Trim().ToUpper() == "T_BNCCT")
                                                                        cellValue = cellValue.Replace(",", ".");

                                                                    XmlCharacterData ct_ElementValue = xmlTongHop.CreateTextNode(cellValue);
                                                                    if (index > -1 && chk9234.Checked && !String.IsNullOrEmpty(cellValue))
                                                                        ct_ElementValue = xmlTongHop.CreateCDataSection(cellValue);
                                                                    ct_ElementName.AppendChild(ct_ElementValue);
                                                                }
                                                                CHI_TIET_DVKT.AppendChild(ct_ElementName);
                                                            }
                                                        }
                                                    }

                                                    if (isOutputTongHop)
                                                    {
                                                        str9234 = (chk9234.Checked ? "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" : "") + tonghop_.OuterXml;
                                                        byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(str9234);
                                                        string returnValue = System.Convert.ToBase64String(toEncodeAsBytes);
                                                        XmlText tonghop_ElementValue9234 = xmlTongHop_9234.CreateTextNode(returnValue);
                                                        noidungfilehoso_dvkt9234.AppendChild(tonghop_ElementValue9234);
                                                    }
                                                }
                                            }
                                        }

                                        //CLS 9324
                                        if (!isDebug)
                                        {
                                            // XML4 carries the XNGHIEM rows as DSACH_CHI_TIET_CLS
                                            // with one CHI_TIET_CLS per row.
                                            if (dtXNghiem != null && dtXNghiem.Rows.Count > 0)
                                            {
                                                var resultXNghiem = dtXNghiem.Select(String.Format("ma_lk = '{0}'", ma_lk.Replace("'", "''")));
                                                if (resultXNghiem.Length > 0)
                                                {
                                                    XmlElement filehoso_ = xmlTongHop.CreateElement(String.Empty, "FILEHOSO", String.Empty);
                                                    hoso_.AppendChild(filehoso_);
                                                    XmlElement filehoso_cls9234 = xmlTongHop_9234.CreateElement(String.Empty, "FILEHOSO", String.Empty);
                                                    hoso_9234.AppendChild(filehoso_cls9234);

                                                    XmlElement loaifilehoso_ = xmlTongHop.CreateElement(String.Empty, "LOAIHOSO", String.Empty);
                                                    filehoso_.AppendChild(loaifilehoso_);
                                                    XmlText loaifilehoso_value_ = xmlTongHop.CreateTextNode("XML4");
                                                    loaifilehoso_.AppendChild(loaifilehoso_value_);

                                                    XmlElement loaifilehoso_cls9234 = xmlTongHop_9234.CreateElement(String.Empty, "LOAIHOSO", String.Empty);
                                                    filehoso_cls9234.AppendChild(loaifilehoso_cls9234);
                                                    XmlText loaifilehoso_valuecls9234 = xmlTongHop_9234.CreateTextNode("XML4");
                                                    loaifilehoso_cls9234.AppendChild(loaifilehoso_valuecls9234);

                                                    XmlElement noidungfilehoso_ = xmlTongHop.CreateElement(String.Empty, "NOIDUNGFILE", String.Empty);
                                                    filehoso_.AppendChild(noidungfilehoso_);

                                                    XmlElement noidungfilehoso_cls9234 = xmlTongHop_9234.CreateElement(String.Empty, "NOIDUNGFILE", String.Empty);
                                                    filehoso_cls9234.AppendChild(noidungfilehoso_cls9234);

                                                    XmlElement tonghop_ = xmlTongHop.CreateElement(String.Empty, "DSACH_CHI_TIET_CLS", String.Empty);
                                                    noidungfilehoso_.AppendChild(tonghop_);

                                                    for (int xnghiemRow = 0; xnghiemRow < resultXNghiem.Length; xnghiemRow++)
                                                    {
                                                        XmlElement CHI_TIET_CLS = xmlTongHop.CreateElement(String.Empty, "CHI_TIET_CLS", String.Empty);
                                                        tonghop_.AppendChild(CHI_TIET_CLS);
                                                        DataRow rowValue = resultXNghiem[xnghiemRow];

                                                        for (int col = 0; col < rowValue.Table.Columns.Count; col++)
                                                        {
                                                            String columnName = rowValue.Table.Columns[col].Caption;
                                                            if (!String.IsNullOrEmpty(columnName) && columnName != "CT_Lỗi" && !columnName.ToLower().StartsWith("column"))
                                                            {
                                                                XmlElement ct_ElementName = xmlTongHop.CreateElement(String.Empty, columnName.Trim().Replace(" ", "_").ToUpper(), String.Empty);
                                                                if (rowValue[columnName] != null)
                                                                {
                                                                    int index = Array.IndexOf(TieuDeColumns, columnName.Trim().ToUpper());
                                                                    string cellValue = rowValue[columnName].ToString();

                                                                    if (columnName.Trim().ToUpper() == "T_BHTT" || columnName.Trim().ToUpper() == "T_BNTT" || columnName.Trim().ToUpper() == "T_BNCCT")
                                                                        cellValue = cellValue.Replace(",", ".");

                                                                    XmlCharacterData ct_ElementValue = xmlTongHop.CreateTextNode(cellValue);
                                                                    if (index > -1 && chk9234.Checked && !String.IsNullOrEmpty(cellValue))
                                                                        ct_ElementValue = xmlTongHop.CreateCDataSection(cellValue);
                                                                    ct_ElementName.AppendChild(ct_ElementValue);
                                                                }
                                                                CHI_TIET_CLS.AppendChild(ct_ElementName);
                                                            }
                                                        }
                                                    }

                                                    if (isOutputTongHop)
                                                    {
                                                        str9234 = (chk9234.Checked ? "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" : "") + tonghop_.OuterXml;
                                                        byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(str9234);
                                                        string returnValue = System.Convert.ToBase64String(toEncodeAsBytes);
                                                        XmlText tonghop_ElementValue9234 = xmlTongHop_9234.CreateTextNode(returnValue);
                                                        noidungfilehoso_cls9234.AppendChild(tonghop_ElementValue9234);
                                                    }
                                                }
                                            }
                                        }

                                        //DienBien 9234
                                        if (!isDebug)
                                        {
                                            // XML5 carries the DIENBIEN rows as
                                            // DSACH_CHI_TIET_DIEN_BIEN_BENH with one
                                            // CHI_TIET_DIEN_BIEN_BENH per row.
                                            if (dtDienBien != null && dtDienBien.Rows.Count > 0)
                                            {
                                                var resultDienBien = dtDienBien.Select(String.Format("ma_lk = '{0}'", ma_lk.Replace("'", "''")));
                                                if (resultDienBien.Length > 0)
                                                {
                                                    XmlElement filehoso_ = xmlTongHop.CreateElement(String.Empty, "FILEHOSO", String.Empty);
                                                    hoso_.AppendChild(filehoso_);
                                                    XmlElement filehoso_dbdienbien9234 = xmlTongHop_9234.CreateElement(String.Empty, "FILEHOSO", String.Empty);
                                                    hoso_9234.AppendChild(filehoso_dbdienbien9234);

                                                    XmlElement loaifilehoso_ = xmlTongHop.CreateElement(String.Empty, "LOAIHOSO", String.Empty);
                                                    filehoso_.AppendChild(loaifilehoso_);
                                                    XmlText loaifilehoso_value_ = xmlTongHop.CreateTextNode("XML5");
                                                    loaifilehoso_.AppendChild(loaifilehoso_value_);

                                                    XmlElement loaifilehoso_dbdienbien9234 = xmlTongHop_9234.CreateElement(String.Empty, "LOAIHOSO", String.Empty);
                                                    filehoso_dbdienbien9234.AppendChild(loaifilehoso_dbdienbien9234);
                                                    XmlText loaifilehoso_valuedbdienbien9234 = xmlTongHop_9234.CreateTextNode("XML5");
                                                    loaifilehoso_dbdienbien9234.AppendChild(loaifilehoso_valuedbdienbien9234);

                                                    XmlElement noidungfilehoso_ = xmlTongHop.CreateElement(String.Empty, "NOIDUNGFILE", String.Empty);
                                                    filehoso_.AppendChild(noidungfilehoso_);

                                                    XmlElement noidungfilehoso_dbdienbien9234 = xmlTongHop_9234.CreateElement(String.Empty, "NOIDUNGFILE", String.Empty);
                                                    filehoso_dbdienbien9234.AppendChild(noidungfilehoso_dbdienbien9234);

                                                    XmlElement tonghop_ = xmlTongHop.CreateElement(String.Empty, "DSACH_CHI_TIET_DIEN_BIEN_BENH", String.Empty);
                                                    noidungfilehoso_.AppendChild(tonghop_);

                                                    for (int dienBienRow = 0; dienBienRow < resultDienBien.Length; dienBienRow++)
                                                    {
                                                        XmlElement CHI_TIET_DIEN_BIEN_BENH = xmlTongHop.CreateElement(String.Empty, "CHI_TIET_DIEN_BIEN_BENH", String.Empty);
                                                        tonghop_.AppendChild(CHI_TIET_DIEN_BIEN_BENH);
                                                        DataRow rowValue = resultDienBien[dienBienRow];

                                                        for (int col = 0; col < rowValue.Table.Columns.Count; col++)
                                                        {
                                                            String columnName = rowValue.Table.Columns[col].Caption;
                                                            if (!String.IsNullOrEmpty(columnName) && columnName != "CT_Lỗi" && !columnName.ToLower().StartsWith("column"))
                                                            {
                                                                XmlElement ct_ElementName = xmlTongHop.CreateElement(String.Empty, columnName.Trim().Replace(" ", "_").ToUpper(), String.Empty);
                                                                if (rowValue[columnName] != null)
                                                                {
                                                                    int index = Array.IndexOf(TieuDeColumns, columnName.Trim().ToUpper());
                                                                    string cellValue = rowValue[columnName].ToString();

                                                                    if (columnName.Trim().ToUpper() == "T_BHTT" || columnName.Trim().ToUpper() == "T_BNTT" || columnName.Trim().ToUpper() == "T_BNCCT")
                                                                        cellValue = cellValue.Replace(",", ".");

                                                                    XmlCharacterData ct_ElementValue = xmlTongHop.CreateTextNode(cellValue);
                                                                    if (index > -1 && chk9234.Checked && !String.IsNullOrEmpty(cellValue))
                                                                        ct_ElementValue = xmlTongHop.CreateCDataSection(cellValue);
                                                                    ct_ElementName.AppendChild(ct_ElementValue);
                                                                }
                                                                CHI_TIET_DIEN_BIEN_BENH.AppendChild(ct_ElementName);
                                                            }
                                                        }
                                                    }

                                                    if (isOutputTongHop)
                                                    {
                                                        str9234 = (chk9234.Checked ? "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" : "") + tonghop_.OuterXml;
                                                        byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(str9234);
                                                        string returnValue = System.Convert.ToBase64String(toEncodeAsBytes);
                                                        XmlText tonghop_ElementValue9234 = xmlTongHop_9234.CreateTextNode(returnValue);
                                                        noidungfilehoso_dbdienbien9234.AppendChild(tonghop_ElementValue9234);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // The Bang_CTTHUOC and Bang_CTDV copies follow the same rule
                                    // as the summary copy, so each THONGTINCHITIET root collects
                                    // at most one child per keyed record, in row order.
                                    if (XmlElements9234 != null && !isDebug && isOutputNotTTTongHop9234)
                                        root_2.AppendChild(XmlElements9234);

                                    if (XmlElementsThuoc9234 != null && !isDebug && isOutputNotTTTongHop9234)
                                        root_3.AppendChild(XmlElementsThuoc9234);

                                    if (XmlElementsDVKT9234 != null && !isDebug && isOutputNotTTTongHop9234)
                                        root_4.AppendChild(XmlElementsDVKT9234);
                                }
                                else
                                {
                                    // A row whose key cell is blank gets this warning and 0 in
                                    // error; it produces no output and is not counted in
                                    // SOLUONGHOSO.
                                    dataRowError["CT_Lỗi"] = "Mã liên kết không có giá trị";
                                    dataRowError["error"] = 0;
                                }
                            }
                            else
                            {
                                // Same marking when the sheet has no ma_lk column at all, so every
                                // row ends up warned.
                                dataRowError["CT_Lỗi"] = "Không tìm thấy cột mã liên kết";
                                dataRowError["error"] = 0;
                            }
                        }

                        // dtError has one row per summary row. The DefaultView filter counts rows
                        // whose error column equals 0, as set above on each row given a message, and
                        // that count is shown in the link text.
                        if (dtError.Rows.Count > 0)
                        {
                            // RowFilter changes the table's shared default view; the count is the
                            // number of warned rows, so two blank keys give "Có 2 hồ sơ cảnh báo",
                            // and a clean sheet shows 0.
                            System.Data.DataView dataView = dtError.DefaultView;
                            dataView.RowFilter = "error = 0";
                            linkLabel1.Text = String.Format("Có {0} hồ sơ cảnh báo", dataView.Count);

                            // Created hidden and kept in the field so the link handler can show it
                            // later; it receives the whole dtError table.
                            resultForm = new fmErrorResult(dtError);
                            resultForm.Hide();
                        }

                        // Index 3 saves nothing here, because its files were written inside the
                        // pass.
                        if (!isDebug && (isOutputTongHop || isOutputNotTTTongHop9234))
                        {
                            var filePath = String.Empty;

                            if (isOutputTongHop == true)
                            {
                                // Inserted directly after NGAYLAP, so the header reads NGAYLAP,
                                // SOLUONGHOSO, DANHSACHHOSO.
                                XmlElement soLuongHoso_base = xmlTongHop.CreateElement(String.Empty, "SOLUONGHOSO", String.Empty);
                                XmlText soLuongHoso_value = xmlTongHop.CreateTextNode(number_hoSo.ToString());
                                soLuongHoso_base.AppendChild(soLuongHoso_value);
                                metaData_thongtinhoso.InsertAfter(soLuongHoso_base, metaData_date);

                                // The plain summary is saved as File<MACSKCB_T>.xml, or
                                // File<MACSKCB_T>(1).xml, (2) and so on when the name is taken.
                                filePath = String.Format("{0}/File{1}.xml", folder9324OutputPath_BCTH, MACSKCB_T);
                                var countBCTH = 1;
                                while (File.Exists(filePath))
                                {
                                    filePath = String.Format("{0}/File{1}({2}).xml", folder9324OutputPath_BCTH, MACSKCB_T, countBCTH++);
                                }
                                xmlTongHop.Save(filePath);


                                // The same count goes into the base64 document at the matching
                                // position.
                                XmlElement soLuongHoso_base9234 = xmlTongHop_9234.CreateElement(String.Empty, "SOLUONGHOSO", String.Empty);
                                XmlText soLuongHoso_value9234 = xmlTongHop_9234.CreateTextNode(number_hoSo.ToString());
                                soLuongHoso_base9234.AppendChild(soLuongHoso_value9234);
                                metaData_thongtinhoso9234.InsertAfter(soLuongHoso_base9234, metaData_date9234);

                                var error = 1;
                                // The base64 summary adds today's yyyyMMdd to the name; in the
                                // collision format, placeholder 3 is the date and 2 the counter,
                                // giving File<MACSKCB_T><date>(1).xml and upward.
                                filePath = String.Format("{0}/File{1}{2}.xml", folder9324OutputPath_BCTH, MACSKCB_T, DateTime.Now.ToString("yyyyMMdd"));
                                while (File.Exists(filePath))
                                {
                                    filePath = String.Format("{0}/File{1}{3}({2}).xml", folder9324OutputPath_BCTH, MACSKCB_T, error++, DateTime.Now.ToString("yyyyMMdd"));
                                }
                                xmlTongHop_9234.Save(filePath);
                            }

                            // Ket qua 9324
                            if (isOutputNotTTTongHop9234)
                            {
                                // Each of the three counters restarts at 1, so the first collision
                                // for each name gets (1).
                                number_hoSo2 = 1;
                                filePath = String.Format("{0}/FileTongHop_9234_{1}.xml", folder9324OutputPath, MACSKCB_T);
                                while (File.Exists(filePath))
                                {
                                    filePath = String.Format("{0}/FileTongHop_9234_{1}({2}).xml", folder9324OutputPath, MACSKCB_T, number_hoSo2++);
                                }
                                // root_2 is already this document's root, so appending it again
                                // leaves the tree as built, and the file holds every attached
                                // TONGHOP copy.
                                xmlCTTongHop_9234.AppendChild(root_2);
                                xmlCTTongHop_9234.Save(filePath);

                                number_hoSo1 = 1;
                                filePath = String.Format("{0}/Filethuoc_9234_{1}.xml", folder9324OutputPath, MACSKCB_T);
                                while (File.Exists(filePath))
                                {
                                    filePath = String.Format("{0}/Filethuoc_9234_{1}({2}).xml", folder9324OutputPath, MACSKCB_T, number_hoSo1++);
                                }
                                xmlCTThuoc_9234.AppendChild(root_3);
                                xmlCTThuoc_9234.Save(filePath);

                                // number_hoSo has already gone into SOLUONGHOSO above, so reusing
                                // it here as a counter changes no output.
                                number_hoSo = 1;
                                filePath = String.Format("{0}/FileDV_9234_{1}.xml", folder9324OutputPath, MACSKCB_T);
                                while (File.Exists(filePath))
                                {
                                    filePath = String.Format("{0}/FileDV_9234_{1}({2}).xml", folder9324OutputPath, MACSKCB_T, number_hoSo++);
                                }
                                xmlCTDV_9234.AppendChild(root_4);
                                xmlCTDV_9234.Save(filePath);
                            }
                        }

                        if (!isDebug)
                        {
                            // Shown for every run that reaches this point, including index 3 and
                            // runs with warned rows.
                            DialogResult result = MessageBox.Show("Xuất file thành công. Mở thư mục chứa file ? ", "Thông báo", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                            if (result == System.Windows.Forms.DialogResult.OK)
                            {
                                // Opens the run's output folder through the shell.
                                System.Diagnostics.Process.Start(directoryPath);
                            }
                        }
                    }
                }
                else
                    MessageBox.Show("Định dạng file lỗi. Yêu cầu file excel (*.xls|*.xlsx) hoặc file xml (*.xml).");
            }
            else
                MessageBox.Show("File không tồn tại trên máy tính.");
        }

        /// <summary>
        /// Points an ExcelHelper at the file and reads one sheet by name. Any exception is
        /// swallowed and the empty table made at the start is returned, so callers cannot tell a
        /// failed read from an empty sheet. A null sheet name returns null instead.
        /// </summary>
        DataTable ReadDataFromExcelSheet(string sheetName, string path)
        {
            var result = new System.Data.DataTable();

            try
            {
                if (sheetName == null)
                    return null;

                ExcelHelper excelHelper = new ExcelHelper();
                excelHelper.Filename = path;
                result = excelHelper.ReadExcelBySheet(sheetName);
            }
            catch (Exception)
            {
            }

            // Whatever ReadExcelBySheet returned, or the initial empty table if it threw.
            return result;
        }

        /// <summary>
        /// Opens a standard file dialog with no filter, so any file can be picked; the export
        /// buttons then react through txtFileName_TextChanged.
        /// </summary>
        private void btnChooseFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog opf = new OpenFileDialog();
            System.Windows.Forms.DialogResult result = opf.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Setting Text raises TextChanged, which enables the export that fits the chosen
                // file's ending.
                txtFileName.Text = opf.FileName;
            }
        }
        /// <summary>
        /// Fires only while the link has text, which is set when an XML export ends and cleared
        /// when either export starts.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Shows the warnings window modally; it returns when that window is closed.
            resultForm.ShowDialog();
        }

        /// <summary>
        /// Reads a summary XML file of the kind btnExportXML_Click writes and flattens it into five
        /// tables, one row per summary and per detail entry, saved as sheets named like the XML
        /// export's input sheets. With chkDecode ticked, each NOIDUNGFILE is read as base64 text,
        /// as in the dated summary file; unticked, as nested XML, as in the plain one.
        /// </summary>
        private void btnExportExcel_Click(object sender, EventArgs e)
        {
            linkLabel1.Text = String.Empty;

            // The warnings window belongs to an earlier XML export and is not rebuilt here, so it
            // is only closed.
            if (resultForm != null)
            {
                resultForm.Close();
                resultForm = null;
            }

            // A path that does not exist, or a name not ending in XML, returns without any
            // message, unlike the XML export.
            if (File.Exists(txtFileName.Text))
            {
                string fileName = txtFileName.Text.Trim();
                // The same case-insensitive rule applies here for .xml.
                if (fileName.ToUpper().EndsWith("XML"))
                {
                    // Each table gets its columns from the first entry read for it, so all five
                    // start with none.
                    DataTable dtTongHop = new DataTable();
                    DataTable dtCTThuoc = new DataTable();
                    DataTable dtCTDVKT = new DataTable();
                    DataTable dtXNghiem = new DataTable();
                    DataTable dtDienBien = new DataTable();
                    string xmlData = string.Empty;
                    try
                    {
                        // The file is read as UTF-8 unless a byte-order mark says otherwise. The
                        // exact declaration and namespace strings the writer emits are stripped
                        // so that the absolute XPath paths match without namespaces.
                        xmlData = System.IO.File.ReadAllText(fileName, System.Text.Encoding.UTF8);
                        xmlData = xmlData.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "");
                        xmlData = xmlData.Replace(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "");
                    }
                    catch (Exception)
                    {
                        xmlData = string.Empty;
                        MessageBox.Show("Lỗi đọc file xml", "Lỗi", MessageBoxButtons.OK);
                        return;
                    }

                    // A blank file skips parsing but still reaches the workbook save below, with
                    // five empty tables.
                    if (!string.IsNullOrEmpty(xmlData))
                    {
                        // Malformed text makes this throw XmlException, and no try block surrounds
                        // this call.
                        var xmlCheckoutNode = GetXmlNodeFromString(xmlData);
                        if (xmlCheckoutNode != null)
                        {
                            int soHo = 0;

                            // The count must parse as an integer before anything is read, but it
                            // is never compared with the number of HOSO elements found.
                            var soHoNode = xmlCheckoutNode.SelectSingleNode("/GIAMDINHHS/THONGTINHOSO/SOLUONGHOSO");
                            if (soHoNode != null && !string.IsNullOrEmpty(soHoNode.InnerText))
                            {
                                if (int.TryParse(soHoNode.InnerText.Trim(), out soHo))
                                {
                                    // Absolute paths work here because the declaration and
                                    // namespace attributes were stripped and the elements carry no
                                    // prefix.
                                    XmlNodeList xmlDanhSachHS = xmlCheckoutNode.SelectNodes("/GIAMDINHHS/THONGTINHOSO/DANHSACHHOSO/HOSO");
                                    if (xmlDanhSachHS.Count > 0)
                                    {

                                        foreach (XmlNode hs in xmlDanhSachHS)
                                        {
                                            // Each HOSO's inner XML is wrapped in a fresh HOSO
                                            // root and parsed again, so the absolute paths that
                                            // follow start from this record alone.
                                            XmlDocument HsXmlNode = GetXmlNodeFromString("<HOSO>" + hs.InnerXml + "</HOSO>");
                                            XmlNodeList xmlDanhSachFile = HsXmlNode.SelectNodes("/HOSO/FILEHOSO");
                                            if (xmlDanhSachFile.Count > 0)
                                            {
                                                // The first FILEHOSO is taken as the summary without
                                                // checking LOAIHOSO, which matches the exporter
                                                // always adding XML1 first.
                                                XmlDocument fileTHXML = GetXmlNodeFromString("<FILEHOSO>" + xmlDanhSachFile[0].InnerXml + "</FILEHOSO>");
                                                XmlNode NoiDungTH = fileTHXML.SelectSingleNode("/FILEHOSO/NOIDUNGFILE");
                                                // An empty NOIDUNGFILE has no child nodes, so it
                                                // gives the message and no summary row, while the
                                                // detail lookups below still run for that record.
                                                if (NoiDungTH != null && NoiDungTH.HasChildNodes)
                                                {
                                                    string Data = NoiDungTH.InnerXml;
                                                    // The checkbox must match the file: base64 text left
                                                    // undecoded holds no TONGHOP element, and plain XML
                                                    // given to Base64Decode raises FormatException.
                                                    if (chkDecode.Checked)
                                                    {
                                                        Data = Base64Decode(NoiDungTH.InnerXml);
                                                        // Undoes the TONG_HOP rename made before encoding;
                                                        // the plain file already uses TONGHOP, which is why
                                                        // the rename runs only on the decode path.
                                                        Data = Data.Replace("TONG_HOP", "TONGHOP");
                                                    }
                                                    // The wrapper supplies the single root that LoadXml
                                                    // needs; any declaration prefix in decoded text is
                                                    // removed inside GetXmlNodeFromString first.
                                                    XmlDocument THXML = GetXmlNodeFromString("<NOIDUNGFILE>" + Data + "</NOIDUNGFILE>");
                                                    XmlNode noiDungTH = THXML.SelectSingleNode("/NOIDUNGFILE/TONGHOP");
                                                    // The payload must have TONGHOP directly under the
                                                    // wrapper; its child elements become the columns and
                                                    // cells of one row.
                                                    XmlNodeList xmlCTTH = noiDungTH.ChildNodes;
                                                    // The first record's summary children define the
                                                    // columns. A later record with a child name outside
                                                    // that set makes the row indexer throw, and names it
                                                    // lacks stay DBNull.
                                                    if (dtTongHop.Columns.Count == 0)
                                                    {
                                                        foreach (XmlNode chiso in xmlCTTH)
                                                        {
                                                            dtTongHop.Columns.Add(chiso.Name, typeof(string));
                                                        }
                                                    }
                                                    var rowTemp = dtTongHop.NewRow();
                                                    foreach (XmlNode chiso in xmlCTTH)
                                                    {
                                                        // InnerText flattens each element to its text, so
                                                        // CDATA sections arrive as plain values.
                                                        rowTemp[chiso.Name] = chiso.InnerText;
                                                    }
                                                    dtTongHop.Rows.Add(rowTemp);
                                                }
                                                else
                                                {
                                                    MessageBox.Show("Không tìm thấy dữ liệu thẻ TỔNG HỢP", "Lỗi", MessageBoxButtons.OK);
                                                }

                                                // đọc file thuốc
                                                XmlNode fileHoSo = HsXmlNode.SelectSingleNode("/HOSO/FILEHOSO[LOAIHOSO='XML2']");
                                                // Detail blocks are found by their LOAIHOSO label,
                                                // XML2 to XML5, so their order inside HOSO does not
                                                // matter, and a record without one simply adds no
                                                // rows.
                                                if (fileHoSo != null)
                                                {
                                                    fileTHXML = GetXmlNodeFromString("<FILEHOSO>" + fileHoSo.InnerXml + "</FILEHOSO>");
                                                    NoiDungTH = fileTHXML.SelectSingleNode("/FILEHOSO/NOIDUNGFILE");
                                                    if (NoiDungTH != null && NoiDungTH.HasChildNodes)
                                                    {
                                                        string Data = NoiDungTH.InnerXml;
                                                        // Detail payloads were encoded without renaming, so
                                                        // no tag replacement follows this decode.
                                                        if (chkDecode.Checked)
                                                            Data = Base64Decode(NoiDungTH.InnerXml);
                                                        XmlDocument ctThuocXML = GetXmlNodeFromString("<NOIDUNGFILE>" + Data + "</NOIDUNGFILE>");
                                                        XmlNodeList noiDungTHList = ctThuocXML.SelectNodes("/NOIDUNGFILE/DSACH_CHI_TIET_THUOC/CHI_TIET_THUOC");
                                                        foreach (XmlNode noiDungTHl in noiDungTHList)
                                                        {
                                                            // Each CHI_TIET_THUOC becomes one row of dtCTThuoc,
                                                            // under the same first-entry column rule as the
                                                            // summary table.
                                                            if (dtCTThuoc.Columns.Count == 0)
                                                            {
                                                                foreach (XmlNode chiso in noiDungTHl.ChildNodes)
                                                                {
                                                                    dtCTThuoc.Columns.Add(chiso.Name, typeof(string));
                                                                }
                                                            }
                                                            var rowTemp = dtCTThuoc.NewRow();
                                                            foreach (XmlNode chiso in noiDungTHl.ChildNodes)
                                                            {
                                                                rowTemp[chiso.Name] = chiso.InnerText;
                                                            }
                                                            dtCTThuoc.Rows.Add(rowTemp);
                                                        }
                                                    }
                                                }

                                                // đọc file dvkt
                                                fileHoSo = HsXmlNode.SelectSingleNode("/HOSO/FILEHOSO[LOAIHOSO='XML3']");
                                                if (fileHoSo != null)
                                                {
                                                    fileTHXML = GetXmlNodeFromString("<FILEHOSO>" + fileHoSo.InnerXml + "</FILEHOSO>");
                                                    NoiDungTH = fileTHXML.SelectSingleNode("/FILEHOSO/NOIDUNGFILE");
                                                    if (NoiDungTH != null && NoiDungTH.HasChildNodes)
                                                    {
                                                        string Data = NoiDungTH.InnerXml;
                                                        if (chkDecode.Checked)
                                                            Data = Base64Decode(NoiDungTH.InnerXml);
                                                        XmlDocument ctDVKTXML = GetXmlNodeFromString("<NOIDUNGFILE>" + Data + "</NOIDUNGFILE>");
                                                        XmlNodeList noiDungTHList = ctDVKTXML.SelectNodes("/NOIDUNGFILE/DSACH_CHI_TIET_DVKT/CHI_TIET_DVKT");
                                                        foreach (XmlNode noiDungTHl in noiDungTHList)
                                                        {
                                                            // The CTDV, XNGHIEM and DIENBIEN blocks repeat the
                                                            // CTTHUOC steps with their own list and row element
                                                            // names.
                                                            if (dtCTDVKT.Columns.Count == 0)
                                                            {
                                                                foreach (XmlNode chiso in noiDungTHl.ChildNodes)
                                                                {
                                                                    dtCTDVKT.Columns.Add(chiso.Name, typeof(string));
                                                                }
                                                            }
                                                            var rowTemp = dtCTDVKT.NewRow();
                                                            foreach (XmlNode chiso in noiDungTHl.ChildNodes)
                                                            {
                                                                rowTemp[chiso.Name] = chiso.InnerText;
                                                            }
                                                            dtCTDVKT.Rows.Add(rowTemp);
                                                        }
                                                    }
                                                }

                                                // đọc file xnghiem
                                                fileHoSo = HsXmlNode.SelectSingleNode("/HOSO/FILEHOSO[LOAIHOSO='XML4']");
                                                if (fileHoSo != null)
                                                {
                                                    fileTHXML = GetXmlNodeFromString("<FILEHOSO>" + fileHoSo.InnerXml + "</FILEHOSO>");
                                                    NoiDungTH = fileTHXML.SelectSingleNode("/FILEHOSO/NOIDUNGFILE");
                                                    if (NoiDungTH != null && NoiDungTH.HasChildNodes)
                                                    {
                                                        string Data = NoiDungTH.InnerXml;
                                                        if (chkDecode.Checked)
                                                            Data = Base64Decode(NoiDungTH.InnerXml);
                                                        XmlDocument xNghiemXML = GetXmlNodeFromString("<NOIDUNGFILE>" + Data + "</NOIDUNGFILE>");
                                                        XmlNodeList noiDungTHList = xNghiemXML.SelectNodes("/NOIDUNGFILE/DSACH_CHI_TIET_CLS/CHI_TIET_CLS");
                                                        foreach (XmlNode noiDungTHl in noiDungTHList)
                                                        {
                                                            if (dtXNghiem.Columns.Count == 0)
                                                            {
                                                                foreach (XmlNode chiso in noiDungTHl.ChildNodes)
                                                                {
                                                                    dtXNghiem.Columns.Add(chiso.Name, typeof(string));
                                                                }
                                                            }
                                                            var rowTemp = dtXNghiem.NewRow();
                                                            foreach (XmlNode chiso in noiDungTHl.ChildNodes)
                                                            {
                                                                rowTemp[chiso.Name] = chiso.InnerText;
                                                            }
                                                            dtXNghiem.Rows.Add(rowTemp);
                                                        }
                                                    }
                                                }

                                                // đọc file diến biến
                                                fileHoSo = HsXmlNode.SelectSingleNode("/HOSO/FILEHOSO[LOAIHOSO='XML5']");
                                                if (fileHoSo != null)
                                                {
                                                    fileTHXML = GetXmlNodeFromString("<FILEHOSO>" + fileHoSo.InnerXml + "</FILEHOSO>");
                                                    NoiDungTH = fileTHXML.SelectSingleNode("/FILEHOSO/NOIDUNGFILE");
                                                    if (NoiDungTH != null && NoiDungTH.HasChildNodes)
                                                    {
                                                        string Data = NoiDungTH.InnerXml;
                                                        if (chkDecode.Checked)
                                                            Data = Base64Decode(NoiDungTH.InnerXml);
                                                        XmlDocument dienBienXML = GetXmlNodeFromString("<NOIDUNGFILE>" + Data + "</NOIDUNGFILE>");
                                                        XmlNodeList noiDungTHList = dienBienXML.SelectNodes("/NOIDUNGFILE/DSACH_CHI_TIET_DIEN_BIEN_BENH/CHI_TIET_DIEN_BIEN_BENH");
                                                        foreach (XmlNode noiDungTHl in noiDungTHList)
                                                        {
                                                            if (dtDienBien.Columns.Count == 0)
                                                            {
                                                                foreach (XmlNode chiso in noiDungTHl.ChildNodes)
                                                                {
                                                                    dtDienBien.Columns.Add(chiso.Name, typeof(string));
                                                                }
                                                            }
                                                            var rowTemp = dtDienBien.NewRow();
                                                            foreach (XmlNode chiso in noiDungTHl.ChildNodes)
                                                            {
                                                                rowTemp[chiso.Name] = chiso.InnerText;
                                                            }
                                                            dtDienBien.Rows.Add(rowTemp);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                                MessageBox.Show("Không tìm thấy dữ liệu thẻ FILE HỒ SƠ", "Lỗi", MessageBoxButtons.OK);
                                        }
                                    }
                                    else
                                        MessageBox.Show("Không tìm thấy dữ liệu thẻ HỒ SƠ", "Lỗi", MessageBoxButtons.OK);
                                }
                                else
                                    MessageBox.Show("Không đọc được dữ liệu số lượng hồ sơ", "Lỗi", MessageBoxButtons.OK);
                            }
                            else
                                MessageBox.Show("Không đọc được dữ liệu số lượng hồ sơ", "Lỗi", MessageBoxButtons.OK);
                        }
                    }

                    // Reached after every branch above, including those that only showed an error
                    // message, so a workbook is written with whatever rows were gathered, possibly
                    // none.
                    var workbook = new ClosedXML.Excel.XLWorkbook();

                    // Sheet names match the names btnExportXML_Click reads, in the same order.
                    workbook.Worksheets.Add(dtTongHop, "TONGHOP");
                    workbook.Worksheets.Add(dtCTThuoc, "CTTHUOC");
                    workbook.Worksheets.Add(dtCTDVKT, "CTDV");
                    workbook.Worksheets.Add(dtXNghiem, "XNGHIEM");
                    workbook.Worksheets.Add(dtDienBien, "DIENBIEN");

                    // Same MMddyyyy_mmss folder naming as the XML export, written with
                    // backslashes; the results go into its giai_xml subfolder.
                    var directoryPath = string.Format("{0}\\{1}", System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), DateTime.Now.ToString("MMddyyyy_mmss"));
                    string folderCovert = string.Format("{0}\\giai_xml", directoryPath);
                    if (!System.IO.Directory.Exists(folderCovert))
                        System.IO.Directory.CreateDirectory(folderCovert);

                    // The counter is incremented before use, so names go file_kiem_tra_<date>.xlsx,
                    // then (2), (3), and so on.
                    var count = 1;
                    var filePath = String.Format("{0}\\file_kiem_tra_{1}.xlsx", folderCovert, DateTime.Now.ToString("dd_MM_yyyy"));
                    while (File.Exists(filePath))
                    {
                        count = count + 1;
                        filePath = String.Format("{0}\\file_kiem_tra_{1}({2}).xlsx", folderCovert, DateTime.Now.ToString("dd_MM_yyyy"), count);
                    }

                    // A save failure is reported, and the success prompt below does not appear.
                    try
                    {
                        // ClosedXML writes only the .xlsx format and refuses an .xls name.
                        workbook.SaveAs(filePath);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Lỗi ghi file excel", "Lỗi", MessageBoxButtons.OK);
                        return;
                    }

                    // Reached only when SaveAs succeeded; OK opens the run folder, not the
                    // giai_xml subfolder that holds the file.
                    DialogResult result = MessageBox.Show("Xuất file excel thành công. Mở thư mục chứa file ? ", "Thông báo", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                    if (result == DialogResult.OK)
                    {
                        Process.Start(directoryPath);
                    }
                }
            }
        }

        /// <summary>
        /// Reverses the exporter's step: base64 text to bytes, bytes read as UTF-8. Invalid base64
        /// raises FormatException, while whitespace inside the text is ignored by FromBase64String.
        /// </summary>
        public string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// This parses a fragment into a new document after removing a BOM-prefixed declaration, the
        /// exporter's payload declaration and a BOM-prefixed namespace pair. With the resolver set
        /// to null, no external DTDs or entities are fetched. Malformed input throws XmlException.
        /// </summary>
        private XmlDocument GetXmlNodeFromString(string xmlData)
        {
            // Only these exact strings are removed: the BOM-prefixed ones, and the declaration that
            // the exporter puts before each payload with "Xuất kèm 9234". Any other declaration text
            // is left for LoadXml.
            xmlData = xmlData.Replace("\ufeff<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>", "");
            xmlData = xmlData.Replace("<?xml version=\"1.0\" encoding=\"utf-8\" ?>", "");
            xmlData = xmlData.Replace("\ufeffxmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "");
            XmlDocument xmlDocs = new XmlDocument();
            xmlDocs.XmlResolver = null;
            // LoadXml needs a single root element, which is why each caller wraps inner XML in a
            // HOSO, FILEHOSO or NOIDUNGFILE element before passing it here.
            xmlDocs.LoadXml(xmlData);

            return xmlDocs;
        }

        /// <summary>
        /// Disposes the designer's component container when disposing is true; the base Form
        /// disposes the child controls.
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
