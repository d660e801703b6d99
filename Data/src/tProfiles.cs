/*
 * Keeps profiles in memory in a dictionary keyed by integer id, with LastId as the source of new
 * ids. Import reloads the dictionary from the domain's profiles XML file in the data directory,
 * and Export writes it back or deletes the file when no profiles remain. Insert finds a profile by
 * domain and name or creates one. Delete also removes the profile's shares from tShares and its
 * folders XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Data {
    public static class tProfiles {
        public static Profile GetRow(Domain domain, string name) {
            // Both domain id and exact name must match, and null is returned when none does.
            return Profiles.Where(p => p.Value.DomainId == domain.Id && p.Value.Name == name).OrderBy(p => p.Value.Name).Select(p => p.Value).FirstOrDefault();
        }

        public static Profile GetRow(int id) {
            Profile profile = null;
            Profiles.TryGetValue(id, out profile);
            return profile;
        }

        public static List<Profile> Select(Domain domain) {
            return Profiles.Where(p => p.Value.DomainId == domain.Id).OrderBy(p => p.Value.Name).Select(p => p.Value).ToList();
        }

        public static Profile Insert(Domain domain, string profileName) {
            Profile profile = GetRow(domain, profileName);
            
            if (profile == null) {
                profile = new Profile();
                // Interlocked.Increment continues past the largest imported id: after importing
                // ids 3 and 7, LastId is 7 and the next new profile gets 8.
                profile.Id = Interlocked.Increment(ref LastId);
                profile.Created = DateTime.UtcNow;
                profile.Guid = Guid.NewGuid().ToByteArray();
                profile.IsActive = false;
                Profiles.Add(profile.Id, profile);
            }
            
            profile.DomainId = domain.Id;
            profile.Name = profileName;
            // Updated is reset to null on every call, for found profiles as well as new ones.
            profile.Updated = null;
            return profile;
        }

        public static void Delete(Domain domain, int profileId) {
            // Shares and the folders XML are cleaned up only when the id was present in the
            // dictionary.
            if (Profiles.Remove(profileId)) {
                List<Share> list = tShares.Select(profileId);
                list.ForEach(
                    x => {
                        // tShares.Select returns a separate list, so removing entries from
                        // tShares.Shares inside ForEach does not alter the list being iterated.
                        tShares.Shares.Remove(x.Id);
                    }
                );
                sCore.DeleteXML("folders", profileId.ToString());
            }
        }

        public static void Export(Domain domain) {
            string fileName = sCore.DataDirectory + "\\" + domain.Name + ".profiles.xml";
            
            // With no profiles the file is deleted instead of writing an empty list, and
            // File.Delete does nothing when the file is absent.
            if (Profiles.Count == 0) {
                File.Delete(fileName);
                return;
            }
            
            // Writes the values of the whole dictionary, whatever domain each profile belongs to.
            sCore.WriteXML(sCore.ToValueList(Profiles), fileName);
        }

        public static void Import(Domain domain) {
            // Clearing and reloading run under the Profiles lock, and when the file is absent the
            // dictionary stays empty with LastId at 0.
            lock (Profiles) {
                Profiles.Clear();
                LastId = 0;
                FileInfo fileInfo = new FileInfo(sCore.DataDirectory + "\\" + domain.Name + ".profiles.xml");
                
                if (fileInfo.Exists) {
                    List<Profile> list = sCore.ReadXML<List<Profile>>(fileInfo.FullName);
                    
                    foreach (Profile profile in list) {
                        LastId = Math.Max(profile.Id, LastId);
                        sCore.Insert(Profiles, profile.Id, profile);
                    }
                    
                    return;
                }
            }
        }

        public static int LastId = 0;

        public static Dictionary<int, Profile> Profiles = new Dictionary<int, Profile>();
    }
}
