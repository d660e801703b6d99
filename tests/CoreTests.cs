/*
 * Tests the Data library's static tables and helpers with no directory server. Each table is
 * filled in memory, exported to XML files in sCore.DataDirectory, imported back, and then its
 * lookups are checked. The tables are shared statics, so each test clears every table it touches
 * first, and the assembly-level collection behavior keeps tests from running in parallel. The
 * other tests cover grid column layouts, encryption and hashing, the CSV change log, UNC and name
 * helpers, and conversions of directory large integers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Data;
using Xunit;

public class CoreTests
{
    /// <summary>
    /// A random six-character suffix gives each run its own domain name. Exported files are named
    /// after the domain, so each run also gets its own file names.
    /// </summary>
    static Domain TestDomain()
    {
        return new Domain { Id = 7, Name = "CORETEST" + Guid.NewGuid().ToString("N").Substring(0, 6) };
    }

    [Fact]
    public void TablesRoundTripThroughXml()
    {
        var domain = TestDomain();
        // Both the id table and the by-name index are cleared, so the lookup after Import can only
        // succeed if Import rebuilds the index.
        tDomains.Domains.Clear(); tDomains.DomainsByName.Clear();
        tDomains.Domains.Insert(domain.Id, domain);
        tDomains.Export();
        tDomains.Domains.Clear(); tDomains.DomainsByName.Clear();
        tDomains.Import();
        // The name index is searched with a lowercased key: "CORETESTab12cd" is found as
        // "coretestab12cd".
        Assert.Equal(domain.Name, tDomains.GetRow(domain.Name.ToLower()).Name);

        // Resetting LastId makes the next Insert number profiles from the start again.
        tProfiles.Profiles.Clear(); tProfiles.LastId = 0;
        var profile = tProfiles.Insert(domain, "P1");
        tProfiles.Export(domain);
        tProfiles.Import(domain);
        Assert.Equal("P1", tProfiles.GetRow(profile.Id).Name);

        tShares.Shares.Clear();
        // The stored name is the UNC path without its server part, which is the same result
        // GetPathFromUNC gives.
        var share = tShares.InsertNamed(domain, profile.Id, @"\\srv\share\dir");
        tShares.Export(domain);
        tShares.Shares.Clear();
        tShares.Import(domain);
        Assert.Equal(@"share\dir", tShares.GetRow(share.Id).Name);

        tFolders.Folders.Clear(); tFolders.SubFolders.Clear();
        // Only the root gets an UpdatedACL, so the assert below can show that the round trip drops
        // it to null.
        tFolders.Folders.Insert(1, new Folder { Id = 1, ParentId = -1, ShareId = share.Id, FullName = @"\\srv\share\dir", Name = "dir", UpdatedACL = DateTime.Now });
        tFolders.Folders.Insert(2, new Folder { Id = 2, ParentId = 1, FullName = @"\\srv\share\dir\a", Name = "a" });
        tFolders.SubFolders.Insert(1, new List<string> { @"\\srv\share\dir\a" });
        tFolders.Export(domain);
        tFolders.Folders.Clear(); tFolders.SubFolders.Clear();
        // Import returns true when the folders file exists, and it also refills FoldersByShare and
        // the full-path lookup that the next asserts use.
        Assert.True(tFolders.Import(domain));
        Assert.Null(tFolders.GetRow(1).UpdatedACL);
        Assert.Equal("a", tFolders.GetRow(@"\\srv\share\dir\a").Name);
        Assert.Equal(share.Id, tFolders.FoldersByShare[share.Id].ShareId);
        Assert.Equal(new[] { @"\\srv\share\dir\a" }, tFolders.GetSubfolders(1));

        // OUsByGuid is emptied here and the test never refills it, so the lookup by ObjectGuid
        // bytes after Import shows that Import rebuilds that index.
        tOUs.OUs.Clear(); tOUs.OUsByGuid.Clear();
        var ou = new OU { DomainId = domain.Id, Name = "Sales", DistinguishedName = "OU=Sales,DC=x", ObjectGuid = new byte[] { 1, 2, 3 } };
        tOUs.OUs.Insert(ou.DistinguishedName, ou);
        tOUs.Export(domain);
        tOUs.OUs.Clear();
        tOUs.Import(domain);
        Assert.Equal("Sales", tOUs.Get(new byte[] { 1, 2, 3 }).Name);
    }

    [Fact]
    public void EmptyTablesAndMissingFiles()
    {
        var domain = TestDomain();
        tProfiles.Profiles.Clear();
        // Profiles are stored in "<DataDirectory>\<domain name>.profiles.xml". The file gets junk
        // content, so the assert below can only pass if Export deletes it.
        File.WriteAllText(sCore.DataDirectory + "\\" + domain.Name + ".profiles.xml", "stale");
        // An empty table removes its file, and a missing file leaves the table empty.
        tProfiles.Export(domain);
        Assert.False(File.Exists(sCore.DataDirectory + "\\" + domain.Name + ".profiles.xml"));
        // This row is inserted after the export, so an empty table afterwards shows that importing
        // a missing file clears the table rather than leaving it alone.
        tProfiles.Profiles.Insert(5, new Profile { Id = 5 });
        tProfiles.Import(domain);
        Assert.Empty(tProfiles.Profiles);
        // A missing folders file keeps the folders in memory.
        tFolders.Folders.Clear();
        tFolders.Folders.Insert(9, new Folder { Id = 9 });
        // False tells the caller that no folders file was found.
        Assert.False(tFolders.Import(domain));
        Assert.NotNull(tFolders.GetRow(9));
        tFolders.Folders.Clear();
    }

    [Fact]
    public void GridColumnLayoutIsRestored()
    {
        var grid = new DataGridView { Name = "CoreTestGrid" };
        grid.Columns.Add("A", "A"); grid.Columns.Add("B", "B"); grid.Columns.Add("C", "C");
        grid.Columns["A"].Visible = false;
        grid.Columns["B"].Width = 123;
        tGridColumns.GridColumns.Clear();
        // SaveColumns keys each column as the grid name, a tab, then the column name, which is why
        // the edits below use "CoreTestGrid\tC".
        grid.SaveColumns();
        tGridColumns.Export();
        // C moves to the front and A to the back while B keeps its saved place, so ordering by
        // Position yields C, B, A.
        tGridColumns.GridColumns["CoreTestGrid\tC"].Position = 0;
        tGridColumns.GridColumns["CoreTestGrid\tA"].Position = 2;
        tGridColumns.Export();
        tGridColumns.Import();
        // Mono's DisplayIndex setter does not reorder columns, so the order is read from the
        // stored layout that SetColumns applies.
        Assert.Equal(new[] { "C", "B", "A" }, tGridColumns.Select("CoreTestGrid").Select(c => c.ColumnName));

        var fresh = new DataGridView { Name = "CoreTestGrid" };
        fresh.Columns.Add("A", "A"); fresh.Columns.Add("B", "B"); fresh.Columns.Add("C", "C");
        // A new grid object with the same Name picks up the saved visibility and width, because
        // the stored layout is keyed by the grid's Name.
        fresh.SetColumns();
        Assert.False(fresh.Columns["A"].Visible);
        Assert.Equal(123, fresh.Columns["B"].Width);
    }

    [Fact]
    public void EncryptionRoundTripsAndHashes()
    {
        Assert.Equal("123.Wxyz", "123.Wxyz".Encrypt().Decrypt());
        Assert.NotEqual("123.Wxyz", "123.Wxyz".Encrypt());
        Assert.Equal(new byte[] { 9, 8, 7 }, new byte[] { 9, 8, 7 }.Encrypt().DecryptToByteArray());
        // Text that is not valid Base64 decrypts to an empty string instead of throwing, and an
        // empty string encrypts to itself.
        Assert.Equal("", "not base 64!".Decrypt());
        Assert.Equal("", "".Encrypt());
        Assert.Equal(32, "x".Hash().Length);
        // Each salted digest has its own salt, and its salt gives it again.
        var digest = "x".SaltedHash();
        Assert.NotEqual(digest, "x".SaltedHash());
        // The first 16 elements of a salted digest are its salt. Passing them back reproduces the
        // digest for "x" and gives a different one for "y".
        Assert.Equal(digest, "x".SaltedHash(digest.Take(16).ToArray()));
        Assert.NotEqual(digest, "y".SaltedHash(digest.Take(16).ToArray()));
        // Each byte becomes two uppercase hex digits, separated by spaces: 10 and 255 give "0A
        // FF".
        Assert.Equal("0A FF", new byte[] { 10, 255 }.HexString());
    }

    class Person { public int Id { get; set; } public string Name { get; set; } public string Note { get; set; } }

    [Fact]
    public void ChangeLogWritesOneRowPerChangedProperty()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // The log file is "<folder>\Test_ChangeLog_.csv", and it starts with a header row.
        sChangeLog.Initialize("Test", folder, false);
        // Both objects share Id 4 and the same Note, so only Name produces a row; "Id" names the
        // property written to the Id column.
        sChangeLog.WriteChanges(new Person { Id = 4, Name = "a,b", Note = "same" }, new Person { Id = 4, Name = "say \"hi\"", Note = "same" }, "person", "Id");
        // Without a folder the log goes to the data folder.
        var other = "Other" + Guid.NewGuid().ToString("N");
        // With an empty folder, the file appears in the data folder right after Initialize, before
        // anything is written.
        sChangeLog.Initialize(other, "", false);
        Assert.True(File.Exists(sCore.DataDirectory + "\\" + other + "_ChangeLog_.csv"));
        File.Delete(sCore.DataDirectory + "\\" + other + "_ChangeLog_.csv");
        // The first log's row is already on disk even though the log has since been pointed at
        // another file.
        var lines = File.ReadAllLines(Path.Combine(folder, "Test_ChangeLog_.csv"));
        Assert.Equal("DateTime,UserName,ObjectType,Id,Field,ValueBefore,ValueAfter", lines[0]);
        Assert.Equal(2, lines.Length);
        // Values are quoted in CSV style: the comma in "a,b" forces quotes, and each quote in say
        // "hi" is doubled.
        Assert.EndsWith(",person,4,Name,\"a,b\",\"say \"\"hi\"\"\"", lines[1]);
    }

    [Fact]
    public void PathAndNameHelpers()
    {
        Assert.Equal("srv", @"\\srv\share".GetServerName());
        // GetServerName needs a share after the server, so "\\srv" alone gives "".
        Assert.Equal("", @"\\srv".GetServerName());
        Assert.Equal(@"share\dir", @"\\srv\share\dir".GetPathFromUNC());
        Assert.Equal("", @"\\srv\".GetPathFromUNC());
        // GetNetbiosName keeps the text before the first dot, but when the dot comes first the
        // name is returned whole.
        Assert.Equal("srv", "srv.example.com".GetNetbiosName());
        Assert.Equal(".srv", ".srv".GetNetbiosName());
        // Server and share are trimmed before they are joined.
        Assert.Equal(@"\\pc\data", sNTFS.GetShareUNCPath(" pc ", "data "));
        Assert.Equal("jdoe", @"EXAMPLE\jdoe".GetWindowsId());
        // A local drive path becomes the drive's administrative share on that server: "C:\Data" on
        // srv gives "\\srv\C$\Data".
        Assert.Equal(@"\\srv\C$\Data", sQuery.GetServerPath("srv", @"C:\Data"));
        Assert.True(sCore.IsNetworkPath(@"\\srv\share") && !sCore.IsNetworkPath(@"\\srv"));
        // IsLocalPath wants a letter followed by a colon, in either case, so "C" alone fails.
        Assert.True(sCore.IsLocalPath("C:") && sCore.IsLocalPath(@"d:\x") && !sCore.IsLocalPath("C"));

        var file = Path.Combine(Path.GetTempPath(), "report.v2.txt");
        File.WriteAllText(file, "12345");
        var vfile = new vFile(file);
        Assert.Equal(5, vfile.Size);
        // ToString drops everything from the first dot, so "report.v2.txt" shows as "report"; Size
        // is the 5-byte file length.
        Assert.Equal("report", vfile.ToString());
        // A missing file leaves Name null instead of throwing.
        Assert.Null(new vFile(file + ".missing").Name);
    }

    [Fact]
    public void LargeIntegerRoundTrips()
    {
        // 13:00 UTC puts the low half past 0x7FFFFFFF, a negative int.
        DateTime? when = new DateTime(2021, 6, 30, 13, 0, 0, DateTimeKind.Utc);
        var large = when.ToLDAPDate();
        Assert.True(large.LowPart < 0);
        // ToDateTime returns local time, so the UTC input is compared through ToLocalTime.
        Assert.Equal(when.Value.ToLocalTime(), large.ToDateTime());
        TimeSpan? hour = TimeSpan.FromHours(1);
        // Intervals are stored negated. One hour is 36,000,000,000 ticks of 100 ns, whose high
        // half would be 8 if positive, so a negative high half shows the sign flip.
        Assert.True(hour.ToLDAPTimeSpan().HighPart < 0);
        Assert.Equal(hour.Value, hour.ToLDAPTimeSpan().ToTimeSpan());

        // A null date or interval becomes an all-zero large integer, and zero reads back as null.
        // A null large integer gives null for dates and TimeSpan.Zero for intervals.
        var zero = ((DateTime?)null).ToLDAPDate();
        Assert.Equal(0, zero.HighPart | zero.LowPart);
        Assert.Null(zero.ToDateTime());
        Assert.Equal(0, ((TimeSpan?)null).ToLDAPTimeSpan().LowPart);
        Assert.Null(((ActiveDs.IADsLargeInteger)null).ToDateTime());
        Assert.Equal(TimeSpan.Zero, ((ActiveDs.IADsLargeInteger)null).ToTimeSpan());
        // All ones ("never") lies outside DateTime and reads as null.
        Assert.Null(new ActiveDs.LargeIntegerClass { HighPart = int.MaxValue, LowPart = -1 }.ToDateTime());

        // The long overload reads its value as DateTime ticks in UTC. Zero, negative values and
        // values past DateTime.MaxValue give null.
        Assert.Equal(new DateTime(5, DateTimeKind.Utc), 5L.ToDateTime());
        Assert.Null(0L.ToDateTime());
        Assert.Null((-1L).ToDateTime());
        Assert.Null(long.MaxValue.ToDateTime());
    }
}
