using System;
using System.Linq;

namespace Data {
    /// <summary>
    /// Computer table keyed by distinguished name, rebuilt from LDAP by Save.
    /// </summary>
    public static class tComputers {
        public static System.Collections.Generic.Dictionary<string, Data.Computer> Computers = new System.Collections.Generic.Dictionary<string, Data.Computer>();

        /// <summary>
        /// A boxed bool used only as a lock object; it is a fresh box, so it is a distinct object.
        /// </summary>
        public static object LockComputers = false;

        /// <summary>
        /// Never returns null: an unknown name adds a new computer with only DistinguishedName set.
        /// </summary>
        public static Data.Computer GetRow(string dn) {
            Data.Computer computer = null;
            Data.tComputers.Computers.TryGetValue(dn, out computer);
            
            if (computer == null) {
                computer = new Data.Computer();
                computer.DistinguishedName = dn;
                lock (Data.tComputers.LockComputers)
                    Data.sCore.Insert<string, Data.Computer>(Data.tComputers.Computers, dn, computer);
            }
            
            return computer;
        }

        public static System.Collections.Generic.List<Data.Computer> SelectRows() {
            return Data.sCore.ToValueList<string, Data.Computer>(Data.tComputers.Computers).OrderBy(x => x.DistinguishedName).ToList();
        }

        /// <summary>
        /// Any exception, including from LDAP, is swallowed and reported as false; the table is
        /// cleared before the query, so a failure leaves it empty.
        /// </summary>
        public static bool Save(string serverName, Data.Domain domain) {
            bool result;
            
            try {
                lock (Data.tComputers.LockComputers) {
                    Data.tComputers.Computers.Clear();
                    System.Collections.Generic.List<Data.cComputerInfo> computers = Data.sLDAP.GetComputers(serverName, false);
                    // ToList forces the lazy Select so every InsertComputer call actually runs.
                    computers.Select(x => Data.tComputers.InsertComputer(domain, x)).ToList<Data.Computer>();
                }
                
                result = true;
            } catch {
                result = false;
            }
            
            return result;
        }

        public static Data.Computer InsertComputer(Data.Domain domain, Data.cComputerInfo computerInfo) {
            // GetRow already creates and adds the row, so the null branch below is never taken.
            Data.Computer computer = Data.tComputers.GetRow(computerInfo.distinguishedName);
            
            if (computer == null) {
                lock (Data.tComputers.LockComputers) {
                    computer = new Data.Computer();
                    Data.sCore.Insert<string, Data.Computer>(Data.tComputers.Computers, computerInfo.distinguishedName, computer);
                }
            }
            
            computer.Name = computerInfo.name;
            // Creation and change times are stored in local time.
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
            computer.LastLogon = Data.sCore.ToLocalTime(computerInfo.lastLogon, null);
            computer.IsActive = true;
            // IsActive is set for every computer read; IsEnabled mirrors the account disabled
            // flag.
            computer.IsEnabled = !computerInfo.AccountIsDisabled;
            return computer;
        }

        /// <summary>
        /// Deletes the object and its subtree from the directory, then from the local table; always
        /// returns true.
        /// </summary>
        public static bool DeleteComputer(string serverName, Data.Domain domain, string dn) {
            using (System.DirectoryServices.DirectoryEntry directoryEntry = Data.sLDAP.GetDirectoryEntry(serverName, dn)) {
                if (directoryEntry != null) {
                    directoryEntry.DeleteTree();
                }
            }
            
            // GetRow adds an entry for an unknown name, which the Remove right after takes out
            // again.
            Data.Computer row = Data.tComputers.GetRow(dn);
            
            if (row != null) {
                lock (Data.tComputers.LockComputers) {
                    Data.tComputers.Computers.Remove(row.DistinguishedName);
                }
            }
            
            return true;
        }


        public static System.Collections.Generic.List<Data.Computer> SelectByOU(Data.Domain domain) {
            // Inner join on the short OU name: computers whose OU matches no entry in tOUs are
            // left out, and a computer matching several OU entries appears once per match.
            return Data.tOUs.OUs.Join(Data.tComputers.Computers, o => o.Value.OU1, c => c.Value.OU, (o, c) => new {
                o = o,
                c = c
            }).OrderBy(c => c.c.Value.Name).Select(c => c.c.Value).ToList();
        }
    }
}
