/*
 * One field descriptor of a table header (32 bytes: name, type letter, displacement, length,
 * decimals, flags). The windows bind its name, type, length and decimals, and IsDisabled to skip it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using RendaTro.Excel.DbfMate.Common;

namespace RendaTro.Excel.DbfMate.Data
{
    /// <summary>
    /// Field subrecord of a dBase/FoxPro table.
    /// </summary>
    public class DbaseField : NotifyPropertyBase
    {
        private string _fieldLongName;
        private DataCommon.FieldType _fieldType;
        private int _fieldLength;
        private int _decimalCount;
        private bool _isDisabled;

        public string FieldLongName
        {
            get { return _fieldLongName; }
            set
            {
                _fieldLongName = value;
                OnPropertyChanged("FieldLongName");
            }
        }

        /// <summary>
        /// Field type; a type of fixed size also sets its length.
        /// </summary>
        public DataCommon.FieldType FieldType
        {
            get { return _fieldType; }
            set
            {
                _fieldType = value;
                OnPropertyChanged("FieldType");
                switch (value)
                {
                    case DataCommon.FieldType.L: FieldLength = 1; DecimalCount = 0; break;
                    case DataCommon.FieldType.M:
                    case DataCommon.FieldType.I: FieldLength = 4; DecimalCount = 0; break;
                    case DataCommon.FieldType.D:
                    case DataCommon.FieldType.T: FieldLength = 8; DecimalCount = 0; break;
                    case DataCommon.FieldType.Y: FieldLength = 8; DecimalCount = 4; break;
                    case DataCommon.FieldType.B: FieldLength = 8; break;
                }
            }
        }

        public int FieldLength
        {
            get { return _fieldLength; }
            set
            {
                _fieldLength = value;
                OnPropertyChanged("FieldLength");
            }
        }

        public int DecimalCount
        {
            get { return _decimalCount; }
            set
            {
                _decimalCount = value;
                OnPropertyChanged("DecimalCount");
            }
        }

        /// <summary>
        /// Offset of the field in a record; the record's deleted flag is at offset 0.
        /// </summary>
        public int Displacement { get; set; }

        /// <summary>
        /// Descriptor flags: 1 system, 2 nullable, 4 binary.
        /// </summary>
        public byte FieldFlags { get; set; }

        public bool IsSystem
        {
            get { return (FieldFlags & 1) != 0; }
        }

        /// <summary>
        /// Set by the user to leave the field out of an export or import.
        /// </summary>
        public bool IsDisabled
        {
            get { return _isDisabled; }
            set
            {
                _isDisabled = value;
                OnPropertyChanged("IsDisabled");
                OnPropertyChanged("IsSkipped");
            }
        }

        public bool IsSkipped
        {
            get { return IsDisabled || IsSystem; }
        }

        internal static DbaseField Read(byte first, BinaryReader reader, Encoding encoding)
        {
            var descriptor = new[] { first }.Concat(reader.ReadBytes(31)).ToArray();
            if (descriptor.Length < 32 || !Enum.IsDefined(typeof(DataCommon.FieldType), (int)descriptor[11]))
                throw new InvalidDataException("Invalid field descriptor.");
            var nameLength = Array.IndexOf(descriptor, (byte)0, 0, 11);
            var field = new DbaseField
                            {
                                FieldLongName = encoding.GetString(descriptor, 0, nameLength < 0 ? 11 : nameLength),
                                FieldFlags = descriptor[18]
                            };
            field._fieldType = (DataCommon.FieldType)descriptor[11];
            field.FieldLength = descriptor[16];
            field.DecimalCount = descriptor[17];
            return field;
        }

        internal void Write(BinaryWriter writer, Encoding encoding)
        {
            var descriptor = new byte[32];
            var name = encoding.GetBytes(FieldLongName.Trim().ToUpperInvariant());
            Array.Copy(name, descriptor, Math.Min(name.Length, 10));
            descriptor[11] = (byte)FieldType;
            BitConverter.GetBytes(Displacement).CopyTo(descriptor, 12);
            descriptor[16] = (byte)FieldLength;
            descriptor[17] = (byte)DecimalCount;
            descriptor[18] = FieldFlags;
            writer.Write(descriptor);
        }
    }
}
