/*
 * Runs directory jobs against the live test server dc.example.test. The fixture signs in as
 * Administrator, with the password from DC_ADMIN_PASSWORD or a fixed fallback, creates one
 * randomly named OU and loads the domain into tDomains. xUnit builds the fixture once for the
 * class and passes it to each test. The tests create their objects under that OU with names from
 * NewName so runs do not collide, and Dispose deletes the whole OU tree. Most directory calls
 * return an error string that is empty on success, which the tests compare with "".
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using ClosedXML.Excel;
using Data;
using Xunit;

// The directory jobs against the test server (.ci/directory-server): everything is made in one OU
// of this run, which is deleted at the end.
public class DirectoryServerFixture : IDisposable
{
    public const string Server = "dc.example.test";
    public readonly string OU;
    public readonly Domain Domain;

    public DirectoryServerFixture()
    {
        // Credentials are set once here; later sLDAP calls pass only the server name.
        sLDAP.Initialize(Server, "Administrator@example.test", Environment.GetEnvironmentVariable("DC_ADMIN_PASSWORD") ?? "Passw0rd-Test1");
        // AddOU returns the new entry, and its distinguishedName becomes the parent DN for
        // everything the tests create.
        OU = sLDAP.AddOU(Server, DirectoryServerTests.NewName("T")).Properties["distinguishedName"].Value.ToString();
        // SaveDomain reads the domain from the server into tDomains, where it is then found by its
        // short name "EXAMPLE".
        tDomains.SaveDomain(Server);
        Domain = tDomains.GetRow("EXAMPLE");
    }

    /// <summary>
    /// DeleteTree removes the OU together with every object the tests left inside it.
    /// </summary>
    public void Dispose() { sLDAP.GetDirectoryEntry(Server, OU).DeleteTree(); }
}

public class DirectoryServerTests : IClassFixture<DirectoryServerFixture>
{
    const string S = DirectoryServerFixture.Server;
    readonly DirectoryServerFixture fx;
    public DirectoryServerTests(DirectoryServerFixture fx) { this.fx = fx; }

    /// <summary>
    /// The prefix is followed by eight hex digits of a fresh GUID, for example "u" plus "3f9a01bc".
    /// </summary>
    public static string NewName(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 8); }

    cUserInfo NewUser()
    {
        // The user is created under the run's OU with the same text as both its name and its
        // sAMAccountName.
        var user = new cUserInfo(S);
        var name = NewName("u");
        Assert.Equal("", user.New(fx.OU, name, name));
        return user;
    }

    static DirectoryEntry Add(string parentDN, string rdn, string objectClass, params KeyValuePair<string, object>[] values)
    {
        // The entry is written straight through DirectoryServices: each attribute is set, then one
        // CommitChanges creates the object on the server.
        var entry = sLDAP.GetDirectoryEntry(S, parentDN).Children.Add(rdn, objectClass);
        foreach (var v in values) entry.Properties[v.Key].Value = v.Value;
        entry.CommitChanges();
        return entry;
    }

    static KeyValuePair<string, object> P(string name, object value) { return new KeyValuePair<string, object>(name, value); }

    [Fact]
    public void ReadsTheDirectoryIntoTheTables()
    {
        var domain = fx.Domain;
        // These figures are the test server's domain policy, and the GUID has the usual 16 bytes.
        Assert.Equal("DC=example,DC=test", domain.DistinguishedName);
        Assert.Equal(42, domain.MaxPwdAge);
        Assert.Equal(30, domain.LockOutDuration);
        Assert.Equal(7, domain.MinPwdLength);
        Assert.Equal(16, domain.ObjectGuid.Length);
        // Lockout figures are kept in whole minutes, past the hour too.
        var stored = tDomains.InsertDomain(new cDomainInfo(S) { lockoutDuration = TimeSpan.FromMinutes(90), lockOutObservationWindow = TimeSpan.FromMinutes(75) });
        Assert.Equal(new[] { 90, 75 }, new[] { stored.LockOutDuration, stored.LockOutObservationWindow });
        // Reloading from the server puts the real policy back after the InsertDomain above.
        tDomains.SaveDomain(S);

        var contact = new cContactInfo(S);
        Assert.Equal("", contact.New(fx.OU, "CN=", NewName("c"), "contact"));

        // Save reads the domain's OUs and containers into tOUs. OU1 holds the parent DN, and
        // built-in containers such as Builtin are included.
        Assert.True(tOUs.Save(S, domain));
        var users = tOUs.Get("CN=Users,DC=example,DC=test");
        Assert.True(users.Children > 5);
        Assert.Equal("DC=example,DC=test", tOUs.Get(fx.OU).OU1);
        Assert.NotNull(tOUs.Get("CN=Builtin,DC=example,DC=test"));

        Assert.True(tComputers.Save(S, domain));
        // Computer OUs are stored relative to the domain, without the DC parts, for example
        // "OU=Domain Controllers".
        var dc = tComputers.SelectRows().Single(x => x.OU == "OU=Domain Controllers");
        Assert.EndsWith(".example.test", sLDAP.GetDomainControllers(S).Single(), StringComparison.OrdinalIgnoreCase);
        Assert.True(dc.IsEnabled);

        // Contacts and groups also land in tUsers, where Class tells them apart.
        Assert.True(tUsers.Save(S, domain) && tGroups.Save(S, domain) && tContacts.Save(S, domain));
        var admin = tUsers.GetByDN("CN=Administrator,CN=Users,DC=example,DC=test");
        // The user's OU is likewise stored without its DC parts.
        Assert.Equal(new object[] { "user", "Administrator", "CN=Users", true }, new object[] { admin.Class, admin.WindowsId, admin.OU, admin.IsEnabled });
        Assert.Equal("contact", tUsers.GetByDN(contact.distinguishedName).Class);
        var admins = tGroups.GetByDN("CN=Domain Admins,CN=Users,DC=example,DC=test");
        Assert.Equal("Global Security", admins.GroupType);
        // SelectGroupsMembers gives one row per member, holding the group's name and the member's
        // short OU and class.
        var member = tGroups.SelectGroupsMembers(new List<User> { admins }, false).Single(x => x.Member == "Administrator");
        Assert.Equal(new[] { "Domain Admins", "CN=Users", "user" }, new[] { member.GroupName, member.MemberOU, member.MemberType });

        Assert.True(sLDAP.GetCount(S, "(objectClass=user)") >= 4);
        // Both calls take an LDAP filter: GetCount counts the matching entries, and GetLoadRate
        // gives a positive figure for the same filter.
        Assert.True(sLDAP.GetLoadRate(S, "(objectClass=user)") > 0);

        // A refresh of a known domain keeps its connection settings.
        tDomains.GetRow("EXAMPLE").Port = 636;
        tDomains.GetRow("EXAMPLE").UseSSL = true;
        // This reload rereads the policy from the server, but it must not reset the row's Port and
        // UseSSL.
        tDomains.SaveDomain(S);
        Assert.Equal(new object[] { 636, true }, new object[] { tDomains.GetRow("EXAMPLE").Port, tDomains.GetRow("EXAMPLE").UseSSL });
    }

    [Fact]
    public void WritesTheDirectory()
    {
        var user = NewUser();
        user.title = "Clerk";
        user.description = "made by a test";
        // Save(false) writes the changed attributes. A fresh cUserInfo loaded by DN confirms they
        // reached the server, with ou holding the full parent DN.
        Assert.Equal("", user.Save(false));
        var read = new cUserInfo(S, user.distinguishedName);
        Assert.Equal(new[] { "Clerk", "made by a test", fx.OU }, new[] { read.title, read.description, read.ou });
        read.title = "";
        // An empty title clears the attribute, so after Save(true) it reads null, not "".
        Assert.Equal("", read.Save(true));
        Assert.Null(read.title);

        var sub = sLDAP.AddOU(S, NewName("o"), fx.OU).Properties["distinguishedName"].Value.ToString();
        // ChangeOU moves the entry and updates ou on the same object.
        Assert.Equal("", read.ChangeOU(sub));
        Assert.Equal(sub, read.ou);

        var contact = new cContactInfo(S);
        Assert.Equal("", contact.New(fx.OU, "CN=", NewName("c"), "contact"));
        var group = new cGroupInfo(S);
        Assert.Equal("", group.New(fx.OU, NewName("g")));
        Assert.Equal("", group.AddGroupMembers(new[] { read.distinguishedName, contact.distinguishedName }));
        Assert.Equal(2, group.member.Count);
        Assert.Equal("", group.RemoveGroupMember(contact.distinguishedName));
        Assert.Equal("", sLDAP.AddGroupMember(S, group.distinguishedName, contact.distinguishedName));
        // Adding a member who is already in the group is no error, and the member is counted once,
        // so the count stays 2.
        Assert.Equal("", sLDAP.AddGroupMember(S, group.distinguishedName, contact.distinguishedName));
        Assert.Equal(2, new cGroupInfo(S, group.distinguishedName).member.Count);
        Assert.Equal("", sLDAP.RemoveGroupMember(S, group.distinguishedName, contact.distinguishedName));
        var newName = NewName("g");
        // Rename changes both the CN, and with it the DN, and the sAMAccountName to the new name.
        Assert.Equal("", group.Rename(newName));
        var renamedGroup = new cGroupInfo(S, group.distinguishedName);
        Assert.Equal(new[] { "CN=" + newName + "," + fx.OU, newName }, new[] { renamedGroup.distinguishedName, renamedGroup.sAMAccountName });

        // The table is reloaded first so that Rename finds the new sub-OU.
        Assert.True(tOUs.Save(S, fx.Domain));
        var renamed = "OU=x," + fx.OU;
        // The renamed row's Name is the RDN value "x", OU1 is its parent, and ShortName is the DN
        // without its DC parts.
        Assert.Equal("x", tOUs.Rename(fx.Domain, sub, renamed).Name);
        Assert.Equal(new[] { fx.OU, cDN.GetOU(renamed, true) }, new[] { tOUs.Get(renamed).OU1, tOUs.Get(renamed).ShortName });
        var leaf = sLDAP.AddOU(S, NewName("o"), fx.OU).Properties["distinguishedName"].Value.ToString();
        Assert.True(tOUs.Save(S, fx.Domain));
        // Delete removes the empty OU from both the server and tOUs.
        Assert.Equal("", tOUs.Delete(S, fx.Domain, leaf));
        Assert.Null(sLDAP.GetDirectoryEntry(S, leaf));
        Assert.Null(tOUs.Get(leaf));

        var pc = NewName("P").ToUpper();
        // The computer account is added raw with a "$"-suffixed sAMAccountName, then removed
        // through tComputers.
        var computer = Add(fx.OU, "CN=" + pc, "computer", P("sAMAccountName", pc + "$")).Properties["distinguishedName"].Value.ToString();
        Assert.True(tComputers.DeleteComputer(S, fx.Domain, computer));
        Assert.Null(sLDAP.GetDirectoryEntry(S, computer));
    }

    [Fact]
    public void DirectoryMistakesComeBackAsErrors()
    {
        var missing = "OU=Missing," + fx.OU;
        // A missing parent gives an error text rather than an exception, and the wording differs
        // for users versus groups and contacts.
        Assert.StartsWith("Error adding x to " + missing, new cUserInfo(S).New(missing, "x", "x"));
        Assert.Equal(missing + " not found in Active Directory", new cGroupInfo(S).New(missing, "x"));
        Assert.Equal(missing + " not found in Active Directory", new cContactInfo(S).New(missing, "CN=", "x", "contact"));
        // Loading a DN that does not exist leaves Entry null.
        Assert.Null(new cUserInfo(S, "CN=x," + missing).Entry);
        var user = NewUser();
        Assert.Equal(missing + " not found in Active Directory", user.ChangeOU(missing));
        // A second user with the same name fails to be added.
        Assert.StartsWith("Error adding", new cUserInfo(S).New(fx.OU, user.name, user.sAMAccountName));
        // A member DN that does not exist fails with its own message.
        Assert.StartsWith("Error Adding Group Member", new cGroupInfo(S, "CN=Domain Users,CN=Users,DC=example,DC=test").AddGroupMember("CN=nobody," + fx.OU));
        Assert.False("o,x".ValidateName());
        var parent = sLDAP.AddOU(S, NewName("o"), fx.OU).Properties["distinguishedName"].Value.ToString();
        sLDAP.AddOU(S, NewName("o"), parent);
        Assert.True(tOUs.Save(S, fx.Domain));
        // An OU that still holds a child OU cannot be deleted, and the error names that OU.
        Assert.StartsWith("Error deleting " + parent, tOUs.Delete(S, fx.Domain, parent));
    }

    [Fact]
    public void AccountsAndRules()
    {
        var user = NewUser();
        Assert.Equal("", user.ChangePassword("Pa55-word-1", true, false));
        user.AccountIsDisabled = false;
        user.PasswordNeverExpires = true;
        Assert.Equal("", user.Save(false));
        var read = new cUserInfo(S, user.distinguishedName);
        // 0x10220 keeps the 0x200 normal-account bit and lacks the 0x2 disabled bit, which matches
        // the offline flag tests.
        Assert.Equal(0x10220, read.userAccountControl);
        Assert.NotNull(read.pwdLastSet);
        // Binding as the user with the new password shows that the password was set on the server.
        var login = new DirectoryEntry(cDN.FullPath(S, user.distinguishedName), user.sAMAccountName + "@example.test", "Pa55-word-1");
        Assert.Equal(user.distinguishedName, login.Properties["distinguishedName"].Value);

        // An empty password only unlocks a locked account, or forces a change at next logon.
        var locked = sLDAP.GetDirectoryEntry(S, user.distinguishedName);
        // lockoutTime is written straight to the entry as a file time. The read object was loaded
        // before this, yet it still reports the lock.
        locked.Properties["lockoutTime"].Value = DateTime.UtcNow.ToFileTimeUtc().ToString();
        locked.CommitChanges();
        Assert.True(read.AccountIsLocked);
        Assert.Equal("", read.ChangePassword("", true, false));
        Assert.False(new cUserInfo(S, user.distinguishedName).AccountIsLocked);
        Assert.Equal("", read.ChangePassword("", false, true));
        Assert.Equal(user.distinguishedName, read.distinguishedName);
        // Forcing a change at next logon makes pwdLastSet read null, and the call leaves the DN as
        // it was.
        Assert.Null(new cUserInfo(S, user.distinguishedName).pwdLastSet);

        Assert.False(read.CannotChangePassword);
        read.CannotChangePassword = true;
        // Each set of CannotChangePassword reads back at once on the same object.
        Assert.True(read.CannotChangePassword);
        read.CannotChangePassword = false;
        Assert.False(read.CannotChangePassword);

        // GetPreventDelete reads the setting back from the server after each change.
        Assert.Equal("", sLDAP.PreventDelete(S, user.distinguishedName, true));
        Assert.True(sLDAP.GetPreventDelete(S, user.distinguishedName));
        Assert.Equal("", sLDAP.PreventDelete(S, user.distinguishedName, false));
        Assert.False(sLDAP.GetPreventDelete(S, user.distinguishedName));

        var entry = sLDAP.GetDirectoryEntry(S, user.distinguishedName);
        // Adds a deny rule for Authenticated Users (S-1-5-11) to the entry's security descriptor.
        sLDAP.SetAccessRights(entry, WellKnownSidType.AuthenticatedUserSid, ActiveDirectoryRights.ReadProperty, AccessControlType.Deny);
        // Only explicit rules are read here, not inherited ones.
        var rules = sLDAP.GetDirectoryEntry(S, user.distinguishedName).ObjectSecurity.GetAccessRules(true, false, typeof(SecurityIdentifier)).Cast<ActiveDirectoryAccessRule>();
        // The stored rule carries ExtendedRight alongside ReadProperty.
        Assert.Contains(rules, r => r.IdentityReference.Value == "S-1-5-11" && r.AccessControlType == AccessControlType.Deny && r.ActiveDirectoryRights == (ActiveDirectoryRights.ReadProperty | ActiveDirectoryRights.ExtendedRight));
    }

    [Fact]
    public void VolumeKeywords()
    {
        var keyword = NewName("k");
        var unc = @"\\srv\" + NewName("Share");
        // Two volume objects share the keyword, and the first also has "kept", which must outlast
        // RemoveKeyword.
        Add(fx.OU, "CN=" + NewName("v"), "volume", P("uNCName", unc), P("keywords", new object[] { keyword, "kept" }));
        Add(fx.OU, "CN=" + NewName("v"), "volume", P("uNCName", unc + "2"), P("keywords", keyword));
        Assert.Contains(keyword, sLDAP.GetVolumeKeywords(S));
        Assert.Equal(2, sLDAP.GetVolumesByKeyword(S, keyword).Count);
        Assert.Contains(sLDAP.GetVolumes(S), v => v.uNCName == unc);
        Assert.Equal(unc, sLDAP.GetVolumeByUNCName(S, unc).uNCName);

        // RemoveKeyword strips the keyword from both volumes and leaves their other keywords in
        // place.
        sLDAP.RemoveKeyword(S, keyword);
        Assert.Empty(sLDAP.GetVolumesByKeyword(S, keyword));
        Assert.Equal(new List<string> { "kept" }, sLDAP.GetVolumeByUNCName(S, unc).keywords);
    }

    static string Workbook(params object[][] rows)
    {
        // Each call writes a new workbook to the temp folder. Row 1 is the header, and values go
        // into 1-based cells.
        var path = Path.Combine(Path.GetTempPath(), NewName("import") + ".xlsx");
        using (var wb = new XLWorkbook())
        {
            var ws = wb.AddWorksheet("Sheet1");
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++) ws.Cell(r + 1, c + 1).Value = XLCellValue.FromObject(rows[r][c]);
            wb.SaveAs(path);
        }
        return path;
    }

    // Runs an import whose open dialog is given the workbook.
    static void Import(string file, Action import)
    {
        // Disposing the helper stops its timer once the import has returned.
        using (var dialogs = new Dialogs())
        {
            // The file step is queued before the import starts, so the open dialog that the import
            // shows finds it waiting.
            dialogs.File(file, "Open");
            import();
        }
    }

    [Fact]
    public void ImportsUsersContactsAndGroups()
    {
        // Keeps only the OU parts of the run's OU: "X=x,OU=Tab12cd34,DC=example,DC=test" gives
        // "OU=Tab12cd34", because the dummy first RDN is dropped like a CN.
        var ou = cDN.GetOU("X=x," + fx.OU, true);
        var manager = NewUser();
        var name = NewName("i");
        // The manager is given by name and the country by its name; the import turns them into the
        // manager's DN and code 276.
        var file = Workbook(new object[] { "Name", "OU", "WindowsId", "Title", "Manager", "Country" },
            new object[] { name, ou, name, "Agent", manager.name, "Germany" },
            new object[] { "Bad,Name", ou, "bad", "", "", "" });
        Import(file, () => sExcel.ImportUsers(fx.Domain, S, true, true));
        var user = new cUserInfo(S, "CN=" + name + "," + fx.OU);
        Assert.Equal(new object[] { "Agent", manager.distinguishedName, 276, false }, new object[] { user.title, user.manager, user.countryCode, user.AccountIsDisabled });
        Assert.Equal("user", tUsers.GetByDN(user.distinguishedName).Class);
        using (var wb = new XLWorkbook(file))
        {
            var ws = wb.Worksheet(1);
            Assert.Equal("Messages", ws.Cell(1, 7).GetText().Trim());
            // The bad row gets "Invalid Name" because of its comma, and its first cell is filled
            // light blue.
            Assert.Equal("Invalid Name", ws.Cell(3, 7).GetText());
            Assert.Equal(XLColor.FromColor(System.Drawing.Color.LightBlue), ws.Cell(3, 1).Style.Fill.BackgroundColor);
        }

        file = Workbook(new object[] { "Name", "OU", "Title" }, new object[] { name, ou, "Chief" });
        // Importing the same name again changes the existing user's title instead of failing.
        Import(file, () => sExcel.ImportUsers(fx.Domain, S, false, true));
        Assert.Equal("Chief", new cUserInfo(S, user.distinguishedName).title);
        // Without an OU column the user is found by name; a lone drive letter gets its colon.
        file = Workbook(new object[] { "Name", "Title", "HomeDrive", "HomeDirectory" }, new object[] { name, "Head", "h", "/tmp/" + NewName("h") + "/%username%" });
        Import(file, () => sExcel.ImportUsers(fx.Domain, S, false, true));
        var head = new cUserInfo(S, user.distinguishedName);
        // The lone drive letter "h" comes back as "H:".
        Assert.Equal(new[] { "Head", "H:" }, new[] { head.title, head.homeDrive });

        var contact = NewName("c");
        file = Workbook(new object[] { "Name", "OU", "Company" }, new object[] { contact, ou, "Acme" });
        // With these flags the row becomes a contact rather than a user.
        Import(file, () => sExcel.ImportUsers(fx.Domain, S, true, false));
        Assert.Equal("Acme", new cContactInfo(S, "CN=" + contact + "," + fx.OU).company);

        var group = NewName("g");
        file = Workbook(new object[] { "GroupName", "GroupOU", "GroupType", "Member", "MemberOU", "Description", "Notes" },
            new object[] { group, ou, "Domain Local Security", name, ou, "Team", "Notes here" },
            new object[] { manager.name, ou, "Global Security", name, ou, "", "" });
        // Groups take their members by name and OU, and here the Messages column lands in column
        // 8, after the seven data columns.
        Import(file, () => sExcel.ImportGroups(fx.Domain, S, true));
        // The second row names a user, which takes no members: the row says so.
        using (var wb = new XLWorkbook(file))
            Assert.Equal("Cannot Add Member", wb.Worksheet(1).Cell(3, 8).GetText());
        var info = new cGroupInfo(S, "CN=" + group + "," + fx.OU);
        // The Notes column is stored in info, and "Domain Local Security" sets both the
        // domain-local and the security flags.
        Assert.Equal(new object[] { "Team", "Notes here", user.distinguishedName, true, true }, new object[] { info.description, info.info, info.member.Single(), info.IsDomainLocal, info.IsSecurity });
        Assert.Equal("group", tUsers.GetByDN(info.distinguishedName).Class);
    }

    [Fact]
    public void AttributesOfAnEntry()
    {
        var attributes = sLDAP.GetAttributes(S, NewUser().distinguishedName);
        Assert.Contains(attributes, a => a.Name == "sAMAccountName");
        Assert.True(attributes.Count > 100);
    }
}
