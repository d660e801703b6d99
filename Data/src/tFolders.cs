/*
 * Scans the directory trees behind a profile's shares and keeps an in-memory index of every folder
 * found, by Id, by full path and, for share roots, by share Id. SaveShare inserts the root with
 * ParentId -1, and SaveSubFolders walks the tree in parallel, recording each folder's child paths
 * in SubFolders. SelectSubFolders later reads that index back without touching the disk. Insert
 * reuses the row already held for a path, so rescans refresh rows in place and keep their Ids.
 * Export and Import save the index to, and reload it from, XML files in the data directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Diagnostics;

namespace Data
{
    /// <summary>
    /// Folder index built by scanning shares. Folders, FoldersByPath and FoldersByShare are guarded
    /// by LockFolders, and SubFolders and FolderInfo are each locked on themselves.
    /// </summary>
    public static class tFolders
    {
        /// <summary>
        /// Maps each full path to its folder row; Insert keeps one row per path, which keeps Ids
        /// stable across rescans.
        /// </summary>
        public static Dictionary<string, Folder> FoldersByPath = new Dictionary<string, Folder>();
        /// <summary>
        /// Maps each share Id to that share's root folder row, the one inserted with ParentId -1.
        /// </summary>
        public static Dictionary<int, Folder> FoldersByShare = new Dictionary<int, Folder>();
        public static Dictionary<int, Folder> Folders = new Dictionary<int, Folder>();
        /// <summary>
        /// Maps each folder Id to the full paths of all its child directories as listed at the last
        /// scan, including system and reparse-point folders that never get a row.
        /// </summary>
        public static Dictionary<int, List<String>> SubFolders = new Dictionary<int, List<string>>();
        /// <summary>
        /// Maps each full path to the DirectoryInfo from the last scan; Import does not fill it.
        /// </summary>
        public static Dictionary<String, DirectoryInfo> FolderInfo = new Dictionary<string, DirectoryInfo>();
        /// <summary>
        /// Holds the highest Id handed out so far; Insert raises it atomically, and Import sets it
        /// to the largest loaded Id.
        /// </summary>
        public static int LastId = 0;
        /// <summary>
        /// Serves only as a lock object.
        /// </summary>
        public static object LockFolders = true;
        /// <summary>
        /// SaveProfile resets this flag; SaveSubFolders and the display code in tACLs check it.
        /// </summary>
        public static bool CancelSave = false;
        public static int? Count = null;


        public static Folder GetRow(string fullName)
        {
            lock (LockFolders)
            {
                Folder row;
                FoldersByPath.TryGetValue(fullName, out row);
                return row;
            }
        }
        public static Folder GetRow(int id)
        {
            lock (LockFolders)
            {
                Folder row;
                Folders.TryGetValue(id, out row);
                return row;
            }
        }
        public static DirectoryInfo GetFolderInfo(string fullName)
        {
            lock (FolderInfo)
            {
                DirectoryInfo info;
                FolderInfo.TryGetValue(fullName, out info);
                return info;
            }
        }
        public static List<string> GetSubfolders(int id)
        {
            lock (SubFolders)
            {
                List<string> paths;
                SubFolders.TryGetValue(id, out paths);
                return paths;
            }
        }
        /// <summary>
        /// Returns the cached root for the share, or else scans just the root folder without its
        /// children, returning null when the share path does not exist. SaveShare's Insert locks
        /// LockFolders again on the same thread, which Monitor allows.
        /// </summary>
        public static Folder GetShare(Share share)
        {
            lock (LockFolders)
            {
                Folder row;
                FoldersByShare.TryGetValue(share.Id, out row);
                if (row == null)
                    return SaveShare(share, false);
                else
                    return row;
            }
        }


        /// <summary>
        /// Returns null for a directory that does not exist. A known path keeps its row and Id and
        /// has its fields refreshed, while a new path gets the next Id. A null share gives ShareId
        /// 0.
        /// </summary>
        public static Folder Insert(Share share, int parentId, DirectoryInfo folder)
        {
            if (!folder.Exists)
                return null;

            Folder row;
            lock (LockFolders)
            {
                if (!FoldersByPath.TryGetValue(folder.FullName, out row))
                {
                    row = new Folder();
                    row.Approver = "";
                    row.Id = Interlocked.Increment(ref LastId);
                    row.Size = null;
                    FoldersByPath.Add(folder.FullName, row);
                    Folders.Add(row.Id, row);
                }
                // Only rows inserted with parentId -1 become share roots.
                if (share != null && parentId == -1)
                    FoldersByShare.Insert(share.Id, row);
            }
            lock (FolderInfo)
                FolderInfo.Insert(folder.FullName, folder);

            // The owner and the inheritance flag are read inside a try; a failure, such as a SID
            // that cannot be translated to an account name, leaves them as they were.
            try
            {
                var security = folder.GetAccessControl(AccessControlSections.Owner);
                row.Owner = security.GetOwner(typeof(NTAccount)).Value;
                row.InheritanceIsBlocked = folder.GetAccessControl(AccessControlSections.Access).AreAccessRulesProtected;
            }
            catch { }

            // The approver is looked up by exact full path; an empty string means there is none.
            var approver = tApprovers.GetRow(folder.FullName);
            row.Approver = approver == null ? "" : approver.Name;
            row.Attributes = (int)folder.Attributes;
            row.CreationTime = folder.CreationTimeUtc;
            row.FullName = folder.FullName;
            row.IsActive = true;
            row.LastAccessTime = folder.LastAccessTimeUtc;
            row.LastWriteTime = folder.LastWriteTimeUtc;
            row.Name = folder.Name;
            row.ParentId = parentId;
            row.ShareId = share == null ? 0 : share.Id;
            row.Updated = DateTime.Now;
            return row;
        }


        /// <summary>
        /// Returns the root folders of the profile's shares, sorted by Name. Shares whose path is
        /// missing are left out, and roots not yet known are scanned without their subfolders.
        /// </summary>
        public static List<Folder> SelectShares(int profileId)
        {
            var shares = tShares.Select(profileId);
            var folders = new List<Folder>();
            foreach (var share in shares)
            {
                var shareFolder = GetShare(share);
                if (shareFolder != null)
                    folders.Add(shareFolder);
            }
            return folders.OrderBy(x => x.Name).ToList();
        }
        /// <summary>
        /// With no topFolder, repeats the selection for each share root of the profile; with
        /// neither topFolder nor profile, returns an empty list. Otherwise it returns topFolder
        /// first, followed by nothing more for Top, every descendant for All, and only direct
        /// children for any other value.
        /// </summary>
        public static List<Folder> SelectFolders(Profile profile, Folder topFolder, eSubFolders folderDisplay)
        {
            var folders = new List<Folder>();
            if (topFolder == null && profile != null)
            {
                var shares = SelectShares(profile.Id);
                foreach (var share in shares)
                    folders.AddRange(SelectFolders(profile, share, folderDisplay));
                return folders;
            }

            if (topFolder != null)
            {
                folders.Add(topFolder);
                if (folderDisplay != eSubFolders.Top)
                    folders.AddRange(SelectSubFolders(topFolder, folderDisplay == eSubFolders.All));
            }
            return folders;
        }
        /// <summary>
        /// Child paths without a folder row are skipped. Each call looks at no more than
        /// sNTFS.MaxFolders child paths, counting skipped ones. With MaxFolders 100, a folder with
        /// 150 children lists at most the first 100 in its recorded list, and each of those applies
        /// the limit again.
        /// </summary>
        public static List<Folder> SelectSubFolders(Folder folder, bool recurse)
        {
            var list = new List<Folder>();
            var childPaths = GetSubfolders(folder.Id);
            if (childPaths == null)
                return list;

            var count = 0;
            foreach (var f in childPaths)
            {
                try
                {
                    var subFolder = GetRow(f);
                    if (subFolder != null)
                    {
                        list.Add(subFolder);
                        if (recurse)
                            list.AddRange(SelectSubFolders(subFolder, true));
                    }
                }
                catch { }

                count++;
                if (count >= sNTFS.MaxFolders)
                    break;
            }
            return list;
        }


        /// <summary>
        /// Rescans every share of the profile in full, refreshing existing rows and adding new
        /// folders; folders that have disappeared keep their rows in Folders and FoldersByPath.
        /// </summary>
        public static void SaveProfile(Domain domain, Profile profile)
        {
            CancelSave = false;
            Trace.WriteLine("Folder update for profile " + profile.Name + " is starting...");

            var shares = tShares.Select(profile.Id);

            shares.ForEach(x => SaveShare(x, true));

            profile.IsActive = true;
            profile.Updated = DateTime.Now;
            Trace.WriteLine("...Folder update for profile " + profile.Name + " has ended");
        }
        /// <summary>
        /// Rescans the whole share the folder belongs to, not just the folder itself; a null folder
        /// or an unknown ShareId does nothing.
        /// </summary>
        public static void SaveFolder(Folder folder)
        {
            if (folder == null)
                return;

            var share = tShares.GetRow(folder.ShareId);
            if (share != null)
                SaveShare(share, true);
        }


        /// <summary>
        /// Resolves the share's path with sQuery.GetServerPath and inserts the root. With recurse,
        /// it sets the root's Count to the number of descendant folders at every depth. Example: a
        /// root holding a, with a holding b, gets Count 2, and a gets Count 1.
        /// </summary>
        private static Folder SaveShare(Share share, bool recurse = true)
        {
            var path = sQuery.GetServerPath(share.ComputerName, share.Path);
            var info = new DirectoryInfo(path);
            var folder = Insert(share, -1, info);
            if (folder != null)
            {
                if (recurse)
                {
                    var folders = SaveSubFolders(share, folder, info);
                    folder.Count = folders.Count;
                }
            }
            return folder;
        }
        /// <summary>
        /// Returns rows for every folder below info, children and deeper descendants alike, in no
        /// fixed order, because children are scanned in parallel.
        /// </summary>
        private static List<Folder> SaveSubFolders(Share share, Folder parent, DirectoryInfo info)
        {
            var folderList = new List<Folder>();
            // On cancel, folders not yet reached are skipped, but those already started finish.
            if (!info.Exists || CancelSave)
                return folderList;

            DirectoryInfo[] foldersToUpdate = null;
            try
            {
                foldersToUpdate = info.GetDirectories();
                // Nothing is recorded for a folder with no children, so GetSubfolders returns null
                // for it; a list from an earlier scan is dropped.
                lock (SubFolders)
                    if (foldersToUpdate.Count() > 0)
                        SubFolders.Insert(parent.Id, foldersToUpdate.Select(x => x.FullName).ToList());
                    else
                        SubFolders.Remove(parent.Id);
            }
            catch (Exception ex)
            {
                // A directory that cannot be listed returns no rows and keeps its SubFolders entry
                // from the previous scan.
                Trace.WriteLine("SaveSubFolders GetDirectories Error for " + info.FullName + "\r\n" + ex.Message);
                return folderList;
            }
            // Each child is scanned on its own worker, and each worker recurses with its own
            // Parallel.ForEach; folderList is shared between them, hence the locks.
            Parallel.ForEach(foldersToUpdate, (folder) =>
            {
                try
                {
                    // System folders and reparse points such as junctions get no row and are not
                    // walked into, though their paths stay in SubFolders.
                    if (!CancelSave && ((folder.Attributes & (FileAttributes.System | FileAttributes.ReparsePoint)) == 0))
                    {
                        var row = Insert(share, parent.Id, folder);
                        lock (folderList)
                            folderList.Add(row);
                        var children = SaveSubFolders(share, row, folder);
                        // Count is the number of descendants the child scan returned.
                        row.Count = children.Count;
                        lock (folderList)
                            folderList.AddRange(children);
                    }
                }
                catch (PathTooLongException)
                {
                    // Errors are logged with the parent directory's path, and only that child's
                    // subtree is lost.
                    Trace.WriteLine("Folder Sync Error:\r\n" + info.ToString() + "\r\nPath Too Long Exception");
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Folder Sync Error:\r\n" + info.ToString() + "\r\n" + ex.ToString());
                }
            });
            return folderList;
        }
        /// <summary>
        /// Sums file lengths recursively, counting system folders and reparse points as 0. Errors
        /// from listing a directory are not caught here.
        /// </summary>
        public static Int64 GetSize(DirectoryInfo info)
        {
            if (!info.Exists || (info.Attributes & (FileAttributes.System | FileAttributes.ReparsePoint)) != 0)
                return 0;

            long size = 0;
            foreach (var file in info.GetFiles())
                size += file.Length;
            foreach (var dir in info.GetDirectories())
                size += GetSize(dir);
            return size;
        }

        /// <summary>
        /// Writes the domain's folders.xml file and then its subfolders.xml file. An empty Folders
        /// writes neither file, and an empty SubFolders skips the second. Here LockFolders is taken
        /// before SubFolders.
        /// </summary>
        public static void Export(Domain domain)
        {
            lock (LockFolders)
            {
                if (Folders.Count == 0)
                    return;
                var file = sCore.DataDirectory + "\\" + domain.Name + ".folders.xml";
                sCore.WriteXML(Folders.ToValueList(), file);
                if (SubFolders.Count == 0)
                    return;
                file = sCore.DataDirectory + "\\" + domain.Name + ".subfolders.xml";
                lock (SubFolders)
                    sCore.WriteXML(SubFolders.ToKeyValueList(), file);
            }
        }
        /// <summary>
        /// Replaces the folder index with the saved one and clears UpdatedACL, UpdatedFiles and
        /// Size on every loaded folder. LastId becomes the largest loaded Id, so after loading Ids
        /// 1 to 40 the next Insert hands out 41. FolderInfo is left unchanged.
        /// </summary>
        public static bool Import(Domain domain)
        {
            var file = sCore.DataDirectory + "\\" + domain.Name + ".folders.xml";
            var info = new FileInfo(file);
            // True when both files were there and loaded.
            var imported = info.Exists;
            if (info.Exists)
            {
                lock (LockFolders)
                {
                    LastId = 0;
                    Folders.Clear();
                    FoldersByPath.Clear();
                    FoldersByShare.Clear();
                    var folders = sCore.ReadXML<List<Folder>>(info.FullName);
                    foreach (var folder in folders)
                    {
                        folder.UpdatedACL = null;
                        folder.UpdatedFiles = null;
                        folder.Size = null;
                        Folders.Add(folder.Id, folder);
                        FoldersByPath.Insert(folder.FullName, folder);
                        if (folder.ParentId == -1)
                            FoldersByShare.Insert(folder.ShareId, folder);
                        LastId = Math.Max(LastId, folder.Id);
                    }
                }
            }

            // SubFolders is replaced only when its file exists; otherwise the current entries
            // stay.
            file = sCore.DataDirectory + "\\" + domain.Name + ".subfolders.xml";
            info = new FileInfo(file);
            if (info.Exists)
            {
                lock (SubFolders)
                {
                    SubFolders.Clear();
                    var folders = sCore.ReadXML<List<cKeyValue<int, List<string>>>>(info.FullName);
                    foreach (var folder in folders)
                        SubFolders.Insert(folder.Key, folder.Value);
                }
            }
            return imported && info.Exists;
        }
    }
}
