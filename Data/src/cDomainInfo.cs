// System
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Reflection;
using System.Security.Principal;
// Windows
using System.Windows.Forms;


namespace Data
{
    /// <summary>
    /// Domain-level lockout and password policy, with the pwdProperties bit mask also exposed as
    /// separate boolean flags.
    /// </summary>
    public class cDomainInfo : cBaseInfo, IDisposable, IComparable
    {
        public string objectClass = "domain";
        public TimeSpan lockoutDuration { get; set; }
        public TimeSpan lockOutObservationWindow { get; set; }
        public int lockOutThreshold { get; set; }
        public byte[] objectSid { get; private set; }
        public int pwdHistoryLength { get; set; }
        public TimeSpan maxPwdAge { get; set; }
        public TimeSpan minPwdAge { get; set; }
        public int minPwdLength { get; set; }
        public int pwdProperties { get; set; }
        public int serverState { get; protected set; }
        /// <summary>
        /// Each flag property reads or writes one bit of pwdProperties and leaves the others alone;
        /// for example pwdProperties 1 with AdminLockout set to true becomes 9, and setting it back
        /// to false returns 1.
        /// </summary>
        public bool AdminLockout { get { return (pwdProperties & 0x0008) > 0;} set {pwdProperties = value ? pwdProperties | 0x0008 : pwdProperties & ~0x0008;}}
        public bool ComplexPwd { get { return (pwdProperties & 0x0001) > 0;} set {pwdProperties = value ? pwdProperties | 0x0001 : pwdProperties &  ~0x0001;}}
        public bool LogonPwdChange { get { return (pwdProperties & 0x0002) > 0; } set { pwdProperties = value ? pwdProperties | 0x0002 : pwdProperties & ~0x0002; } }

        /// <summary>
        /// sLDAP.GetRoot binds the domain object and, as a side effect, records sLDAP.DomainDN; it
        /// returns null after showing a message when the server cannot be reached.
        /// </summary>
        public cDomainInfo(string serverName)
        {
            ServerName = serverName;
            Entry = sLDAP.GetRoot(ServerName);
            Populate(Entry);
        }

        public cDomainInfo(string serverName, DirectoryEntry entry) : base(serverName, entry) { }
                
        /// <summary>
        /// Reflection yields the public properties, inherited ones included; objectClass is a field
        /// and so is not listed.
        /// </summary>
        public static string[] PropertyNames()
        {
            var propertyNames = new List<string>();

            var properties = typeof(cDomainInfo).GetProperties();

            foreach (PropertyInfo property in properties) propertyNames.Add(property.Name);

            return propertyNames.ToArray();
        }
    }

    
}
