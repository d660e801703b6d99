/*
 * Keeps network shares in memory keyed by integer id, with each share's access rules in ACLs under
 * the same id. The per-server Save queries a server through sNTFS.GetShares and maps every WMI
 * object through the private Insert, which finds a share by name, server and profile or builds a
 * new one. It then stores the rules from sNTFS.GetShareACL. InsertNamed builds a share from a UNC
 * path instead and marks its profile as changed. Import and Export move Shares to and from the
 * domain's shares XML file, and GetShareACL pairs cached rules with the share's folder from
 * tFolders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.AccessControl;
using System.Threading;

namespace Data {
    public static class tShares {
        /// <summary>
        /// Import sets this to the largest imported id, so ids handed out afterwards do not collide
        /// with loaded shares.
        /// </summary>
        private static int LastId = 0;

        public static Dictionary<int, Share> Shares = new Dictionary<int, Share>();

        public static Dictionary<int, List<FileSystemAccessRule>> ACLs = new Dictionary<int, List<FileSystemAccessRule>>();

        public static void Delete(int id) {
            Shares.Remove(id);
        }

        public static Share GetRow(int id) {
            Share share = null;
            Shares.TryGetValue(id, out share);
            return share;
        }

        public static Share GetRow(string shareName, string serverName, int profileId) {
            // Name, server and profile must all match exactly, and null is returned when none
            // does.
            return Shares.Where(s => s.Value.ProfileId == profileId && s.Value.ComputerName == serverName && s.Value.Name == shareName).Select(s => s.Value).FirstOrDefault();
        }

        public static List<vACLUser> GetShareACL(Share share) {
            List<vACLUser> list = new List<vACLUser>();
            Folder folder = tFolders.GetShare(share);
            
            if (folder == null) {
                // Null here means no folder was found for the share, unlike the empty list
                // returned when the folder exists but no rules are cached.
                return null;
            }
            
            List<FileSystemAccessRule> rules = sCore.GetValue(ACLs, share.Id);
            
            if (rules != null) {
                rules.ForEach(
                    x => {
                        list.Add(new vACLUser {
                            Rule = x,
                            Folder = folder
                        });
                    }
                );
            }
            
            return list;
        }

        public static List<Share> Select(int profileId) {
            return Shares.Where(s => s.Value.ProfileId == profileId).OrderBy(s => s.Value.Name).Select(s => s.Value).ToList();
        }

        public static List<Share> SelectByServer(int profileId, string serverName) {
            return Shares.Where(s => s.Value.ProfileId == profileId && s.Value.ComputerName == serverName).OrderBy(s => s.Value.Name).Select(s => s.Value).ToList();
        }

        private static Share Insert(Domain domain, ManagementObject info, int profileId, string serverName) {
            // The WMI Name property, together with server and profile, forms the lookup key, and a
            // newly built share starts disabled.
            string shareName = info.Properties["Name"].Value.ToString();
            Share share = GetRow(shareName, serverName, profileId);
            
            if (share == null) {
                share = new Share();
                share.Id = Interlocked.Increment(ref LastId);
                share.ComputerName = serverName;
                share.DomainId = domain.Id;
                share.IsEnabled = false;
                share.Name = shareName;
                share.ProfileId = profileId;
            }
            
            // Path, FolderPath and Rights are refreshed on every call, whether the share was found
            // or newly built.
            share.Path = info.Properties["Path"].Value.ToString();
            share.FolderPath = sQuery.GetServerPath(serverName, share.Path);
            // A null AccessMask yields 983551; otherwise its text is parsed by sCore.ParseInteger
            // with 0 as the second argument.
            share.Rights = info.Properties["AccessMask"].Value == null ? 983551 : sCore.ParseInteger(info.Properties["AccessMask"].Value.ToString(), 0);
            return share;
        }

        public static Share InsertNamed(Domain domain, int profileId, string fullName) {
            string serverName = sNTFS.GetServerName(fullName);
            // The path part from sNTFS.GetPathFromUNC becomes the share Name and, with the server
            // name, the lookup key, and new shares made here start enabled.
            string pathFromUNC = sNTFS.GetPathFromUNC(fullName);
            Share share = GetRow(pathFromUNC, serverName, profileId);
            
            if (share == null) {
                share = new Share {
                    Id = Interlocked.Increment(ref LastId),
                    ComputerName = serverName,
                    DomainId = domain.Id,
                    IsEnabled = true,
                    Name = pathFromUNC,
                    ProfileId = profileId
                };
                
                lock (Shares) {
                    sCore.Insert(Shares, share.Id, share);
                }
            }
            
            // Path and FolderPath both hold the full UNC name and Rights is 0, unlike shares read
            // through WMI.
            share.Path = fullName;
            share.FolderPath = fullName;
            share.Rights = 0;
            Profile row = tProfiles.GetRow(profileId);
            
            if (row != null) {
                // The owning profile, if it exists, gets the current local time as Updated and is
                // set inactive.
                row.Updated = DateTime.Now;
                row.IsActive = false;
            }
            
            return share;
        }

        public static List<Share> Save(Domain domain, int profileId) {
            List<Share> list = new List<Share>();
            // Only servers that already have shares in this profile are queried, and Distinct
            // keeps any server from being queried twice.
            IEnumerable<string> serverNames = Select(profileId).Select(x => x.ComputerName).Distinct();
            
            foreach (string serverName in serverNames) {
                list.AddRange(Save(domain, profileId, serverName));
            }
            
            return list;
        }

        public static List<Share> Save(Domain domain, int profileId, string serverName) {
            List<Share> list = new List<Share>();
            ManagementObjectCollection shares = sNTFS.GetShares(domain, serverName);
            
            // When sNTFS returns a null collection the result is an empty list.
            if (shares != null) {
                foreach (ManagementObject mo in shares) {
                    Share share = Insert(domain, mo, profileId, serverName);
                    list.Add(share);
                    List<FileSystemAccessRule> shareACL = sNTFS.GetShareACL(domain, serverName, share.Name);
                    // The rules are stored under the share's id, which is where GetShareACL reads
                    // them.
                    sCore.Insert(ACLs, share.Id, shareACL);
                }
            }
            
            return list;
        }

        public static void Export(Domain domain) {
            string fileName = sCore.DataDirectory + "\\" + domain.Name + ".shares.xml";
            
            // With no shares the file is deleted instead of written, and File.Delete does nothing
            // when the file is absent.
            if (Shares.Count == 0) {
                File.Delete(fileName);
                return;
            }
            
            sCore.WriteXML(sCore.ToValueList(Shares), fileName);
        }

        public static void Import(Domain domain) {
            // Clearing and reloading run under the Shares lock, while LastId ends at the largest
            // imported id, or 0 without a file.
            lock (Shares) {
                Shares.Clear();
                LastId = 0;
                FileInfo fileInfo = new FileInfo(sCore.DataDirectory + "\\" + domain.Name + ".shares.xml");
                
                if (fileInfo.Exists) {
                    List<Share> list = sCore.ReadXML<List<Share>>(fileInfo.FullName);
                    
                    foreach (Share share in list) {
                        LastId = Math.Max(share.Id, LastId);
                        sCore.Insert(Shares, share.Id, share);
                    }
                    
                    return;
                }
            }
        }
    }
}
