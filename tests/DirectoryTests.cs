/*
 * Checks the directory helpers that need no server: DN parsing, the bit flags behind user, group
 * and domain properties, name splitting and validation, and country codes. The cUserInfo,
 * cGroupInfo and cDomainInfo objects are built for the test server name but are used here only for
 * their fields. Each test sets a flag field and reads the properties, or sets properties and reads
 * the field back.
 */
using System.Linq;
using Data;
using Xunit;

// The directory classes' parts that need no server.
public class DirectoryTests
{
    [Fact]
    public void DNsAreParsed()
    {
        const string dn = @"CN=Smith\, John,OU=Sales,OU=East,DC=example,DC=test";
        // GetName unescapes the escaped comma in the CN.
        Assert.Equal("Smith, John", cDN.GetName(dn));
        Assert.Equal("OU=Sales,OU=East,DC=example,DC=test", cDN.GetOU(dn, false));
        // With true, GetOU drops the DC parts, so a DN whose parent is just the domain gives "".
        Assert.Equal("OU=Sales,OU=East", cDN.GetOU(dn, true));
        Assert.Equal("", cDN.GetOU("CN=Users,DC=example,DC=test", true));
        // The DC parts are joined with dots. GetDCFromDNS goes the other way and drops the host
        // label: "dc.example.test" gives "DC=example,DC=test".
        Assert.Equal("example.test", cDN.GetDNSDomainName(dn));
        Assert.Equal("example", cDN.GetName("DC=example,DC=test"));
        Assert.Equal("", cDN.GetName(null));
        Assert.Equal("DC=example,DC=test", cDN.GetDCFromDNS("dc.example.test"));
        Assert.Equal("LDAP://dc.example.test/" + dn, cDN.FullPath("dc.example.test", dn));
        // An empty DN gives the bare server URL with no trailing slash.
        Assert.Equal("LDAP://dc.example.test", cDN.FullPath("dc.example.test", ""));
    }

    [Fact]
    public void UserFlagsOfAMissingUserAccountControl()
    {
        var user = new cUserInfo("dc.example.test");
        // A new user has no userAccountControl, yet the getters still answer, and a setter does
        // not create the field.
        Assert.True(user.AccountIsDisabled && user.IsNormalAccount && user.SmartCardRequired && user.CanDelegate);
        Assert.False(user.PasswordNeverExpires || user.PasswordIsExpired || user.EncryptedTextPasswordIsAllowed || user.AccountIsLocked);
        user.PasswordNeverExpires = true;
        Assert.Null(user.userAccountControl);
    }

    [Fact]
    public void UserFlagsSetAndClearTheirBits()
    {
        var user = new cUserInfo("dc.example.test") { userAccountControl = 0x202 };
        Assert.True(user.AccountIsDisabled);
        user.AccountIsDisabled = false;
        user.PasswordNeverExpires = true;
        user.EncryptedTextPasswordIsAllowed = true;
        user.SmartCardRequired = true;
        user.CanDelegate = true;
        // 0x202 minus the 0x2 disabled bit is 0x200, and the four setters add 0x80, 0x10000,
        // 0x40000 and 0x1000000 between them, giving 0x1050280. Clearing those flags and
        // IsNormalAccount brings the value to 0.
        Assert.Equal(0x1050280, user.userAccountControl);
        Assert.False(user.AccountIsDisabled || user.PasswordIsExpired);
        user.IsNormalAccount = false;
        user.PasswordNeverExpires = false;
        user.EncryptedTextPasswordIsAllowed = false;
        user.SmartCardRequired = false;
        user.CanDelegate = false;
        Assert.Equal(0, user.userAccountControl);
        user.userAccountControl = 0x800000;
        // 0x800000 on its own turns PasswordIsExpired on.
        Assert.True(user.PasswordIsExpired);
    }

    [Fact]
    public void GroupTypeFlags()
    {
        // -2147483646 is 0x80000002, and clearing security and global below removes exactly these
        // bits, leaving only universal's 8.
        var group = new cGroupInfo("dc.example.test") { groupType = -2147483646 };
        Assert.True(group.IsSecurity && group.IsGlobal);
        Assert.False(group.IsUniversal || group.IsDomainLocal || group.IsSystemObject);
        group.IsSecurity = false;
        group.IsGlobal = false;
        group.IsUniversal = true;
        Assert.Equal(8, group.groupType);
        group.IsDomainLocal = true;
        group.IsSecurity = true;
        // Domain local adds 4 without clearing universal, and security adds the sign bit:
        // 0x8000000C, which is -2147483636.
        Assert.Equal(-2147483636, group.groupType);
        group.groupType = -2147483643;
        // 0x80000005 reads as security, domain local (4) and system object (1).
        Assert.True(group.IsSystemObject && group.IsDomainLocal);
    }

    [Fact]
    public void DomainPasswordFlags()
    {
        var domain = new cDomainInfo("dc.example.test", null);
        // With a null second argument, Error is set, but the flag fields below still work.
        Assert.NotEqual("", domain.Error);
        domain.pwdProperties = 0x11;
        Assert.True(domain.ComplexPwd);
        Assert.False(domain.AdminLockout || domain.LogonPwdChange);
        domain.AdminLockout = true;
        domain.LogonPwdChange = true;
        domain.ComplexPwd = false;
        // 0x11 with the 0x1 complexity bit cleared is 0x10, and the two setters add 0x2 and 0x8,
        // giving 0x1A.
        Assert.Equal(0x1A, domain.pwdProperties);
    }

    [Fact]
    public void UserNamesAndValidNames()
    {
        Assert.Equal("bob", @"EXAMPLE\bob".GetUserName());
        Assert.Equal("bob", "bob@example.test".GetUserName());
        // A trailing backslash with nothing after it returns the input unchanged.
        Assert.Equal(@"EXAMPLE\", @"EXAMPLE\".GetUserName());
        Assert.Equal("", sLDAP.GetUserName(null));
        // Spaces and hyphens are allowed, while commas, tabs and empty text are rejected.
        Assert.True("John Smith-Jones".ValidateName());
        Assert.False("Smith, John".ValidateName());
        Assert.False("a\tb".ValidateName());
        Assert.False("".ValidateName());
    }

    [Fact]
    public void FullNamesAreSplit()
    {
        var contact = new cContactInfo("dc.example.test");
        // The name is split on single spaces: the first part is the given name, the second the
        // initials and the third the surname. The fourth part, "Smith", is dropped, while
        // displayName keeps the whole text.
        contact.ParseFullName("Mary Ann Lee Smith");
        Assert.Equal(new[] { "Mary", "Ann", "Lee", "Mary Ann Lee Smith" }, new[] { contact.givenName, contact.initials, contact.sn, contact.displayName });
        contact = new cContactInfo("dc.example.test");
        // A single word is taken as the surname only.
        contact.ParseFullName("Smith");
        Assert.Equal("Smith", contact.sn);
        Assert.Null(contact.givenName);
        // A double space leaves an empty middle part, so initials become "" rather than null.
        contact.ParseFullName("John  Smith");
        Assert.Equal(new[] { "John", "", "Smith" }, new[] { contact.givenName, contact.initials, contact.sn });
    }

    [Fact]
    public void CountryNamesGiveTheirCodes()
    {
        // Codes are ISO 3166 numeric. The lookup trims and ignores case, and unknown or null names
        // give zero or less.
        Assert.Equal(276, tCountries.Get("Germany"));
        Assert.Equal(840, tCountries.Get(" united states "));
        Assert.Equal(4, tCountries.Get("Afghanistan"));
        Assert.True(tCountries.Get("Atlantis") <= 0);
        Assert.True(tCountries.Get(null) <= 0);
    }
}
