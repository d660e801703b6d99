// Stand-in for the Microsoft.Office.Interop.Excel COM interop (Excel automation) that sExcel uses: the
// members it calls, kept in .xlsx files read and written with ClosedXML instead of a running Excel.
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
public enum XlHAlign { xlHAlignCenter = -4108 }
public enum XlSaveAsAccessMode { xlNoChange = 1 }

public interface _Application
    {
    bool DisplayAlerts { set; }
    Workbooks Workbooks { get; }
    Workbook ActiveWorkbook { get; }
    void Quit();
    }

[ComImport, Guid("000208D5-0000-0000-C000-000000000046"), CoClass(typeof(ApplicationClass))]
public interface Application : _Application { }

public interface Workbooks
    {
    Workbook Add(object Template);
    Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword, object IgnoreReadOnlyRecommended,
        object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad);
    }

public interface _Workbook
    {
    object ActiveSheet { get; }
    Sheets Sheets { get; }
    Styles Styles { get; }
    void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup,
        XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local);
    void Close(object SaveChanges, object Filename, object RouteWorkbook);
    }

public interface Workbook : _Workbook { }

public interface Sheets { object this[object Index] { get; } }

public interface _Worksheet
    {
    string Name { set; }
    Application Application { get; }
    Range Cells { get; }
    Range Columns { get; }
    Range UsedRange { get; }
    RangeIndexer Range { get; }
    }

/// <summary>The indexed property Range[Cell1, Cell2] of a worksheet.</summary>
public interface RangeIndexer { Range this[object Cell1, object Cell2] { get; } }

public interface Range
    {
    dynamic this[object RowIndex, object ColumnIndex] { get; set; }
    object Style { set; }
    Font Font { get; }
    object Value2 { set; }
    Range Columns { get; }
    Range Rows { get; }
    int Count { get; }
    object AutoFit();
    object ClearFormats();
    object get_Value(object RangeValueDataType);
    void set_Value(object RangeValueDataType, object value);
    }

public interface Styles
    {
    Style Add(string Name, object BasedOn = null);
    Style this[object Index] { get; }
    }

public interface Style
    {
    Font Font { get; }
    object HorizontalAlignment { set; }
    Interior Interior { get; }
    }

public interface Font { object Bold { set; } }
public interface Interior { object Color { set; } }

/// <summary>Excel itself; also its Workbooks collection.</summary>
public class ApplicationClass : Application, Workbooks
    {
    readonly List<WorkbookClass> open = new List<WorkbookClass>();

    /// <summary>
    /// The value is stored but nothing reads it, and this stub never shows prompts, so setting it
    /// changes nothing.
    /// </summary>
    public bool DisplayAlerts { get; set; }
    public Workbooks Workbooks { get { return this; } }
    public Workbook ActiveWorkbook { get { return open.LastOrDefault(); } }
    public void Quit() { foreach (var w in open.ToList()) w.Close(false, null, null); }

    /// <summary>
    /// Template is ignored: a new workbook always gets one sheet named Sheet1, whereas Excel builds
    /// the workbook from a template given here.
    /// </summary>
    public Workbook Add(object Template)
        {
        var xl = new XLWorkbook();
        xl.AddWorksheet("Sheet1");
        return Opened(new WorkbookClass(this, xl, null));
        }

    /// <summary>
    /// Only Filename is used; ReadOnly, Password and the other opening options that Excel honours
    /// are ignored.
    /// </summary>
    public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword, object IgnoreReadOnlyRecommended,
        object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
        return Opened(new WorkbookClass(this, new XLWorkbook(Filename), Filename));
        }

    WorkbookClass Opened(WorkbookClass w) { open.Add(w); return w; }
    internal void Closed(WorkbookClass w) { open.Remove(w); }
    }

/// <summary>A workbook; also its Sheets and Styles collections. Named styles live only while it is open.</summary>
public class WorkbookClass : Workbook, Sheets, Styles
    {
    readonly ApplicationClass app;
    readonly XLWorkbook xl;
    readonly Dictionary<string, StyleClass> styles = new Dictionary<string, StyleClass>();
    string path;

    internal WorkbookClass(ApplicationClass app, XLWorkbook xl, string path) { this.app = app; this.xl = xl; this.path = path; }

    public object ActiveSheet { get { return new WorksheetClass(app, xl.Worksheets.FirstOrDefault(w => w.TabActive) ?? xl.Worksheet(1)); } }
    public Sheets Sheets { get { return this; } }
    object Sheets.this[object Index] { get { return new WorksheetClass(app, xl.Worksheet(Convert.ToInt32(Index))); } }
    public Styles Styles { get { return this; } }
    Style Styles.this[object Index] { get { return styles[(string)Index]; } }

    public Style Add(string Name, object BasedOn = null)
        {
        if (styles.ContainsKey(Name)) throw new ArgumentException("A style named " + Name + " already exists.");
        return styles[Name] = new StyleClass();
        }

    /// <summary>
    /// FileFormat, Password and the other options are ignored: ClosedXML always writes .xlsx, while
    /// Excel saves in the format asked for.
    /// </summary>
    public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup,
        XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
        path = (string)Filename;
        xl.SaveAs(path);
        }

    /// <summary>
    /// Filename is ignored: Excel saves under that name when SaveChanges is true, but here changes
    /// go to the path from Open or the last SaveAs.
    /// </summary>
    public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
        if (SaveChanges is bool && (bool)SaveChanges) xl.SaveAs(path);
        xl.Dispose();
        app.Closed(this);
        }
    }

/// <summary>A worksheet; also its Range[Cell1, Cell2] property.</summary>
public class WorksheetClass : _Worksheet, RangeIndexer
    {
    readonly ApplicationClass app;
    readonly IXLWorksheet ws;

    internal WorksheetClass(ApplicationClass app, IXLWorksheet ws) { this.app = app; this.ws = ws; }

    public string Name { set { ws.Name = value; } }
    public Application Application { get { return app; } }
    public Range Cells { get { return new RangeClass(ws.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber), 'x'); } }
    public Range Columns { get { return new RangeClass(ws.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber), 'c'); } }
    // As in Excel, formatting counts as use; an empty sheet gives A1.
    public Range UsedRange { get { return new RangeClass(ws.RangeUsed(XLCellsUsedOptions.All) ?? ws.Range(1, 1, 1, 1), 'x'); } }
    public RangeIndexer Range { get { return this; } }
    Range RangeIndexer.this[object Cell1, object Cell2]
        { get { return new RangeClass(ws.Range(((RangeClass)Cell1).r.FirstCell(), ((RangeClass)Cell2).r.LastCell()), 'x'); } }
    }

/// <summary>A range of cells, or its rows ('r') or columns ('c'); also its Font.</summary>
public class RangeClass : Range, Font
    {
    internal readonly IXLRange r;
    readonly char kind;

    internal RangeClass(IXLRange r, char kind) { this.r = r; this.kind = kind; }

    public dynamic this[object RowIndex, object ColumnIndex]
        {
        get { return new RangeClass(Cell(RowIndex, ColumnIndex).AsRange(), 'x'); }
        set { Cell(RowIndex, ColumnIndex).Value = XLCellValue.FromObject((object)value, CultureInfo.CurrentCulture); }
        }
    IXLCell Cell(object row, object column) { return r.Cell(Convert.ToInt32(row), Convert.ToInt32(column)); }

    public object Style { set { ((StyleClass)value).ApplyTo(r.Style); } }
    public Font Font { get { return this; } }
    public object Bold { set { r.Style.Font.Bold = (bool)value; } }
    public object Value2 { set { set_Value(null, value); } }
    public Range Columns { get { return new RangeClass(r, 'c'); } }
    public Range Rows { get { return new RangeClass(r, 'r'); } }
    public int Count { get { return kind == 'c' ? r.ColumnCount() : kind == 'r' ? r.RowCount() : r.RowCount() * r.ColumnCount(); } }

    /// <summary>
    /// Only column widths are adjusted, and only for columns holding used cells, even when called
    /// on Rows, whereas Excel's Rows.AutoFit sets row heights.
    /// </summary>
    public object AutoFit()
        {
        int first = r.RangeAddress.FirstAddress.ColumnNumber, last = r.RangeAddress.LastAddress.ColumnNumber;
        r.Worksheet.ColumnsUsed(c => c.ColumnNumber() >= first && c.ColumnNumber() <= last).AdjustToContents();
        return true;
        }

    public object ClearFormats() { r.Clear(XLClearOptions.AllFormats); return true; }

    // Called on single cells only: the value of the first cell, typed as Excel gives it.
    public object get_Value(object RangeValueDataType)
        {
        XLCellValue v = r.FirstCell().Value;
        switch (v.Type)
            {
            case XLDataType.Blank: return null;
            case XLDataType.Boolean: return v.GetBoolean();
            case XLDataType.Number: return v.GetNumber();
            case XLDataType.DateTime: return v.GetDateTime();
            case XLDataType.TimeSpan: return v.GetTimeSpan().TotalDays;
            default: return v.ToString(CultureInfo.CurrentCulture);
            }
        }

    public void set_Value(object RangeValueDataType, object value) { r.Value = XLCellValue.FromObject(value, CultureInfo.CurrentCulture); }
    }

/// <summary>A named cell style; also its Font and Interior.</summary>
public class StyleClass : Style, Font, Interior
    {
    bool bold;
    object align;
    XLColor color = XLColor.NoColor;

    public Font Font { get { return this; } }
    public object Bold { set { bold = (bool)value; } }
    public object HorizontalAlignment { set { align = value; } }
    public Interior Interior { get { return this; } }
    // An OLE colour is 0x00BBGGRR.
    public object Color { set { int c = (int)value; color = XLColor.FromArgb(c & 255, c >> 8 & 255, c >> 16 & 255); } }

    internal void ApplyTo(IXLStyle s)
        {
        s.Font.Bold = bold;
        s.Alignment.Horizontal = Equals(align, XlHAlign.xlHAlignCenter) ? XLAlignmentHorizontalValues.Center : XLAlignmentHorizontalValues.General;
        s.Fill.BackgroundColor = color;
        }
    }
}
