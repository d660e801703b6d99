/*
 * Holds a contact's directory attributes as properties named like those attributes. It adds
 * helpers to split a full name, copy shared location and organisation fields to another object,
 * and list the attribute property names. Loading comes from cBaseInfo through the forwarded
 * constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Data {
    public class cContactInfo : cBaseInfo, IDisposable, IComparable {
        #region Properties
        public string c { get; set; }
        public string co { get; set; }
        public int countryCode { get; set; }
        public string company { get; set; }
        public string department { get; set; }
        public List<string> directReports { get; protected set; }
        public string displayName { get; set; }
        public string employeeID { get; set; }
        public string facsimileTelephoneNumber { get; set; }
        public string givenName { get; set; }
        public string homePhone { get; set; }
        public string info { get; set; }
        public string initials { get; set; }
        public string ipPhone { get; set; }
        public string l { get; set; }
        public string mail { get; set; }
        public string manager { get; set; }
        public List<string> memberOf { get; protected set; }
        public string mobile { get; set; }
        public string pager { get; set; }
        public string physicalDeliveryOfficeName { get; set; }
        public string postalCode { get; set; }
        public string postOfficeBox { get; set; }
        public string sn { get; set; }
        public string st { get; set; }
        public string streetAddress { get; set; }
        public string telephoneNumber { get; set; }
        public byte[] thumbnailPhoto { get; set; }
        public string title { get; set; }
        public string wWWHomePage { get; set; }
        #endregion Properties
        #region Commands
        public string ObjectClass = "contact";
        #endregion Commands

        #region Create and Dispose
        /// <summary>
        /// Lets subclasses build an object without a server name or entry.
        /// </summary>
        protected cContactInfo() {
            // does nothing
        }
        public cContactInfo(string serverName) : base(serverName) {
        }
        public cContactInfo(string serverName, string dn) : base(serverName, dn) {
        }
        public cContactInfo(string serverName, System.DirectoryServices.DirectoryEntry entry) : base(serverName, entry) {
        }
        public cContactInfo(string serverName, System.DirectoryServices.SearchResult result) : base(serverName, result) {
        }
        #endregion // Create and Dispose

        #region Actions
        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the directReports and memberOf lists and
        /// the thumbnailPhoto array with the original.
        /// </summary>
        public cContactInfo GetCopy() {
            return (cContactInfo)this.MemberwiseClone();
        }
        /// <summary>
        /// Splits on single spaces, so doubled spaces give empty parts that still count. "Ann
        /// Smith" sets givenName Ann and sn Smith, and "Ann B Smith" also sets initials B. Words
        /// past the third are dropped, fields a case does not set keep their old values, and a null
        /// name throws.
        /// </summary>
        public void ParseFullName(string fullName) {
            var names = fullName.Split(new char[] { ' ' });
            displayName = fullName;
            switch (names.Length) {
                case 0:
                    break;
                case 1:
                    sn = sCore.Truncate(names[0], 64);
                    break;
                case 2:
                    givenName = sCore.Truncate(names[0], 64);
                    sn = sCore.Truncate(names[1], 64);
                    break;
                default:
                    givenName = sCore.Truncate(names[0], 64);
                    // Initials are cut to 6 characters and name parts to 64.
                    initials = sCore.Truncate(names[1], 6);
                    sn = sCore.Truncate(names[2], 64);
                    break;
            }
        }
        /// <summary>
        /// Worked out on each read from the manager DN through cDN.GetName.
        /// </summary>
        public string ManagerName {
            get { return cDN.GetName(manager); }
        }
        /// <summary>
        /// Copies only location and organisation fields, so names, mail, title and phones other
        /// than fax stay as they are on the target.
        /// </summary>
        public void CopyCommonPropertiesTo(cContactInfo target) {
            // location info
            target.manager = manager;
            target.postOfficeBox = postOfficeBox;
            target.streetAddress = streetAddress;
            target.l = l;
            target.st = st;
            target.postalCode = postalCode;
            target.countryCode = countryCode;
            // member
            target.company = company;
            target.department = department;
            target.facsimileTelephoneNumber = facsimileTelephoneNumber;
            target.physicalDeliveryOfficeName = physicalDeliveryOfficeName;
            target.wWWHomePage = wWWHomePage;
        }
        /// <summary>
        /// Keeps names that sCore.IsLower accepts and drops memberOf, thumbnailPhoto and
        /// directReports, the list and byte-array properties.
        /// </summary>
        public static string[] PropertyNames() {
            var list = new List<string>();
            var cols = typeof(cContactInfo).GetProperties();
            foreach (var col in cols) {
                if (sCore.IsLower(col.Name) &&
                    col.Name != "memberOf" &&
                    col.Name != "thumbnailPhoto" &&
                    col.Name != "directReports")
                    list.Add(col.Name);
            }

            return list.ToArray();
        }
        #endregion
    }
}
