/*
 * Keeps a folder's access rules as a list that mirrors its DACL on disk. Rules holds the
 * DirectorySecurity working copy. Each change method edits Rules and then calls Refresh, which
 * writes Rules to the folder, reads the DACL back and rebuilds the list from it, so after a
 * successful Refresh the list shows what was read from disk. The constructors call Refresh(false),
 * which only reads. If the folder is missing or a read fails, Rules is null and Add and AddRange
 * do nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Data
{
    public class cFolderACL : List<FileSystemAccessRule>
    {
        private DirectoryInfo FolderInfo { get; set; }
        private DirectorySecurity Rules { get; set; }
        public string Owner { get; private set; }
        /// <summary>
        /// False when Rules is null, as it is for a missing folder or after a failed read.
        /// </summary>
        public bool BlockInheritance { get { return (Rules != null && Rules.AreAccessRulesProtected); } }

        /// <summary>
        /// Hides the list's setter, so through this type entries can only be read.
        /// </summary>
        public new FileSystemAccessRule this[int i] { get { return base[i]; } }

        public cFolderACL(string path)
        {
            FolderInfo = tFolders.GetFolderInfo(path);
            Refresh(false);
        }

        public cFolderACL(DirectoryInfo folderInfo)
        {
            FolderInfo = folderInfo;
            Refresh(false);
        }

        /// <summary>
        /// The default setAccess of true writes the working copy before reading; the mutating
        /// methods rely on that default to save each change.
        /// </summary>
        public void Refresh(bool setAccess = true)
        {
            if (FolderInfo != null && FolderInfo.Exists)
            {
                char mapLetter = ' ';
                var folder = FolderInfo.FullName;

                try
                {
                    // A path longer than 247 characters is reached through a drive letter mapped
                    // to sFS.GetPath of the full name, and the folder is then addressed as
                    // letter:\Name.
                    if (FolderInfo.FullName.Length > 247)
                    {
                        mapLetter = sFS.MapDrive(sFS.GetPath(FolderInfo.FullName));
                        folder = mapLetter + ":\\" + FolderInfo.Name;
                    }

                    // The in-memory Rules is written back, in canonical order, before the folder's
                    // DACL is read again.
                    if (setAccess)
                    {
                        if (!Rules.AreAccessRulesCanonical)
                        {
                            sNTFS.CanonicalizeDacl(Rules);
                        }

                        Directory.SetAccessControl(folder, Rules);
                    }

                    Rules = Directory.GetAccessControl(folder);
                    Clear();

                    if (Rules != null)
                    {
                        // The owner is read as an NTAccount name and passed through
                        // sNTFS.GetWindowsId; GetAccessRules(true, true, ...) returns both
                        // explicit and inherited rules.
                        Owner = sNTFS.GetWindowsId(Rules.GetOwner(typeof(NTAccount)).Value);

                        foreach (FileSystemAccessRule rule in Rules.GetAccessRules(true, true, typeof(NTAccount)))
                        {
                            // An inherited rule is kept only when tSettings.SyncInheritedFolders
                            // is set; explicit rules always pass this test.
                            if (!(rule.IsInherited && !tSettings.SyncInheritedFolders))
                            {
                                // A rule that passes is kept only if sCore.HasAnyBits accepts its
                                // rights against FullControl.
                                if (sCore.HasAnyBits(rule.FileSystemRights,
                                    FileSystemRights.FullControl))
                                {
                                    base.Add(rule);
                                }
                            }
                        }
                    }

                    return;
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("cFileACL() Error for " + FolderInfo.FullName + ":  " + ex.Message);
                    // A failed write goes to the caller, with the list and Rules as they were. After
                    // a failed read, a null Rules makes Add and AddRange no-ops until a later
                    // Refresh succeeds.
                    if (setAccess) throw;
                    Rules = null;
                    return;
                }
                finally
                {
                    sFS.UnmapDrive(mapLetter);
                }
            }

            // A null or missing folder clears the list and drops Rules.
            Clear();
            Rules = null;
        }

        public void Add(string account, FileSystemRights rights, AccessControlType controlType)
        {
            // Without inheritance or propagation flags, the new rule applies to this folder only.
            FileSystemAccessRule rule = new FileSystemAccessRule(account, rights, controlType);
            Add(rule);
        }

        public void Add(string account, FileSystemRights rights, InheritanceFlags iFlags,
            PropagationFlags pFlags, AccessControlType controlType)
        {
            FileSystemAccessRule rule = new FileSystemAccessRule(account, rights, iFlags, pFlags, controlType);
            Add(rule);
        }

        /// <summary>
        /// Merges the rule into Rules with AddAccessRule and writes it to disk at once through
        /// Refresh; a null rule, or a null Rules, is ignored.
        /// </summary>
        public new void Add(FileSystemAccessRule rule)
        {
            if (Rules == null || rule == null)
            {
                return;
            }

            Rules.AddAccessRule(rule);
            Refresh();
        }

        /// <summary>
        /// Every rule goes into Rules before a single Refresh, so the folder is written once for
        /// the whole batch.
        /// </summary>
        public new void AddRange(IEnumerable<FileSystemAccessRule> rules)
        {
            if (Rules == null || rules == null)
            {
                return;
            }

            foreach (var rule in rules)
            {
                Rules.AddAccessRule(rule);
            }

            Refresh();
        }

        /// <summary>
        /// SetAccessRule replaces the rules held for the same identity and control type with this
        /// one before the write.
        /// </summary>
        public void Change(FileSystemAccessRule rule)
        {
            Rules.SetAccessRule(rule);
            Refresh();
        }

        /// <summary>
        /// The index is ignored, because Refresh rebuilds the list in the order read from the DACL.
        /// </summary>
        public new void Insert(int index, FileSystemAccessRule rule)
        {
            Add(rule);
        }

        public new void InsertRange(int index, IEnumerable<FileSystemAccessRule> rules)
        {
            AddRange(rules);
        }

        public void Remove(string account,
            FileSystemRights rights, AccessControlType controlType)
        {
            FileSystemAccessRule rule = new FileSystemAccessRule(account, rights, controlType);
            Remove(rule);
        }

        /// <summary>
        /// Removes the matching rights from Rules, then writes to disk and rebuilds the list.
        /// </summary>
        public new void Remove(FileSystemAccessRule rule)
        {
            Rules.RemoveAccessRule(rule);
            Refresh();
        }

        /// <summary>
        /// An index outside 0..Count-1 is ignored and does not throw.
        /// </summary>
        public new void RemoveAt(int index)
        {
            if (index < Count && index >= 0)
            {
                Remove(this[index]);
            }
        }

        /// <summary>
        /// For example, index 1 and count 2 on three entries passes the check (1 + 2 &lt;= 3) and
        /// removes entries 1 and 2; Refresh then rebuilds the list from disk.
        /// </summary>
        public new void RemoveRange(int index, int count)
        {
            if ((index + count) <= Count && index >= 0 && count >= 0)
            {
                for (int i = index; i < (index + count); i++)
                {
                    Rules.RemoveAccessRule(this[i]);
                }

                base.RemoveRange(index, count);
                Refresh();
            }
        }

        /// <summary>
        /// Returns true for an empty list.
        /// </summary>
        public bool IsInherited()
        {
            foreach (var rule in this)
            {
                if (!rule.IsInherited)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Keys are list positions 0..Count-1, each mapped to that rule's identity name.
        /// </summary>
        public Dictionary<int, string> GetWindowsIds()
        {
            var list = new Dictionary<int, string>();

            int index = 0;
            foreach (var rule in this)
            {
                list.Add(index, rule.IdentityReference.Value);
                index += 1;
            }

            return list;
        }

        /// <summary>
        /// Returns the first entry whose identity matches case-insensitively, whose allow/deny type
        /// matches, and whose inherited flag equals isInherited rather than the rule's own flag.
        /// Rights are not compared. Returns -1 for a null rule or when nothing matches.
        /// </summary>
        public int GetIndex(FileSystemAccessRule rule, bool isInherited)
        {
            if (rule != null)
            {
                for (int index = 0; index < Count; index++)
                {
                    if (string.Equals(this[index].IdentityReference.Value,
                        rule.IdentityReference.Value, StringComparison.OrdinalIgnoreCase) &&
                        (this[index].AccessControlType == rule.AccessControlType) &&
                        this[index].IsInherited == isInherited)
                    {
                        return index;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Changes only the working copy; the folder is updated on the next Refresh that writes,
        /// such as the one a later Add makes.
        /// </summary>
        public void SetBlockInheritance(bool block, bool preserveInheritance)
        {
            if (Rules != null)
            {
                Rules.SetAccessRuleProtection(block, preserveInheritance);
            }
        }
    }
}
