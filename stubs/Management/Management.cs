// Stand-in for System.Management (WMI) as a file server answers it: Win32_Share.Create keeps the
// share per server name (in memory, for the process), the Win32_Share and
// Win32_LogicalShareSecuritySetting queries list only those shares, and GetSecurityDescriptor and
// SetShareInfo read and replace the share's security descriptor as handed over. Only what the
// Data code calls.
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Management
{
    public enum ImpersonationLevel { Impersonate = 3 }

    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class ObjectGetOptions { }

    public class InvokeMethodOptions { }

    public class ManagementPath
    {
        public string Path { get; }
        public ManagementPath(string path) { Path = path; }
    }

    public class ObjectQuery
    {
        public string QueryString { get; }
        public ObjectQuery(string query) { QueryString = query; }
    }

    public class ManagementScope
    {
        public ManagementPath Path { get; }
        public ManagementScope(string path, ConnectionOptions options) { Path = new ManagementPath(path); }
        /// <summary>
        /// Does nothing: no server is contacted and the ConnectionOptions credentials are never
        /// checked, while WMI's Connect fails for an unreachable server or a bad logon.
        /// </summary>
        public void Connect() { }

        // "\\srv\root\cimv2" is the namespace on server "srv".
        internal string Server { get { return Path.Path.TrimStart('\\').Split('\\')[0]; } }

        internal static readonly Dictionary<string, List<ManagementObject>> Shares = new Dictionary<string, List<ManagementObject>>(StringComparer.OrdinalIgnoreCase);

        internal static List<ManagementObject> SharesOf(string server)
        {
            List<ManagementObject> list;
            if (!Shares.TryGetValue(server, out list))
                Shares[server] = list = new List<ManagementObject>();
            return list;
        }
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class PropertyDataCollection
    {
        internal ManagementBaseObject Owner;
        public PropertyData this[string propertyName] { get { return new PropertyData { Value = Owner[propertyName] }; } }
    }

    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get { object value; Values.TryGetValue(propertyName, out value); return value; }
            set { Values[propertyName] = value is Enum ? Convert.ToUInt32(value) : value; } // WMI keeps enums as uint32

        }

        public PropertyDataCollection Properties { get { return new PropertyDataCollection { Owner = this }; } }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject Share;      // the share kept on the server that this object is about
        internal ManagementBaseObject Access; // on a kept share: its security descriptor

        public ManagementObject() { }

        // "\\srv\root\cimv2:Win32_Share.Name='x'"
        public ManagementObject(string path)
        {
            // A path to a share that is not kept gives no error here; only InvokeMethod later
            // throws, and it throws a plain Exception rather than ManagementException.
            Match m = Regex.Match(path, @"^\\\\([^\\]+)\\[^:]*:Win32_Share\.Name='(.*)'$", RegexOptions.IgnoreCase);
            if (m.Success)
                Share = ManagementScope.SharesOf(m.Groups[1].Value).Find(s => string.Equals((string)s["Name"], m.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns an empty object, while WMI returns one already holding the method's parameters.
        /// </summary>
        public ManagementBaseObject GetMethodParameters(string methodName) { return new ManagementBaseObject(); }

        /// <summary>
        /// Only args[2] of SetShareInfo is read, as the new descriptor; the maximum allowed users
        /// and description, which Win32_Share.SetShareInfo also sets, are dropped.
        /// </summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            ManagementBaseObject inParameters = new ManagementBaseObject();
            if (methodName.Equals("SetShareInfo", StringComparison.OrdinalIgnoreCase))
                inParameters["Access"] = args[2];
            return InvokeMethod(methodName, inParameters, null)["ReturnValue"];
        }

        public virtual ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            if (Share == null)
                throw new Exception("Not found");
            ManagementBaseObject outParameters = new ManagementBaseObject();
            outParameters["ReturnValue"] = 0u;
            if (methodName.Equals("GetSecurityDescriptor", StringComparison.OrdinalIgnoreCase))
                outParameters["Descriptor"] = Share.Access;
            else if (methodName.Equals("SetShareInfo", StringComparison.OrdinalIgnoreCase) && inParameters["Access"] != null)
                Share.Access = (ManagementBaseObject)inParameters["Access"];
            return outParameters;
        }
    }

    public class ManagementClass : ManagementObject
    {
        private readonly ManagementScope scope;
        private readonly string className;

        public ManagementClass(ManagementPath path, ObjectGetOptions options) : this(null, path, options) { }

        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
        {
            this.scope = scope;
            className = path.Path;
        }

        // Win32_Share.Create: 22 when the server already has a share of that name. Without an Access
        // descriptor, Everyone gets read access.
        public override ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            if (scope == null || !className.Equals("Win32_Share", StringComparison.OrdinalIgnoreCase) || !methodName.Equals("Create", StringComparison.OrdinalIgnoreCase))
                throw new Exception("Not found");
            ManagementBaseObject outParameters = new ManagementBaseObject();
            List<ManagementObject> shares = ManagementScope.SharesOf(scope.Server);
            if (shares.Exists(s => string.Equals((string)s["Name"], (string)inParameters["Name"], StringComparison.OrdinalIgnoreCase)))
            {
                outParameters["ReturnValue"] = 22u;
                return outParameters;
            }
            ManagementObject share = new ManagementObject();
            foreach (string name in new[] { "Name", "Path", "Description", "Type", "MaximumAllowed", "AccessMask" })
                share[name] = inParameters[name];
            share.Access = (ManagementBaseObject)inParameters["Access"] ?? EveryoneRead();
            shares.Add(share);
            outParameters["ReturnValue"] = 0u;
            return outParameters;
        }

        private static ManagementBaseObject EveryoneRead()
        {
            ManagementBaseObject trustee = new ManagementBaseObject(), ace = new ManagementBaseObject(), sd = new ManagementBaseObject();
            trustee["Name"] = "Everyone";
            trustee["SID"] = new byte[] { 1, 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0 };
            ace["AccessMask"] = 1179817u;
            ace["AceFlags"] = 0u;
            ace["AceType"] = 0u;
            ace["Trustee"] = trustee;
            sd["ControlFlags"] = 32772u;
            sd["DACL"] = new[] { ace };
            return sd;
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly ManagementScope scope;
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        // SELECT * FROM <class> [WHERE <property>=<'string'|number>]
        public ManagementObjectCollection Get()
        {
            // Only this one form of WQL is understood; anything else throws a plain Exception,
            // where WMI throws ManagementException.
            Match m = Regex.Match(query.QueryString, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*(?:'((?:\\.|[^'\\])*)'|(\S+)))?\s*$", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new Exception("Invalid query");
            string className = m.Groups[1].Value;
            bool security = className.Equals("Win32_LogicalShareSecuritySetting", StringComparison.OrdinalIgnoreCase);
            if (!security && !className.Equals("Win32_Share", StringComparison.OrdinalIgnoreCase))
                throw new Exception("Invalid class");
            string value = m.Groups[3].Success ? Regex.Replace(m.Groups[3].Value, @"\\(.)", "$1") : m.Groups[4].Value;

            ManagementObjectCollection result = new ManagementObjectCollection();
            foreach (ManagementObject share in ManagementScope.SharesOf(scope.Server))
            {
                ManagementObject mo = new ManagementObject { Share = share };
                // Security-setting objects carry only Name here, unlike WMI's
                // Win32_LogicalShareSecuritySetting, which also has properties such as
                // ControlFlags.
                if (security)
                    mo["Name"] = share["Name"];
                else
                    foreach (KeyValuePair<string, object> p in share.Values)
                        mo[p.Key] = p.Value;
                if (!m.Groups[2].Success || string.Equals(Convert.ToString(mo[m.Groups[2].Value]), value, StringComparison.OrdinalIgnoreCase))
                    result.Items.Add(mo);
            }
            return result;
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        internal readonly List<ManagementBaseObject> Items = new List<ManagementBaseObject>();
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }
}
