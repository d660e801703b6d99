using System.Runtime.InteropServices;

namespace Data
{
    /// <summary>
    /// NETRESOURCE, passed by reference to sNTFS.WNetAddConnection. The field order is the native
    /// layout, and the strings use the character set of that import.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class cNetUse
    {
        public int Scope;
        public int Type;
        public int DisplayType;
        public int Usage;
        public string LocalName;
        public string RemoteName;
        public string Comment;
        public string Provider;
    }
}
