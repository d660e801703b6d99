/*
 * Represents a computer object by reusing every user and contact member and adding host-name,
 * manager and operating-system fields, with each constructor passing its arguments to cUserInfo.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace Data {
    public class cComputerInfo : cUserInfo, IDisposable, IComparable {
        #region Properties
        public string dNSHostName { get; protected set; }
        public string managedBy { get; set; }  // link to a user in places where users live
        public string operatingSystem { get; protected set; }
        public string operatingSystemServicePack { get; protected set; }
        public string operatingSystemVersion { get; protected set; }
        #endregion Properties for ADS
        /// <summary>
        /// This is a new field, not an override, so code holding a cUserInfo reference still reads
        /// "user".
        /// </summary>
        public string ObjectClass = "computer";
        public cComputerInfo(string serverName) : base(serverName) { }
        public cComputerInfo(string serverName, DirectoryEntry entry) : base(serverName, entry) { }
        public cComputerInfo(string serverName, SearchResult result) : base(serverName, result) { }
        public cComputerInfo(string serverName, string dn) : base(serverName, dn) { }
        /// <summary>
        /// Unlike the base classes, applies no filter, so inherited and mixed-case names such as
        /// ManagerName are included.
        /// </summary>
        public static string[] PropertyNames() {
            var list = new List<string>();
            var cols = typeof(cComputerInfo).GetProperties();
            foreach (var col in cols) {
                list.Add(col.Name);
            }

            return list.ToArray();
        }
    }
}
