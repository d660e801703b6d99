/*
 * Tests the three export paths of sExcel against two Person rows: one has a quoted name and a
 * date, the other has neither. Each test gives the Dialogs helper a fresh temporary path with
 * "Save" and runs the export. It then reads the written file back through ClosedXML, as raw UTF-16
 * bytes, or with an iTextSharp reader, and deletes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ClosedXML.Excel;
using Data;
using Xunit;

public class ExcelTests
{
    public class Person
    {
        public string Name { get; set; }
        public int Age { get; set; }
        public DateTime? When { get; set; }
    }

    /// <summary>
    /// Ann's embedded quotes exercise CSV escaping, and Bob's unset When exercises empty date
    /// cells.
    /// </summary>
    static readonly List<Person> People = new List<Person>
    {
        new Person { Name = "Ann \"A\"", Age = 31, When = new DateTime(2020, 1, 2, 3, 4, 5) },
        new Person { Name = "Bob", Age = 42 },
    };

    /// <summary>
    /// A GUID in the name keeps repeated or parallel runs from writing the same file.
    /// </summary>
    static string NewPath(string ext) { return Path.Combine(Path.GetTempPath(), "exceltests-" + Guid.NewGuid().ToString("N") + ext); }


    [Fact]
    public void ExportWritesWorkbook()
    {
        string path = NewPath(".xlsx");
        var progress = new List<string>();
        dStatus handler = progress.Add;
        // ProcessItem is static, so the handler is removed in finally; otherwise it would keep
        // collecting items from later exports.
        sExcel.ProcessItem += handler;
        try
        {
            using (var dialogs = new Dialogs())
            {
                dialogs.File(path, "Save");
                Assert.Equal("", sExcel.Export(People, new[] { "Name", "Age", "When" }, "People"));
            }
        }
        finally { sExcel.ProcessItem -= handler; }

        // The event reports each row's Name in list order, then "Export Complete".
        Assert.Equal(new[] { "Ann \"A\"", "Bob", "Export Complete" }, progress);
        using (var wb = new XLWorkbook(path))
        {
            var ws = wb.Worksheet("People");
            Assert.Equal("Name", ws.Cell(1, 1).GetText());
            Assert.True(ws.Cell(1, 3).Style.Font.Bold);
            Assert.Equal(XLAlignmentHorizontalValues.Center, ws.Cell(1, 2).Style.Alignment.Horizontal);
            // One header row plus two data rows gives 3 used rows.
            Assert.Equal(3, ws.RangeUsed().RowCount());
            Assert.Equal("Bob", ws.Cell(3, 1).GetText());
            Assert.Equal(31, ws.Cell(2, 2).GetDouble());
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), ws.Cell(2, 3).GetDateTime());
            // Bob's null When leaves the cell empty instead of writing a default date.
            Assert.True(ws.Cell(3, 3).IsEmpty());
        }
        File.Delete(path);
    }

    [Fact]
    public void ExportToCSVWritesTabbedUnicode()
    {
        string path = NewPath(".csv");
        using (var dialogs = new Dialogs())
        {
            dialogs.File(path, "Save");
            dialogs.Buttons.Enqueue("Cancel");
            // "Bogus" is not a Person property and does not appear in the header below, so unknown
            // column names are dropped without failing the export.
            Assert.Equal("", sExcel.ExportToCSV(People, new[] { "Name", "Bogus", "Age", "When" }));
        }

        var bytes = File.ReadAllBytes(path);
        // FF FE is the UTF-16 little-endian byte order mark, which matches the Encoding.Unicode
        // decoding below.
        Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes.Take(2));
        // Text values are quoted with inner quotes doubled, numbers and dates are not quoted, the
        // null date is an empty field, and the final newline leaves a last empty element.
        Assert.Equal(new[] { "Name\tAge\tWhen", "\"Ann \"\"A\"\"\"\t31\t2020/01/02 03:04:05", "\"Bob\"\t42\t", "" },
            Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2).Split(new[] { Environment.NewLine }, StringSplitOptions.None));
        File.Delete(path);
    }

    [Fact]
    public void ExportToPDFWritesGrid()
    {
        string path = NewPath(".pdf");
        var grid = new DataGridView { AllowUserToAddRows = false };
        grid.Columns.Add("Name", "Name");
        grid.Columns.Add("Age", "Age");
        grid.Rows.Add("Ann", 31);
        grid.Rows.Add("Bob", 42);
        using (var dialogs = new Dialogs())
        {
            dialogs.File(path, "Save");
            sExcel.ExportToPDF(grid);
            // No program opens a PDF here, so OpenFile says where the file was saved.
            Assert.Equal(new[] { "Excel file saved at " + path }, dialogs.Messages);
        }

        // PDF content streams hold shown text as parenthesised string literals, so each header and
        // cell appears as "(value)".
        string text = Encoding.ASCII.GetString(new iTextSharp.text.pdf.PdfReader(path).GetPageContent(1));
        foreach (var s in new[] { "(Name)", "(Age)", "(Ann)", "(31)", "(Bob)", "(42)" })
            Assert.Contains(s, text);
        File.Delete(path);
    }
}
