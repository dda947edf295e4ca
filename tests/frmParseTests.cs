/*
 * Drives a real frmParse window end to end. Each test builds a throwaway workbook from the Sheets
 * table with ClosedXML, types its path into txtFileName, clicks an export button and inspects what
 * was written under a timestamp-named folder beside the executable. Click runs the button while a
 * timer answers every modal dialog and records its message, so no test blocks on a dialog. Export
 * deletes earlier output folders before each click, and every test uses the same location, which
 * is why parallel execution is turned off. Small helpers flatten XML nodes and worksheets into
 * strings so the assertions stay compact.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using ClosedXML.Excel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ParseXML.Tests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own window, shown by the
    /// constructor and disposed afterwards.
    /// </summary>
    public class frmParseTests : IDisposable
    {
        /// <summary>
        /// Compared exactly, trailing space included, against what Click reads from each dialog.
        /// </summary>
        const string Success = "Xuất file thành công. Mở thư mục chứa file ? ";
        /// <summary>
        /// Output folders are searched here, and the HoSo.xls fixture is read from its data
        /// subfolder.
        /// </summary>
        static readonly string Exe = Path.GetDirectoryName(Application.ExecutablePath);
        /// <summary>
        /// Eight-digit date that the dated summary file name ends with, as in "File56011" + Today +
        /// ".xml".
        /// </summary>
        static readonly string Today = DateTime.Now.ToString("yyyyMMdd");
        readonly frmParse form = new frmParse();

        // The workbook of every test: two records, the second without drugs, one TONGHOP row
        // without MA_LK, and a column with an empty header.
        static readonly Dictionary<string, object[][]> Sheets = new Dictionary<string, object[][]>
        {
            ["TONGHOP"] = new[] {
                new object[] { "MA_LK", "HO_TEN", "T_TONGCHI", "T_BHTT", "" },
                new object[] { "LK01", "Nguyễn Văn A", 150000, "1234,5", "bỏ qua" },
                new object[] { "LK02", "Trần Thị B", 200000, "10", "bỏ qua" },
                new object[] { "", "Không mã", 0, "0", "bỏ qua" } },
            ["CTTHUOC"] = new[] {
                new object[] { "MA_LK", "TEN_THUOC", "SO_LUONG" },
                new object[] { "LK01", "Paracetamol", 10 },
                new object[] { "LK01", "Amoxicillin", 20 } },
            ["CTDV"] = new[] {
                new object[] { "MA_LK", "TEN_DICH_VU" },
                new object[] { "LK01", "Khám bệnh" },
                new object[] { "LK02", "Xét nghiệm máu" } },
            ["XNGHIEM"] = new[] {
                new object[] { "MA_LK", "MA_CHI_SO", "GIA_TRI" },
                new object[] { "LK01", "HGB", 140 },
                new object[] { "LK02", "WBC", "<7" } },
            ["DIENBIEN"] = new[] {
                new object[] { "MA_LK", "DIEN_BIEN" },
                new object[] { "LK01", "Sốt nhẹ" },
                new object[] { "LK02", "Ổn định" } },
        };

        /// <summary>
        /// Showing the window makes its controls visible, which PerformClick needs before it raises
        /// Click on a button.
        /// </summary>
        public frmParseTests()
        {
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        [Fact]
        public void Start_opens_the_window_and_the_file_choice_enables_the_matching_export()
        {
            // Assigning Text raises TextChanged, so the button states are checked straight after
            // each assignment; ".XLSX" shows that the extension test ignores case.
            Button exportXml = Find<Button>("btnExportXML"), exportExcel = Find<Button>("btnExportExcel");
            Assert.Equal("Parse XML", form.Text);
            Assert.Equal("Tất cả", Find<ComboBox>("cbType").Text);
            Assert.True(Find<CheckBox>("chkDecode").Checked);
            Assert.False(exportXml.Enabled);
            Assert.False(exportExcel.Enabled);

            Find<TextBox>("txtFileName").Text = "/data/HoSo.XLSX";
            Assert.True(exportXml.Enabled);
            Assert.False(exportExcel.Enabled);

            Find<TextBox>("txtFileName").Text = "/data/File56011.xml";
            Assert.False(exportXml.Enabled);
            Assert.True(exportExcel.Enabled);
        }

        [Fact]
        public void Excel_to_xml_writes_the_9324_summary_and_checkout_files()
        {
            var said = new List<string>();
            // Only the success dialog appears, so the warning row does not open a dialog of its
            // own.
            string folder = Export("btnExportXML", Workbook(), said);

            Assert.Equal(new[] { Success }, said);
            // Paths are sorted ordinally, so "FileTongHop" comes before "Filethuoc" because 'T'
            // sorts before 't'; there is one checkout file per MA_LK.
            Assert.Equal(new[] {
                "9324/FileDV_9234_56011.xml", "9324/FileTongHop_9234_56011.xml", "9324/Filethuoc_9234_56011.xml",
                "checkout/LK01_Checkout.xml", "checkout/LK02_Checkout.xml",
                "tonghop/File56011.xml", "tonghop/File56011" + Today + ".xml" }, Files(folder));

            // SOLUONGHOSO is 2 although TONGHOP has three data rows, because the row with an empty
            // MA_LK is not exported; LK02 has no XML2 entry because it has no CTTHUOC rows.
            XmlDocument inline = Load(folder, "tonghop/File56011.xml");
            Assert.Equal("2", inline.SelectSingleNode("//SOLUONGHOSO").InnerText);
            Assert.Equal(new[] { "XML1 XML2 XML3 XML4 XML5", "XML1 XML3 XML4 XML5" }, Kinds(inline));
            // The empty header's column is left out, and T_BHTT gets a decimal dot.
            Assert.Equal("LK01|Nguyễn Văn A|150000|1234.5", Values(inline.SelectSingleNode("//HOSO/FILEHOSO/NOIDUNGFILE/TONGHOP")));

            // FILEHOSO[1] takes the first file of each HOSO, so payloads[1] is LK02's summary;
            // with chk9234 unticked the decoded text starts without an XML declaration.
            XmlNodeList payloads = Load(folder, "tonghop/File56011" + Today + ".xml").SelectNodes("//HOSO/FILEHOSO[1]/NOIDUNGFILE");
            Assert.Equal("<TONG_HOP><MA_LK>LK02</MA_LK><HO_TEN>Trần Thị B</HO_TEN><T_TONGCHI>200000</T_TONGCHI><T_BHTT>10</T_BHTT></TONG_HOP>", Decode(payloads[1]));

            // Each checkout file groups that MA_LK's detail rows under a Bang_ element named after
            // the sheet.
            XmlDocument checkout = Load(folder, "checkout/LK01_Checkout.xml");
            Assert.Equal(2, checkout.SelectNodes("/CHECKOUT/THONGTINCHITIET/Bang_CTTHUOC/CTTHUOC").Count);
            Assert.Equal("Khám bệnh", checkout.SelectSingleNode("/CHECKOUT/THONGTINCHITIET/Bang_CTDV/CTDV/TEN_DICH_VU").InnerText);
            Assert.Equal(2, Load(folder, "9324/FileTongHop_9234_56011.xml").SelectNodes("/THONGTINCHITIET/TONGHOP").Count);
            Assert.Equal("Paracetamol Amoxicillin", string.Join(" ", Load(folder, "9324/Filethuoc_9234_56011.xml").SelectNodes("//TEN_THUOC").Cast<XmlNode>().Select(n => n.InnerText)));
        }

        [Fact]
        public void Type_list_writes_only_the_chosen_outputs()
        {
            string workbook = Workbook();
            // Each tuple is (cbType index, folder prefix, file count): index 1 gives the three
            // 9324 files, 2 the two tonghop files, and 3 one checkout file for each of LK01 and
            // LK02.
            foreach (var chosen in new[] { Tuple.Create(1, "9324", 3), Tuple.Create(2, "tonghop", 2), Tuple.Create(3, "checkout", 2) })
            {
                Find<ComboBox>("cbType").SelectedIndex = chosen.Item1;
                // Export clears the previous iteration's folder, so only this choice's files are
                // counted.
                string[] files = Files(Export("btnExportXML", workbook));
                Assert.Equal(chosen.Item3, files.Length);
                Assert.All(files, file => Assert.StartsWith(chosen.Item2 + "/", file));
            }
        }

        [Fact]
        public void Ticking_9234_wraps_text_columns_in_cdata_inside_the_payload()
        {
            // The plain files must still show the bare name, because the InnerText of a CDATA
            // section is its text; only the base64 payloads change.
            Find<CheckBox>("chk9234").Checked = true;
            string folder = Export("btnExportXML", Workbook());
            // HOSO[1] is LK01, so payloads[0] is its summary record and payloads[1] its drug list.
            XmlNodeList payloads = Load(folder, "tonghop/File56011" + Today + ".xml").SelectNodes("//HOSO[1]/FILEHOSO/NOIDUNGFILE");
            Assert.Equal("Nguyễn Văn A", Load(folder, "checkout/LK01_Checkout.xml").SelectSingleNode("//HO_TEN").InnerText);
            Assert.Equal("Nguyễn Văn A", Load(folder, "tonghop/File56011.xml").SelectSingleNode("//HO_TEN").InnerText);

            // Numeric columns such as T_TONGCHI and T_BHTT are not wrapped, and the payload gains
            // an XML declaration.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\" ?><TONG_HOP><MA_LK>LK01</MA_LK><HO_TEN><![CDATA[Nguyễn Văn A]]></HO_TEN><T_TONGCHI>150000</T_TONGCHI><T_BHTT>1234.5</T_BHTT></TONG_HOP>", Decode(payloads[0]));
            Assert.Contains("<TEN_THUOC><![CDATA[Paracetamol]]></TEN_THUOC><SO_LUONG>10</SO_LUONG>", Decode(payloads[1]));
        }

        [Fact]
        public void Missing_detail_sheet_leaves_out_its_file_and_an_xls_workbook_reads_like_xlsx()
        {
            // Index 2 writes only the tonghop files; without the CTTHUOC sheet neither record gets
            // XML2.
            Find<ComboBox>("cbType").SelectedIndex = 2;
            XmlDocument inline = Load(Export("btnExportXML", Workbook("CTTHUOC")), "tonghop/File56011.xml");
            Assert.Equal(new[] { "XML1 XML3 XML4 XML5", "XML1 XML3 XML4 XML5" }, Kinds(inline));

            // In the HoSo.xls fixture both records list XML2, and LK02's summary values match the
            // generated workbook.
            inline = Load(Export("btnExportXML", Path.Combine(Exe, "data", "HoSo.xls")), "tonghop/File56011.xml");
            Assert.Equal(new[] { "XML1 XML2 XML3 XML4 XML5", "XML1 XML2 XML3 XML4 XML5" }, Kinds(inline));
            Assert.Equal("LK02|Trần Thị B|200000|10", Values(inline.SelectNodes("//HOSO/FILEHOSO/NOIDUNGFILE/TONGHOP")[1]));
        }

        [Fact]
        public void Excel_to_xml_refuses_a_missing_file_and_takes_an_upper_case_extension()
        {
            var said = new List<string>();
            // A missing file writes no output folder, so Export returns null; the dialog text is
            // still recorded.
            Assert.Null(Export("btnExportXML", Path.Combine(Exe, "KhongCo.xlsx"), said));
            string workbook = Workbook(), upper = Path.ChangeExtension(workbook, ".XLSX");
            // Renaming to ".XLSX" checks that the upper-case extension is still read as a
            // workbook.
            File.Move(workbook, upper);
            Assert.NotNull(Export("btnExportXML", upper, said));

            Assert.Equal(new[] { "File không tồn tại trên máy tính.", Success }, said);
        }

        [Fact]
        public void Warnings_link_opens_the_table_that_the_conversion_built()
        {
            // The single warning comes from the TONGHOP row whose MA_LK is empty.
            Export("btnExportXML", Workbook());
            var link = Find<LinkLabel>("linkLabel1");
            Assert.Equal("Có 1 hồ sơ cảnh báo", link.Text);

            DataGridView grid = null;
            // LinkLabel has no public way to raise LinkClicked, so its protected OnLinkClicked is
            // invoked by reflection; the form it opens modally is handed to look before the timer
            // cancels it.
            Click(() => typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) }),
                shown => grid = Assert.IsType<fmErrorResult>(shown).Controls.OfType<DataGridView>().Single());

            // The empty-header column appears as "Column1" here even though the XML output drops
            // it, followed by the columns the conversion adds.
            Assert.Equal(new[] { "MA_LK", "HO_TEN", "T_TONGCHI", "T_BHTT", "Column1", "CT_Lỗi", "T_Thuoc_1", "T_Tongchi_1", "t_bntt_1", "t_bhtt_1", "error" },
                grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
            // Only the row without MA_LK is listed, together with its reason in CT_Lỗi.
            Assert.Equal("Không mã|Mã liên kết không có giá trị", string.Join("|", grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["HO_TEN"].Value + "|" + r.Cells["CT_Lỗi"].Value)));
        }

        [Fact]
        public void Xml_to_excel_reads_the_base64_summary_back_into_a_workbook()
        {
            // LK02 has no drugs, so its later detail files are found by their LOAIHOSO; with
            // "Xuất kèm 9234" the payload declarations and CDATA markers must not come back.
            foreach (bool with9234 in new[] { false, true })
            {
                Find<CheckBox>("chk9234").Checked = with9234;
                // Keep copies the summary out first, because the next Export deletes the folder it
                // was written to.
                string summary = Keep(Export("btnExportXML", Workbook()), "tonghop/File56011" + Today + ".xml");
                var said = new List<string>();
                string folder = Export("btnExportExcel", summary, said);

                Assert.Equal(new[] { "Xuất file excel thành công. Mở thư mục chứa file ? " }, said);
                // The Excel export writes giai_xml/file_kiem_tra_ followed by the day, month and
                // year inside the new output folder.
                using (var book = new XLWorkbook(Path.Combine(folder, "giai_xml", "file_kiem_tra_" + DateTime.Now.ToString("dd_MM_yyyy") + ".xlsx")))
                {
                    Assert.Equal(new[] { "TONGHOP", "CTTHUOC", "CTDV", "XNGHIEM", "DIENBIEN" }, book.Worksheets.Select(sheet => sheet.Name));
                    // The header row comes first, and T_BHTT keeps the decimal dot it gained on
                    // the way to XML, giving "1234.5".
                    Assert.Equal(new[] { "MA_LK|HO_TEN|T_TONGCHI|T_BHTT", "LK01|Nguyễn Văn A|150000|1234.5", "LK02|Trần Thị B|200000|10" }, Rows(book.Worksheet("TONGHOP")));
                    Assert.Equal(new[] { "MA_LK|TEN_THUOC|SO_LUONG", "LK01|Paracetamol|10", "LK01|Amoxicillin|20" }, Rows(book.Worksheet("CTTHUOC")));
                    Assert.Equal(new[] { "MA_LK|TEN_DICH_VU", "LK01|Khám bệnh", "LK02|Xét nghiệm máu" }, Rows(book.Worksheet("CTDV")));
                    Assert.Equal(new[] { "MA_LK|MA_CHI_SO|GIA_TRI", "LK01|HGB|140", "LK02|WBC|<7" }, Rows(book.Worksheet("XNGHIEM")));
                    Assert.Equal(new[] { "MA_LK|DIEN_BIEN", "LK01|Sốt nhẹ", "LK02|Ổn định" }, Rows(book.Worksheet("DIENBIEN")));
                }
            }
        }

        [Fact]
        public void Xml_to_excel_reads_an_inline_summary_and_reports_a_missing_count()
        {
            string summary = Keep(Export("btnExportXML", Workbook()), "tonghop/File56011.xml");
            // With chkDecode unticked the inline summary still reads back into the same TONGHOP
            // rows.
            Find<CheckBox>("chkDecode").Checked = false;
            string folder = Export("btnExportExcel", summary);
            using (var book = new XLWorkbook(Directory.GetFiles(Path.Combine(folder, "giai_xml")).Single()))
                Assert.Equal(new[] { "MA_LK|HO_TEN|T_TONGCHI|T_BHTT", "LK01|Nguyễn Văn A|150000|1234.5", "LK02|Trần Thị B|200000|10" }, Rows(book.Worksheet("TONGHOP")));

            // Removing the SOLUONGHOSO element makes the next export report that the record count
            // cannot be read; the file is rewritten as UTF-8 without a BOM.
            File.WriteAllText(summary, File.ReadAllText(summary).Replace("<SOLUONGHOSO>2</SOLUONGHOSO>", ""), new UTF8Encoding(false));
            var said = new List<string>();
            Export("btnExportExcel", summary, said);
            Assert.Equal("Không đọc được dữ liệu số lượng hồ sơ", said[0]);
        }

        T Find<T>(string name) where T : Control
        {
            // Searches all nested controls; Single throws if the name is missing or appears more
            // than once.
            return (T)form.Controls.Find(name, true).Single();
        }

        // Clicks while a timer answers every modal window with Cancel, after handing it to look;
        // returns the message of each.
        static List<string> Click(Action click, Action<Form> look = null)
        {
            var said = new List<string>();
            // A Windows Forms timer ticks on the UI thread, and a modal dialog runs its own
            // message loop, so Tick fires while click is still blocked inside the dialog.
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // Only unanswered modal forms are taken, so a dialog is not recorded twice;
                    // ToList takes a snapshot because closing a form changes OpenForms.
                    foreach (Form shown in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.DialogResult == DialogResult.None).ToList())
                    {
                        // When the dialog declares a private msgbox_text field its value is
                        // recorded; otherwise the form's caption is used.
                        FieldInfo text = shown.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        said.Add(text != null ? (string)text.GetValue(shown) : shown.Text);
                        look?.Invoke(shown);
                        // Setting DialogResult on a modal form closes it and lets the blocked
                        // click continue.
                        shown.DialogResult = DialogResult.Cancel;
                    }
                };
                timer.Start();
                click();
            }
            return said;
        }

        // Clears the time-named output folders beside the executable, types the path and clicks
        // the button; returns the folder that the click wrote, if any.
        string Export(string button, string path, List<string> said = null)
        {
            // Clearing every matching folder first means the folder found afterwards can only come
            // from this click.
            foreach (string old in OutputFolders())
                Directory.Delete(old, true);
            Find<TextBox>("txtFileName").Text = path;
            List<string> messages = Click(() => Find<Button>(button).PerformClick());
            said?.AddRange(messages);
            // Null when the click wrote nothing; SingleOrDefault throws if more than one folder
            // appeared.
            return OutputFolders().SingleOrDefault();
        }

        static string[] OutputFolders()
        {
            // Matches names made of eight digits, an underscore and four digits; the anchors leave
            // other folders, such as data, alone.
            return Directory.GetDirectories(Exe).Where(d => Regex.IsMatch(Path.GetFileName(d), @"^\d{8}_\d{4}$")).ToArray();
        }

        static string[] Files(string folder)
        {
            // Length + 1 also strips the separator after the folder, leaving paths such as
            // "checkout/LK01_Checkout.xml".
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(folder.Length + 1)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        static string Keep(string folder, string file)
        {
            // A GUID-named copy in the temp folder survives the folder deletion in later Export
            // calls.
            string kept = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.Copy(Path.Combine(folder, file), kept);
            return kept;
        }

        static XmlDocument Load(string folder, string file)
        {
            var document = new XmlDocument();
            document.Load(Path.Combine(folder, file));
            return document;
        }

        static string[] Kinds(XmlDocument summary)
        {
            // Each HOSO becomes its LOAIHOSO values joined by spaces in document order, such as
            // "XML1 XML3 XML4 XML5".
            return summary.SelectNodes("//HOSO").Cast<XmlNode>().Select(h => string.Join(" ", h.SelectNodes("FILEHOSO/LOAIHOSO").Cast<XmlNode>().Select(k => k.InnerText))).ToArray();
        }

        static string Values(XmlNode parent)
        {
            // Joins the text of each child node with '|', so a TONGHOP row reads "LK01|Nguyễn Văn
            // A|150000|1234.5".
            return string.Join("|", parent.ChildNodes.Cast<XmlNode>().Select(n => n.InnerText));
        }

        static string Decode(XmlNode payload)
        {
            // Payloads are base64 of UTF-8 text, so Vietnamese letters come back intact.
            return Encoding.UTF8.GetString(Convert.FromBase64String(payload.InnerText));
        }

        static string[] Rows(IXLWorksheet sheet)
        {
            // Rows and cells are limited to the used range, so a blank cell inside it becomes an
            // empty string between bars.
            return sheet.RangeUsed().Rows().Select(r => string.Join("|", r.Cells().Select(c => c.GetString()))).ToArray();
        }

        static string Workbook(string leftOut = null)
        {
            // Each call writes a new GUID-named file, so tests never share a workbook.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            using (var book = new XLWorkbook())
            {
                // leftOut drops one sheet by name, so a test can check output when a detail sheet
                // is missing.
                foreach (var sheet in Sheets.Where(s => s.Key != leftOut))
                {
                    IXLWorksheet written = book.Worksheets.Add(sheet.Key);
                    for (int row = 0; row < sheet.Value.Length; row++)
                        for (int col = 0; col < sheet.Value[row].Length; col++)
                            written.Cell(row + 1, col + 1).Value = sheet.Value[row][col];
                }
                book.SaveAs(path);
            }
            return path;
        }
    }
}
