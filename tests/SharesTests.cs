/*
 * Tests for creating shares, listing them, and replacing their ACLs on server "tmp", whose
 * administrative share maps onto /tmp/C$. NewShare creates a uniquely named folder and shares it,
 * treating an empty result string as success; each later test starts from such a share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using Data;
using Xunit;

// Shares on server "tmp": under MONO_IOMAP=all its administrative share \\tmp\C$\x is /tmp/C$/x.
public class SharesTests
{
    static readonly Domain domain = new Domain { Id = 11, Name = "SHARESTEST" };

    static string NewShare()
    {
        // Eight hex characters of a GUID keep share names from colliding across runs.
        string name = "S" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Directory.CreateDirectory("/tmp/C$/" + name);
        Assert.Equal("", sNTFS.CreateShare("tmp", name, @"C:\" + name, "test"));
        return name;
    }

    [Fact]
    public void CreateShareNeedsTheFolderOnTheServer()
    {
        // A missing folder is reported before any share is attempted; sharing an existing name a
        // second time returns code 22 in the message.
        Assert.Equal("Folder Path Not Found", sNTFS.CreateShare("tmp", "Missing", @"C:\Missing" + Guid.NewGuid().ToString("N")));
        string name = NewShare();
        Assert.Equal("Cannot Create Share:  Win32_Share.Create returned 22", sNTFS.CreateShare("tmp", name, @"C:\" + name));
    }

    [Fact]
    public void SaveListsTheProfilesServersShares()
    {
        string name = NewShare();
        // The same number ties the inserted path to the Save lookup that follows.
        tShares.InsertNamed(domain, 42, @"\\tmp\" + name);
        Share share = tShares.Save(domain, 42).Single(s => s.Name == name);
        // The share's local path C:\name comes back as a UNC path through the administrative
        // share.
        Assert.Equal(@"\\tmp\C$\" + name, share.FolderPath);
        Assert.Equal(983551, share.Rights);
    }

    [Fact]
    public void SetShareACLReplacesTheSharesRules()
    {
        string name = NewShare();
        // An empty string signals success, as in CreateShare.
        Assert.Equal("", sNTFS.SetShareACL("tmp", name, new List<FileSystemAccessRule> {
            new FileSystemAccessRule(@"BUILTIN\Administrators", FileSystemRights.Read, AccessControlType.Allow) }));
        FileSystemAccessRule rule = sNTFS.GetShareACL(domain, "tmp", name).Single();
        Assert.Equal(@"BUILTIN\Administrators", rule.IdentityReference.Value);
        // The rule is written as Read but reads back as FullControl with container and object
        // inheritance.
        Assert.Equal(FileSystemRights.FullControl, rule.FileSystemRights);
        Assert.Equal(InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, rule.InheritanceFlags);
    }
}
