/*
 * Shared definitions of the Data layer: field type letters, table types, header modes, the
 * language driver (code page) marks, file name and header helpers, and the licence check.
 */
using System.Collections.Generic;
using System.IO;

namespace RendaTro.Excel.DbfMate.Data
{
    /// <summary>
    /// Common dBase/FoxPro definitions and helpers.
    /// </summary>
    public static class DataCommon
    {
        /// <summary>
        /// Field type; each value is the type letter of the field descriptor.
        /// </summary>
        public enum FieldType
        {
            B = 'B', C = 'C', D = 'D', E = 'E', F = 'F', G = 'G', H = 'H', I = 'I', J = 'J', K = 'K',
            L = 'L', M = 'M', N = 'N', O = 'O', P = 'P', Q = 'Q', R = 'R', S = 'S', T = 'T', V = 'V', Y = 'Y',
            /// <summary>Three-part date-time; no descriptor letter of its own.</summary>
            T3 = 0x100 + 'T',
            Character = C,
            Currency = Y,
            Date = D,
            DateTime = T,
            Double = B,
            Integer = I,
            Logical = L,
            Memo = M,
            Numeric = N
        }

        /// <summary>
        /// Table type; each value is the type byte at offset 0 of the table.
        /// </summary>
        public enum DbaseFileType
        {
            FoxBase = 0x02,
            DBase = 0x03,
            FoxPro = 0x30,
            FoxProAutoincrement = 0x31,
            FoxProVarchar = 0x32,
            DBaseMemo = 0x83,
            DBase4Memo = 0x8B,
            FoxPro2Memo = 0xF5,
            FoxBasePlusMemo = 0xFB
        }

        /// <summary>
        /// Where the exported field names come from.
        /// </summary>
        public enum HeaderOriginMode
        {
            FirstRow,
            ColumnName,
            NoHeaders
        }

        /// <summary>
        /// Language driver ids with their code pages.
        /// </summary>
        public static readonly List<CodePageMark> CodePageMarks = new List<CodePageMark>
            {
                new CodePageMark(0x01, 437, "U.S. MS-DOS"),
                new CodePageMark(0x02, 850, "International MS-DOS"),
                new CodePageMark(0x03, 1252, "Windows ANSI"),
                new CodePageMark(0x64, 852, "Eastern European MS-DOS"),
                new CodePageMark(0x65, 866, "Russian MS-DOS"),
                new CodePageMark(0x66, 865, "Nordic MS-DOS"),
                new CodePageMark(0x67, 861, "Icelandic MS-DOS"),
                new CodePageMark(0x6A, 737, "Greek MS-DOS"),
                new CodePageMark(0x6B, 857, "Turkish MS-DOS"),
                new CodePageMark(0x78, 950, "Chinese (Hong Kong SAR, Taiwan) Windows"),
                new CodePageMark(0x79, 949, "Korean Windows"),
                new CodePageMark(0x7A, 936, "Chinese (PRC, Singapore) Windows"),
                new CodePageMark(0x7B, 932, "Japanese Windows"),
                new CodePageMark(0x7C, 874, "Thai Windows"),
                new CodePageMark(0x7D, 1255, "Hebrew Windows"),
                new CodePageMark(0x7E, 1256, "Arabic Windows"),
                new CodePageMark(0xC8, 1250, "Eastern European Windows"),
                new CodePageMark(0xC9, 1251, "Russian Windows"),
                new CodePageMark(0xCA, 1254, "Turkish Windows"),
                new CodePageMark(0xCB, 1253, "Greek Windows"),
                new CodePageMark(0xCC, 1257, "Baltic Windows")
            };

        /// <summary>
        /// Display name of a table type.
        /// </summary>
        public static string DbaseFiletypeName(DbaseFileType fileType)
        {
            switch (fileType)
            {
                case DbaseFileType.FoxBase: return "FoxBASE";
                case DbaseFileType.DBase: return "dBase III";
                case DbaseFileType.FoxPro: return "Visual FoxPro";
                case DbaseFileType.FoxProAutoincrement: return "Visual FoxPro, autoincrement";
                case DbaseFileType.FoxProVarchar: return "Visual FoxPro, varchar";
                case DbaseFileType.DBaseMemo: return "dBase III with memo";
                case DbaseFileType.DBase4Memo: return "dBase IV with memo";
                case DbaseFileType.FoxPro2Memo: return "FoxPro 2 with memo";
                case DbaseFileType.FoxBasePlusMemo: return "FoxBASE+ with memo";
                default: return fileType.ToString();
            }
        }

        /// <summary>
        /// The memo file that belongs to a table: same name, .fpt extension.
        /// </summary>
        public static string GetMemoFilename(string tableFilename)
        {
            return Path.ChangeExtension(tableFilename, ".fpt");
        }

        /// <summary>
        /// Reads a table's header and fields.
        /// </summary>
        /// <returns>The header, or null when the file is missing or is not a table.</returns>
        public static DbaseTableHeader GetFileTableHeader(string tableFilename)
        {
            if (!File.Exists(tableFilename))
                return null;
            try
            {
                using (var stream = File.OpenRead(tableFilename))
                {
                    return DbaseTableHeader.Read(stream);
                }
            }
            catch (InvalidDataException)
            {
                return null;
            }
            catch (EndOfStreamException)
            {
                return null;
            }
        }

        /// <summary>
        /// Licence check: this build is the demo.
        /// </summary>
        public static bool IsDemoVersion()
        {
            return true;
        }
    }
}
