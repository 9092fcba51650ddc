/*
 * Declares the COM interfaces that late-bound Excel automation calls through, each bound to an
 * Excel type by GUID and each member by dispatch ID. Control runs from Application, which `new`
 * creates through its CoClass, to Workbooks.Open, then to a Workbook whose ActiveSheet is cast to
 * Worksheet. From there UsedRange and Cells yield Range objects whose indexer returns dynamic
 * cells. TypeIdentifier marks each interface for type equivalence, so it matches the Excel interop
 * type that has the same GUID.
 */
namespace Microsoft.Office.Interop.Excel
{
    using System.Reflection;
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("000208DA-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface _Workbook
    {
        /// <summary>
        /// LCIDConversion(3) makes the runtime pass the locale ID as an extra unmanaged argument
        /// after the three declared parameters.
        /// </summary>
        [LCIDConversion(3)]
        [DispId(277)]
        void Close([In, Optional, MarshalAs(UnmanagedType.Struct)] object SaveChanges, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Filename, [In, Optional, MarshalAs(UnmanagedType.Struct)] object RouteWorkbook);

        /// <summary>
        /// Returned as a plain IDispatch object, so callers cast it to Worksheet, which queries the
        /// COM object for that interface.
        /// </summary>
        object ActiveSheet { [DispId(307)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
    }


    [ComImport]
    [Guid("000208DB-0000-0000-C000-000000000046")]
    [DefaultMember("_Default")]
    [TypeIdentifier]
    public interface Workbooks : System.Collections.IEnumerable
    {
        /// <summary>
        /// Only Filename is required; C# fills each omitted Optional object with Type.Missing.
        /// LCIDConversion(15) puts the locale ID after all fifteen declared parameters.
        /// </summary>
        [DispId(1923)]
        [LCIDConversion(15)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Workbook Open([In, MarshalAs(UnmanagedType.BStr)] string Filename, [In, Optional, MarshalAs(UnmanagedType.Struct)] object UpdateLinks, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ReadOnly, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Format, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Password, [In, Optional, MarshalAs(UnmanagedType.Struct)] object WriteResPassword, [In, Optional, MarshalAs(UnmanagedType.Struct)] object IgnoreReadOnlyRecommended, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Origin, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Delimiter, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Editable, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Notify, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Converter, [In, Optional, MarshalAs(UnmanagedType.Struct)] object AddToMru, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Local, [In, Optional, MarshalAs(UnmanagedType.Struct)] object CorruptLoad);
    }

    [ComImport]
    [Guid("000208D5-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface _Application
    {
        Workbooks Workbooks { [DispId(572)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Closes the Excel process's application object; references still held by callers keep
        /// their COM objects alive.
        /// </summary>
        [DispId(302)]
        void Quit();
    }

    /// <summary>
    /// <c>new Application()</c> creates the CoClass, which starts Excel.
    /// </summary>
    [ComImport]
    [Guid("000208D5-0000-0000-C000-000000000046")]
    [CoClass(typeof(ApplicationClass))]
    [TypeIdentifier]
    public interface Application : _Application
    {
    }

    [ComImport]
    [Guid("000208DA-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Workbook : _Workbook
    {
    }

    [ComImport]
    [Guid("000208D8-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface _Worksheet
    {
        Range UsedRange { [DispId(412)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        Range Cells { [DispId(238)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport]
    [Guid("000208D8-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Worksheet : _Worksheet
    {
    }

    [ComImport]
    [Guid("00020846-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Range
    {
        /// <summary>
        /// Row and Column give the 1-based position of the range's first cell, not counts.
        /// </summary>
        int Column { [DispId(240)] get; }

        int Row { [DispId(257)] get; }

        /// <summary>
        /// Counting a range's cells along one axis takes two calls, such as Columns then Count.
        /// </summary>
        Range Columns { [DispId(241)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        Range Rows { [DispId(258)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        int Count { [DispId(118)] get; }

        /// <summary>
        /// Late bound: the result's Value is read at run time.
        /// </summary>
        dynamic this[[In, Optional, MarshalAs(UnmanagedType.Struct)] object RowIndex, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ColumnIndex] { [DispId(170)] [return: MarshalAs(UnmanagedType.Struct)] get; }
    }
}
