using System;
using System.Linq;

namespace Data {
    /// <summary>
    /// In-memory profile table keyed by Id; Export and Import persist it per domain to
    /// "&lt;DataDirectory&gt;\&lt;domain&gt;.profiles.xml".
    /// </summary>
    public static class tProfiles {
        public static Data.Profile GetRow(Data.Domain domain, string name) {
            // Name matching is exact and case-sensitive; when several profiles share a domain and
            // name, the first in name order is returned.
            return Data.tProfiles.Profiles.Where(p => p.Value.DomainId == domain.Id && p.Value.Name == name).OrderBy(p => p.Value.Name).Select(p => p.Value).FirstOrDefault();
        }

        public static Data.Profile GetRow(int id) {
            Data.Profile profile = null;
            Data.tProfiles.Profiles.TryGetValue(id, out profile);
            return profile;
        }

        public static System.Collections.Generic.List<Data.Profile> Select(Data.Domain domain) {
            return Data.tProfiles.Profiles.Where(p => p.Value.DomainId == domain.Id).OrderBy(p => p.Value.Name).Select(p => p.Value).ToList();
        }

        /// <summary>
        /// Reuses an existing profile with the same domain and name, so calling twice gives one
        /// row; either way Updated is cleared and the name is reassigned.
        /// </summary>
        public static Data.Profile Insert(Data.Domain domain, string profileName) {
            Data.Profile item = Data.tProfiles.GetRow(domain, profileName);
            
            if (item == null) {
                item = new Data.Profile();
                // Ids continue from the highest Id seen by Import, so new profiles never collide
                // with loaded ones.
                item.Id = System.Threading.Interlocked.Increment(ref Data.tProfiles.LastId);
                item.Created = System.DateTime.UtcNow;
                item.Guid = System.Guid.NewGuid().ToByteArray();
                item.IsActive = false;
                Data.tProfiles.Profiles.Add(item.Id, item);
            }
            
            item.DomainId = domain.Id;
            item.Name = profileName;
            item.Updated = null;
            return item;
        }

        public static void Delete(Data.Domain domain, int profileId) {
            // Shares are removed only if the profile existed; an unknown Id leaves shares and
            // files untouched.
            if (Data.tProfiles.Profiles.Remove(profileId)) {
                System.Collections.Generic.List<Data.Share> list = Data.tShares.Select(profileId);
                list.ForEach(
                    x => {
                        Data.tShares.Shares.Remove(x.Id);
                    }
                );
                Data.sCore.DeleteXML("folders", profileId.ToString());
            }
        }

        public static void Export(Data.Domain domain) {
            string fileName = Data.sCore.DataDirectory + "\\" + domain.Name + ".profiles.xml";
            
            // An empty table removes the file rather than writing an empty list; File.Delete does
            // not throw when the file is absent.
            if (Data.tProfiles.Profiles.Count == 0) {
                System.IO.File.Delete(fileName);
                return;
            }
            
            // Writes every profile in the table, not only those of this domain.
            Data.sCore.WriteXML(Data.sCore.ToValueList<int, Data.Profile>(Data.tProfiles.Profiles), fileName);
        }

        public static void Import(Data.Domain domain) {
            // Clearing first means a missing file leaves the table empty with LastId 0.
            lock (Data.tProfiles.Profiles) {
                Data.tProfiles.Profiles.Clear();
                Data.tProfiles.LastId = 0;
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(Data.sCore.DataDirectory + "\\" + domain.Name + ".profiles.xml");
                
                if (fileInfo.Exists) {
                    System.Collections.Generic.List<Data.Profile> list = Data.sCore.ReadXML<System.Collections.Generic.List<Data.Profile>>(fileInfo.FullName);
                    
                    foreach (Data.Profile profile in list) {
                        // LastId tracks the highest loaded Id so later Insert calls keep counting
                        // above it.
                        Data.tProfiles.LastId = Math.Max(profile.Id, Data.tProfiles.LastId);
                        Data.sCore.Insert<int, Data.Profile>(Data.tProfiles.Profiles, profile.Id, profile);
                    }
                    
                    return;
                }
            }
        }

        public static int LastId = 0;

        public static System.Collections.Generic.Dictionary<int, Data.Profile> Profiles = new System.Collections.Generic.Dictionary<int, Data.Profile>();
    }
}
