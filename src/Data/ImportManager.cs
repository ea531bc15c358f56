/*
 * Reads a dBase/FoxPro table for the import window: its header, its live records converted by field
 * type (memo text from the .fpt file), and writes them into the active worksheet at the active cell.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace RendaTro.Excel.DbfMate.Data
{
    /// <summary>
    /// Imports a table into Excel.
    /// </summary>
    public class ImportManager : IDisposable
    {
        private Application _application;
        private string _filename;

        public DbaseTableHeader TableHeader { get; private set; }

        /// <summary>
        /// Culture used to show the table's properties.
        /// </summary>
        public CultureInfo CurrentCulture { get; set; }

        /// <summary>
        /// Number of records in <see cref="DataArray"/>.
        /// </summary>
        public int RecordsImported { get; set; }

        /// <summary>
        /// The imported values, an object[,] of rows by non-skipped fields.
        /// </summary>
        public object DataArray { get; private set; }

        public ImportManager(Application application)
        {
            _application = application;
            CurrentCulture = CultureInfo.CurrentCulture;
        }

        /// <summary>
        /// Opens a table file and reads its header.
        /// </summary>
        /// <exception cref="InvalidDataException">The file is missing or is not a table.</exception>
        public void OpenFile(string filename)
        {
            var header = DataCommon.GetFileTableHeader(filename);
            if (header == null)
                throw new InvalidDataException(string.Format("{0} is missing or is not a DBF table.", filename));
            TableHeader = header;
            _filename = filename;
        }

        /// <summary>
        /// Reads the live records into <see cref="DataArray"/>, optionally after a row of field names.
        /// </summary>
        public void ImportDataRecords(bool includeHeaderRow)
        {
            var fields = TableHeader.FieldSubrecords.Where(f => !f.IsSkipped).ToList();
            var encoding = TableHeader.CodePage.Encoding;
            var rows = new List<object[]>();
            if (includeHeaderRow)
                rows.Add(fields.Select(f => (object)f.FieldLongName).ToArray());

            var table = File.ReadAllBytes(_filename);
            var memoFile = DataCommon.GetMemoFilename(_filename);
            var memo = fields.Any(f => f.FieldType == DataCommon.FieldType.M) && File.Exists(memoFile) ? File.ReadAllBytes(memoFile) : null;
            RecordsImported = 0;
            for (var record = 0; record < TableHeader.RecordCount; record++)
            {
                var offset = TableHeader.HeaderSize + record * TableHeader.RecordSize;
                if (offset + TableHeader.RecordSize > table.Length)
                    break;
                if (table[offset] == '*')
                    continue;
                rows.Add(fields.Select(f => ReadValue(f, table, offset + f.Displacement, encoding, memo)).ToArray());
                RecordsImported++;
            }

            var data = new object[rows.Count, fields.Count];
            for (var row = 0; row < rows.Count; row++)
                for (var column = 0; column < fields.Count; column++)
                    data[row, column] = rows[row][column];
            DataArray = data;
        }

        private static object ReadValue(DbaseField field, byte[] table, int offset, System.Text.Encoding encoding, byte[] memo)
        {
            var text = encoding.GetString(table, offset, field.FieldLength).TrimEnd();
            switch (field.FieldType)
            {
                case DataCommon.FieldType.N:
                case DataCommon.FieldType.F:
                    double number;
                    return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : null;
                case DataCommon.FieldType.D:
                    DateTime date;
                    return DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? (object)date : null;
                case DataCommon.FieldType.L:
                    return text.Length == 0 || text[0] == '?' ? null : (object)"TtYy".Contains(text[0]);
                case DataCommon.FieldType.I:
                    return BitConverter.ToInt32(table, offset);
                case DataCommon.FieldType.B:
                    return BitConverter.ToDouble(table, offset);
                case DataCommon.FieldType.Y:
                    return BitConverter.ToInt64(table, offset) / 10000m;
                case DataCommon.FieldType.T:
                    var day = BitConverter.ToInt32(table, offset);
                    return day == 0 ? null : (object)new DateTime(1899, 12, 30).AddDays(day - 2415019).AddMilliseconds(BitConverter.ToInt32(table, offset + 4));
                case DataCommon.FieldType.M:
                    int block;
                    if (field.FieldLength == 4)
                        block = BitConverter.ToInt32(table, offset);
                    else
                        int.TryParse(text, out block);
                    if (block == 0 || memo == null)
                        return null;
                    var blockSize = memo[6] << 8 | memo[7];
                    var start = block * blockSize;
                    var length = memo[start + 4] << 24 | memo[start + 5] << 16 | memo[start + 6] << 8 | memo[start + 7];
                    return encoding.GetString(memo, start + 8, length);
                default:
                    return text;
            }
        }

        /// <summary>
        /// Imports the records with a header row and writes them at the active cell.
        /// </summary>
        public void CompleteDbfImport()
        {
            ImportDataRecords(true);
            var data = (object[,])DataArray;
            _application.ActiveCell.Resize[data.GetLength(0), data.GetLength(1)].Value2 = data;
        }

        public void Dispose()
        {
            if (TableHeader != null)
            {
                TableHeader.Dispose();
                TableHeader = null;
            }
            DataArray = null;
            _application = null;
        }
    }
}
