// Stand-in for the AQFramework library, which no package registry serves: ExternalData reads a sheet
// of a spreadsheet or .csv file through ExcelDataReader, Coding reads JSON through JavaScriptSerializer.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using ExcelDataReader;

namespace AQFramework.Data
{
    public static class ExternalData
    {
        /// <summary>
        /// The sheet named sheet (any case) of an .xls/.xlsx file, or the rows of a .csv file. With hdr
        /// "YES" the first row names the columns. A column whose cells are all numbers is typed double,
        /// as a spreadsheet driver gives it; the others are strings. Null when the sheet is missing.
        /// </summary>
        public static DataTable ReadData(string path, string sheet, string hdr)
        {
            bool csv = Path.GetExtension(path).Equals(".csv", StringComparison.OrdinalIgnoreCase);
            using (Stream stream = File.OpenRead(path))
            using (IExcelDataReader reader = csv ? ExcelReaderFactory.CreateCsvReader(stream) : ExcelReaderFactory.CreateReader(stream))
            {
                while (!csv && !string.Equals(reader.Name, sheet, StringComparison.OrdinalIgnoreCase))
                {
                    if (!reader.NextResult()) return null;
                }
                var rows = new System.Collections.Generic.List<object[]>();
                while (reader.Read())
                {
                    rows.Add(Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue).ToArray());
                }
                bool header = string.Equals(hdr, "YES", StringComparison.OrdinalIgnoreCase) && rows.Count > 0;
                object[][] data = rows.Skip(header ? 1 : 0).Where(r => !r.All(IsBlank)).ToArray();
                DataTable table = new DataTable(sheet);
                int count = rows.Count == 0 ? 0 : rows.Max(r => r.Length);
                for (int c = 0; c < count; c++)
                {
                    string name = header && c < rows[0].Length && !IsBlank(rows[0][c]) ? Convert.ToString(rows[0][c], CultureInfo.InvariantCulture).Trim() : "F" + (c + 1);
                    var cells = data.Select(r => c < r.Length ? r[c] : null).Where(v => !IsBlank(v)).ToArray();
                    bool numeric = cells.Length > 0 && cells.All(v => ToNumber(v) != null);
                    table.Columns.Add(name, numeric ? typeof(double) : typeof(string));
                }
                foreach (object[] r in data)
                {
                    DataRow row = table.NewRow();
                    for (int c = 0; c < count; c++)
                    {
                        object v = c < r.Length && !IsBlank(r[c]) ? r[c] : null;
                        if (v == null) continue;
                        row[c] = table.Columns[c].DataType == typeof(double) ? ToNumber(v) : Convert.ToString(v, CultureInfo.InvariantCulture);
                    }
                    table.Rows.Add(row);
                }
                return table;
            }
        }

        private static bool IsBlank(object v)
        {
            return v == null || v == DBNull.Value || Convert.ToString(v, CultureInfo.InvariantCulture).Trim() == "";
        }

        private static object ToNumber(object v)
        {
            if (v is double) return v;
            double d;
            return double.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (object)d : null;
        }
    }
}

namespace AQFramework.DataModel
{
    public static class Coding
    {
        public static T JSONDeserialize<T>(string json)
        {
            return new JavaScriptSerializer().Deserialize<T>(json);
        }
    }
}
