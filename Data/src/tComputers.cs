/*
 * Keeps an in-memory cache of directory computer accounts keyed by distinguished name. Save clears
 * the cache and refills it from sLDAP.GetComputers for one server, passing each record through
 * InsertComputer, which gets or creates the row via GetRow and overwrites its fields.
 * DeleteComputer removes the directory entry tree first and then the cached row. SelectByOU lists
 * computers whose OU matches an entry in tOUs.OUs. Inserts and removals on the dictionary run
 * inside lock statements on LockComputers.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;

namespace Data {
    public static class tComputers {
        public static Dictionary<string, Computer> Computers = new Dictionary<string, Computer>();

        /// <summary>
        /// Serves only as the monitor object for the lock statements below; the boxed false value
        /// itself plays no part.
        /// </summary>
        public static object LockComputers = false;

        /// <summary>
        /// Returns the cached row for a distinguished name, or creates, caches and returns an empty
        /// Computer with only DistinguishedName set, so the result is never null.
        /// </summary>
        public static Computer GetRow(string dn) {
            Computer computer = null;
            Computers.TryGetValue(dn, out computer);
            
            if (computer == null) {
                computer = new Computer();
                computer.DistinguishedName = dn;
                lock (LockComputers)
                    sCore.Insert(Computers, dn, computer);
            }
            
            return computer;
        }

        public static List<Computer> SelectRows() {
            return sCore.ToValueList(Computers).OrderBy(x => x.DistinguishedName).ToList();
        }

        public static bool Save(string serverName, Domain domain) {
            try {
                lock (LockComputers) {
                    Computers.Clear();
                    List<cComputerInfo> computers = sLDAP.GetComputers(serverName, false);
                    // ToList forces the lazy Select to run, so InsertComputer is called for every
                    // record; the resulting list is discarded.
                    computers.Select(x => InsertComputer(domain, x)).ToList();
                }
                
                return true;
            } catch {
                return false;
            }
        }

        public static Computer InsertComputer(Domain domain, cComputerInfo computerInfo) {
            Computer computer = GetRow(computerInfo.distinguishedName);
            
            if (computer == null) {
                lock (LockComputers) {
                    computer = new Computer();
                    sCore.Insert(Computers, computerInfo.distinguishedName, computer);
                }
            }
            
            computer.Name = computerInfo.name;
            // whenCreated and whenChanged are converted to local time, and lastLogon goes through
            // sCore.ToLocalTime with null as its second argument.
            computer.Created = computerInfo.whenCreated.ToLocalTime();
            computer.Description = computerInfo.description;
            computer.DistinguishedName = computerInfo.distinguishedName;
            computer.DNSName = computerInfo.dNSHostName;
            computer.DomainId = domain.Id;
            computer.OperatingSystem = computerInfo.operatingSystem;
            computer.OperatingSystemVersion = computerInfo.operatingSystemVersion;
            computer.OperatingSystemSP = computerInfo.operatingSystemServicePack;
            computer.OU = computerInfo.ouShort;
            computer.UserAccountControl = computerInfo.userAccountControl;
            computer.ObjectGuid = computerInfo.objectGuid;
            computer.WindowsId = computerInfo.sAMAccountName;
            computer.Updated = computerInfo.whenChanged.ToLocalTime();
            computer.LastLogon = sCore.ToLocalTime(computerInfo.lastLogon, null);
            computer.IsActive = true;
            computer.IsEnabled = !computerInfo.AccountIsDisabled;
            return computer;
        }

        public static bool DeleteComputer(string serverName, Domain domain, string dn) {
            // The entry and its whole subtree are deleted only when sLDAP returns an entry, and
            // the using block disposes it afterwards.
            using (DirectoryEntry directoryEntry = sLDAP.GetDirectoryEntry(serverName, dn)) {
                if (directoryEntry != null) {
                    directoryEntry.DeleteTree();
                }
            }
            
            // GetRow looks up by dn, so the row's DistinguishedName equals dn and that key is
            // removed.
            Computer row = GetRow(dn);
            
            if (row != null) {
                lock (LockComputers) {
                    Computers.Remove(row.DistinguishedName);
                }
            }
            
            // Returns true whenever it completes, and exceptions from the directory deletion reach
            // the caller.
            return true;
        }


        public static List<Computer> SelectByOU(Domain domain) {
            // This is an inner join of tOUs entries' OU1 to computers' OU, so computers without a
            // matching OU are left out. A computer matching several OU entries appears once per
            // match, and the result is sorted by Name.
            return tOUs.OUs.Join(Computers, o => o.Value.OU1, c => c.Value.OU, (o, c) => new { o, c }).OrderBy(c => c.c.Value.Name).Select(c => c.c.Value).ToList();
        }
    }
}
