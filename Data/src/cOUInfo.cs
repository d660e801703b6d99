using System.DirectoryServices;
using System.Linq;

namespace Data
{
    /// <summary>
    /// Organizational unit, or one of the containers (Users, Computers, Builtin) that tOUs lists
    /// with them.
    /// </summary>
    public class cOUInfo : cBaseInfo
    {
        public string managedBy { get; set; }

        public string ObjectClass = "organizationalUnit";

        public cOUInfo(string serverName) : base(serverName) { }

        public cOUInfo(string serverName, string dn) : base(serverName, dn) { }

        public cOUInfo(string serverName, DirectoryEntry entry) : base(serverName, entry) { }

        public cOUInfo(string serverName, SearchResult result) : base(serverName, result) { }

        public static string[] PropertyNames()
        {
            return typeof(cOUInfo).GetProperties().Where(p => sCore.IsLower(p.Name)).Select(p => p.Name).ToArray();
        }
    }
}
