using System;
using System.Collections.Generic;
using System.IO;

namespace Data
{
    /// <summary>
    /// The last ACL read for each file, keyed by full path.
    /// </summary>
    public static class tFiles
    {
        public static Dictionary<string, cFileACL> FileACLs = new Dictionary<string, cFileACL>();

        /// <summary>
        /// Reads the ACL of every file in the folders tFolders.SelectFolders gives. A profileId
        /// with no profile row takes only the folder and the folders below it.
        /// </summary>
        public static void SaveFilesACLs(int profileId, Folder folder, eSubFolders subFolders)
        {
            foreach (var f in tFolders.SelectFolders(tProfiles.GetRow(profileId), folder, subFolders))
            {
                var info = new DirectoryInfo(f.FullName);
                if (!info.Exists)
                    continue;
                foreach (var file in info.GetFiles())
                    lock (FileACLs)
                        FileACLs.Insert(file.FullName, new cFileACL(file));
                f.UpdatedFiles = DateTime.Now;
            }
        }
    }
}
