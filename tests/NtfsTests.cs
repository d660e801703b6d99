/*
 * Drives the NTFS program's own forms as a user would, by setting their private controls and
 * invoking their private handlers through reflection. Seed rewrites the data folder and the
 * in-memory tables with one domain, one profile and an optional share. It exports them so that a
 * new MainScreen loads that state. Dialogs records the messages shown and, through On, acts on a
 * form of a given type when it opens. xUnit makes a new instance for each test, so each test gets
 * its own folder name and Dialogs, and Dispose restores sCore.Product and removes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Windows.Forms;
using Data;
using NTFS;
using PermissionMe;
using Xunit;

// The NTFS program through its own forms, against the test directory (.ci/directory-server). Its
// folders are local: under MONO_IOMAP=all the share \\tmp\<name>\Data is /tmp/<name>/Data.
public class NtfsTests : IDisposable
{
    /// <summary>
    /// Includes non-public members, since the forms keep their designer controls and event handlers
    /// private.
    /// </summary>
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    /// <summary>
    /// Reads an instance field by name; designer controls are fields, so this reaches any control
    /// of a form.
    /// </summary>
    static T Get<T>(object o, string name) { return (T)o.GetType().GetField(name, Any).GetValue(o); }
    /// <summary>
    /// Invokes a handler with the (object, EventArgs) signature, passing a null sender and
    /// EventArgs.Empty.
    /// </summary>
    static void Call(object o, string name) { o.GetType().GetMethod(name, Any, null, new[] { typeof(object), typeof(EventArgs) }, null).Invoke(o, new object[] { null, EventArgs.Empty }); }
    /// <summary>
    /// Calls the protected CheckBox.OnClick as a mouse click would, which toggles the box when
    /// AutoCheck is on; two ticks restore the starting state.
    /// </summary>
    static void Tick(object o, string box) { typeof(CheckBox).GetMethod("OnClick", Any).Invoke(Get<CheckBox>(o, box), new object[] { EventArgs.Empty }); }
    /// <summary>
    /// Clicks the first item with that text on the form's single ToolStrip; Single throws if the
    /// form has none or more than one.
    /// </summary>
    static void Click(Form f, string text) { f.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().First(i => i.Text == text).PerformClick(); }
    static IEnumerable<DataGridViewRow> Rows(MainScreen ms) { return Get<DataGridView>(ms, "FoldersGrid").Rows.Cast<DataGridViewRow>(); }
    /// <summary>
    /// Lists each bound folder as "Name=Approver" in ordinal order, so "A1=" comes before "A="
    /// because '1' sorts before '='.
    /// </summary>
    static string Names(MainScreen ms) { return string.Join(" ", Rows(ms).Select(r => (Folder)r.DataBoundItem).Select(x => x.Name + "=" + x.Approver).OrderBy(x => x, StringComparer.Ordinal)); }
    /// <summary>
    /// Setting CurrentCell moves the grid's selection to the named folder's row.
    /// </summary>
    static void Select(MainScreen ms, string name) { Get<DataGridView>(ms, "FoldersGrid").CurrentCell = Rows(ms).First(r => ((Folder)r.DataBoundItem).Name == name).Cells[0]; }

    Dialogs Dialogs = new Dialogs();
    /// <summary>
    /// The current Product is kept here so that Dispose can put it back after the constructor
    /// changes it.
    /// </summary>
    string Product = sCore.Product, Name = "ntfs" + Guid.NewGuid().ToString("N").Substring(0, 8);

    public NtfsTests() { sCore.Product = "NTFS-tests"; }

    public void Dispose()
    {
        Dialogs.Dispose();
        sCore.Product = Product;
        if (Directory.Exists("/tmp/" + Name)) Directory.Delete("/tmp/" + Name, true);
    }

    // A fresh data folder whose settings name the test directory, a stored domain row with its
    // logon, and the initial profile, with the share \\tmp\<name>\Data (subfolders A, A\A1, B) or none.
    Domain Seed(bool share)
    {
        // Starts from an empty data folder, so no earlier test's exported files are read.
        Directory.Delete(sCore.DataDirectory, true);
        foreach (var dir in new[] { "A/A1", "B" })
            Directory.CreateDirectory("/tmp/" + Name + "/Data/" + dir);
        tDomains.Domains.Clear();
        tDomains.DomainsByName.Clear();
        // The logon password comes from DC_ADMIN_PASSWORD when set and is stored encrypted.
        var domain = new Domain { Id = 1, Name = "EXAMPLE", PreferredServer = "dc.example.test", UserName = "Administrator@example.test", Password = (Environment.GetEnvironmentVariable("DC_ADMIN_PASSWORD") ?? "Passw0rd-Test1").Encrypt() };
        tDomains.Domains.Insert(domain.Id, domain);
        tDomains.DomainsByName.Insert(domain.Name, domain);
        tProfiles.Profiles.Clear();
        tShares.Shares.Clear();
        var profile = tProfiles.Insert(domain, Name);
        if (share)
            tShares.InsertNamed(domain, profile.Id, @"\\tmp\" + Name + @"\Data");
        // InitialProfile makes MainScreen open this profile at start.
        tSettings.Setting = new Setting { DomainController = "dc.example.test", InitialProfile = profile.Id };
        // Every table is exported, because MainScreen loads its state from the data folder, not
        // from these in-memory rows.
        tSettings.Export();
        tDomains.Export();
        tProfiles.Export(domain);
        tShares.Export(domain);
        return domain;
    }

    MainScreen Start(bool share = true)
    {
        Seed(share);
        var ms = new MainScreen();
        ms.Show();
        return ms;
    }

    [Fact]
    public void MainScreenShowsTheProfilesFoldersAndRows()
    {
        using (var ms = Start())
        {
            // The title carries the product, the trial mark, the domain and the profile name.
            Assert.Equal("NTFS-tests Trial - EXAMPLE - " + Name, ms.Text);
            Assert.Equal("A1= A= B= Data=", Names(ms));
            // ACL reads need Windows: the rows come from a rule put in memory, as a read would.
            var folder = tFolders.GetRow("/tmp/" + Name + "/Data");
            ((List<FileSystemAccessRule>)tACLs.GetRow(folder.FullName)).Add(new FileSystemAccessRule(@"EXAMPLE\Administrator", FileSystemRights.Modify, AccessControlType.Allow));
            var view = Get<ToolStripComboBox>(ms, "cboView");
            // The view box lists every eViewType name in enum order, and the last one is chosen.
            Assert.Equal(Enum.GetNames(typeof(eViewType)), view.Items.Cast<string>());
            view.SelectedIndex = view.Items.Count - 1;
            var row = (vACE)Get<DataGridView>(ms, "RulesGrid").Rows.Cast<DataGridViewRow>().Single().DataBoundItem;
            Assert.Equal("Administrator", row.WindowsId);
            Assert.Equal("user", row.Class);
        }
        // Loading and switching views showed no message box.
        Assert.Empty(Dialogs.Messages);
    }

    [Fact]
    public void ProfilesEditAddsDeletesAndSaves()
    {
        var domain = Seed(false);
        // C:\<name> is stored as this machine's C$ share, and this directory is what that share
        // path resolves to, so the existence check passes.
        var drive = "/" + Environment.MachineName + "/C$/" + Name;
        Directory.CreateDirectory(drive);
        try
        {
            // SyncTypes is static, so it is reset; the later check then sees only what Save sets.
            MainScreen.SyncTypes = eSyncType.None;
            var form = new ProfilesEdit(tProfiles.Select(domain).Single().Id);
            var text = Get<TextBox>(form, "txtShareName");
            foreach (var path in new[] { @"\\tmp\" + Name + @"\Data", @"C:\" + Name })
            {
                text.Text = path;
                Call(form, "btnAddFolder_Click");
            }
            text.Text = @"\\tmp\" + Name + @"\Data";
            // With Data and C: already added, this adds Data's subfolders until the trial limit
            // refuses one.
            Call(form, "btnAddSubfolders_Click");
            // The trial stops at the third folder: one subfolder of Data is added, the other refused.
            var names = tShares.Shares.Values.Select(x => x.ComputerName + ":" + x.Name).ToList();
            Assert.Equal(3, names.Count);
            Assert.Contains(Environment.MachineName + @":C$\" + Name, names);
            Assert.Contains(@"tmp:" + Name + @"\Data", names);
            Assert.Single(names, x => x.StartsWith(@"tmp:" + Name + @"\Data\"));
            Assert.Equal(new[] { "You may only add up to 3 Folders in the Trial Version" }, Dialogs.Messages);
            var grid = Get<DataGridView>(form, "ProfilesGrid");
            // A cell of the first share row is selected for deletion.
            grid.CurrentCell = grid.Rows[0].Cells[2];
            Call(form, "btnDeleteShare_Click");
            // Three shares minus the deleted one leaves 2 rows.
            Assert.Equal(2, grid.Rows.Count);
            Tick(form, "chkAll");
            // After two clicks on chkAll, every share is disabled.
            Tick(form, "chkAll");
            Assert.True(tShares.Shares.Values.All(x => !x.IsEnabled));
            Call(form, "btnSave_Click");
            // Save flags a profile sync for MainScreen to run.
            Assert.Equal(eSyncType.Profiles, MainScreen.SyncTypes);
        }
        finally { Directory.Delete(drive); }
    }

    [Theory]
    [InlineData("  ", "Please enter a Share or Folder Path first")]
    [InlineData(@"tmp\x", @"The Path must start with \\[computername]\[share] or [Drive Letter]:")]
    [InlineData(@"\\tmp\ntfs-none\", @"'\\tmp\ntfs-none' does not exist - Please Try Again")]
    public void ProfilesEditRefusesABadPath(string path, string message)
    {
        var domain = Seed(false);
        var form = new ProfilesEdit(tProfiles.Select(domain).Single().Id);
        Get<TextBox>(form, "txtShareName").Text = path;
        Call(form, "btnAddFolder_Click");
        Assert.Equal(new[] { message }, Dialogs.Messages);
        // A refused path stores no share.
        Assert.Empty(tShares.Shares);
    }

    [Fact]
    public void ProfilesEditRefusesAFourthFolderInTheTrial()
    {
        var domain = Seed(false);
        var profileId = tProfiles.Select(domain).Single().Id;
        var form = new ProfilesEdit(profileId);
        // Data, A and B are accepted, and A\A1, the fourth, is refused with one message.
        foreach (var dir in new[] { "", @"\A", @"\B", @"\A\A1" })
        {
            Get<TextBox>(form, "txtShareName").Text = @"\\tmp\" + Name + @"\Data" + dir;
            Call(form, "btnAddFolder_Click");
        }
        Assert.Equal(new[] { "You may only add up to 3 Folders in the Trial Version" }, Dialogs.Messages);
        Assert.Equal(3, tShares.Select(profileId).Count);
    }

    [Fact]
    public void SyncAfterProfilesEditSaves()
    {
        using (var ms = Start(false))
        {
            // Without a share the folder grid starts empty.
            Assert.Empty(Names(ms));
            Dialogs.On<ProfilesEdit>(f =>
            {
                Get<TextBox>(f, "txtShareName").Text = @"\\tmp\" + Name + @"\Data";
                Call(f, "btnAddFolder_Click");
                Call(f, "btnSave_Click");
            });
            // "Folders" opens ProfilesEdit, whose handler adds Data and saves; MainScreen then
            // syncs and fills the grid.
            Click(ms, "Folders");
            Assert.Equal("A1= A= B= Data=", Names(ms));
            // The sync clears the flag it ran for.
            Assert.Equal(eSyncType.None, MainScreen.SyncTypes);
            // The rules were read (and found none here, as ACL reads need Windows).
            Assert.All(tFolders.SelectFolders(tProfiles.GetRow(tSettings.Setting.InitialProfile), null, eSubFolders.All), x => Assert.NotNull(x.UpdatedACL));
            // The read found no rules, so the rules grid is empty.
            Assert.Equal(0, Get<DataGridView>(ms, "RulesGrid").Rows.Count);
        }
        Assert.Empty(Dialogs.Errors);
        Assert.Empty(Dialogs.Messages);
    }

    [Fact]
    public void CategoriesAreSetChangedAndCleared()
    {
        using (var ms = Start())
        {
            // Opens the Approvers dialog for one folder. subfolders ticks chkSubfolders, a false
            // updateOnly ticks chkUpdateOnly, and a queued OK answers the confirmation that Update
            // asks for.
            Action<string, string, bool, bool> category = (folder, name, subfolders, updateOnly) =>
            {
                Dialogs.On<Approvers>(f =>
                {
                    if (subfolders) Tick(f, "chkSubfolders");
                    if (!updateOnly) Tick(f, "chkUpdateOnly");
                    Get<TextBox>(f, "txtChangeTo").Text = name;
                    Dialogs.Buttons.Enqueue("OK");
                    Call(f, "Update");
                });
                Select(ms, folder);
                Click(ms, "Category");
            };
            category("Data", "Finance", true, true);
            Assert.Equal("A1=Finance A=Finance B=Finance Data=Finance", Names(ms));
            // HR goes on A alone.
            category("A", "HR", false, true);
            category("Data", "Legal", true, true);
            // The third call relabels Data and its subfolders, but A keeps HR.
            Assert.Equal("A1=Legal A=HR B=Legal Data=Legal", Names(ms));
            // After a sync the labels stay as they were, so they were saved.
            Click(ms, "Sync");
            Assert.Equal("A1=Legal A=HR B=Legal Data=Legal", Names(ms));
            // With chkUpdateOnly ticked, an empty name clears all four folders.
            category("Data", "", true, false);
            Click(ms, "Sync");
            Assert.Equal("A1= A= B= Data=", Names(ms));
        }
        // Each of the four calls asked for confirmation once.
        Assert.Equal(4, Dialogs.Messages.Count(x => x == "Update ALL categories for this folder and/or subfolers?"));
        Assert.Empty(Dialogs.Errors);
    }

    [Fact]
    public void ACLEditNewEntry()
    {
        using (var ms = Start())
        {
            string principal = null;
            bool stayedOpen = false;
            Dialogs.On<EntitySelect>(f =>
            {
                // The second column holds the account name; checking Administrator picks it as the
                // principal.
                f.List.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == "Administrator").Checked = true;
                Call(f, "btnOK_Click");
            });
            Dialogs.On<ACLEdit>(f =>
            {
                // Saving with no principal and no right gives the first message.
                Call(f, "btnSave_Click");
                // A right alone still lacks a principal, so the same message repeats.
                Tick(f, "r0x301BF");
                Call(f, "btnSave_Click");
                // btnSelect opens EntitySelect, which the handler above answers.
                Get<Button>(f, "btnSelect").PerformClick();
                principal = Get<TextBox>(f, "txtPrincipal").Text;
                // Clearing all three apply-to boxes gives the third message on the next save.
                foreach (var box in new[] { "chkThisFolder", "chkFolderInherit", "chkFileInherit" })
                    Tick(f, box);
                Call(f, "btnSave_Click");
                Tick(f, "chkThisFolder");
                Call(f, "btnSave_Click");
                // Save runs UpdateACL, whose write needs Windows: its error is shown, and the
                // dialog stays open with the entry once the worker has ended.
                var wait = new Timer { Interval = 50 };
                wait.Tick += (s, e) =>
                {
                    // While the worker thread runs, wait for the next tick.
                    if (Get<System.Threading.Thread>(f, "Thread").IsAlive) return;
                    wait.Dispose();
                    // Timer_Tick handles the finished save, including showing its error, before
                    // the dialog's Visible state is read.
                    Call(f, "Timer_Tick");
                    stayedOpen = f.Visible;
                    Call(f, "btnCancel_Click");
                };
                wait.Start();
            });
            Click(ms, "New Entry");
            Assert.Equal(@"EXAMPLE\Administrator", principal);
            Assert.True(stayedOpen);
            Assert.StartsWith("Error trying to Save the Access Control Entry:", Dialogs.Messages.Last());

            // A folder that is gone is reported, and the dialog closes before it shows.
            sCore.FormLauncher(new ACLEdit(Get<Domain>(ms, "Domain"), null, new Folder { FullName = "/tmp/" + Name + "/Gone" }, eFileSystemType.Folder, true), ms, null, true);
            Assert.Equal("/tmp/" + Name + "/Gone does not exist", Dialogs.Messages.Last());
        }
        // The first three messages come from the refused saves, in order.
        Assert.Equal(new[] { "You must specify a Security Principal AND at least one Right", "You must specify a Security Principal AND at least one Right",
            "This Permissions Entry must apply to at least ONE of:  Files, Subfolders or This Folder" }, Dialogs.Messages.Take(3));
        Assert.Empty(Dialogs.Errors);
    }

    [Fact]
    public void ACLEditUndoesAnExistingEntrysChange()
    {
        using (var ms = Start())
        {
            var folder = tFolders.GetRow("/tmp/" + Name + "/Data");
            ((List<FileSystemAccessRule>)tACLs.GetRow(folder.FullName)).Add(new FileSystemAccessRule(@"EXAMPLE\Administrator", FileSystemRights.Modify, AccessControlType.Allow));
            // Moving to A and back makes Data current again, now with the rule just added.
            Select(ms, "A");
            Select(ms, "Data");
            var rights = new List<int>();
            Dialogs.On<ACLEdit>(f =>
            {
                // Rights is read before the change, after ticking r0x10000, and after undo.
                rights.Add(Get<int>(f, "Rights"));
                Tick(f, "r0x10000");
                rights.Add(Get<int>(f, "Rights"));
                Call(f, "btnUndo_Click");
                rights.Add(Get<int>(f, "Rights"));
                // An existing entry's principal cannot be edited.
                Assert.True(Get<TextBox>(f, "txtPrincipal").ReadOnly);
                Call(f, "btnCancel_Click");
            });
            Click(ms, "Edit Entry");
            // Ticking r0x10000 clears that bit: 0x301BF - 0x10000 = 0x201BF; undo brings back
            // 0x301BF.
            Assert.Equal(new[] { 0x301BF, 0x201BF, 0x301BF }, rights);
        }
        Assert.Empty(Dialogs.Errors);
        Assert.Empty(Dialogs.Messages);
    }
}
