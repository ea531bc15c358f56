/*
 * Stand-in for Microsoft Excel and its interop assembly, which the package registry does not serve.
 * It is not Excel: it holds only the members that DbfMate, its tests and its example call, keeps
 * real cell values per worksheet and parses A1 addresses ("B2", "B2:D5", "$A$1:$C$3") and
 * workbook names, so that export reads and import writes real cells.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Application()
        {
            ActiveWorkbook = new Workbook();
        }

        public Workbook ActiveWorkbook { get; set; }
        public object ActiveSheet { get; set; }
        public Range ActiveCell { get; set; }
        public object Selection { get; set; }
        /// <summary>
        /// Hwnd is 0 unless a caller sets it, whereas Excel reports the handle of its main window.
        /// </summary>
        public int Hwnd { get; set; }
    }

    public class Workbook
    {
        private readonly Names _names = new Names();

        public Names Names { get { return _names; } }
    }

    public class Names : IEnumerable
    {
        private readonly List<Name> _items = new List<Name>();

        /// <summary>Adds a name; refersTo is an address such as "=Sheet1!$A$1:$C$3".</summary>
        public Name Add(string name, string refersTo)
        {
            var item = new WorkbookName { Name = name, RefersTo = refersTo };
            _items.Add(item);
            return item;
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        internal Name Find(string name)
        {
            return _items.FirstOrDefault(n => n.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public interface Name
    {
        string Name { get; }
        string RefersTo { get; }
    }

    internal class WorkbookName : Name
    {
        public string Name { get; set; }
        public string RefersTo { get; set; }
    }

    /// <summary>Stands for Excel's indexed properties Worksheet.Range[a, b] and Range.Resize[a, b].</summary>
    public class RangeIndexer
    {
        private readonly Func<object, object, Range> _get;

        internal RangeIndexer(Func<object, object, Range> get)
        {
            _get = get;
        }

        public Range this[object cell1, object cell2 = null] { get { return _get(cell1, cell2); } }
    }

    public class Worksheet
    {
        internal readonly Dictionary<Tuple<int, int>, object> Values = new Dictionary<Tuple<int, int>, object>();

        public Worksheet(Application application, string name)
        {
            Application = application;
            Name = name;
        }

        public Application Application { get; private set; }
        public string Name { get; set; }

        public RangeIndexer Range
        {
            // Only the first argument is used, so Range[a, b] returns a alone, whereas Excel spans
            // the rectangle from a to b. Sheet-qualified addresses such as Sheet1!A1 also fail
            // here.
            get { return new RangeIndexer((a, b) => global::Microsoft.Office.Interop.Excel.Range.Parse(this, (string)a)); }
        }

        public Range UsedRange
        {
            get
            {
                var used = Values.Where(v => v.Value != null).Select(v => v.Key).ToList();
                if (used.Count == 0)
                    return new Range(this, 1, 1, 1, 1);
                int top = used.Min(k => k.Item1), left = used.Min(k => k.Item2);
                return new Range(this, top, left, used.Max(k => k.Item1) - top + 1, used.Max(k => k.Item2) - left + 1);
            }
        }
    }

    public class Range
    {
        private static readonly Regex Address1 = new Regex(@"^\$?([A-Z]{1,3})\$?(\d+)(?::\$?([A-Z]{1,3})\$?(\d+))?$", RegexOptions.IgnoreCase);
        private readonly Worksheet _sheet;
        private readonly int _rows;
        private readonly int _columns;
        private readonly int? _count;

        internal Range(Worksheet sheet, int row, int column, int rows, int columns, int? count = null)
        {
            _sheet = sheet;
            Row = row;
            Column = column;
            _rows = rows;
            _columns = columns;
            _count = count;
        }

        public int Row { get; private set; }
        public int Column { get; private set; }
        public int Count { get { return _count ?? _rows * _columns; } }
        public Range Rows { get { return new Range(_sheet, Row, Column, _rows, _columns, _rows); } }
        public Range Columns { get { return new Range(_sheet, Row, Column, _rows, _columns, _columns); } }
        public Range Cells { get { return this; } }

        public string Address
        {
            get
            {
                var first = string.Format("${0}${1}", ColumnLetters(Column), Row);
                return _rows == 1 && _columns == 1
                    ? first
                    : string.Format("{0}:${1}${2}", first, ColumnLetters(Column + _columns - 1), Row + _rows - 1);
            }
        }

        public RangeIndexer Resize
        {
            // An omitted argument converts to 0 here and gives an empty range, whereas Excel keeps
            // the current row or column count.
            get { return new RangeIndexer((rows, columns) => new Range(_sheet, Row, Column, Convert.ToInt32(rows), Convert.ToInt32(columns))); }
        }

        /// <summary>One cell's value, or a 1-based object[,] for several cells, as Excel gives them.</summary>
        public object Value2
        {
            get
            {
                if (_rows == 1 && _columns == 1)
                    return Get(Row, Column);
                var values = (object[,])Array.CreateInstance(typeof(object), new[] { _rows, _columns }, new[] { 1, 1 });
                for (var r = 1; r <= _rows; r++)
                    for (var c = 1; c <= _columns; c++)
                        values[r, c] = Get(Row + r - 1, Column + c - 1);
                return values;
            }
            set
            {
                var values = value as object[,];
                // An array smaller than the range throws here, whereas Excel fills the extra cells
                // with #N/A.
                for (var r = 0; r < _rows; r++)
                    for (var c = 0; c < _columns; c++)
                        _sheet.Values[Tuple.Create(Row + r, Column + c)] = values == null
                            ? value
                            : values[values.GetLowerBound(0) + r, values.GetLowerBound(1) + c];
            }
        }

        public object Select()
        {
            _sheet.Application.Selection = this;
            return true;
        }

        private object Get(int row, int column)
        {
            object value;
            return _sheet.Values.TryGetValue(Tuple.Create(row, column), out value) ? value : null;
        }

        internal static Range Parse(Worksheet sheet, string address)
        {
            var name = sheet.Application.ActiveWorkbook.Names.Find(address ?? string.Empty);
            if (name != null)
                address = name.RefersTo.TrimStart('=').Split('!').Last();

            var match = Address1.Match(address ?? string.Empty);
            if (!match.Success)
                throw new ArgumentException("Invalid range address: " + address);

            int row1 = int.Parse(match.Groups[2].Value), column1 = ColumnNumber(match.Groups[1].Value);
            int row2 = match.Groups[4].Success ? int.Parse(match.Groups[4].Value) : row1;
            int column2 = match.Groups[3].Success ? ColumnNumber(match.Groups[3].Value) : column1;
            return new Range(sheet, Math.Min(row1, row2), Math.Min(column1, column2),
                             Math.Abs(row2 - row1) + 1, Math.Abs(column2 - column1) + 1);
        }

        private static int ColumnNumber(string letters)
        {
            return letters.ToUpperInvariant().Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);
        }

        private static string ColumnLetters(int column)
        {
            var letters = string.Empty;
            for (; column > 0; column = (column - 1) / 26)
                letters = (char)('A' + (column - 1) % 26) + letters;
            return letters;
        }
    }
}
