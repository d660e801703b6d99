/*
 * Reads and caches the access control list of each scanned folder, keyed by full path, and turns
 * those rules into display rows. SaveACLs fills FolderACLs from the folders that
 * tFolders.SelectFolders returns, so subfolders are only covered once tFolders has scanned them.
 * SelectByFolders pairs each cached rule with its folder. SelectDisplay turns those pairs into
 * vACE rows, optionally expanding groups into their members and merging one identity's rows per
 * folder into a single effective row. Export writes the cache to an XML file, and GetInheritedFrom
 * walks up the folder tree to find which ancestor set an inherited rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.Diagnostics;

namespace Data
{
    public static class tACLs
    {
        /// <summary>
        /// Maps each full folder path to the ACL read for it; SaveACLs' parallel workers write to
        /// it while holding a lock on the dictionary itself.
        /// </summary>
        public static Dictionary<string, cACL> FolderACLs = new Dictionary<string, cACL>();
        /// <summary>
        /// SaveACLs resets this to false when it starts and checks it before each folder; the
        /// display methods below check tFolders.CancelSave instead.
        /// </summary>
        public static bool CancelSave = false;


        /// <summary>
        /// Returns null when no ACL has been read for the path; the key lookup uses the
        /// dictionary's default, case-sensitive string comparison.
        /// </summary>
        public static cACL GetRow(String path)
        {
            cACL row = null;
            FolderACLs.TryGetValue(path, out row);
            return row;
        }
        /// <summary>
        /// Flattens the cached rules of the given folders into one list, in folder order and then
        /// rule order. A folder with no cached ACL, or a null one, adds no rows.
        /// </summary>
        public static List<vACLUser> SelectByFolders(List<Folder> folders)
        {
            List<vACLUser> list = new List<vACLUser>();
            cACL acl = null;
            foreach (var folder in folders)
            {
                if (FolderACLs.TryGetValue(folder.FullName, out acl) && acl != null)
                {
                    acl.ForEach(x => list.Add(new vACLUser() { Rule = x, Folder = folder }));
                }
            }
            return list;
        }
        /// <summary>
        /// Each vACE gets its position in aclUser as its index. User returns these rows unchanged,
        /// and BreakOut_Groups expands each group one level without recursion. Every other view
        /// type expands nested groups fully, and User_Effective then merges the expanded rows into
        /// one per identity and folder.
        /// </summary>
        public static IQueryable<vACE> SelectDisplay(List<vACLUser> aclUser, Domain domain, eViewType displayType)
        {
            var ACL = aclUser.Select((x,index)=> new vACE(x.Rule, x.Folder, domain, index, "")).AsQueryable();
            if (displayType == eViewType.User)
                return ACL;
            if (displayType == eViewType.BreakOut_Groups)
                return UserOnlyRights(domain, ACL, false);
            else
            {
                // UserOnlyRights returns rows sorted by Path and then WindowsId, which the merge
                // needs, because it only joins rows that sit next to each other.
                ACL = UserOnlyRights(domain, ACL, true);
                if (displayType == eViewType.User_Effective)
                    return UserConsolidatedRights(ACL).AsQueryable();
                return ACL;
            }
        }
        /// <summary>
        /// Replaces each group entry with one row per member and sets Group to the group that
        /// granted the access. Groups whose DN starts with CN=Domain Users or CN=Users stay as a
        /// single row. Some entries vanish from the result: a group with no known members, and
        /// members that are not found or are neither user nor group, produce no row. Stops early on
        /// tFolders.CancelSave and returns what it has so far. outerGroups holds the DNs of the groups
        /// already being expanded further out, so groups nested in each other are not expanded again.
        /// </summary>
        private static IQueryable<vACE> UserOnlyRights(Domain domain, IQueryable<vACE> ACL, bool recurse, List<string> outerGroups = null)
        {
            List<vACE> list = new List<vACE>();
            foreach (var ace in ACL)
            {
                if (tFolders.CancelSave)
                    break;

                // These are prefix tests that ignore case, so any group whose DN begins with
                // CN=Users, for example CN=UsersOfSales, also stays as one row, just like
                // non-group entries.
                if (ace.Class == "group" && !ace.DistinguishedName.StartsWith("CN=Domain Users", StringComparison.CurrentCultureIgnoreCase) && !ace.DistinguishedName.StartsWith("CN=Users", StringComparison.CurrentCultureIgnoreCase))
                {
                    var info = tGroups.GetInfoByDN(ace.DistinguishedName);
                    if (info != null && !info.member.Empty())
                    {
                        foreach (var member in info.member)
                        {
                            var user = tUsers.GetByDN(member);
                            if (user != null)
                            {
                                // Only the identity fields set below are changed on the copy, so
                                // the member row keeps whatever else the group entry's copy holds.
                                var newRow = ace.GetCopy();

                                if (user.Class == "user")
                                {
                                    newRow.Approver = ace.Approver;
                                    newRow.Class = "user";
                                    newRow.Department = user.Department;
                                    newRow.DistinguishedName = user.DistinguishedName;
                                    newRow.FirstName = user.FirstName;
                                    // Group records the LDAPName of the group whose entry granted
                                    // the access.
                                    newRow.Group = ace.LDAPName;
                                    newRow.IsEnabled = user.IsEnabled;
                                    newRow.LastName = user.LastName;
                                    newRow.LDAPName = user.Name;
                                    newRow.Manager = user.Manager;
                                    newRow.Title = user.Title;
                                    newRow.UserId = user.Id;
                                    newRow.WindowsId = user.WindowsId;
                                    list.Add(newRow);
                                }
                                else if (user.Class == "group")
                                {
                                    newRow.Approver = ace.Approver;
                                    newRow.Class = "group";
                                    newRow.DistinguishedName = user.DistinguishedName;
                                    newRow.Group = ace.LDAPName;
                                    newRow.LDAPName = user.Name;
                                    newRow.UserId = user.Id;
                                    newRow.WindowsId = user.WindowsId;

                                    // With recurse, each nested group is expanded in turn, so
                                    // Group ends up naming the nearest enclosing group. A group
                                    // that encloses this one stays a single row.
                                    if (recurse && (outerGroups == null || !outerGroups.Contains(user.DistinguishedName)))
                                        list.AddRange(UserOnlyRights(domain, new List<vACE> { newRow }.AsQueryable(), true, (outerGroups ?? new List<string>()).Concat(new[] { ace.DistinguishedName }).ToList()));
                                    else
                                        list.Add(newRow);
                                }
                            }
                        }
                    }
                }
                else
                    list.Add(ace);
            }
            // Each call sorts its own result, so rows from a recursive call are sorted again here
            // together with the rest.
            return list.OrderBy(x => x.Path).ThenBy(y => y.WindowsId).AsQueryable();
        }
        /// <summary>
        /// Merges adjacent rows that share a WindowsId and Path, both compared ignoring case, into
        /// one row copied from the first of them. The merged row has ACType 0 and is IsInherited
        /// only if every merged row was inherited. Empty input returns an empty list.
        /// </summary>
        private static List<vACE> UserConsolidatedRights(IQueryable<vACE> ACL)
        {
            List<vACE> consolidated = new List<vACE>();

            if (ACL.Count() == 0)
                return consolidated;

            int rights = 0;
            int deny = 0;
            int inheritedAllow = 0;
            int inheritedDeny = 0;
            bool isInherited = true;
            string windowsId = null;
            string path = null;

            vACE row = new vACE();

            foreach (var ace in ACL)
            {
                if (tFolders.CancelSave)
                    break;

                // A change of identity or folder closes the current group; the first row only
                // opens one, because windowsId is still null.
                if (windowsId == null || !windowsId.Equals(ace.WindowsId, StringComparison.CurrentCultureIgnoreCase) || !path.Equals(ace.Path, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (windowsId != null)
                    {
                        // An explicit deny beats everything, an explicit allow beats an inherited
                        // deny, and an inherited allow survives only where no inherited deny
                        // applies. Example: inheritedAllow 0111, inheritedDeny 0010, rights 1000,
                        // deny 0001 gives ((0111 & 1101) | 1000) & 1110 = 1100.
                        row.Rights = (((inheritedAllow & (~inheritedDeny)) | rights) & (~deny));
                        row.ACType = 0;
                        row.IsInherited = isInherited;
                        consolidated.Add(row);
                    }
                    inheritedDeny = inheritedAllow = deny = rights = 0;
                    windowsId = ace.WindowsId;
                    path = ace.Path;
                    isInherited = true;
                    row = ace.GetCopy();
                }

                // ACType 0 rows add to the allow masks and ACType 1 rows to the deny masks, split
                // by IsInherited; rows with any other ACType add to no mask but still count
                // towards isInherited.
                if (ace.ACType == 0 && !ace.IsInherited)
                    rights = ace.Rights | rights;
                else if (ace.ACType == 0 && ace.IsInherited)
                    inheritedAllow = ace.Rights | inheritedAllow;
                else if (ace.ACType == 1 && !ace.IsInherited)
                    deny = ace.Rights | deny;
                else if (ace.ACType == 1 && ace.IsInherited)
                    inheritedDeny = ace.Rights | inheritedDeny;
                isInherited = isInherited && ace.IsInherited;
            }

            // Closes the last group, for which the loop never sees a change.
            row.Rights = (((inheritedAllow & (~inheritedDeny)) | rights) & (~deny));
            row.ACType = 0;
            row.IsInherited = isInherited;
            consolidated.Add(row);
            return consolidated;
        }
        /// <summary>
        /// Reads in parallel the ACL of every folder that SelectFolders returns for the profile,
        /// top folder and subfolder choice. Setting CancelSave skips folders whose worker has not
        /// started yet; folders already being read finish and are stored.
        /// </summary>
        public static void SaveACLs(Profile profile, Folder topFolder, eSubFolders subFolders)
        {
            Trace.WriteLine("Folder Permissions for " + (topFolder == null ? " ALL " : topFolder.FullName) + " is starting...");
            CancelSave = false;

            var folders = tFolders.SelectFolders(profile, topFolder, subFolders);
            Parallel.ForEach(folders, (folder) =>
            {
                if (!CancelSave && folder != null)
                {
                    // Each folder's own ACL is read, whatever its path holds.
                    cACL acl = new cACL(folder.FullName);

                    // Workers run concurrently, so each insert takes the lock that Export also
                    // holds.
                    lock (FolderACLs)
                        FolderACLs.Insert(folder.FullName, acl);

                    // The folder row records whether its ACL inherits and when it was last read.
                    folder.IsInherited = acl.IsInherited();
                    folder.UpdatedACL = DateTime.Now;
                }
            });
            Trace.WriteLine("...Folder Permissions for " + (topFolder == null ? " ALL " : topFolder.FullName) + " has ended");
        }
        /// <summary>
        /// Writes one cRule per rule, tagged with its ACL's Path, to the domain's folderACLs.xml
        /// file in the data directory; an empty cache writes nothing and leaves any earlier file in
        /// place.
        /// </summary>
        public static void Export(Domain domain)
        {
            // The same lock as SaveACLs' inserts, so no worker changes the dictionary while it is
            // written.
            lock (FolderACLs)
            {
                if (FolderACLs.Count == 0)
                    return;

                var file = sCore.DataDirectory + "\\" + domain.Name + ".folderACLs.xml";
                var list = new List<cRule>();
                foreach (var acl in FolderACLs)
                    foreach (var rule in acl.Value)
                        list.Add(new cRule(acl.Value.Path, rule));
                sCore.WriteXML(list, file);
            }
        }
        /// <summary>
        /// Returns the Name of the nearest ancestor that holds an explicit rule with the same
        /// identity, access type and exact rights as targetRule. It returns an empty string when
        /// the rule is explicit, an ancestor has no cached ACL, or the walk ends without a match.
        /// </summary>
        public static string GetInheritedFrom(Folder folder, FileSystemAccessRule targetRule)
        {
            if (!targetRule.IsInherited)
                return "";

            var parentFound = false;
            // Share roots are inserted with ParentId -1, so the walk stops after checking the
            // root. Example: for a rule on share\a\b that was set on the root, a is checked and
            // fails, then the root matches and its Name is returned.
            while (folder.ParentId >= 1 && !parentFound)
            {
                folder = tFolders.GetRow(folder.ParentId);
                var folderACL = GetRow(folder.FullName);
                if (folderACL == null)
                    return "";
                foreach (var rule in folderACL)
                {
                    // Rights must match exactly, so an ancestor rule granting a superset of the
                    // rights does not count.
                    if (rule.IdentityReference.Value == targetRule.IdentityReference.Value &&
                        rule.AccessControlType == targetRule.AccessControlType &&
                        !rule.IsInherited &&
                        rule.FileSystemRights == targetRule.FileSystemRights)
                    {
                        parentFound = true;
                    }
                }
            }
            if (!parentFound)
                return "";
            return folder.Name;
        }
    }
}
