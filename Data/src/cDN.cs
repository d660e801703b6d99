using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Data
{
    /// <summary>
    /// Distinguished-name helpers. A DN is split at commas that are not escaped with a backslash.
    /// </summary>
    public static class cDN
    {
        /// <summary>
        /// The RDNs of a DN, e.g. "CN=a\,b,OU=x,DC=y" gives "CN=a\,b", "OU=x", "DC=y".
        /// </summary>
        private static List<string> Split(string dn)
        {
            return Regex.Split(dn ?? "", @"(?<!\\),").Where(x => x.Length > 0).ToList();
        }

        /// <summary>
        /// The value of the first RDN without its escapes: "CN=Smith\, John,OU=x" gives "Smith, John".
        /// </summary>
        public static string GetName(string dn)
        {
            var rdn = Split(dn).FirstOrDefault() ?? "";
            return Regex.Replace(rdn.Substring(rdn.IndexOf('=') + 1), @"\\(.)", "$1");
        }

        /// <summary>
        /// The DN of the parent container; with shortName without the DC parts, e.g.
        /// "CN=pc,OU=Domain Controllers,DC=x,DC=y" gives "OU=Domain Controllers" ("" right under
        /// the domain root).
        /// </summary>
        public static string GetOU(string dn, bool shortName)
        {
            var parent = Split(dn).Skip(1);
            if (shortName) parent = parent.Where(x => !x.StartsWith("DC=", StringComparison.OrdinalIgnoreCase));
            return string.Join(",", parent);
        }

        /// <summary>
        /// The DNS domain of a DN's DC parts: "CN=a,DC=example,DC=test" gives "example.test".
        /// </summary>
        public static string GetDNSDomainName(string dn)
        {
            return string.Join(".", Split(dn).Where(x => x.StartsWith("DC=", StringComparison.OrdinalIgnoreCase)).Select(x => x.Substring(3)));
        }

        /// <summary>
        /// The domain DN from a server's DNS name: "dc.example.test" gives "DC=example,DC=test".
        /// </summary>
        public static string GetDCFromDNS(string serverName)
        {
            return string.Join(",", serverName.Split('.').Skip(1).Select(x => "DC=" + x));
        }

        /// <summary>
        /// The LDAP path of a DN on a server: "LDAP://server/dn", or "LDAP://server" for an empty DN.
        /// </summary>
        public static string FullPath(string serverName, string dn)
        {
            return "LDAP://" + serverName + (string.IsNullOrEmpty(dn) ? "" : "/" + dn);
        }
    }
}
