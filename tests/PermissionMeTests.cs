/*
 * Tests drive the ExportGroups and EntitySelect forms end to end against rows written directly
 * into the static tUsers and tGroups tables. Each test calls Rows, builds a form, and passes Run
 * an action that ticks an option and clicks a toolbar button once the form is shown. Run's Dialogs
 * object supplies the save-file name and answers message boxes in queue order, and returns the
 * message texts for the assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using Data;
using PermissionMe;
using Xunit;

public class PermissionMeTests
{
    /// <summary>
    /// Every row built by Rows carries this domain's Id, and the same domain object is passed to
    /// each form.
    /// </summary>
    static Domain domain = new Domain { Id = 8101, Name = "PMTEST" };
    /// <summary>
    /// These distinguished names serve as keys in both tables and as the selected group handed to
    /// the forms.
    /// </summary>
    const string G1 = "CN=Sales,OU=Groups,DC=pm,DC=test", U1 = "CN=Jane Doe,OU=Staff,DC=pm,DC=test", U2 = "CN=Max Roe,OU=Staff,DC=pm,DC=test";

    // Rows put straight into the tables: one group with one user member, and two users.
    static void Rows()
    {
        // Members = 1 agrees with the single entry in the tGroups member list.
        tUsers.Users[G1] = new User { DomainId = domain.Id, Class = "group", Name = "Sales", WindowsId = "sales", DistinguishedName = G1, OU = "Groups", GroupType = "Global Security", Members = 1 };
        tUsers.Users[U1] = new User { DomainId = domain.Id, Class = "user", Name = "Jane Doe", WindowsId = "jdoe", DistinguishedName = U1, OU = "Staff" };
        tUsers.Users[U2] = new User { DomainId = domain.Id, Class = "user", Name = "Max Roe", WindowsId = "mroe", DistinguishedName = U2, OU = "Staff" };
        // The member is listed by distinguished name, and the CSV checks expect Jane Doe's name,
        // OU and class from her user row.
        tGroups.Groups[G1] = new cGroupInfo("dc.pm.test") { member = new List<string> { U1 } };
    }

    // Shows the form modally and runs start once it is up; the save dialog gets the file name,
    // and the message boxes their texts kept and answered with buttons.
    static List<string> Run(Form form, Action start, string file, params string[] buttons)
    {
        using (var dialogs = new Dialogs())
        {
            // The name is set before the form is shown, so it is in place for the save dialog that
            // the clicked button opens.
            dialogs.File(file, "Save");
            foreach (var b in buttons) dialogs.Buttons.Enqueue(b);
            // Hooking Shown means the controls exist and the form is up when start clicks them;
            // ShowDialog blocks until the form closes, so Messages is read only after every dialog
            // that start raised.
            form.Shown += (s, e) => start();
            form.ShowDialog();
            return dialogs.Messages;
        }
    }

    /// <summary>
    /// Option names a checkbox on the form and button an item of toolStrip2; the buttons answer
    /// message boxes in the order given.
    /// </summary>
    static List<string> Export(string option, string button, string selectedDN, string file, params string[] buttons)
    {
        Rows();
        var form = new ExportGroups(domain, tUsers.Select(domain, "group"), selectedDN, null);
        var messages = Run(form, () => {
            ((CheckBox)form.Controls[option]).Checked = true;
            ((ToolStrip)form.Controls["toolStrip2"]).Items[button].PerformClick();
        }, file, buttons);
        // The status bar is read after the dialog has closed, so this checks the text the export
        // left behind.
        Assert.StartsWith("Processing:  ", form.Controls["MessageBar"].Text);
        return messages;
    }

    [Fact]
    public void ExportGroupsWritesEachExportToExcelAndCsv()
    {
        // A fresh GUID-named folder keeps the output files of separate runs apart.
        string dir = Path.Combine(Path.GetTempPath(), "pm-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // Each job gives the checkbox, the expected header in cell A1, and a value expected in row
        // 2; for example, chkMembers yields the header GroupName with Jane Doe on the Sales row.
        foreach (var job in new[] { new[] { "chkAll", "Name", "Sales" }, new[] { "chkMembers", "GroupName", "Jane Doe" }, new[] { "chkOneGroup", "GroupName", "Jane Doe" } })
        {
            string xlsx = Path.Combine(dir, job[0] + ".xlsx"), csv = Path.Combine(dir, job[0] + ".csv");
            // With no program for .xlsx, opening the file falls back to this message.
            Assert.All(Export(job[0], "btnExcel", G1, xlsx), m => Assert.Equal("Excel file saved at " + xlsx, m));
            using (var book = new XLWorkbook(xlsx))
            {
                var sheet = book.Worksheet("Groups");
                Assert.Equal(job[1], sheet.Cell(1, 1).GetString());
                Assert.Equal("Sales", sheet.Cell(2, 1).GetString());
                Assert.Contains(job[2], sheet.Row(2).Cells().Select(c => c.GetString()));
            }
            // The CSV export asks whether to open the file, and the queued Cancel answers it, so
            // that prompt is the only message.
            Assert.Equal(new[] { "Open CSV File in Excel?" }, Export(job[0], "btnCSV", G1, csv, "Cancel"));
            var lines = File.ReadAllLines(csv);
            // Headers are unquoted and values are quoted, with tabs between fields.
            Assert.StartsWith(job[1] + "\t", lines[0]);
            Assert.StartsWith("\"Sales\"\t", lines[1]);
            Assert.Contains("\"" + job[2] + "\"", lines[1]);
            // A member row names the member's type, found in the loaded users.
            if (job[1] == "GroupName") Assert.Contains("\"Jane Doe\"\t\"OU=Staff\"\t\"user\"", lines[1]);
        }
        Directory.Delete(dir, true);
    }

    [Fact]
    public void ExportGroupsSelectedGroupWithoutMatchSaysSo()
    {
        Rows();
        // This distinguished name matches no loaded group.
        var form = new ExportGroups(domain, tUsers.Select(domain, "group"), "CN=None,DC=pm,DC=test", null);
        var messages = Run(form, () => {
            ((CheckBox)form.Controls["chkOneGroup"]).Checked = true;
            ((ToolStrip)form.Controls["toolStrip2"]).Items["btnCSV"].PerformClick();
        }, null);
        Assert.Equal(new[] { "No Group was selected in the grid" }, messages);
        Assert.True(form.IsDisposed || !form.Visible);
    }

    [Fact]
    public void EntitySelectReturnsTheCheckedWindowsId()
    {
        Rows();
        var seed = new List<string> { "mroe" };
        // The seed list pre-checks the entry whose WindowsId is mroe.
        var form = new EntitySelect(domain, ref seed, eEntityType.User, false, eEntityReturnValue.SID, "Select Security Identifier");
        string[] listed = null, seeded = null;
        Run(form, () => {
            listed = form.List.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
            seeded = form.List.CheckedItems.Cast<ListViewItem>().Select(i => i.Text).ToArray();
            form.List.Items[0].Checked = true;        // one choice: checking Jane clears Max
            ((ToolStrip)form.Controls["toolStrip1"]).Items["btnOK"].PerformClick();
        }, null);
        // The group row is listed as well, in this order, even though the entity type asked for is
        // User.
        Assert.Equal(new[] { "Jane Doe", "Max Roe", "Sales" }, listed);
        Assert.Equal(new[] { "Max Roe" }, seeded);
        // Selected is static and holds the WindowsId of the checked entry, not its display name.
        Assert.Equal(new[] { "jdoe" }, EntitySelect.Selected);

        form = new EntitySelect(domain, ref seed, eEntityType.User, false, eEntityReturnValue.SID, "Select Security Identifier");
        Run(form, () => ((ToolStrip)form.Controls["toolStrip1"]).Items["btnCancel"].PerformClick(), null);
        // Cancel empties Selected, even though the previous run left jdoe in it.
        Assert.Empty(EntitySelect.Selected);
    }
}
