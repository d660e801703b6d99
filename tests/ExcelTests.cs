using System;
using System.Collections.Generic;
using System.ComponentModel;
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

    static readonly List<Person> People = new List<Person>
    {
        new Person { Name = "Ann \"A\"", Age = 31, When = new DateTime(2020, 1, 2, 3, 4, 5) },
        new Person { Name = "Bob", Age = 42 },
    };

    static string NewPath(string ext) { return Path.Combine(Path.GetTempPath(), "exceltests-" + Guid.NewGuid().ToString("N") + ext); }


    [Fact]
    public void ExportWritesWorkbook()
    {
        string path = NewPath(".xlsx");
        var progress = new List<string>();
        dStatus handler = progress.Add;
        sExcel.ProcessItem += handler;
        try
        {
            using (Dialogs.Answer(Dialogs.File(path, "Save")))
                Assert.Equal("", sExcel.Export(People, new[] { "Name", "Age", "When" }, "People"));
        }
        finally { sExcel.ProcessItem -= handler; }

        Assert.Equal(new[] { "Ann \"A\"", "Bob", "Export Complete" }, progress);
        using (var wb = new XLWorkbook(path))
        {
            var ws = wb.Worksheet("People");
            Assert.Equal("Name", ws.Cell(1, 1).GetText());
            Assert.True(ws.Cell(1, 3).Style.Font.Bold);
            Assert.Equal(XLAlignmentHorizontalValues.Center, ws.Cell(1, 2).Style.Alignment.Horizontal);
            Assert.Equal(3, ws.RangeUsed().RowCount());
            Assert.Equal("Bob", ws.Cell(3, 1).GetText());
            Assert.Equal(31, ws.Cell(2, 2).GetDouble());
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), ws.Cell(2, 3).GetDateTime());
            Assert.True(ws.Cell(3, 3).IsEmpty());
        }
        File.Delete(path);
    }

    [Fact]
    public void CancelledDialogsWriteNothing()
    {
        using (Dialogs.Answer(Dialogs.Press("Cancel")))
            Assert.Equal("", sExcel.Export(People, new[] { "Name" }, "People"));
        using (Dialogs.Answer(Dialogs.Press("Cancel")))
            sExcel.ExportToPDF(new DataGridView());
    }

    [Fact]
    public void ExportToCSVWritesTabbedUnicode()
    {
        string path = NewPath(".csv");
        using (Dialogs.Answer(Dialogs.File(path, "Save"), Dialogs.Press("Cancel")))
            Assert.Equal("", sExcel.ExportToCSV(People, new[] { "Name", "Bogus", "Age", "When" }));

        var bytes = File.ReadAllBytes(path);
        Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes.Take(2));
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
        using (Dialogs.Answer(Dialogs.File(path, "Save")))
        {
            // The PDF is written before the file is handed to its program; none is installed here.
            try { sExcel.ExportToPDF(grid); } catch (Win32Exception) { }
        }

        string text = Encoding.ASCII.GetString(new iTextSharp.text.pdf.PdfReader(path).GetPageContent(1));
        foreach (var s in new[] { "(Name)", "(Age)", "(Ann)", "(31)", "(Bob)", "(42)" })
            Assert.Contains(s, text);
        File.Delete(path);
    }

    [Fact]
    public void LargeIntegerRoundTrips()
    {
        // 13:00 UTC puts the low half past 0x7FFFFFFF, a negative int.
        DateTime? when = new DateTime(2021, 6, 30, 13, 0, 0, DateTimeKind.Utc);
        var large = when.ToLDAPDate();
        Assert.True(large.LowPart < 0);
        Assert.Equal(when.Value.ToLocalTime(), large.ToDateTime());
        TimeSpan? hour = TimeSpan.FromHours(1);
        Assert.True(hour.ToLDAPTimeSpan().HighPart < 0);
        Assert.Equal(hour.Value, hour.ToLDAPTimeSpan().ToTimeSpan());

        var zero = ((DateTime?)null).ToLDAPDate();
        Assert.Equal(0, zero.HighPart | zero.LowPart);
        Assert.Null(zero.ToDateTime());
        Assert.Equal(0, ((TimeSpan?)null).ToLDAPTimeSpan().LowPart);
        Assert.Null(((ActiveDs.IADsLargeInteger)null).ToDateTime());
        Assert.Equal(TimeSpan.Zero, ((ActiveDs.IADsLargeInteger)null).ToTimeSpan());
        // All ones ("never") lies outside DateTime and reads as null.
        Assert.Null(new ActiveDs.LargeIntegerClass { HighPart = int.MaxValue, LowPart = -1 }.ToDateTime());

        Assert.Equal(new DateTime(5, DateTimeKind.Utc), 5L.ToDateTime());
        Assert.Null(0L.ToDateTime());
        Assert.Null((-1L).ToDateTime());
        Assert.Null(long.MaxValue.ToDateTime());
    }
}
