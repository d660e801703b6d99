/*
 * Keeps an in-memory table of Domain records, indexed both by Id and by upper-cased name, and
 * saves it to or loads it from domains.xml in the data directory. InsertDomain creates a record
 * for an unknown name with the next Id, then copies directory attributes from a cDomainInfo onto
 * the record on every call. SaveDomain runs this from a server name. Both dictionaries and LastId
 * are shared static state: the writes here take LockDomains, but the lookups do not.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;

namespace Data
{
    public static class tDomains
    {
        public static Dictionary<string, Domain> DomainsByName = new Dictionary<string, Domain>();
        public static Dictionary<int, Domain> Domains = new Dictionary<int, Domain>();
        /// <summary>
        /// A boxed bool used as the lock object when either dictionary is changed.
        /// </summary>
        public static object LockDomains = false;
        /// <summary>
        /// Highest Id issued or imported so far. After Import reads ids 3 and 7, the next new
        /// domain gets 8.
        /// </summary>
        public static int LastId = 0;

        public static Domain GetRow(string name)
        {
            Domain result = null;
            // Names are stored upper-cased, so lookups ignore case. A null name throws.
            DomainsByName.TryGetValue(name.ToUpper(), out result);
            return result;
        }

        public static Domain GetRow(int id)
        {
            Domain result = null;
            Domains.TryGetValue(id, out result);
            return result;
        }

        public static List<Domain> SelectRows()
        {
            return Domains.OrderBy(d => d.Value.Name).Select(d => d.Value).ToList();
        }

        public static bool SaveDomain(string serverName)
        {
            cDomainInfo domainInfo = new cDomainInfo(serverName);

            InsertDomain(domainInfo);

            return true;
        }

        public static Domain InsertDomain(cDomainInfo domainInfo)
        {
            Domain domain = GetRow(domainInfo.name);
            if (domain == null)
            {
                lock (LockDomains)
                {
                    domain = new Domain();
                    domain.DefaultPassword = "123.Wxyz".Encrypt();
                    domain.Id = Interlocked.Increment(ref LastId);
                    domain.Name = domainInfo.name;
                    // A new domain starts on the plain LDAP port; a refresh keeps what was set.
                    domain.Port = 389;
                    domain.UseSSL = false;
                    sCore.Insert(Domains, domain.Id, domain);
                    sCore.Insert(DomainsByName, domain.Name.ToUpper(), domain);
                }
            }

            // These fields are refreshed on every call, for new and existing domains alike.
            domain.Created = domainInfo.whenCreated.ToLocalTime();
            domain.DistinguishedName = domainInfo.distinguishedName;
            // Casting truncates to whole minutes, so 30.9 minutes is stored as 30.
            domain.LockOutDuration = (int)domainInfo.lockoutDuration.TotalMinutes;
            domain.LockOutObservationWindow = (int)domainInfo.lockOutObservationWindow.TotalMinutes;
            domain.LockOutThreshold = domainInfo.lockOutThreshold;
            domain.MinPwdAge = domainInfo.minPwdAge.Days;
            domain.MaxPwdAge = domainInfo.maxPwdAge.Days;
            domain.MinPwdLength = domainInfo.minPwdLength;
            domain.ObjectGuid = domainInfo.objectGuid;
            domain.ObjectSid = domainInfo.objectSid;
            domain.Updated = domainInfo.whenChanged.ToLocalTime();

            return domain;
        }

        public static void Delete(Domain domain)
        {
            // The domain passed in is replaced by the instance stored under that Id, so its stored
            // Name picks the by-name key. An unknown Id does nothing.
            if (Domains.TryGetValue(domain.Id, out domain))
            {
                lock (LockDomains)
                {
                    Domains.Remove(domain.Id);
                    DomainsByName.Remove(domain.Name.ToUpper());
                }
            }
        }

        public static DateTime? PasswordExpires(this Domain domain, cUserInfo info)
        {
            if (info.pwdLastSet == null) return null;
            if (domain.MaxPwdAge == null) return null;
            // A last-set year of 1900 or earlier is treated as having no expiry.
            if (info.pwdLastSet.Base().Year <= 1900) return null;

            DateTime result = info.pwdLastSet.Base();
            // For example, a password set on 1 March with MaxPwdAge 42 expires on 12 April.
            return result.AddDays((double)domain.MaxPwdAge);
        }

        public static void Export()
        {
            // An empty table is not written, so an existing file is left in place.
            if (Domains.Count == 0) return;
            string path = sCore.DataDirectory + "\\domains.xml";
            sCore.WriteXML(sCore.ToValueList(Domains), path);
        }

        public static void Import()
        {
            FileInfo info = new FileInfo(sCore.DataDirectory + "\\domains.xml");
            if (info.Exists)
            {
                lock (LockDomains)
                {
                    Domains.Clear();
                    DomainsByName.Clear();
                    var domains = sCore.ReadXML<List<Domain>>(info.FullName);
                    foreach (var domain in domains)
                    {
                        // Raising LastId to the highest imported Id keeps later inserts from
                        // reusing an Id.
                        LastId = Math.Max(LastId, domain.Id);
                        sCore.Insert(Domains, domain.Id, domain);
                        sCore.Insert(DomainsByName, domain.Name.ToUpper(), domain);
                    }
                }
            }
        }
    }
}
