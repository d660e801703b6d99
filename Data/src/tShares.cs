using System;
using System.Linq;
using System.Management;
using System.Security.AccessControl;

namespace Data {
    /// <summary>
    /// In-memory share table keyed by Id, plus the access rules read for each share, persisted to
    /// "&lt;DataDirectory&gt;\&lt;domain&gt;.shares.xml".
    /// </summary>
    public static class tShares {
        private static int LastId = 0;

        public static System.Collections.Generic.Dictionary<int, Data.Share> Shares = new System.Collections.Generic.Dictionary<int, Data.Share>();

        /// <summary>
        /// Access rules keyed by share Id; they are not exported, so after Import they exist only
        /// for shares read again by Save.
        /// </summary>
        public static System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<System.Security.AccessControl.FileSystemAccessRule>> ACLs = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<System.Security.AccessControl.FileSystemAccessRule>>();

        public static void Delete(int id) {
            Data.tShares.Shares.Remove(id);
        }

        public static Data.Share GetRow(int id) {
            Data.Share share = null;
            Data.tShares.Shares.TryGetValue(id, out share);
            return share;
        }

        public static Data.Share GetRow(string shareName, string serverName, int profileId) {
            return Data.tShares.Shares.Where(s => s.Value.ProfileId == profileId && s.Value.ComputerName == serverName && s.Value.Name == shareName).Select(s => s.Value).FirstOrDefault();
        }

        /// <summary>
        /// Returns null when no folder is found for the share, but an empty list when the folder
        /// exists and no rules are stored.
        /// </summary>
        public static System.Collections.Generic.List<Data.vACLUser> GetShareACL(Data.Share share) {
            System.Collections.Generic.List<Data.vACLUser> list = new System.Collections.Generic.List<Data.vACLUser>();
            Data.Folder folder = Data.tFolders.GetShare(share);
            
            if (folder == null) {
                return null;
            }
            
            System.Collections.Generic.List<System.Security.AccessControl.FileSystemAccessRule> list2 = Data.sCore.GetValue<int, System.Collections.Generic.List<System.Security.AccessControl.FileSystemAccessRule>>(Data.tShares.ACLs, share.Id);
            
            if (list2 != null) {
                list2.ForEach(
                    x => {
                        list.Add(new Data.vACLUser {
                            Rule = x,
                            Folder = folder
                        });
                    }
                );
            }
            
            return list;
        }

        public static System.Collections.Generic.List<Data.Share> Select(int profileId) {
            return Data.tShares.Shares.Where(s => s.Value.ProfileId == profileId).OrderBy(s => s.Value.Name).Select(s => s.Value).ToList();
        }

        public static System.Collections.Generic.List<Data.Share> SelectByServer(int profileId, string serverName) {
            return Data.tShares.Shares.Where(s => s.Value.ProfileId == profileId && s.Value.ComputerName == serverName).OrderBy(s => s.Value.Name).Select(s => s.Value).ToList();
        }

        /// <summary>
        /// Builds or refreshes a share from a WMI share object; the new share is not added to
        /// Shares here.
        /// </summary>
        private static Data.Share Insert(Data.Domain domain, System.Management.ManagementObject info, int profileId, string serverName) {
            string text = info.Properties["Name"].Value.ToString();
            Data.Share share = Data.tShares.GetRow(text, serverName, profileId);
            
            if (share == null) {
                share = new Data.Share();
                share.Id = System.Threading.Interlocked.Increment(ref Data.tShares.LastId);
                share.ComputerName = serverName;
                share.DomainId = domain.Id;
                share.IsEnabled = false;
                share.Name = text;
                share.ProfileId = profileId;
            }
            
            share.Path = info.Properties["Path"].Value.ToString();
            share.FolderPath = Data.sQuery.GetServerPath(serverName, share.Path);
            // A null AccessMask yields 983551; an unparsable one yields 0.
            share.Rights = (info.Properties["AccessMask"].Value == null ? (share.Rights = 983551) : Data.sCore.ParseInteger(info.Properties["AccessMask"].Value.ToString(), 0));
            return share;
        }

        /// <summary>
        /// Adds a share given by UNC path; Name holds the path part, Path and FolderPath the full
        /// UNC string, and Rights is reset to 0.
        /// </summary>
        public static Data.Share InsertNamed(Data.Domain domain, int profileId, string fullName) {
            string serverName = Data.sNTFS.GetServerName(fullName);
            string pathFromUNC = Data.sNTFS.GetPathFromUNC(fullName);
            Data.Share share = Data.tShares.GetRow(pathFromUNC, serverName, profileId);
            
            if (share == null) {
                share = new Data.Share {
                    Id = System.Threading.Interlocked.Increment(ref Data.tShares.LastId),
                    ComputerName = serverName,
                    DomainId = domain.Id,
                    IsEnabled = true,
                    Name = pathFromUNC,
                    ProfileId = profileId
                };
                
                // The lock guards only this insert; other readers and writers of Shares do not
                // take it.
                lock (Data.tShares.Shares) {
                    Data.sCore.Insert<int, Data.Share>(Data.tShares.Shares, share.Id, share);
                }
            }
            
            share.Path = fullName;
            share.FolderPath = fullName;
            share.Rights = 0;
            Data.Profile row = Data.tProfiles.GetRow(profileId);
            
            if (row != null) {
                // Marks the owning profile changed and inactive; local time is used here, while
                // profile creation uses UTC.
                row.Updated = System.DateTime.Now;
                row.IsActive = false;
            }
            
            return share;
        }

        public static System.Collections.Generic.List<Data.Share> Save(Data.Domain domain, int profileId) {
            System.Collections.Generic.List<Data.Share> list = new System.Collections.Generic.List<Data.Share>();
            // Reads every server already holding shares in this profile, so a server with no
            // stored shares is never queried here.
            System.Collections.Generic.IEnumerable<string> enumerable = Data.tShares.Select(profileId).Select(x => x.ComputerName).Distinct<string>();
            
            foreach (string serverName in enumerable) {
                list.AddRange(Data.tShares.Save(domain, profileId, serverName));
            }
            
            return list;
        }

        public static System.Collections.Generic.List<Data.Share> Save(Data.Domain domain, int profileId, string serverName) {
            System.Collections.Generic.List<Data.Share> list = new System.Collections.Generic.List<Data.Share>();
            // A null result from GetShares means nothing is returned and nothing changes for that
            // server.
            System.Management.ManagementObjectCollection shares = Data.sNTFS.GetShares(domain, serverName);
            
            if (shares != null) {
                foreach (System.Management.ManagementObject mo in shares) {
                    Data.Share share = Data.tShares.Insert(domain, mo, profileId, serverName);
                    list.Add(share);
                    // The rules are stored under the share Id, replacing any earlier list for that
                    // share.
                    System.Collections.Generic.List<System.Security.AccessControl.FileSystemAccessRule> shareACL = Data.sNTFS.GetShareACL(domain, serverName, share.Name);
                    Data.sCore.Insert<int, System.Collections.Generic.List<System.Security.AccessControl.FileSystemAccessRule>>(Data.tShares.ACLs, share.Id, shareACL);
                }
            }
            
            return list;
        }

        public static void Export(Data.Domain domain) {
            string fileName = Data.sCore.DataDirectory + "\\" + domain.Name + ".shares.xml";
            
            if (Data.tShares.Shares.Count == 0) {
                System.IO.File.Delete(fileName);
                return;
            }
            
            // Exports all shares in the table regardless of domain.
            Data.sCore.WriteXML(Data.sCore.ToValueList<int, Data.Share>(Data.tShares.Shares), fileName);
        }

        public static void Import(Data.Domain domain) {
            lock (Data.tShares.Shares) {
                Data.tShares.Shares.Clear();
                Data.tShares.LastId = 0;
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(Data.sCore.DataDirectory + "\\" + domain.Name + ".shares.xml");
                
                if (fileInfo.Exists) {
                    System.Collections.Generic.List<Data.Share> list = Data.sCore.ReadXML<System.Collections.Generic.List<Data.Share>>(fileInfo.FullName);
                    
                    foreach (Data.Share share in list) {
                        // Keeps LastId at the highest loaded Id so InsertNamed and Insert issue
                        // fresh Ids.
                        Data.tShares.LastId = Math.Max(share.Id, Data.tShares.LastId);
                        Data.sCore.Insert<int, Data.Share>(Data.tShares.Shares, share.Id, share);
                    }
                    
                    return;
                }
            }
        }
    }
}
