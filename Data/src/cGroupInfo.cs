/*
 * Models an Active Directory group on top of cBaseInfo. Its attributes are held as properties, and
 * its groupType is a bit field that the Is* properties read and set. New creates the group under a
 * parent entry, and Rename keeps sAMAccountName equal to the new name. The member methods change
 * the live Entry directly, committing each change and then calling Populate to reload this object
 * from it. Error strings are returned, with an empty string meaning success.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Reflection;

namespace Data
{
    public class cGroupInfo : cBaseInfo
    {
        public cGroupInfo(string serverName) : base(serverName) { }

        public cGroupInfo(string serverName, DirectoryEntry entry) : base(serverName, entry) { }

        public cGroupInfo(string serverName, SearchResult result) : base(serverName, result) { }

        public cGroupInfo(string serverName, string dn) : base(serverName, dn) { }

        /// <summary>
        /// Bit field of the group: 0x1 system-created, 0x2 global, 0x4 domain-local, 0x8 universal,
        /// and the sign bit for a security group. For example, a global security group is 2 |
        /// int.MinValue, which is -2147483646. New writes the value only when it is not zero.
        /// </summary>
        public int groupType { get; set; }

        public bool IsSecurity
        {
            // groupType is widened to long with sign extension, so any negative value has bit 31
            // set and reads as security. The setter sets or clears that same bit with int.MinValue
            // and int.MaxValue.
            get { return ((groupType & 0x80000000L) != 0); }
            set { groupType = value ? groupType | int.MinValue : groupType & int.MaxValue; }
        }

        public bool IsGlobal
        {
            get { return ((groupType & 2) > 0); }
            set { groupType = value ? groupType | 2 : groupType & ~2; }
        }

        public bool IsUniversal
        {
            get { return ((groupType & 8) > 0); }
            set { groupType = value ? groupType | 8 : groupType & ~8; }
        }
        
        public bool IsDomainLocal
        {
            get { return ((groupType & 4) > 0); }
            set { groupType = value ? groupType | 4 : groupType & ~4; }
        }

        public bool IsSystemObject
        {
            get { return ((groupType & 1) > 0); }
        }
        
        public string info { get; set; }

        public string mail { get; set; }

        public string managedBy { get; set; }

        public List<string> member { get; set; }

        public List<string> memberOf { get; protected set; }

        public byte[] objectSid { get; protected set; }

        public string sAMAccountName { get; protected set; }
        
        public string ObjectClass = "group";

        public string[] ReadOnlyProperties = new string[] { "groupType", "member" };

        /// <summary>
        /// Creates the group as a child of parentDN and fills this object from the committed entry.
        /// It returns the error text, empty on success, and the same text is kept in Error.
        /// </summary>
        public string New(string parentDN, string newName)
        {
            try
            {
                Error = "";
                cDN.FullPath(ServerName, parentDN);
                using (DirectoryEntry parentEntry = sLDAP.GetDirectoryEntry(ServerName, parentDN))
                {
                    if (parentEntry == null)
                    {
                        Error = parentDN + " not found in Active Directory";
                    }
                    else
                    {
                        // sAMAccountName is set before the first commit, so it always equals the
                        // new CN. A type set before New is written with it, as the directory
                        // refuses some later type changes; without one the directory's default stays.
                        Entry = parentEntry.Children.Add("CN=" + newName, "group");
                        Entry.Properties["sAMAccountName"].Value = newName;
                        if (groupType != 0) Entry.Properties["groupType"].Value = groupType;
                        Entry.CommitChanges();
                        Populate(Entry);
                    }
                }
            }
            catch (Exception e)
            {
                Error = string.Format("Error adding group {0} to {1}:  {2}", newName, parentDN, e.Message);
            }
            return Error;
        }

        public string Rename(string newName)
        {
            // base.Rename changes the directory name, and if it fails nothing else changes.
            // Otherwise sAMAccountName is taken from name and written with Save(false), so the
            // logon name follows the CN as it does in New.
            string result = base.Rename(newName);
            if (!sCore.Empty(result)) return result;
            sAMAccountName = name;
            return Save(false);
        }

        public string AddGroupMember(string memberDN)
        {
            return AddGroupMembers(new string[] { memberDN });
        }

        /// <summary>
        /// Each member is added and committed on its own. The first failure returns at once, with
        /// the earlier members already in the directory and Populate skipped. An empty array only
        /// refreshes the object.
        /// </summary>
        public string AddGroupMembers(string[] members)
        {
            foreach (string memberDN in members)
            {
                try
                {
                    Entry.Properties["member"].Add(memberDN);
                    Entry.CommitChanges();
                }
                catch (Exception e)
                {
                    return ("Error Adding Group Member:  " + e.Message);
                }
            }
            Populate(Entry);
            return "";
        }

        public string RemoveGroupMember(string memberDN)
        {
            return RemoveGroupMembers(new string[] { memberDN });
        }

        public string RemoveGroupMembers(string[] members)
        {
            // Works in the same order as AddGroupMembers: one commit per member, an early return
            // on the first failure, and Populate only after every member is removed.
            foreach (string memberDN in members)
            {
                try
                {
                    Entry.Properties["member"].Remove(memberDN);
                    Entry.CommitChanges();
                }
                catch (Exception e)
                {
                    return ("Error Adding Group Member:  " + e.Message);
                }
            }
            Populate(Entry);
            return "";
        }

        public new cGroupInfo GetCopy()
        {
            // MemberwiseClone is shallow, so the copy shares the member and memberOf lists, the
            // objectSid array and Entry with this object.
            return ((cGroupInfo)MemberwiseClone());
        }

        public static string[] PropertyNames()
        {
            List<string> s = new List<string>();

            // GetProperties lists public properties, inherited ones and the computed Is* flags
            // included. The fields ObjectClass and ReadOnlyProperties are not properties and are
            // left out.
            PropertyInfo[] pList = typeof(cGroupInfo).GetProperties();
            foreach (PropertyInfo p in pList)
            {
                s.Add(p.Name);
            }

            return s.ToArray();
        }
    }
}
