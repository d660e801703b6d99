/*
 * Holds one directory computer account as cached by tComputers, with names, OU, operating system
 * details, account flags and times, all filled from an LDAP record by tComputers.InsertComputer.
 */
using System;

namespace Data
{
    public class Computer
    {
        public int DomainId { get; set; }
        public string Name { get; set; }
        public string DNSName { get; set; }
        public string WindowsId { get; set; }
        public string DistinguishedName { get; set; }
        public string OU { get; set; }
        public string Description { get; set; }
        public string OperatingSystem { get; set; }
        public string OperatingSystemVersion { get; set; }
        public string OperatingSystemSP { get; set; }
        public int? UserAccountControl { get; set; }
        public byte[] ObjectGuid { get; set; }
        /// <summary>
        /// InsertComputer sets this to true for every record it maps, while IsEnabled is the
        /// inverse of the record's disabled flag.
        /// </summary>
        public bool IsActive { get; set; }
        public bool IsEnabled { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public DateTime? LastLogon { get; set; }
    }
}
