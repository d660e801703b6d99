/*
 * Keeps an in-memory cache of organizational units, indexed both by distinguished name and by
 * objectGuid, with both dictionaries pointing at the same OU objects. Save reloads one domain from
 * LDAP through Insert, and Rename and Delete keep the cache in step with directory changes. Export
 * and Import write and read the cache as XML in the data directory. Every change to the
 * dictionaries is made while holding the LockOUs monitor, while Get and Select read without it.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace Data
{
    public class tOUs
    {
        public static Dictionary<string, OU> OUs = new Dictionary<string, OU>();

        /// <summary>
        /// Arrays compare by reference by default, so GUID lookups go through cByteComparer.
        /// </summary>
        public static Dictionary<byte[], OU> OUsByGuid = new Dictionary<byte[], OU>(new cByteComparer());

        /// <summary>
        /// Both Get overloads return null when the key is absent.
        /// </summary>
        public static OU Get(byte[] guid)
        {
            OU u = null;
            OUsByGuid.TryGetValue(guid, out u);
            return u;
        }

        public static OU Get(string dn)
        {
            OU u = null;
            OUs.TryGetValue(dn, out u);
            return u;
        }

        public static List<OU> Select(Domain domain)
        {
            return OUs.Where(x => x.Value.DomainId == domain.Id).Select(x => x.Value).OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// The domain's entries are removed from both dictionaries before the directory is read, so
        /// an empty or failed load leaves that domain with no cached OUs and returns false. Other
        /// domains' entries stay.
        /// </summary>
        public static bool Save(string serverName, Domain domain)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(LockOUs, ref lockTaken);
                OUs.Where(x => x.Value.DomainId == domain.Id).Select(x => x.Key).ToList().ForEach(x => OUs.Remove(x));
                OUsByGuid.Where(x => x.Value.DomainId == domain.Id).Select(x => x.Key).ToList().ForEach(x => OUsByGuid.Remove(x));
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(LockOUs);
            }

            List<cOUInfo> ouInfos = sLDAP.GetOUs(serverName);
            if (sCore.Empty(ouInfos)) return false;

            ouInfos.ForEach(ou => Insert(domain, ou));

            return true;
        }

        /// <summary>
        /// Boxing false gives one shared object, and every lock in this class goes through this
        /// reference.
        /// </summary>
        public static object LockOUs = false;
        public static OU Insert(Domain domain, cOUInfo info)
        {
            // An OU is matched by GUID, so a known OU keeps its object and only has its fields
            // refreshed. A new one is created and added to both dictionaries under the lock.
            OU u = Get(info.objectGuid);
            if (u == null)
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(LockOUs, ref lockTaken);

                    u = new OU();
                    u.IsActive = true;
                    u.DomainId = domain.Id;

                    sCore.Insert(OUs, info.distinguishedName, u);
                    sCore.Insert(OUsByGuid, info.objectGuid, u);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(LockOUs);
                }
            }

            u.Created = sCore.GetLocalTime(info.whenCreated);
            u.Description = info.description;
            u.DistinguishedName = info.distinguishedName;
            u.OU1 = cDN.GetOU(info.distinguishedName, false);
            u.DomainId = domain.Id;
            u.IsEnabled = true;
            u.ManagedBy = info.managedBy;
            u.Name = info.name;
            u.ObjectGuid = info.objectGuid;
            u.ShortName = cDN.GetOU(info.distinguishedName, true);
            u.Updated = sCore.GetLocalTime(info.whenChanged);
            // DirectoryEntries offers no count, so the immediate children are counted by
            // enumerating them. With no Entry the count stays 0.
            u.Children = 0;

            if (info.Entry != null && info.Entry.Children != null)
            {
                foreach (object o in info.Entry.Children)
                {
                    u.Children++;
                }
            }

            return u;
        }

        /// <summary>
        /// Acts only on a DN that is already cached: the OU is loaded from the directory and
        /// deleted there. It leaves both dictionaries only after the directory delete succeeds. An
        /// uncached DN returns "" without touching the directory.
        /// </summary>
        public static string Delete(string serverName, Domain domain, string dn)
        {
            try
            {
                OU u = Get(dn);
                if (u != null)
                {
                    cOUInfo info = new cOUInfo(serverName, dn);
                    string s = info.Populate();
                    if (sCore.Empty(s))
                    {
                        s = info.Delete();
                        if (sCore.Empty(s))
                        {
                            bool lockTaken = false;
                            try
                            {
                                Monitor.Enter(LockOUs, ref lockTaken);
                                OUs.Remove(u.DistinguishedName);
                                OUsByGuid.Remove(u.ObjectGuid);
                            }
                            finally
                            {
                                if (lockTaken)
                                    Monitor.Exit(LockOUs);
                            }
                        }
                        else
                        {
                            return s;
                        }
                    }
                }
                return "";
            }
            catch (Exception e)
            {
                return "Error Deleting Group " + dn + ":  " + e.Message;
            }
        }

        public static OU Rename(Domain domain, string dn, string newDN)
        {
            OU u = Get(dn);
            // Only the cached object is changed, and it is found under its new DN from then on.
            // A DN that is not cached gives null.
            if (u == null) return null;

            u.Name = cDN.GetName(newDN);
            u.OU1 = cDN.GetOU(newDN, false);
            u.ShortName = cDN.GetOU(newDN, true);
            u.DistinguishedName = newDN;
            // The GUID dictionary needs no change, as it holds the same object whose fields were
            // just updated.
            lock (LockOUs)
            {
                OUs.Remove(dn);
                sCore.Insert(OUs, newDN, u);
            }

            return u;
        }

        public static void Export(Domain domain)
        {
            // An empty cache writes nothing and leaves any earlier file in place. The file is
            // named after the domain with .OUs.xml added.
            if (OUs.Count == 0) return;

            string filePath = sCore.DataDirectory + @"\" + domain.Name + ".OUs.xml";

            sCore.WriteXML(sCore.ToValueList(OUs), filePath);
        }

        public static void Import(Domain domain)
        {
            // A missing file leaves the cache untouched. Otherwise both dictionaries are cleared
            // for every domain and refilled from the file while the lock is held.
            FileInfo f = new FileInfo(sCore.DataDirectory + @"\" + domain.Name + ".OUs.xml");
            if (f.Exists)
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(LockOUs, ref lockTaken);

                    OUs.Clear();
                    OUsByGuid.Clear();

                    List<OU> oulist = sCore.ReadXML<List<OU>>(f.FullName);
                    foreach(OU o in oulist)
                    {
                        sCore.Insert(OUs, o.DistinguishedName, o);
                        sCore.Insert(OUsByGuid, o.ObjectGuid, o);
                    }
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(LockOUs);
                }
            }
        }
    }
}
