// Stand-in for Excel's interop assembly: only the interfaces and the enum that ExcelManager
// names, so that it compiles. Nothing implements them; Excel itself is started through COM,
// which is not to be had here.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlRgbColor { rgbAliceBlue }

    public interface Application
    {
        bool Visible { get; set; }
        Workbooks Workbooks { get; }
    }

    public interface Workbooks
    {
        Workbook Add(object Template);
    }

    public interface Workbook
    {
        Sheets Sheets { get; }
    }

    public interface Sheets
    {
        object this[object Index] { get; }
    }

    public interface Worksheet
    {
        string Name { get; set; }
        Range Cells { get; }
        Range Columns { get; }
    }

    public interface Range
    {
        dynamic this[object RowIndex, object ColumnIndex] { get; set; }
        object AutoFit();
    }
}
