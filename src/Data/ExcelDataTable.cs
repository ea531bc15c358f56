/*
 * A worksheet range prepared for export: field names from the header mode, field types, lengths and
 * decimals inferred from the cells, and the table (and memo file) bytes written by ToBinary.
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
    /// Progress of writing records.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Processed counts the rows written so far, starting at 1. TotalCount is the number of
        /// data rows in the range.
        /// </summary>
        public int Processed { get; set; }
        public int TotalCount { get; set; }
    }

    /// <summary>
    /// Table header and data rows of an exported range.
    /// </summary>
    public class ExcelDataTable : IDisposable
    {
        /// <summary>
        /// Memo block numbers count in 64-byte units. The 512-byte memo header fills blocks 0 to 7,
        /// so the first memo lands in block 8.
        /// </summary>
        private const int MemoBlockSize = 64;
        /// <summary>
        /// Indexed from 1 in both dimensions, as a multi-cell Value2 array is. The single-cell case
        /// below builds an array with the same bounds.
        /// </summary>
        private object[,] _values;
        /// <summary>
        /// The first data row is 2 when row 1 holds the field names, and 1 otherwise.
        /// </summary>
        private readonly int _firstDataRow;

        public event EventHandler<ProgressEventArgs> ProgressEvent;

        public DbaseTableHeader TableHeader { get; private set; }

        /// <summary>
        /// The header is created before any field because InferField reads its FileType and
        /// CodePage. Each field is added before the next name is made, so ValidName's uniqueness
        /// check sees every earlier name.
        /// </summary>
        public ExcelDataTable(Range range, DataCommon.HeaderOriginMode headerOriginMode, DataCommon.DbaseFileType fileType, CodePageMark codePage)
        {
            _values = range.Value2 as object[,];
            if (_values == null)
            {
                // A single cell's Value2 is a scalar, not an array. It is wrapped in a 1x1 array
                // with lower bounds 1, so all indexing below stays the same.
                _values = (object[,])Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
                _values[1, 1] = range.Value2;
            }
            _firstDataRow = headerOriginMode == DataCommon.HeaderOriginMode.FirstRow ? 2 : 1;
            // A null code page falls back to mark 3 (1252). The copy constructor gives the header
            // its own instance.
            TableHeader = new DbaseTableHeader { FileType = fileType, CodePage = new CodePageMark(codePage ?? new CodePageMark(3)) };

            for (var column = 1; column <= _values.GetLength(1); column++)
            {
                string name;
                switch (headerOriginMode)
                {
                    case DataCommon.HeaderOriginMode.FirstRow:
                        name = ValidName(Convert.ToString(_values[1, column], CultureInfo.InvariantCulture), column);
                        break;
                    case DataCommon.HeaderOriginMode.ColumnName:
                        // The name is offset by the range's first column, so a range starting in
                        // column C names its first field C.
                        name = ColumnLetters(range.Column + column - 1);
                        break;
                    default:
                        name = "F" + column;
                        break;
                }
                var field = InferField(column);
                field.FieldLongName = name;
                TableHeader.FieldSubrecords.Add(field);
            }
        }

        private int RowCount
        {
            // Example: a 3-row range in FirstRow mode has 3 - 2 + 1 = 2 data rows. A one-row range
            // in that mode has 0.
            get { return Math.Max(0, _values.GetLength(0) - _firstDataRow + 1); }
        }

        private IEnumerable<object> ColumnValues(int column)
        {
            // Empty cells are dropped here, so blanks do not affect type inference.
            return Enumerable.Range(_firstDataRow, RowCount).Select(row => _values[row, column]).Where(v => v != null);
        }

        /// <summary>
        /// A valid, unique field name of at most 10 characters: letters, digits and underscores.
        /// </summary>
        private string ValidName(string text, int column)
        {
            // Non-ASCII characters and punctuation become '_'. A name that is empty or starts with
            // a non-letter gets an "F" and column prefix: "1st" in column 3 becomes "F31ST".
            var name = new string((text ?? string.Empty).Trim().ToUpperInvariant().Select(c => c < 128 && char.IsLetterOrDigit(c) ? c : '_').ToArray());
            if (name.Length == 0 || !char.IsLetter(name[0]))
                name = "F" + column + name;
            name = name.Substring(0, Math.Min(10, name.Length));
            // A clash retries with suffix _n, trimmed to stay within 10 characters. A second
            // "AMOUNT" becomes "AMOUNT_1".
            for (var n = 1; TableHeader.FieldSubrecords.Any(f => f.FieldLongName == name); n++)
            {
                var suffix = "_" + n;
                name = name.Substring(0, Math.Min(10 - suffix.Length, name.Length)) + suffix;
            }
            return name;
        }

        /// <summary>
        /// This is bijective base 26: 1 gives A, 26 gives Z, and 27 gives "A" then column 1 gives
        /// "AA".
        /// </summary>
        private static string ColumnLetters(int column)
        {
            var letters = string.Empty;
            for (; column > 0; column = (column - 1) / 26)
                letters = (char)('A' + (column - 1) % 26) + letters;
            return letters;
        }

        /// <summary>
        /// A column becomes Logical only if all its values are bool, Date or DateTime if all are
        /// DateTime, and Numeric if all are double. Mixed or empty columns fall through to text.
        /// </summary>
        private DbaseField InferField(int column)
        {
            var values = ColumnValues(column).ToList();
            var field = new DbaseField();
            if (values.Count > 0 && values.All(v => v is bool))
            {
                field.FieldType = DataCommon.FieldType.Logical;
            }
            else if (values.Count > 0 && values.All(v => v is DateTime))
            {
                // DateTime is chosen only for the FoxPro type 0x30 and only when some value has a
                // time of day. Otherwise the type is Date and the time is not written.
                field.FieldType = TableHeader.FileType == DataCommon.DbaseFileType.FoxPro && values.Any(v => ((DateTime)v).TimeOfDay.Ticks != 0)
                                      ? DataCommon.FieldType.DateTime
                                      : DataCommon.FieldType.Date;
            }
            else if (values.Count > 0 && values.All(v => v is double))
            {
                // Example: 12.5 and -3.0 format as "12.5" and "-3". That gives 1 decimal and 2
                // integer characters (the minus sign counts), so the length is 2 + 1 + 1 = 4.
                var texts = values.Select(v => ((double)v).ToString("0.##########", CultureInfo.InvariantCulture)).ToList();
                var decimals = texts.Max(t => t.Contains('.') ? t.Length - t.IndexOf('.') - 1 : 0);
                var digits = texts.Max(t => t.Contains('.') ? t.IndexOf('.') : t.Length);
                field.FieldType = DataCommon.FieldType.Numeric;
                field.FieldLength = Math.Min(20, digits + (decimals > 0 ? decimals + 1 : 0));
                // When the length hits the 20-character cap, the decimals shrink to fit. Example:
                // 15 digits and 10 decimals give length 20 and decimals min(10, 20 - 15 - 1) = 4.
                field.DecimalCount = Math.Min(decimals, Math.Max(0, field.FieldLength - digits - 1));
            }
            else
            {
                // Length is measured in bytes of the table's encoding, not in characters. An
                // all-empty column gets length 1.
                var length = values.Select(v => TableHeader.CodePage.Encoding.GetByteCount(Text(v))).DefaultIfEmpty(1).Max();
                // Text over 254 bytes becomes a Memo only for type 0x30. Otherwise it stays
                // Character, capped at 254 bytes, and is cut when written. The Memo setter fixes
                // the length at 4.
                field.FieldType = length > 254 && TableHeader.FileType == DataCommon.DbaseFileType.FoxPro
                                      ? DataCommon.FieldType.Memo
                                      : DataCommon.FieldType.Character;
                if (field.FieldType == DataCommon.FieldType.Character)
                    field.FieldLength = Math.Max(1, Math.Min(254, length));
            }
            return field;
        }

        private static string Text(object value)
        {
            // Numbers use the invariant culture, so 12.5 becomes "12.5" whatever the user's
            // locale.
            return value is DateTime ? ((DateTime)value).ToString("yyyyMMdd") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A double is read as an OLE Automation date serial, as Excel stores dates: 1.0 becomes
        /// 1899-12-31. Any other type yields null.
        /// </summary>
        private static DateTime? ToDate(object value)
        {
            if (value is DateTime)
                return (DateTime)value;
            if (value is double)
                return DateTime.FromOADate((double)value);
            return null;
        }

        /// <summary>
        /// A bool becomes 1 or 0 and a DateTime its OLE Automation serial. Text parses with the
        /// invariant culture, so "3.5" gives 3.5 and unparsable text gives null.
        /// </summary>
        private static double? ToDouble(object value)
        {
            double number;
            if (value is double || value is bool)
                return Convert.ToDouble(value);
            if (value is DateTime)
                return ((DateTime)value).ToOADate();
            return double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : (double?)null;
        }

        /// <summary>
        /// Writes the table and, when a memo field is written, the memo file.
        /// </summary>
        /// <returns>"0": the table's bytes; "1": the memo file's bytes, when there is one.</returns>
        public Dictionary<string, MemoryStream> ToBinary()
        {
            // Only fields that are not skipped are written, in header order. The Memo flag is set
            // before TableHeader.Write copies TableFlags into byte 28.
            var fields = TableHeader.FieldSubrecords.Where(f => !f.IsSkipped).ToList();
            var encoding = TableHeader.CodePage.Encoding;
            var result = new Dictionary<string, MemoryStream>();
            MemoryStream memo = null;
            if (fields.Any(f => f.FieldType == DataCommon.FieldType.Memo))
            {
                memo = new MemoryStream();
                // Reserves the zero-filled 512-byte memo header; its fields are filled in after
                // all rows.
                memo.Write(new byte[512], 0, 512);
                TableHeader.TableFlags |= DbaseTableHeader.DBaseTableFlags.Memo;
                result["1"] = memo;
            }
            else
            {
                TableHeader.TableFlags &= ~DbaseTableHeader.DBaseTableFlags.Memo;
            }

            var table = new MemoryStream();
            result["0"] = table;
            // RecordCount and LastUpdate must be set before Write. Write also assigns the
            // displacements and record size that the row loop relies on.
            TableHeader.RecordCount = RowCount;
            TableHeader.LastUpdate = DateTime.Today;
            TableHeader.Write(table);
            var writer = new BinaryWriter(table);
            // Maps each kept field back to its 1-based column in _values. Skipped fields leave
            // gaps, and FieldSubrecords follows column order as built in the constructor.
            var columns = fields.Select(f => TableHeader.FieldSubrecords.IndexOf(f) + 1).ToList();

            for (var row = 0; row < RowCount; row++)
            {
                // A space marks the record as not deleted.
                writer.Write((byte)' ');
                for (var index = 0; index < fields.Count; index++)
                {
                    var field = fields[index];
                    var value = _values[_firstDataRow + row, columns[index]];
                    var bytes = new byte[field.FieldLength];
                    var date = ToDate(value);
                    var number = ToDouble(value);
                    switch (field.FieldType)
                    {
                        case DataCommon.FieldType.C:
                            // Text is cut or space-padded to the field length, counted in bytes,
                            // so a multibyte character can be split.
                            var text = encoding.GetBytes(value == null ? string.Empty : Text(value));
                            for (var i = 0; i < bytes.Length; i++)
                                bytes[i] = i < text.Length ? text[i] : (byte)' ';
                            break;
                        case DataCommon.FieldType.N:
                        case DataCommon.FieldType.F:
                            // Example: -3 with 1 decimal gives "-3.0", right-aligned in the field.
                            // A value too wide fills the field with '*', and an empty value with
                            // spaces.
                            var digits = number == null ? string.Empty : number.Value.ToString("F" + field.DecimalCount, CultureInfo.InvariantCulture);
                            bytes = encoding.GetBytes(digits.Length > field.FieldLength ? new string('*', field.FieldLength) : digits.PadLeft(field.FieldLength));
                            break;
                        case DataCommon.FieldType.D:
                            bytes = encoding.GetBytes(date == null ? "        " : date.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                            break;
                        case DataCommon.FieldType.L:
                            // An empty or non-bool cell is written as '?'.
                            bytes[0] = (byte)(value is bool ? ((bool)value ? 'T' : 'F') : '?');
                            break;
                        case DataCommon.FieldType.I:
                            // Convert.ToInt32 rounds to the nearest integer, ties to even.
                            bytes = BitConverter.GetBytes(number == null ? 0 : Convert.ToInt32(number.Value));
                            break;
                        case DataCommon.FieldType.B:
                            bytes = BitConverter.GetBytes(number ?? 0);
                            break;
                        case DataCommon.FieldType.Y:
                            // Currency is stored as an integer scaled by 10000: 12.5 becomes
                            // 125000.
                            bytes = BitConverter.GetBytes(number == null ? 0L : Convert.ToInt64(number.Value * 10000));
                            break;
                        case DataCommon.FieldType.T:
                            if (date != null)
                            {
                                // The first four bytes hold the day number, where 1899-12-30 gives
                                // 2415019. The next four hold milliseconds since midnight. An
                                // empty cell leaves eight zero bytes.
                                BitConverter.GetBytes((date.Value.Date - new DateTime(1899, 12, 30)).Days + 2415019).CopyTo(bytes, 0);
                                BitConverter.GetBytes((int)date.Value.TimeOfDay.TotalMilliseconds).CopyTo(bytes, 4);
                            }
                            break;
                        case DataCommon.FieldType.M:
                            // The 4-byte block number goes into the record. An empty cell leaves
                            // four zero bytes.
                            if (value != null && memo != null)
                                bytes = BitConverter.GetBytes(WriteMemo(memo, encoding.GetBytes(Text(value))));
                            break;
                    }
                    writer.Write(bytes);
                }
                if (ProgressEvent != null)
                    ProgressEvent(this, new ProgressEventArgs { Processed = row + 1, TotalCount = RowCount });
            }
            // 0x1A ends the data.
            writer.Write((byte)0x1A);
            writer.Flush();

            if (memo != null)
            {
                memo.Position = 0;
                // Header bytes 0 to 3 hold the next free block, big-endian. Example: the 512-byte
                // header plus one 300-byte memo (8 + 300 bytes, padded to 320) gives a length of
                // 832, so the next free block is 13.
                memo.Write(BigEndian((int)(memo.Length / MemoBlockSize)), 0, 4);
                memo.Position = 6;
                // BigEndian(64) yields 00 00 00 40; offset 2 writes its low two bytes into header
                // bytes 6 and 7.
                memo.Write(BigEndian(MemoBlockSize), 2, 2);
            }
            return result;
        }

        /// <summary>
        /// Appends a text memo block (type 1, length, text, padded to the block size).
        /// </summary>
        /// <returns>The block number.</returns>
        private static int WriteMemo(MemoryStream memo, byte[] text)
        {
            // The length is always a multiple of 64 here, because the header is 512 bytes and each
            // memo is padded.
            var block = (int)(memo.Length / MemoBlockSize);
            memo.Position = memo.Length;
            memo.Write(BigEndian(1), 0, 4);
            memo.Write(BigEndian(text.Length), 0, 4);
            memo.Write(text, 0, text.Length);
            // The outer % 64 makes the padding 0 when the length is already aligned, rather than a
            // whole extra block.
            var padding = (MemoBlockSize - (int)(memo.Length % MemoBlockSize)) % MemoBlockSize;
            memo.Write(new byte[padding], 0, padding);
            return block;
        }

        private static byte[] BigEndian(int value)
        {
            var bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            return bytes;
        }

        /// <summary>
        /// TableHeader becomes null here, so ToBinary must be called before Dispose.
        /// </summary>
        public void Dispose()
        {
            if (TableHeader != null)
            {
                TableHeader.Dispose();
                TableHeader = null;
            }
            _values = null;
        }
    }
}
