/*
 * Helpers for Windows file shares and NTFS permissions. Rights masks are turned into readable
 * names from the eADRights enums, and UNC and host strings are split by extension methods. Share
 * permissions are read, shares created and their permissions replaced through WMI's root\cimv2
 * classes on the target server. Other methods reorder a folder's DACL, sum a folder's size, map a
 * server's C$ share with a domain's stored credentials, and strip explicit ACEs from a folder
 * tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;

namespace Data
{
    public static class sNTFS
    {
        public static int MaxFolders = 3;
        
        /// <summary>
        /// WNetAddConnection3 returns 0 on success or a Win32 error code. cNetUse is passed where
        /// the API takes its NETRESOURCE structure.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Auto, EntryPoint = "WNetAddConnection3")]
        public static extern int WNetAddConnection(IntPtr owner, cNetUse netResource, string password, string userId, int flags);

        [DllImport("Mpr.dll", CharSet = CharSet.Auto, EntryPoint = "WNetCancelConnection2")]
        internal static extern int WNetCancelConnection(
            [MarshalAs(UnmanagedType.LPTStr)] string name,
            [MarshalAs(UnmanagedType.U4)] int flags,
            [MarshalAs(UnmanagedType.Bool)] bool force);

        /// <summary>
        /// 0 - ADRights
        /// 1 - Basic
        /// 2 - Advanced
        /// </summary>
        /// <param name="rights"></param>
        /// <returns></returns>
        public static string RightsToString(int rights, int outputType = 0, bool consolidate = false)
        {
            // Synchronize is cleared first, so it is never named and does not keep an otherwise
            // empty mask from reading as None.
            const int ADS_RIGHT_SYNCHRONIZE = 1048576;

            // Remove the Synchronize flag
            rights = rights & ~ADS_RIGHT_SYNCHRONIZE;
            if (rights == 0) return "None";

            StringBuilder s = new StringBuilder();

            string[] names = null;
            int[] values = null;

            // outputType must be one of the three eRightsOutputType values, or values stays null.
            // The casts to int[] need enums with an int underlying type.
            switch (outputType)
            {
                case (int)eRightsOutputType.ADRights:
                    values = (int[])typeof(eADRights).GetEnumValues();
                    names = typeof(eADRights).GetEnumNames();
                    break;
                case (int)eRightsOutputType.Basic:
                    values = (int[])typeof(eADRightsBasic).GetEnumValues();
                    names = typeof(eADRightsBasic).GetEnumNames();
                    break;
                case (int)eRightsOutputType.Advanced:
                    values = (int[])typeof(eADRightsAdvanced).GetEnumValues();
                    names = typeof(eADRightsAdvanced).GetEnumNames();
                    break;
            }

            int leftovers = rights;

            // GetEnumValues sorts by unsigned value, so the widest masks are tested first. (rights
            // | v) == rights holds when every bit of v is in rights, so a member valued 0 always
            // matches. With consolidate, a matched mask's bits leave rights and masks inside it
            // are not named again. For values 1, 2 and 3 and rights 3, only the name for 3 is
            // listed; without consolidate all three are.
            for (int i = values.Length - 1; i >= 0; i--)
            {
                if ((rights | values[i]) == rights)
                {                    
                    // A double underscore becomes " / " and any other underscore a space, so
                    // Read__Write reads "Read / Write".
                    s.Append(names[i].Replace("__", " / ").Replace('_',' ') + ", ");
                    if (consolidate) rights -= values[i];
                    // leftovers keeps the bits that no matched member covers. Only the Basic
                    // output reports them, as a trailing "Special".
                    leftovers &= ~values[i];
                }
            }

            string t = (s.ToString() + (leftovers > 0 && outputType==(int)eRightsOutputType.Basic ? "Special" : "")).Trim();

            // Trim removes the space after the last ", " and this step drops the comma. Outside
            // Basic, rights that match no name give an empty string.
            if (t.EndsWith(",")) t = t.Substring(0, t.Length - 1);

            return t;
        }

        /// <summary>
        /// Returns the host between the leading \\ and the next backslash, so \\srv\share gives
        /// "srv". \\srv alone, or a string without the \\ prefix, gives "".
        /// </summary>
        public static string GetServerName(this string unc)
        {
            if (unc == null || unc.Length < 4 || !unc.StartsWith(@"\\"))
                return "";
            string t = unc.Substring(2);
            int p = t.IndexOf(@"\");
            if (p <= 0)
                return "";
            return t.Substring(0, p);
        }

        // \\server.and.path
        public static string GetPathFromUNC(this string unc)
        {
            if (unc == null || unc.Length < 4)
                return "";
            // The first two characters are skipped without checking that they are backslashes.
            // \\srv\share\dir gives share\dir, while \\srv\ or \\srv gives "".
            string t = unc.Substring(2);
            int p = t.IndexOf(@"\");
            if (p <= 0 || p + 1 >= t.Length)
                return "";
            return t.Substring(p + 1);
        }

        // server.domain.com
        public static string GetNetbiosName(this string unc)
        {
            if (sCore.Empty(unc))
                return "";
            // Cuts at the first dot, so server.domain.com gives "server". With no dot, or a dot in
            // first place, the input comes back unchanged.
            int p = unc.IndexOf(".");
            if (p <= 0)
                return unc;
            return unc.Substring(0, p);
        }

        public static ManagementObjectCollection GetShareSecurity(Domain domain, string serverName, string shareName)
        {
            try
            {
                ConnectionOptions options = new ConnectionOptions();
                // With no stored user name the connection runs as the current identity. Otherwise
                // the stored password is decrypted and sent with the user name.
                if (sCore.Empty(domain.UserName))
                {
                    options.Impersonation = ImpersonationLevel.Impersonate;
                }
                else
                {
                    options.Password = sEncryption.Decrypt(domain.Password);
                    options.Username = domain.UserName;
                }

                ManagementScope oms = new ManagementScope(@"\\" + serverName + @"\root\cimv2", options);

                oms.Connect();
                // Backslashes and single quotes are escaped so the share name stays inside the
                // quoted WQL literal.
                string safeShareName = (shareName ?? "").Replace(@"\", @"\\").Replace("'", @"\'");
                ObjectQuery oq = new ObjectQuery(string.Format(@"SELECT * FROM Win32_LogicalShareSecuritySetting WHERE Name='{0}'", safeShareName));
                ManagementObjectSearcher query = new ManagementObjectSearcher(oms, oq);

                return query.Get();
            }
            catch
            {
                // Any failure to connect or query gives null, which GetShareACL turns into an
                // empty list.
                return null;
            }
        }

        public static List<FileSystemAccessRule> GetShareACL(Domain domain, string ServerName, string shareName)
        {
            List<FileSystemAccessRule> acls = new List<FileSystemAccessRule>();

            ManagementObjectCollection managementObjectCollection = GetShareSecurity(domain, ServerName, shareName);
            if (managementObjectCollection == null) return acls;

            foreach (ManagementObject mo in managementObjectCollection)
            {
                ManagementBaseObject outParams = mo.InvokeMethod("GetSecurityDescriptor", null, null);
                ManagementBaseObject descriptor = (ManagementBaseObject)(outParams["Descriptor"]);
                ManagementBaseObject[] DACLs = (ManagementBaseObject[])(descriptor["DACL"]);
                foreach (ManagementBaseObject ace in DACLs)
                {
                    ManagementBaseObject Trustee = (ManagementBaseObject)(ace["Trustee"]);

                    // AceType 0 (allow) and 1 (deny) line up with AccessControlType.Allow and
                    // Deny, and the WMI AccessMask is cast to FileSystemRights bit for bit.
                    int AceType = Convert.ToInt32(ace["AceType"].ToString());
                    int rights = Convert.ToInt32(ace["AccessMask"].ToString());
                    int inheritance = Convert.ToInt32(ace["AceFlags"].ToString());
                    // AceFlags bits 1 and 2 are object and container inherit, which InheritanceFlags
                    // holds the other way round (ObjectInherit 2, ContainerInherit 1). Bits 4 and 8
                    // (no-propagate, inherit-only) are shifted down to PropagationFlags 1 and 2. For
                    // example, 11 gives inheritance 3 and pf 2.
                    int pf = ((inheritance / 4) & 3);
                    inheritance = ((inheritance & 1) << 1) | ((inheritance & 2) >> 1);

                    FileSystemAccessRule accessRule = new FileSystemAccessRule( Trustee["Name"].ToString(),
                                                                                (FileSystemRights)rights,
                                                                                (InheritanceFlags)inheritance,
                                                                                (PropagationFlags)pf,
                                                                                (AccessControlType)AceType);

                    acls.Add(accessRule);

                }

                // Returns after the first matching setting, so at most one DACL is read. An empty
                // collection gives an empty list.
                return acls;
            }

            return acls;
        }

        public static string CreateShare(string serverName, string shareName, string localPath, string description="")
        {
            // The drive colon becomes $ so the folder is checked through the server's
            // administrative share: D:\Data on srv is looked for at \\srv\D$\Data.
            // Win32_Share.Create still receives localPath unchanged.
            string path = @"\\" + serverName + @"\" + localPath.Replace(":","$");

            // Does the folder to be shared exist on the server, under its administrative share
            DirectoryInfo d = new DirectoryInfo(path);
            if (!d.Exists)
            {
                return "Folder Path Not Found";
            }

            // Create the share name on the server
            try
            {
                var connectoptions = new ConnectionOptions();
                var scope = new ManagementScope(@"\\" + serverName + @"\root\cimv2", connectoptions);
                var getOptions = new ObjectGetOptions();
                var manClass = new ManagementClass(scope, new ManagementPath("win32_share"), getOptions);
                var inputArgs = manClass.GetMethodParameters("Create");
                inputArgs["Description"] = description;
                inputArgs["Name"] = shareName;
                inputArgs["Path"] = localPath;
                inputArgs["Type"] = ResourceType.Disk;
                // Null values leave the user limit, password and share permissions to the
                // service's defaults, and SetShareACL can replace the permissions afterwards.
                // Default ConnectionOptions use the caller's own credentials.
                inputArgs["MaximumAllowed"] = null;
                inputArgs["Password"] = null;
                inputArgs["AccessMask"] = null;
                // Create reports a failure, such as a name already shared (22) or access denied (2),
                // in its ReturnValue.
                var outParams = manClass.InvokeMethod("Create", inputArgs, null);
                var returnValue = Convert.ToInt32(outParams["ReturnValue"]);
                return returnValue == 0 ? "" : "Cannot Create Share:  Win32_Share.Create returned " + returnValue;
            }
            catch(Exception ex)
            {
                return "Cannot Create Share:  " + ex.Message;
            }

        }

        public static string SetShareACL(string serverName, string shareName, List<FileSystemAccessRule> rules)
        {
            // The Win32_SecurityDescriptor, Win32_Trustee and Win32_Ace instances are built
            // locally and handed to SetShareInfo. DiscretionaryAclPresent marks the DACL as
            // present so it is applied. With an empty rules list the DACL is present but empty,
            // which under Windows rules grants no access.
            ManagementObject sd = new ManagementClass(new ManagementPath("Win32_SecurityDescriptor"), null);
            sd["ControlFlags"] = (int)ControlFlags.DiscretionaryAclPresent;
            List<ManagementObject> aces = new List<ManagementObject>();

            // Only the identity of each rule is used. Every account gets an allow ACE for Full
            // Control that inherits to files and folders, whatever the rule's rights, type or
            // flags.
            foreach (FileSystemAccessRule s in rules)
            {
                // What is the SID of the account to add?
                NTAccount account = new NTAccount(s.IdentityReference.Value);
                // Translate throws for a name that maps to no SID, and nothing here catches it, so
                // one such name ends the call before the share is touched.
                SecurityIdentifier securityIdentifier = (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));
                byte[] sidArray = new byte[securityIdentifier.BinaryLength];
                securityIdentifier.GetBinaryForm(sidArray, 0);

                // Create a trustee for the Win32 Security Descriptor.
                ManagementObject trustee = new ManagementClass(new ManagementPath("Win32_Trustee"), null);
                trustee["Name"] = account.Value;
                trustee["SID"] = sidArray;

                // Create an ace for the Win32 Security Descriptor that allows the account full control.
                ManagementObject ace = new ManagementClass(new ManagementPath("Win32_Ace"), null);
                ace["AccessMask"] = (int)FileSystemRights.FullControl;
                ace["AceFlags"] = AceFlags.ObjectInherit | AceFlags.ContainerInherit;
                ace["AceType"] = AceType.AccessAllowed;
                ace["Trustee"] = trustee;
                aces.Add(ace);
            }

            // The aces become the descriptor's DACL, which replaces the share's permissions.
            sd["DACL"] = aces.ToArray();
            // SetShareInfo takes MaximumAllowed, Description and Access in that order, so sd goes
            // last. Its ReturnValue is not read, and "" is returned once the call completes.
            ManagementObject share = new ManagementObject(@"\\" + serverName + @"\root\cimv2:Win32_Share.Name='" + shareName + "'");
            share.InvokeMethod("SetShareInfo", new object[] { null, null, sd });
            return "";
        }

        public static ManagementObjectCollection GetShares(Domain domain, string serverName)
        {
            try
            {
                ConnectionOptions options = new ConnectionOptions();
                ManagementScope oms = new ManagementScope(@"\\" + serverName + @"\root\cimv2", options);

                oms.Connect();
                // Type 0 selects disk shares, leaving out administrative shares such as C$ and
                // ADMIN$, and IPC$, whose types differ. Any failure gives null.
                ObjectQuery oq = new ObjectQuery(@"SELECT * FROM Win32_Share WHERE Type=0");
                ManagementObjectSearcher query = new ManagementObjectSearcher(oms, oq);

                return query.Get();
            }
            catch
            {
                return null;
            }
        }

        public static string GetWindowsId(this string aclIdentity)
        {
            if (aclIdentity == null) return "";
            int i = aclIdentity.IndexOf(@"\");
            if (i >= 0 && i + 1 < aclIdentity.Length)
            {
                aclIdentity = aclIdentity.Substring(i + 1);
            }
            return aclIdentity;
        }
        
        public static bool IsInherited(this DirectoryInfo folder)
        {
            DirectorySecurity directorySecurity = folder.GetAccessControl(AccessControlSections.Access);
            // Explicit rules only (includeExplicit true, includeInherited false). The result is
            // true when the folder carries no explicit access rule.
            AuthorizationRuleCollection collection = directorySecurity.GetAccessRules(true, false, typeof(NTAccount));
            return (collection.Count == 0);
        }

        /// <summary>
        /// Puts the DACL in canonical order: explicit denies, explicit allows, then the inherited
        /// entries in their own order.
        /// </summary>
        public static void CanonicalizeDacl(DirectorySecurity security)
        {
            // The DACL is rebuilt on a RawSecurityDescriptor made from the SDDL, because a RawAcl
            // keeps ACEs in the order they are inserted.
            RawSecurityDescriptor descriptor = new RawSecurityDescriptor(
                security.GetSecurityDescriptorSddlForm(AccessControlSections.Access));

            // Key 0 is explicit deny, object deny included; 1 is any other explicit ACE; 2 is
            // every inherited ACE. OrderBy is stable, so each group keeps its existing order.
            List<GenericAce> aces = descriptor.DiscretionaryAcl.Cast<GenericAce>()
                .OrderBy(x => (x.AceFlags & AceFlags.Inherited) != 0 ? 2 :
                    (x.AceType == AceType.AccessDenied || x.AceType == AceType.AccessDeniedObject) ? 0 : 1)
                .ToList();

            RawAcl dacl = new RawAcl(descriptor.DiscretionaryAcl.Revision, aces.Count);
            for (int i = 0; i < aces.Count; i++)
                dacl.InsertAce(i, aces[i]);
            descriptor.DiscretionaryAcl = dacl;
            // Only the in-memory security object changes. The folder stays as it was until the
            // caller applies the object, for example with SetAccessControl.
            security.SetSecurityDescriptorSddlForm(descriptor.GetSddlForm(AccessControlSections.Access),
                AccessControlSections.Access);
        }

        public static long Size(this DirectoryInfo folder)
        {
            // Sums the bytes of files directly inside the folder, then adds each subfolder's Size,
            // itself recursive, from parallel workers. This is why Interlocked.Add is used. An
            // unreadable subfolder makes the call throw, through PLINQ as an AggregateException.
            long total =    folder.EnumerateFiles()
                            .Aggregate(0L, (x, y) => x + y.Length);
            
            folder.EnumerateDirectories()
                .AsParallel().ForAll(x => Interlocked.Add(ref total, x.Size()));

            return total;
        }

        public static void NetUse(Domain domain)
        {
            // Connects to \\name\c$ on the domain's preferred server without a drive letter, using
            // the domain's user name and decrypted password. Flags 0 does not remember the
            // connection across logons.
            cNetUse netUse = new cNetUse
            {
                LocalName = null,
                RemoteName = string.Format(@"\\{0}\c$", GetNetbiosName(domain.PreferredServer)),
                Provider = null
            };

            int result = WNetAddConnection(IntPtr.Zero, netUse, sEncryption.Decrypt(domain.Password), domain.UserName, 0);
            // Both outcomes show a message box, and a failure then throws Win32Exception carrying
            // the returned code.
            if (result != 0)
            {
                MessageBox.Show("Cannot connect to " + GetNetbiosName(domain.PreferredServer));
                throw new Win32Exception(result);
            }
            else
            {
                MessageBox.Show("Connected to " + domain.PreferredServer);
            }
        }

        public static string GetSharePath(string unc)
        {
            DirectoryInfo d = new DirectoryInfo(unc);
            if (!d.Exists) return "";
            
            return d.FullName;
        }

        public static string GetShareUNCPath(string computerName, string shareName)
        {
            return string.Format(@"\\{0}\{1}", computerName.Trim(), shareName.Trim());
        }
        
        /// <summary>
        /// Walks the folders that tFolders.SelectSubFolders returns for topFolder and removes the
        /// explicit, non-inherited rules from each existing folder, its files or both, as the flags
        /// choose. process is read after each existing folder, so a caller that sets it false stops
        /// the walk once the current folder is finished.
        /// </summary>
        public static void DeleteACEs(Folder topFolder, bool deleteFolders, bool deleteFiles, ref bool process)
        {
            int a = 0;
            int b = 0;
            List<Folder> subFolders = tFolders.SelectSubFolders(topFolder, true);
            foreach (Folder f in subFolders)
            {
                DirectoryInfo d = new DirectoryInfo(f.FullName);
                if (d.Exists)
                {
                    if (deleteFolders)
                    {
                        // The explicit rules are copied into a list first, so removing them does
                        // not change the collection being enumerated.
                        List<FileSystemAccessRule> l = new cACL(d).Where(x => !x.IsInherited).ToList();
                        a += l.Count();

                        cACL c = new cACL(d);
                        foreach (FileSystemAccessRule rule in l)
                        {
                            c.Remove(rule);
                        }
                    }

                    if (deleteFiles)
                    {
                        foreach (FileInfo fil in d.GetFiles())
                        {
                            List<FileSystemAccessRule> l = new cFileACL(fil).Where(x => !x.IsInherited).ToList();
                            b += l.Count();

                            foreach (FileSystemAccessRule rule in l)
                            {
                                cFileACL c = new cFileACL(fil);
                                c.Remove(rule);
                            }
                        }
                    }

                    if (!process) break;
                }
            }
        }
    }
}
