using System;
using System.Data;
using System.IO;
using ExcelDataReader;

namespace ParseXML
{
    /// <summary>
    /// This reads one sheet of an .xls or .xlsx workbook into a DataTable. The first row gives the
    /// column names, and a sheet that is not in the workbook throws.
    /// </summary>
    public class ExcelHelper
    {
        public string Filename { get; set; }

        public DataTable ReadExcelBySheet(string sheetName)
        {
            using (FileStream stream = File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    if (reader.Name != sheetName)
                        continue;

                    DataTable result = new DataTable(sheetName);
                    if (reader.Read())
                    {
                        // An empty header cell gets DataTable's default name ColumnN.
                        for (int col = 0; col < reader.FieldCount; col++)
                            result.Columns.Add(Convert.ToString(reader.GetValue(col)), typeof(object));
                    }

                    while (reader.Read())
                    {
                        DataRow dataRow = result.NewRow();
                        for (int col = 0; col < result.Columns.Count; col++)
                            dataRow[col] = reader.GetValue(col) ?? DBNull.Value;
                        result.Rows.Add(dataRow);
                    }
                    return result;
                } while (reader.NextResult());
            }

            throw new ArgumentException(String.Format("Không tìm thấy sheet {0}", sheetName));
        }
    }
}
