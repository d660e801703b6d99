// Stand-in for System.DirectoryServices' DirectoryEntry and its property cache: the members the Data code
// calls, over LDAP (see Ldap.cs). A path is "LDAP://server/dn"; "LDAP://server" is the domain root.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    /// <summary>
    /// Only Secure is defined, with its real value; the real enum also has None, Encryption and
    /// further flags.
    /// </summary>
    [Flags] public enum AuthenticationTypes { Secure = 1 }
    /// <summary>
    /// The real enum also has Owner, Group and Sacl; only None and Dacl exist here.
    /// </summary>
    [Flags] public enum SecurityMasks { None = 0, Dacl = 4 }
    /// <summary>
    /// The real configuration class has more settings than SecurityMasks.
    /// </summary>
    public class DirectoryEntryConfiguration { public SecurityMasks SecurityMasks { get; set; } }

    public class DirectoryEntry : IDisposable
    {
        string path = "", dn = "";
        internal string server = "", newClass;
        PropertyCollection cache;
        ActiveDirectorySecurity security;

        public DirectoryEntry() { }
        public DirectoryEntry(string path, string username, string password) : this(path, username, password, AuthenticationTypes.Secure) { }
        public DirectoryEntry(string path, string username, string password, AuthenticationTypes authenticationType)
        {
            Path = path; Username = username; Password = password; AuthenticationType = authenticationType;
        }

        public string Username { get; set; }
        public string Password { get; set; }
        public AuthenticationTypes AuthenticationType { get; set; }
        public DirectoryEntryConfiguration Options { get; } = new DirectoryEntryConfiguration();

        public string Path
        {
            get { return path; }
            set
            {
                path = value ?? "";
                var p = path.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase) ? path.Substring(7) : path;
                int i = p.IndexOf('/');
                server = i < 0 ? p : p.Substring(0, i);
                dn = i < 0 ? "" : p.Substring(i + 1).Replace("\\/", "/");
                cache = null; security = null;
            }
        }

        /// <summary>
        /// AuthenticationType is not passed to the connection, so it only travels to entries opened
        /// from this one; the real DirectoryEntry binds with it.
        /// </summary>
        internal LdapConnection C { get { return Ldap.Conn(server, Username, Password); } }
        internal string DN() { return dn != "" ? dn : Ldap.Root(C, server)[0]; }
        void Moved(string newDN) { dn = newDN; path = Ldap.MakePath(server, dn); cache = null; security = null; }
        internal DirectoryEntry Open(string newDN) { return new DirectoryEntry(Ldap.MakePath(server, newDN), Username, Password, AuthenticationType); }

        public string Name { get { var d = DN(); int i = Ldap.Comma(d); return i < 0 ? d : d.Substring(0, i); } }
        public DirectoryEntries Children { get { return new DirectoryEntries(this); } }

        public PropertyCollection Properties
        {
            get
            {
                if (cache == null) { if (newClass != null) cache = new PropertyCollection(); else RefreshCache(); }
                return cache;
            }
        }

        public void RefreshCache() { cache = Load(null); }

        // Loads the named attributes (constructed ones too) into the cache.
        public void RefreshCache(string[] propertyNames)
        {
            var p = Properties;
            foreach (var v in Load(propertyNames).values) p.values[v.Key] = v.Value;
        }

        PropertyCollection Load(string[] names)
        {
            var c = C;
            var e = Ldap.Search(c, DN(), 0, "(objectClass=*)", names ?? new[] { "*" }, new LdapControl[0]);
            if (e.Count == 0) throw Ldap.Err(32, "There is no such object on the server.");
            var p = new PropertyCollection();
            var schema = Ldap.Schema(c, server);
            foreach (LdapAttribute a in e[0].getAttributeSet()) p.values[a.Name] = new PropertyValueCollection(a.Name, Ldap.Values(a, schema, true));
            return p;
        }

        // Adds a new entry, or sends the changed attributes and the changed security descriptor.
        public void CommitChanges()
        {
            var c = C;
            var d = DN();
            if (newClass != null)
            {
                var set = new LdapAttributeSet();
                set.Add(Ldap.Attr("objectClass", new object[] { newClass }));
                foreach (var p in Properties.values.Values.Where(x => x.Count > 0)) set.Add(Ldap.Attr(p.PropertyName, p.list));
                Ldap.Run(() => c.Add(new LdapEntry(d, set)));
                newClass = null; cache = null;
            }
            else
            {
                // As ADSI's cache, the loaded values stay after a commit; only the written ones are read again.
                var mods = new List<LdapModification>();
                var written = new List<string>();
                foreach (var p in cache == null ? new PropertyValueCollection[0] : cache.values.Values.ToArray())
                {
                    if (p.replace) mods.Add(new LdapModification(LdapModification.REPLACE, Ldap.Attr(p.PropertyName, p.list)));
                    if (p.adds.Count > 0) mods.Add(new LdapModification(LdapModification.ADD, Ldap.Attr(p.PropertyName, p.adds)));
                    if (p.dels.Count > 0) mods.Add(new LdapModification(LdapModification.DELETE, Ldap.Attr(p.PropertyName, p.dels)));
                    if (p.replace || p.adds.Count > 0 || p.dels.Count > 0) { written.Add(p.PropertyName); cache.values.Remove(p.PropertyName); }
                }
                if (mods.Count > 0) Ldap.Run(() => c.Modify(d, mods.ToArray()));
                if (security != null && security.modified)
                    Ldap.Run(() => c.Modify(d, new LdapModification(LdapModification.REPLACE, new LdapAttribute("nTSecurityDescriptor", Ldap.S(security.Bytes()))), Ldap.Cons(SdFlags)));
                if (written.Count > 0) RefreshCache(written.ToArray());
            }
            security = null;
        }

        LdapControl SdFlags { get { return Ldap.SdFlags(Options.SecurityMasks == SecurityMasks.None ? 7 : (int)Options.SecurityMasks); } }

        public ActiveDirectorySecurity ObjectSecurity
        {
            get
            {
                if (security == null)
                {
                    var e = Ldap.Search(C, DN(), 0, "(objectClass=*)", new[] { "nTSecurityDescriptor" }, new[] { SdFlags });
                    security = new ActiveDirectorySecurity(Ldap.B(e[0].getAttribute("nTSecurityDescriptor").ByteValue));
                }
                return security;
            }
        }

        public void Rename(string newName)
        {
            var d = DN();
            Ldap.Run(() => C.Rename(d, newName, true));
            Moved(newName + d.Substring(Ldap.Comma(d)));
        }

        public void MoveTo(DirectoryEntry newParent) { MoveTo(newParent, Name); }

        public void MoveTo(DirectoryEntry newParent, string newName)
        {
            var to = newParent.DN();
            Ldap.Run(() => C.Rename(DN(), newName, to, true));
            Moved(newName + "," + to);
        }

        public void DeleteTree() { Ldap.Run(() => C.Delete(DN(), Ldap.Cons(new LdapControl("1.2.840.113556.1.4.805", true, null)))); }

        // ADSI methods and properties the Data code calls by name; other names read or write the attribute.
        public object Invoke(string methodName, params object[] args)
        {
            // Only SetPassword is carried out; the real Invoke calls any method of the ADSI object
            // by name.
            if (methodName != "SetPassword") throw new COMException("Unknown name. (0x80020006)", unchecked((int)0x80020006));
            var pw = Encoding.Unicode.GetBytes("\"" + args[0] + "\"");
            var tls = Ldap.Conn(server, Username, Password, true);
            Ldap.Run(() => tls.Modify(DN(), new LdapModification(LdapModification.REPLACE, new LdapAttribute("unicodePwd", Ldap.S(pw)))));
            return null;
        }

        public object InvokeGet(string propertyName)
        {
            if (propertyName != "IsAccountLocked") return Properties[propertyName].Value;
            RefreshCache(new[] { "msDS-User-Account-Control-Computed" });
            return ((int)(Properties["msDS-User-Account-Control-Computed"].Value ?? 0) & 0x10) != 0;
        }

        public void InvokeSet(string propertyName, params object[] args)
        {
            if (propertyName == "IsAccountLocked") { if (!(bool)args[0]) Properties["lockoutTime"].Value = 0; }
            else Properties[propertyName].Value = args.Length == 1 ? args[0] : args;
        }

        /// <summary>
        /// Does nothing here; the real Dispose releases the underlying ADSI object.
        /// </summary>
        public void Dispose() { }
    }

    public class DirectoryEntries : IEnumerable
    {
        readonly DirectoryEntry parent;
        internal DirectoryEntries(DirectoryEntry parent) { this.parent = parent; }

        public DirectoryEntry Add(string name, string schemaClassName)
        {
            var e = parent.Open(name + "," + parent.DN());
            e.newClass = schemaClassName;
            return e;
        }

        public void Remove(DirectoryEntry entry) { Ldap.Run(() => parent.C.Delete(entry.DN())); }

        public IEnumerator GetEnumerator()
        {
            return Ldap.Search(parent.C, parent.DN(), 1, "(objectClass=*)", new[] { LdapConnection.NO_ATTRS }, new LdapControl[0]).Select(x => parent.Open(x.DN)).GetEnumerator();
        }
    }

    public class PropertyCollection
    {
        internal readonly Dictionary<string, PropertyValueCollection> values = new Dictionary<string, PropertyValueCollection>(StringComparer.OrdinalIgnoreCase);

        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                PropertyValueCollection p;
                if (!values.TryGetValue(propertyName, out p)) values[propertyName] = p = new PropertyValueCollection(propertyName, new object[0]);
                return p;
            }
        }

        public bool Contains(string propertyName) { PropertyValueCollection p; return values.TryGetValue(propertyName, out p) && p.Count > 0; }
        public int Count { get { return values.Values.Count(x => x.Count > 0); } }
    }

    // Remembers how it changed: a set value replaces the attribute, Add and Remove add and delete values.
    public class PropertyValueCollection : IEnumerable
    {
        internal readonly List<object> list, adds = new List<object>(), dels = new List<object>();
        internal bool replace;

        internal PropertyValueCollection(string name, object[] values) { PropertyName = name; list = new List<object>(values); }

        public string PropertyName { get; }
        public int Count { get { return list.Count; } }

        public object Value
        {
            get { return list.Count == 0 ? null : list.Count == 1 ? list[0] : list.ToArray(); }
            set
            {
                Clear();
                if (value is ICollection && !(value is byte[])) list.AddRange(((ICollection)value).Cast<object>());
                else if (value != null) list.Add(value);
            }
        }

        void Replaced() { replace = true; adds.Clear(); dels.Clear(); }
        public void Clear() { list.Clear(); Replaced(); }
        public bool Contains(object value) { return list.Contains(value); }
        public int Add(object value) { list.Add(value); if (!replace) adds.Add(value); return list.Count - 1; }

        public void Remove(object value)
        {
            if (!list.Remove(value) || replace) return;
            if (!adds.Remove(value)) dels.Add(value);
        }

        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }
}
