/*
 * Exercises the Data namespace's folder, ACL, approver and rights-naming code through its static
 * in-memory tables. Scan builds a small directory tree, registers it as a profile's share and runs
 * tFolders.SaveProfile to fill tFolders. Other tests skip the disk and build Folder rows and ACLs
 * directly with NewFolder, Rule and Acl. Each test uses a random folder or domain name, so the
 * shared tables only need their share list cleared, which the constructor does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Data;
using Xunit;

// Folder scans run on local folders: under MONO_IOMAP=all the share \\tmp\<name>\Data is /tmp/<name>/Data.
public class FolderTests
{
    /// <summary>
    /// One domain row serves every test here; its Id 77 matches the DomainId given to the test
    /// users below.
    /// </summary>
    static readonly Domain domain = new Domain { Id = 77, Name = "FTEST" };
    /// <summary>
    /// Distinguished names of the group and its member user, which SelectDisplay resolves through
    /// tUsers and tGroups.
    /// </summary>
    const string GroupDN = "CN=Staff,OU=Groups,DC=ftest,DC=test", UserDN = "CN=Jane Doe,OU=People,DC=ftest,DC=test";

    // Shares of other tests may belong to a profile Id that this test's profile gets.
    public FolderTests() { tShares.Shares.Clear(); }

    // Data holds a (with c) and b (with 1..4): seven folders below the share.
    static Profile Scan(out string root)
    {
        // Eight random hex characters keep each scan's folder name and profile name apart from
        // other tests.
        string name = "ft" + Guid.NewGuid().ToString("N").Substring(0, 8);
        root = "/tmp/" + name + "/Data";
        foreach (var d in new[] { "a/c", "b/1", "b/2", "b/3", "b/4" })
            Directory.CreateDirectory(root + "/" + d);
        File.WriteAllText(root + "/a/f.txt", "x");
        // The approver for a is stored before the scan, so the scanned row for a can carry it.
        tApprovers.Insert(root + "/a", "Finance");
        var profile = tProfiles.Insert(domain, name);
        tShares.InsertNamed(domain, profile.Id, @"\\tmp\" + name + @"\Data");
        tFolders.SaveProfile(domain, profile);
        return profile;
    }

    static FileSystemAccessRule Rule(string who, int rights, bool inherited, AccessControlType type = AccessControlType.Allow)
    {
        // Builds one rule for an account name from a raw rights mask, the inherited flag and the
        // allow or deny type, with no inheritance or propagation flags.
        return (FileSystemAccessRule)new DirectorySecurity().AccessRuleFactory(new NTAccount(who), rights, inherited, InheritanceFlags.None, PropagationFlags.None, type);
    }

    static Folder NewFolder(string name, int parentId)
    {
        // Ids come from Interlocked.Increment on tFolders.LastId, so they do not collide with
        // scanned rows or with other tests adding folders at the same time.
        var f = new Folder { Id = Interlocked.Increment(ref tFolders.LastId), Name = name, FullName = @"\\srv\d\" + name, ParentId = parentId, Approver = "Finance" };
        tFolders.Folders.Add(f.Id, f);
        return f;
    }

    static cACL Acl(Folder f, params FileSystemAccessRule[] rules)
    {
        // The ACL is stored under the folder's FullName and replaces any earlier one; the lookups
        // in the tests below go by that key.
        var acl = new cACL(f.FullName);
        ((List<FileSystemAccessRule>)acl).AddRange(rules);
        tACLs.FolderACLs[f.FullName] = acl;
        return acl;
    }

    [Fact]
    public void SaveProfileScansTheSharesFolders()
    {
        string root;
        var profile = Scan(out root);
        var top = tFolders.SelectShares(profile.Id).Single();
        // The share row's FullName is the local path the UNC share resolves to, not the UNC name.
        Assert.Equal(root, top.FullName);
        // -1 marks the top row, which has no parent.
        Assert.Equal(-1, top.ParentId);
        Assert.Equal(7, top.Count);
        Assert.True(profile.IsActive);
        Assert.Equal("Finance", tFolders.GetRow(root + "/a").Approver);
        // b got no approver, so its Approver is the empty string rather than null.
        Assert.Equal("", tFolders.GetRow(root + "/b").Approver);

        // A rescan after all of a folder's subfolders are gone lists none of them.
        Directory.Delete(root + "/a/c");
        tFolders.SaveProfile(domain, profile);
        Assert.Empty(tFolders.SelectSubFolders(tFolders.GetRow(root + "/a"), false));
    }

    [Fact]
    public void SaveACLsKeepsEachFoldersOwnACL()
    {
        // Three folders below each folder, five levels down: 364 folders read in parallel.
        string name = "ft" + Guid.NewGuid().ToString("N").Substring(0, 8), root = "/tmp/" + name + "/Data";
        var dirs = new List<string> { root };
        for (int level = 0; level < 5; level++)
            dirs = dirs.SelectMany(d => new[] { d + "/x", d + "/y", d + "/z" }).ToList();
        dirs.ForEach(d => Directory.CreateDirectory(d));
        var profile = tProfiles.Insert(domain, name);
        tShares.InsertNamed(domain, profile.Id, @"\\tmp\" + name + @"\Data");
        tFolders.SaveProfile(domain, profile);
        var folders = tFolders.SelectFolders(profile, null, eSubFolders.All);
        // 1 + 3 + 9 + 27 + 81 + 243 = 364, counting the share folder itself.
        Assert.Equal(364, folders.Count);
        // A mix-up shows in some runs only, so the folders are read ten times.
        for (int run = 0; run < 10; run++)
        {
            tACLs.SaveACLs(profile, null, eSubFolders.All);
            // Each folder's ACL row must carry that folder's own path, not a path read by another
            // parallel read.
            Assert.All(folders, f => Assert.Equal(f.FullName, tACLs.GetRow(f.FullName).Path));
        }
        // Reading an ACL needs Windows: here the read fails, and Refresh says so.
        Assert.StartsWith("Folder Set/Get Access Control Error for " + root, tACLs.GetRow(root).Refresh(false));
    }

    [Fact]
    public void SelectFoldersTakesTopThisFolderOrAllUnderTheCap()
    {
        string root;
        var profile = Scan(out root);
        var top = tFolders.GetRow(root);
        // Top yields only the share folder itself.
        Assert.Single(tFolders.SelectFolders(profile, top, eSubFolders.Top));
        // ThisFolder yields the folder and its direct children; the ordinal sort puts "Data" first
        // because uppercase letters sort before lowercase.
        Assert.Equal(new[] { "Data", "a", "b" }, tFolders.SelectFolders(profile, top, eSubFolders.ThisFolder).Select(x => x.Name).OrderBy(x => x, StringComparer.Ordinal));
        // b has four children, of which sNTFS.MaxFolders (3) are taken.
        Assert.Equal(3, tFolders.SelectSubFolders(tFolders.GetRow(root + "/b"), false).Count);
        // With b capped at three children, All yields Data, a, c, b and three of 1..4, which is 7.
        Assert.Equal(7, tFolders.SelectFolders(profile, null, eSubFolders.All).Count);
    }

    [Fact]
    public void SelectDisplayShowsTheRulesAsStoredOrByUser()
    {
        tUsers.Users[UserDN] = new User { Id = 1001, DomainId = 77, Class = "user", Name = "Jane Doe", WindowsId = "jdoe", DistinguishedName = UserDN, FirstName = "Jane", IsEnabled = true };
        tUsers.Users[GroupDN] = new User { Id = 1002, DomainId = 77, Class = "group", Name = "Staff", WindowsId = "staff", DistinguishedName = GroupDN };
        tGroups.Groups[GroupDN] = new cGroupInfo("") { member = new List<string> { UserDN } };
        var folder = new Folder { FullName = @"\\srv\d\x", Approver = "Finance" };
        var rules = new List<vACLUser> {
            new vACLUser { Rule = Rule(@"FTEST\staff", 0x20089, false), Folder = folder },
            new vACLUser { Rule = Rule(@"BUILTIN\Administrators", 0x1F01FF, true), Folder = folder } };

        // In the User view each stored rule stays one row. The staff rule resolves to the Staff
        // group row, while BUILTIN\Administrators has no user row, so its Class is null and the
        // account name stands as its LDAPName.
        var stored = tACLs.SelectDisplay(rules, domain, eViewType.User).ToList();
        Assert.Equal(new[] { "group", null }, stored.Select(x => x.Class));
        Assert.Equal(new[] { "Staff", @"BUILTIN\Administrators" }, stored.Select(x => x.LDAPName));
        Assert.Equal(1, stored[1].Id);
        // The row hands back the same rule object it was built from.
        Assert.Same(rules[0].Rule, stored[0].GetRule());

        // BreakOut_Groups replaces the group's rule with a row for each member, so Staff becomes
        // Jane's row while the Administrators rule stays as it is.
        var users = tACLs.SelectDisplay(rules, domain, eViewType.BreakOut_Groups).ToList();
        Assert.Equal(new[] { "Administrators", "jdoe" }, users.Select(x => x.WindowsId));
        var jane = users[1];
        // Jane's row keeps the group's name, her own user Id, the folder's approver and the group
        // rule's rights.
        Assert.Equal(new object[] { "user", "Jane Doe", "Staff", 1001, "Finance", 0x20089 }, new object[] { jane.Class, jane.LDAPName, jane.Group, jane.UserId, jane.Approver, jane.Rights });

        // Groups nested in each other: the enclosing group stays one row instead of being expanded again.
        const string TeamDN = "CN=Team,OU=Groups,DC=ftest,DC=test";
        tUsers.Users[TeamDN] = new User { Id = 1003, DomainId = 77, Class = "group", Name = "Team", WindowsId = "team", DistinguishedName = TeamDN };
        tGroups.Groups[GroupDN] = new cGroupInfo("") { member = new List<string> { UserDN, TeamDN } };
        tGroups.Groups[TeamDN] = new cGroupInfo("") { member = new List<string> { GroupDN } };
        // Staff lists Team, and Team lists Staff again, yet the expansion still ends, with three
        // rows.
        Assert.Equal(new[] { "Administrators", "jdoe", "staff" }, tACLs.SelectDisplay(rules, domain, eViewType.User_Effective).Select(x => x.WindowsId));
    }

    [Fact]
    public void UserEffectiveMergesAUsersRulesPerFolder()
    {
        var folder = new Folder { FullName = @"\\srv\d\y" };
        // For bob: inherited allow 0x1F minus inherited deny 0x06 gives 0x19, the explicit allow
        // 0x02 makes 0x1B, and the explicit deny 0x01 leaves 0x1A; amy has one inherited allow.
        var rules = new[] { Rule(@"FTEST\bob", 0x1F, true), Rule(@"FTEST\bob", 0x06, true, AccessControlType.Deny),
                Rule(@"FTEST\bob", 0x02, false), Rule(@"FTEST\bob", 0x01, false, AccessControlType.Deny), Rule(@"FTEST\amy", 0x01, true) }
            .Select(x => new vACLUser { Rule = x, Folder = folder }).ToList();
        var rows = tACLs.SelectDisplay(rules, domain, eViewType.User_Effective).ToList();
        // One row per account, sorted by WindowsId.
        Assert.Equal(new[] { "amy", "bob" }, rows.Select(x => x.WindowsId));
        // 0x1A keeps bit 0x02, which the inherited deny removed, so the explicit allow wins over
        // the inherited deny.
        Assert.Equal(0x1A, rows[1].Rights);
        Assert.Equal(0, rows[1].ACType);
        Assert.False(rows[1].IsInherited);
        // amy has only an inherited rule, so her row stays inherited; bob has explicit rules, so
        // his merged row is not.
        Assert.True(rows[0].IsInherited);
    }

    [Fact]
    public void GetInheritedFromNamesTheNearestAncestorWithTheExplicitRule()
    {
        var rule = Rule(@"FTEST\bob", 0x20089, false);
        // Top, Mid and Leaf form a chain through ParentId.
        var top = NewFolder("Top", -1);
        var mid = NewFolder("Mid", top.Id);
        var leaf = NewFolder("Leaf", mid.Id);
        Acl(top, rule);
        // Top holds the explicit rule, but Mid has no ACL yet, and the expected result is empty.
        Assert.Equal("", tACLs.GetInheritedFrom(leaf, Rule(@"FTEST\bob", 0x20089, true)));
        Acl(mid, Rule(@"FTEST\bob", 0x20089, true));
        // Once Mid carries the inherited copy, the answer is Top, the nearest ancestor holding the
        // rule as explicit.
        Assert.Equal("Top", tACLs.GetInheritedFrom(leaf, Rule(@"FTEST\bob", 0x20089, true)));
        // A rule that is not inherited has no source to name.
        Assert.Equal("", tACLs.GetInheritedFrom(leaf, Rule(@"FTEST\bob", 0x20089, false)));
        // The rights must match too: Top's rule with other rights is not a source.
        Assert.Equal("", tACLs.GetInheritedFrom(leaf, Rule(@"FTEST\bob", 0x1F01FF, true)));
    }

    [Fact]
    public void ExportWritesEachRuleWithItsFolder()
    {
        // A random domain name gives this test an export file of its own.
        var d = new Domain { Name = "FT" + Guid.NewGuid().ToString("N") };
        var f = NewFolder("Exported", -1);
        Acl(f, Rule(@"FTEST\bob", 0x20089, false, AccessControlType.Deny));
        tACLs.Export(d);
        // Export writes the rules to DataDirectory\<domain name>.folderACLs.xml.
        var file = sCore.DataDirectory + "\\" + d.Name + ".folderACLs.xml";
        var rule = sCore.ReadXML<List<cRule>>(file).Single(x => x.Path == f.FullName);
        File.Delete(file);
        // The deny type is stored as 1, the value of AccessControlType.Deny, and the rule's
        // inherited flag stays false.
        Assert.Equal(new object[] { @"FTEST\bob", 0x20089, 1, false }, new object[] { rule.Identity, rule.Rights, rule.ACType, rule.IsInherited });
    }

    [Theory]
    [InlineData(0x20094, 0, true, "Generic Read")]
    [InlineData(0x20094, 0, false, "Generic Read, Generic Execute, Read Control, List Object, Read Property, List Children")]
    [InlineData(0x1F01FF, 1, false, "Full Control, Modify, Read and Execute, Read, Write")]
    [InlineData(0x200A9, 2, true, "Read Permissions, Read Attributes, Traverse Folder / Execute File, Read Extended Attributes, List Folder / Read Data")]
    [InlineData(0x100000, 1, false, "None")]
    [InlineData(0x20089 | 0x40, 1, true, "Read, Special")]
    [InlineData(0x40, 1, true, "Special")]
    [InlineData(0x10000 | 0x200, 0, true, "Delete")]
    public void RightsToStringNamesTheRights(int rights, int outputType, bool consolidate, string expected)
    {
        // Each case gives a mask, an output type and the consolidate flag; 0x40 alone names
        // "Special", OR-ing it into 0x20089 appends ", Special", and 0x100000 alone yields "None".
        Assert.Equal(expected, sNTFS.RightsToString(rights, outputType, consolidate));
    }

    [Fact]
    public void ApproversKeepOneCategoryPerPathThroughExportAndImport()
    {
        var d = new Domain { Name = "FT" + Guid.NewGuid().ToString("N") };
        var file = sCore.DataDirectory + "\\" + d.Name + ".approvers.xml";
        tApprovers.Insert(@"\\srv\d\p", "Finance");
        // A second category for the same path replaces the first, and Insert returns the stored
        // row.
        Assert.Equal("HR", tApprovers.Insert(@"\\srv\d\p", "HR").Name);
        tApprovers.Insert(@"\\srv\d\q", "Legal");
        tApprovers.Export(d);
        tApprovers.Remove(@"\\srv\d\p");
        Assert.Null(tApprovers.GetRow(@"\\srv\d\p"));
        // Import reads back the file Export wrote, which brings back the removed path p with its
        // last category.
        tApprovers.Import(d);
        Assert.Equal("HR", tApprovers.GetRow(@"\\srv\d\p").Name);
        Assert.Equal("Legal", tApprovers.GetRow(@"\\srv\d\q").Name);
        tApprovers.Approvers.Clear();
        tApprovers.Export(d);
        // Exporting an empty approver list leaves no file behind.
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void CanonicalizeDaclPutsDeniesFirst()
    {
        var security = new DirectorySecurity();
        // The DACL holds an allow for Everyone (WD) ahead of a deny for built-in Administrators
        // (BA), which is not canonical order.
        security.SetSecurityDescriptorSddlForm("D:(A;;FA;;;WD)(D;;FA;;;BA)", AccessControlSections.Access);
        Assert.False(security.AreAccessRulesCanonical);
        sNTFS.CanonicalizeDacl(security);
        // Canonical order puts explicit denies before explicit allows.
        Assert.Equal("D:(D;;FA;;;BA)(A;;FA;;;WD)", security.GetSecurityDescriptorSddlForm(AccessControlSections.Access));
    }
}
