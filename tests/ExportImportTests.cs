/*
 * Round-trips a small worksheet through DBF files. The constructor writes a header row and two
 * records into B2:F4 of a stub sheet. Export turns an ExcelDataTable over that range into a table
 * file and, when there is one, a memo file. The tests read the results back, either as raw bytes
 * and headers from DataCommon or through ImportManager, which writes the values into the same
 * sheet. xUnit builds a new instance for each test, so each test gets a fresh sheet and its own
 * temporary folder, which Dispose deletes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Office.Interop.Excel;
using RendaTro.Excel.DbfMate.Data;
using Xunit;

namespace RendaTro.Excel.DbfMate.Tests
{
    public class ExportImportTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly Application _application = new Application();
        private readonly Worksheet _sheet;
        /// <summary>
        /// Each repeat is 17 characters, so the text is 340 characters long. That is more than the
        /// 254-character limit of a C field, so dBase truncates it and FoxPro moves it to the memo
        /// file.
        /// </summary>
        private static readonly string LongText = string.Concat(Enumerable.Repeat("Длинная заметка. ", 20));

        public ExportImportTests()
        {
            Directory.CreateDirectory(_folder);
            _sheet = new Worksheet(_application, "Sheet1");
            _application.ActiveSheet = _sheet;
            // Row 2 holds the field names and rows 3 and 4 the two records. The Cyrillic name
            // checks the code page conversion.
            _sheet.Range["B2:F4"].Value2 = new object[,]
                {
                    { "Name", "Amount", "Born", "Active", "Notes" },
                    { "Иван", 12.5, new DateTime(2020, 1, 2), true, LongText },
                    { "Olga", -3.0, new DateTime(1999, 12, 31), false, "short" }
                };
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string Export(ExcelDataTable table, string name = "table.dbf")
        {
            var path = Path.Combine(_folder, name);
            var result = table.ToBinary();
            // ToBinary keys the table bytes as "0" and the memo bytes as "1". The memo file is
            // named by GetMemoFilename, which is the name ImportManager looks for.
            File.WriteAllBytes(path, result["0"].ToArray());
            if (result.ContainsKey("1"))
                File.WriteAllBytes(DataCommon.GetMemoFilename(path), result["1"].ToArray());
            return path;
        }

        /// <summary>
        /// The tests below read tables made with 0x03 as code page 1252, 0xC9 as 1251 and 0x65 as
        /// 866.
        /// </summary>
        private ExcelDataTable Table(DataCommon.DbaseFileType fileType, byte codePage = 0x03, DataCommon.HeaderOriginMode mode = DataCommon.HeaderOriginMode.FirstRow)
        {
            return new ExcelDataTable(_sheet.Range["B2:F4"], mode, fileType, new CodePageMark(codePage));
        }

        private static string Record(string path, DbaseTableHeader header, int record, Encoding encoding)
        {
            // The slice starts with the record's deletion flag, which is why the expected strings
            // begin with a space.
            return encoding.GetString(File.ReadAllBytes(path), header.HeaderSize + record * header.RecordSize, header.RecordSize);
        }

        [Fact]
        public void Header_written_by_export_reads_back_the_same()
        {
            using (var table = Table(DataCommon.DbaseFileType.FoxPro))
            {
                var path = Export(table);
                var written = table.TableHeader;
                var read = DataCommon.GetFileTableHeader(path);

                Assert.Equal(DataCommon.DbaseFileType.FoxPro, read.FileType);
                Assert.Equal(DateTime.Today, read.LastUpdate);
                Assert.Equal(2, read.RecordCount);
                // This makes 456 bytes: a 32-byte file header, one 32-byte descriptor for each of
                // the five fields, the 1-byte terminator and the 263-byte area that FoxPro tables
                // carry after it.
                Assert.Equal(32 + 5 * 32 + 1 + 263, read.HeaderSize);
                Assert.Equal(written.RecordSize, read.RecordSize);
                Assert.Equal(0x03, read.CodePage.Id);
                Assert.Equal(DbaseTableHeader.DBaseTableFlags.Memo, read.TableFlags);
                Assert.True(read.IsFreeTable);
                Assert.Equal(written.FieldSubrecords.Select(f => new { f.FieldLongName, f.FieldType, f.FieldLength, f.DecimalCount, f.Displacement }),
                             read.FieldSubrecords.Select(f => new { f.FieldLongName, f.FieldType, f.FieldLength, f.DecimalCount, f.Displacement }));
            }
        }

        [Fact]
        public void GetFileTableHeader_gives_null_for_missing_and_non_table_files()
        {
            var text = Path.Combine(_folder, "notes.dbf");
            File.WriteAllText(text, "This is a plain text file, not a table.");
            var truncated = Path.Combine(_folder, "truncated.dbf");
            // The file starts with the same first byte that the dBase export writes, but it ends
            // after eight bytes, well short of a header.
            File.WriteAllBytes(truncated, new byte[] { 0x03, 126, 1, 1, 0, 0, 0, 0 });

            Assert.Null(DataCommon.GetFileTableHeader(Path.Combine(_folder, "missing.dbf")));
            Assert.Null(DataCommon.GetFileTableHeader(text));
            Assert.Null(DataCommon.GetFileTableHeader(truncated));
        }

        [Fact]
        public void DBase_export_writes_cell_values_as_C_N_D_L()
        {
            using (var table = Table(DataCommon.DbaseFileType.DBase, 0xC9))
            {
                var path = Export(table);
                var header = DataCommon.GetFileTableHeader(path);

                Assert.Equal(0x03, File.ReadAllBytes(path)[0]);
                Assert.Equal(new[] { "C", "N", "D", "L", "C" }, header.FieldSubrecords.Select(f => ((char)f.FieldType).ToString()));
                Assert.Equal(254, header.FieldSubrecords[4].FieldLength);
                var encoding = Encoding.GetEncoding(1251);
                // Each field is as wide as its longest value: 4 for the names, 4 for "12.5" and
                // "-3.0", 8 for the date and 1 for the logical. With the flag and 254 for the
                // notes, a record takes 272 bytes.
                Assert.Equal(" Иван12.520200102T" + LongText.Substring(0, 254), Record(path, header, 0, encoding));
                // The short note is padded with spaces to the full 254-character field width.
                Assert.StartsWith(" Olga-3.019991231Fshort ", Record(path, header, 1, encoding));
                // The last byte of the file is the end-of-file mark 0x1A, written after the final
                // record.
                Assert.Equal(0x1A, File.ReadAllBytes(path).Last());
            }
        }

        [Fact]
        public void FoxPro_export_writes_memo_to_fpt_in_the_chosen_code_page()
        {
            using (var table = Table(DataCommon.DbaseFileType.FoxPro, 0x65))
            {
                var path = Export(table);
                var bytes = File.ReadAllBytes(path);
                var header = DataCommon.GetFileTableHeader(path);
                var memo = File.ReadAllBytes(DataCommon.GetMemoFilename(path));
                var encoding = Encoding.GetEncoding(866);

                Assert.Equal(0x30, bytes[0]);
                // The code page mark is stored at byte 29 of the header.
                Assert.Equal(0x65, bytes[29]);
                Assert.Equal(DataCommon.FieldType.Memo, header.FieldSubrecords[4].FieldType);
                Assert.StartsWith(" Иван", Record(path, header, 0, encoding));
                // The memo field holds a binary block number. Block 8 at a block size of 64 starts
                // at byte 512, the offset that ImportManager.ReadValue computes as block *
                // blockSize.
                var block = BitConverter.ToInt32(bytes, header.HeaderSize + header.FieldSubrecords[4].Displacement);
                Assert.Equal(8, block);
                Assert.Equal(64, memo[6] << 8 | memo[7]);
                // The block begins with a 4-byte big-endian type of 1 and a 4-byte length, and the
                // text follows at byte 520.
                Assert.Equal(new byte[] { 0, 0, 0, 1 }, memo.Skip(512).Take(4));
                Assert.Equal(LongText, encoding.GetString(memo, 512 + 8, encoding.GetByteCount(LongText)));
            }
        }

        [Fact]
        public void Header_modes_name_fields_from_first_row_column_letters_or_numbers()
        {
            // Overwrites the name row to exercise name derivation. The long name is cut to 10
            // upper-case characters, the second name collides with it and gets a numbered suffix,
            // and the name starting with a digit and the empty one fall back to F and the column
            // position.
            _sheet.Range["B2:F2"].Value2 = new object[,] { { "Total sales 2024", "total-sales-2024", "1st", null, "Notes" } };
            using (var firstRow = Table(DataCommon.DbaseFileType.DBase))
            using (var columnName = Table(DataCommon.DbaseFileType.DBase, mode: DataCommon.HeaderOriginMode.ColumnName))
            using (var noHeaders = Table(DataCommon.DbaseFileType.DBase, mode: DataCommon.HeaderOriginMode.NoHeaders))
            {
                Assert.Equal(new[] { "TOTAL_SALE", "TOTAL_SA_1", "F31ST", "F4", "NOTES" }, firstRow.TableHeader.FieldSubrecords.Select(f => f.FieldLongName));
                Assert.Equal(new[] { "B", "C", "D", "E", "F" }, columnName.TableHeader.FieldSubrecords.Select(f => f.FieldLongName));
                Assert.Equal(new[] { "F1", "F2", "F3", "F4", "F5" }, noHeaders.TableHeader.FieldSubrecords.Select(f => f.FieldLongName));
                Assert.Equal(2, DataCommon.GetFileTableHeader(Export(firstRow, "a.dbf")).RecordCount);
                // FirstRow uses row 2 as field names and leaves two records; NoHeaders keeps row 2
                // as data, which gives three records.
                Assert.Equal(3, DataCommon.GetFileTableHeader(Export(noHeaders, "b.dbf")).RecordCount);
            }
        }

        [Fact]
        public void Skipped_field_is_left_out_of_the_table()
        {
            using (var table = Table(DataCommon.DbaseFileType.DBase))
            {
                // Disables Amount, so both the field list and the records skip it: Olga's name is
                // followed directly by her date.
                table.TableHeader.FieldSubrecords[1].IsDisabled = true;
                var path = Export(table);
                var header = DataCommon.GetFileTableHeader(path);

                Assert.Equal(new[] { "NAME", "BORN", "ACTIVE", "NOTES" }, header.FieldSubrecords.Select(f => f.FieldLongName));
                Assert.StartsWith(" Olga19991231F", Record(path, header, 1, Encoding.GetEncoding(1252)));
            }
        }

        private string ExportFoxPro()
        {
            // Adds a sixth column, Paid, so that the Currency field has both a fractional value
            // and a whole one to carry.
            _sheet.Range["G2:G4"].Value2 = new object[,] { { "Paid" }, { 1234.5678 }, { 7.0 } };
            using (var table = new ExcelDataTable(_sheet.Range["B2:G4"], DataCommon.HeaderOriginMode.FirstRow, DataCommon.DbaseFileType.FoxPro, new CodePageMark(0xC9)))
            {
                // Born is turned into a binary DateTime field and Paid into Currency. This
                // exercises the T and Y branches of ImportManager.ReadValue, which a plain export
                // would not reach.
                table.TableHeader.FieldSubrecords[2].FieldType = DataCommon.FieldType.DateTime;
                table.TableHeader.FieldSubrecords[5].FieldType = DataCommon.FieldType.Currency;
                return Export(table);
            }
        }

        [Fact]
        public void Import_writes_header_row_and_values_at_the_active_cell()
        {
            var path = ExportFoxPro();
            // The import writes 3 rows by 6 columns starting at C10, so it fills C10:H12; the
            // check on C13 confirms that nothing is written below.
            _application.ActiveCell = _sheet.Range["C10"];
            using (var manager = new ImportManager(_application))
            {
                manager.OpenFile(path);
                manager.CompleteDbfImport();
            }

            var cells = (object[,])_sheet.Range["C10:H12"].Value2;
            Assert.Equal(new object[] { "NAME", "AMOUNT", "BORN", "ACTIVE", "NOTES", "PAID" }, Enumerable.Range(1, 6).Select(c => cells[1, c]));
            // Currency comes back as a decimal because ReadValue divides the stored Int64 by
            // 10000, so the value is 1234.5678m. The memo returns the full 340-character note,
            // with no truncation.
            Assert.Equal(new object[] { "Иван", 12.5, new DateTime(2020, 1, 2), true, LongText, 1234.5678m }, Enumerable.Range(1, 6).Select(c => cells[2, c]));
            Assert.Equal(new object[] { "Olga", -3.0, new DateTime(1999, 12, 31), false, "short", 7m }, Enumerable.Range(1, 6).Select(c => cells[3, c]));
            Assert.Null(_sheet.Range["C13"].Value2);
        }

        [Fact]
        public void Import_leaves_out_deleted_records_and_skipped_fields()
        {
            var path = ExportFoxPro();
            var header = DataCommon.GetFileTableHeader(path);
            var bytes = File.ReadAllBytes(path);
            // Marks the first record as deleted through its flag byte; ImportManager skips records
            // that start with '*'.
            bytes[header.HeaderSize] = (byte)'*';
            for (var field = 0; field < header.FieldSubrecords.Count; field++)
                Array.Clear(bytes, 32 + 32 * field + 12, 4);
            File.WriteAllBytes(path, bytes);

            using (var manager = new ImportManager(_application))
            {
                manager.OpenFile(path);
                // Disabling Notes, the memo field, leaves five columns: Name, Amount, Born, Active
                // and Paid.
                manager.TableHeader.FieldSubrecords[4].IsDisabled = true;
                // Passing false leaves out the header row, so the array holds only Olga's record:
                // 1 row by 5 columns.
                manager.ImportDataRecords(false);

                var data = (object[,])manager.DataArray;
                Assert.Equal(1, manager.RecordsImported);
                Assert.Equal(new[] { 1, 5 }, new[] { data.GetLength(0), data.GetLength(1) });
                Assert.Equal(new object[] { "Olga", -3.0, new DateTime(1999, 12, 31), false, 7m }, Enumerable.Range(0, 5).Select(c => data[0, c]));
            }
        }

        [Fact]
        public void Opening_a_file_that_is_not_a_table_throws_with_its_name()
        {
            var path = Path.Combine(_folder, "report.dbf");
            File.WriteAllText(path, "not a table");
            using (var manager = new ImportManager(_application))
            {
                var error = Assert.Throws<InvalidDataException>(() => manager.OpenFile(path));
                Assert.Contains("report.dbf", error.Message);
                // OpenFile throws before it assigns the header, so TableHeader stays null.
                Assert.Null(manager.TableHeader);
            }
        }
    }
}
