using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Reflection;

namespace Data
{
    /// <summary>
    /// Base of the directory entry classes. Each lower-case public property of the real class is
    /// read from the LDAP attribute of that name, and Save writes back those with a setter, public
    /// or protected, whose value differs from the entry's. ou and ouShort are not attributes: they
    /// hold the parent's DN, in full and without the DC parts.
    /// </summary>
    public class cBaseInfo : IDisposable, IComparable
    {
        public string ServerName { get; set; }
        public DirectoryEntry Entry { get; set; }
        public SearchResult Result { get; set; }
        public string Error { get; set; }

        public string name { get; protected set; }
        public string distinguishedName { get; protected set; }
        public string description { get; set; }
        public byte[] objectGuid { get; protected set; }
        public DateTime whenCreated { get; protected set; }
        public DateTime whenChanged { get; protected set; }
        public string ou { get; protected set; }
        public string ouShort { get; protected set; }

        public cBaseInfo() { }

        public cBaseInfo(string serverName) { ServerName = serverName; }

        /// <summary>
        /// Entry is null when the DN is not found; distinguishedName keeps the DN asked for.
        /// </summary>
        public cBaseInfo(string serverName, string dn)
        {
            ServerName = serverName;
            distinguishedName = dn;
            Populate(sLDAP.GetDirectoryEntry(serverName, dn));
        }

        public cBaseInfo(string serverName, DirectoryEntry entry)
        {
            ServerName = serverName;
            Populate(entry);
        }

        public cBaseInfo(string serverName, SearchResult result)
        {
            ServerName = serverName;
            Result = result;
            Entry = result.GetDirectoryEntry();
            PopulateSub(false);
        }

        /// <summary>
        /// Reloads the entry from the directory and reads it.
        /// </summary>
        public string Populate(DirectoryEntry entry)
        {
            Entry = entry;
            if (entry == null)
            {
                Error = (distinguishedName ?? "Entry") + " not found in Active Directory";
                return Error;
            }
            try
            {
                entry.RefreshCache();
            }
            catch (Exception e)
            {
                Error = "Error reading " + entry.Path + ":  " + e.Message;
                return Error;
            }
            return PopulateSub(true);
        }

        public string Populate()
        {
            return Populate(Entry ?? sLDAP.GetDirectoryEntry(ServerName, distinguishedName));
        }

        /// <summary>
        /// Finds the person (user or contact) of that name, as the manager lookups need.
        /// </summary>
        public string Populate(string name)
        {
            var entry = sLDAP.GetPerson(ServerName, name);
            if (entry == null)
            {
                Error = name + " not found in Active Directory";
                return Error;
            }
            return Populate(entry);
        }

        /// <summary>
        /// Reads the attributes from Entry (fromEntry) or from Result.
        /// </summary>
        protected string PopulateSub(bool fromEntry)
        {
            Error = "";
            string attribute = "";
            try
            {
                foreach (var p in Attributes())
                {
                    attribute = p.Name;
                    var values = new List<object>();
                    if (fromEntry)
                        foreach (var v in Entry.Properties[p.Name]) values.Add(v);
                    else if (Result.Properties.Contains(p.Name))
                        foreach (var v in Result.Properties[p.Name]) values.Add(v);
                    p.SetValue(this, FromLDAP(p.PropertyType, values), null);
                }
                ou = cDN.GetOU(distinguishedName, false);
                ouShort = cDN.GetOU(distinguishedName, true);
            }
            catch (Exception e)
            {
                Error = "Error reading " + attribute + " of " + distinguishedName + ":  " + e.Message;
            }
            return Error;
        }

        /// <summary>
        /// Writes the changed attributes and commits them; with refresh the entry is read again.
        /// </summary>
        public string Save(bool refresh)
        {
            Error = "";
            if (Entry == null)
            {
                Error = distinguishedName + " not found in Active Directory";
                return Error;
            }
            string attribute = "";
            try
            {
                foreach (var p in Attributes())
                {
                    attribute = p.Name;
                    var value = p.GetValue(this, null);
                    var values = Entry.Properties[p.Name];
                    if (Same(FromLDAP(p.PropertyType, values.Cast<object>().ToList()), value)) continue;
                    if (value == null || value as string == "" || (value is List<string> && ((List<string>)value).Count == 0))
                        values.Clear();
                    else
                        values.Value = ToLDAP(value);
                }
                attribute = "";
                Entry.CommitChanges();
                if (refresh) Populate(Entry);
            }
            catch (Exception e)
            {
                Error = "Error saving " + attribute + " of " + name + ":  " + e.Message;
            }
            return Error;
        }

        /// <summary>
        /// Renames the entry within its container; newName is the name without "CN=" or "OU=".
        /// </summary>
        public string Rename(string newName)
        {
            Error = "";
            try
            {
                Entry.Rename(distinguishedName.Substring(0, distinguishedName.IndexOf('=') + 1) + newName);
                Populate(Entry);
            }
            catch (Exception e)
            {
                Error = "Error renaming " + name + " to " + newName + ":  " + e.Message;
            }
            return Error;
        }

        /// <summary>
        /// Moves the entry to the container of DN newOU.
        /// </summary>
        public string ChangeOU(string newOU)
        {
            Error = "";
            try
            {
                using (var parent = sLDAP.GetDirectoryEntry(ServerName, newOU))
                {
                    if (parent == null)
                        Error = newOU + " not found in Active Directory";
                    else
                    {
                        Entry.MoveTo(parent);
                        Populate(Entry);
                    }
                }
            }
            catch (Exception e)
            {
                Error = "Error moving " + name + " to " + newOU + ":  " + e.Message;
            }
            return Error;
        }

        /// <summary>
        /// Deletes the entry, which must have no children.
        /// </summary>
        public string Delete()
        {
            Error = "";
            try
            {
                using (var parent = sLDAP.GetDirectoryEntry(ServerName, ou))
                    parent.Children.Remove(Entry);
                Entry = null;
            }
            catch (Exception e)
            {
                Error = "Error deleting " + distinguishedName + ":  " + e.Message;
            }
            return Error;
        }

        /// <summary>
        /// Adds entry prefix + name (e.g. "OU=", "Sales") of objectClass under parentDN and reads it.
        /// </summary>
        public string New(string parentDN, string prefix, string name, string objectClass)
        {
            Error = "";
            try
            {
                using (var parent = sLDAP.GetDirectoryEntry(ServerName, parentDN))
                {
                    if (parent == null)
                        Error = parentDN + " not found in Active Directory";
                    else
                    {
                        Entry = parent.Children.Add(prefix + name, objectClass);
                        Entry.CommitChanges();
                        Populate(Entry);
                    }
                }
            }
            catch (Exception e)
            {
                Entry = null;
                Error = "Error adding " + name + " to " + parentDN + ":  " + e.Message;
            }
            return Error;
        }

        public cBaseInfo GetCopy()
        {
            return (cBaseInfo)MemberwiseClone();
        }

        public void Dispose()
        {
            if (Entry != null) Entry.Dispose();
        }

        public int CompareTo(object obj)
        {
            var other = obj as cBaseInfo;
            return string.Compare(name, other == null ? null : other.name, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// The properties that are attributes: lower-case, writable, but ou and ouShort.
        /// </summary>
        private IEnumerable<PropertyInfo> Attributes()
        {
            return GetType().GetProperties().Where(p => sCore.IsLower(p.Name) && p.CanWrite && p.Name != "ou" && p.Name != "ouShort");
        }

        /// <summary>
        /// Converts an attribute's values to a property type. 64-bit times and intervals come as
        /// IADsLargeInteger from an entry and as long from a search result.
        /// </summary>
        private static object FromLDAP(Type type, List<object> values)
        {
            if (type == typeof(List<string>)) return values.Select(x => x.ToString()).ToList();
            var t = Nullable.GetUnderlyingType(type) ?? type;
            var value = values.Count == 0 ? null : values[0];
            if (value is long && (t == typeof(DateTime) || t == typeof(TimeSpan)))
                value = new ActiveDs.LargeIntegerClass { HighPart = (int)((long)value >> 32), LowPart = (int)(long)value };
            var large = value as ActiveDs.IADsLargeInteger;
            if (large != null)
            {
                if (t == typeof(TimeSpan)) value = large.ToTimeSpan();
                else if (t == typeof(DateTime)) value = large.ToDateTime();
                else value = ((long)large.HighPart << 32) | (uint)large.LowPart;
            }
            if (value == null) return type.IsValueType && type == t ? Activator.CreateInstance(type) : null;
            return t.IsInstanceOfType(value) ? value : Convert.ChangeType(value, t);
        }

        /// <summary>
        /// Times and intervals are written as the 64-bit number in text, which the directory takes
        /// for large integers.
        /// </summary>
        private static object ToLDAP(object value)
        {
            ActiveDs.LargeInteger large = null;
            if (value is DateTime) large = ((DateTime?)value).ToLDAPDate();
            if (value is TimeSpan) large = ((TimeSpan?)value).ToLDAPTimeSpan();
            if (large != null) return (((long)large.HighPart << 32) | (uint)large.LowPart).ToString();
            var list = value as List<string>;
            return list == null ? value : list.Cast<object>().ToArray();
        }

        /// <summary>
        /// Equal values; null is the same as "" and as an empty list.
        /// </summary>
        private static bool Same(object a, object b)
        {
            if (a is byte[] || b is byte[]) return new cByteComparer().Equals(a as byte[], b as byte[]);
            if (a is List<string> || b is List<string>) return (a as List<string> ?? new List<string>()).SequenceEqual(b as List<string> ?? new List<string>());
            if (a is string || b is string) return (a as string ?? "") == (b as string ?? "");
            return Equals(a, b);
        }
    }
}
