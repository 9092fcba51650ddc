// Stands in for Excel, which these machines lack: the objects that Excel's interop hands out,
// doing their work on real .xlsx files through ClosedXML. No COM is involved.
using ClosedXML.Excel;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public class ApplicationClass : Application
    {
        private readonly WorkbooksClass workbooks = new WorkbooksClass();

        public Workbooks Workbooks => workbooks;

        public void Quit()
        {
            foreach (var workbook in workbooks.Opened.ToList())
            {
                workbook.Close();
            }
        }
    }

    public class WorkbooksClass : Workbooks
    {
        internal readonly List<WorkbookClass> Opened = new List<WorkbookClass>();

        /// <summary>
        /// Only Filename is used; ReadOnly, Password and the other arguments are ignored here,
        /// whereas Excel applies them.
        /// </summary>
        Workbook Workbooks.Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            var workbook = new WorkbookClass(this, new XLWorkbook(Filename));
            Opened.Add(workbook);
            return workbook;
        }

        public IEnumerator GetEnumerator() => Opened.GetEnumerator();
    }

    public class WorkbookClass : Workbook
    {
        private readonly WorkbooksClass owner;

        private readonly XLWorkbook book;

        internal WorkbookClass(WorkbooksClass owner, XLWorkbook book)
        {
            this.owner = owner;
            this.book = book;
        }

        public object ActiveSheet => new WorksheetClass(book.Worksheets.FirstOrDefault(sheet => sheet.TabActive) ?? book.Worksheet(1));

        /// <summary>
        /// SaveChanges and Filename are ignored and nothing is ever saved, whereas Excel saves when
        /// SaveChanges is true.
        /// </summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            owner.Opened.Remove(this);
            book.Dispose();
        }
    }

    public class WorksheetClass : Worksheet
    {
        private readonly IXLWorksheet sheet;

        internal WorksheetClass(IXLWorksheet sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>
        /// From the first to the last cell holding a value or a format; A1 alone on an empty sheet.
        /// </summary>
        public Range UsedRange => new RangeClass(sheet.RangeUsed(XLCellsUsedOptions.All) ?? sheet.Range(1, 1, 1, 1));

        public Range Cells => new RangeClass(sheet.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber));
    }

    public class RangeClass : Range
    {
        private readonly IXLRange range;

        private readonly int count;

        internal RangeClass(IXLRange range, int count = -1)
        {
            this.range = range;
            this.count = count;
        }

        public int Column => range.RangeAddress.FirstAddress.ColumnNumber;

        public int Row => range.RangeAddress.FirstAddress.RowNumber;

        public Range Columns => new RangeClass(range, range.ColumnCount());

        public Range Rows => new RangeClass(range, range.RowCount());

        public int Count => count >= 0 ? count : range.RowCount() * range.ColumnCount();

        public dynamic this[object RowIndex, object ColumnIndex] => new RangeClass(range.Cell((int)RowIndex, (int)ColumnIndex).AsRange());

        /// <summary>
        /// The first cell's value: null when empty, a double, bool or DateTime where it holds one,
        /// else its text.
        /// </summary>
        public object Value
        {
            // Excel gives a range of several cells a two-dimensional array as its Value; this stub
            // gives the first cell's value whatever the range's size.
            get
            {
                var value = range.FirstCell().Value;
                return value.IsBlank ? null
                    : value.IsBoolean ? value.GetBoolean()
                    : value.IsNumber ? value.GetNumber()
                    : value.IsDateTime ? (object)value.GetDateTime()
                    : value.ToString();
            }
        }
    }
}
