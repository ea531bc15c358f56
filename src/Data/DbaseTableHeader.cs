/*
 * The header of a dBase/FoxPro table: the 32-byte table record, the field descriptors, the 0x0D
 * terminator and, for Visual FoxPro tables, the 263-byte database container backlink.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RendaTro.Excel.DbfMate.Data
{
    /// <summary>
    /// Table header with its field subrecords.
    /// </summary>
    public class DbaseTableHeader : IDisposable
    {
        private const int BacklinkSize = 263;

        /// <summary>
        /// Table flags at byte 28.
        /// </summary>
        [Flags]
        public enum DBaseTableFlags : byte
        {
            None = 0,
            Structural_CDX = 1,
            Memo = 2,
            DBC = 4
        }

        public DataCommon.DbaseFileType FileType { get; set; }
        public DateTime LastUpdate { get; set; }
        public int RecordCount { get; set; }
        public int HeaderSize { get; set; }
        public int RecordSize { get; set; }
        public DBaseTableFlags TableFlags { get; set; }

        /// <summary>
        /// Code page mark (byte 29); its encoding reads and writes the table's text.
        /// </summary>
        public CodePageMark CodePage { get; set; }

        /// <summary>
        /// Path of the database container a Visual FoxPro table belongs to; empty for a free table.
        /// </summary>
        public string DataBaseContainerPath { get; set; }

        public bool IsFreeTable
        {
            get { return string.IsNullOrEmpty(DataBaseContainerPath); }
        }

        public List<DbaseField> FieldSubrecords { get; private set; }

        private bool HasBacklink
        {
            get { return FileType >= DataCommon.DbaseFileType.FoxPro && FileType <= DataCommon.DbaseFileType.FoxProVarchar; }
        }

        public DbaseTableHeader()
        {
            FieldSubrecords = new List<DbaseField>();
            DataBaseContainerPath = string.Empty;
            LastUpdate = DateTime.Today;
        }

        /// <summary>
        /// Reads a header from the start of a table.
        /// </summary>
        /// <exception cref="InvalidDataException">The stream does not hold a table.</exception>
        public static DbaseTableHeader Read(Stream stream)
        {
            var reader = new BinaryReader(stream);
            var bytes = reader.ReadBytes(32);
            if (bytes.Length < 32 || !Enum.IsDefined(typeof(DataCommon.DbaseFileType), (int)bytes[0]))
                throw new InvalidDataException("Unknown table type.");

            var header = new DbaseTableHeader
                             {
                                 FileType = (DataCommon.DbaseFileType)bytes[0],
                                 RecordCount = BitConverter.ToInt32(bytes, 4),
                                 HeaderSize = BitConverter.ToUInt16(bytes, 8),
                                 RecordSize = BitConverter.ToUInt16(bytes, 10),
                                 TableFlags = (DBaseTableFlags)bytes[28],
                                 CodePage = new CodePageMark(bytes[29])
                             };
            try
            {
                header.LastUpdate = new DateTime(1900 + bytes[1], bytes[2], bytes[3]);
            }
            catch (ArgumentOutOfRangeException)
            {
                throw new InvalidDataException("Invalid date of last update.");
            }

            var encoding = header.CodePage.Encoding;
            byte first;
            while ((first = reader.ReadByte()) != 0x0D)
            {
                if (stream.Position + 31 > header.HeaderSize)
                    throw new InvalidDataException("Field descriptors overrun the header.");
                header.FieldSubrecords.Add(DbaseField.Read(first, reader, encoding));
            }
            // dBase III keeps a memory address, often 0, in descriptor bytes 12-15, so the layout is worked out.
            LayOut(header.FieldSubrecords);

            if (header.HasBacklink)
            {
                var backlinkSize = Math.Max(0, Math.Min(BacklinkSize, header.HeaderSize - (int)stream.Position));
                header.DataBaseContainerPath = encoding.GetString(reader.ReadBytes(backlinkSize)).TrimEnd('\0');
            }
            return header;
        }

        /// <summary>
        /// Writes the header with the fields that are not skipped, setting their displacements,
        /// the header size and the record size first.
        /// </summary>
        public void Write(Stream stream)
        {
            var fields = FieldSubrecords.Where(f => !f.IsSkipped).ToList();
            RecordSize = LayOut(fields);
            HeaderSize = 32 + 32 * fields.Count + 1 + (HasBacklink ? BacklinkSize : 0);

            var writer = new BinaryWriter(stream);
            var bytes = new byte[32];
            bytes[0] = (byte)FileType;
            bytes[1] = (byte)(LastUpdate.Year - 1900);
            bytes[2] = (byte)LastUpdate.Month;
            bytes[3] = (byte)LastUpdate.Day;
            BitConverter.GetBytes(RecordCount).CopyTo(bytes, 4);
            BitConverter.GetBytes((ushort)HeaderSize).CopyTo(bytes, 8);
            BitConverter.GetBytes((ushort)RecordSize).CopyTo(bytes, 10);
            bytes[28] = (byte)TableFlags;
            bytes[29] = CodePage.Id;
            writer.Write(bytes);

            foreach (var field in fields)
            {
                field.Write(writer, CodePage.Encoding);
            }
            writer.Write((byte)0x0D);

            if (HasBacklink)
            {
                var backlink = new byte[BacklinkSize];
                var path = CodePage.Encoding.GetBytes(DataBaseContainerPath);
                Array.Copy(path, backlink, Math.Min(path.Length, BacklinkSize));
                writer.Write(backlink);
            }
            writer.Flush();
        }

        /// <summary>
        /// Lays the fields out in order from offset 1 (after the deleted flag); gives the record size.
        /// </summary>
        private static int LayOut(IEnumerable<DbaseField> fields)
        {
            var displacement = 1;
            foreach (var field in fields)
            {
                field.Displacement = displacement;
                displacement += field.FieldLength;
            }
            return displacement;
        }

        public void Dispose()
        {
            FieldSubrecords.Clear();
        }
    }
}
