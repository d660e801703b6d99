// System
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
// Windows
using System.Windows.Forms;
// Windows.DirectoryServices
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;

namespace Data
{
    /// <summary>
    /// Static gateway to Active Directory: GetDirectoryEntry binds any path with the shared
    /// credentials, GetRoot finds the domain object and records DomainDN, and SearchLDAP hands
    /// filters to LDAPSearcher, whose paged subtree results the Get methods wrap in info objects.
    /// Write methods commit at once and report failure as a message string, with an empty string
    /// meaning success.
    /// </summary>
    public static class sLDAP
    {
        /// <summary>
        /// Size limit passed by the contact, OU and user queries; the other searches use the
        /// default of 100000.
        /// </summary>
        public static int QueryLimit = 5000;

        /// <summary>
        /// The userAccountControl flags the account properties use (standard ADS_USER_FLAG values).
        /// </summary>
        public enum ADS_USER_FLAG
        {
            UF_ACCOUNTDISABLE = 0x2,
            UF_ENCRYPTED_TEXT_PASSWORD_ALLOWED = 0x80,
            UF_NORMAL_ACCOUNT = 0x200,
            UF_DONT_EXPIRE_PASSWD = 0x10000,
            UF_SMARTCARD_REQUIRED = 0x40000,
            UF_PASSWORD_EXPIRED = 0x800000
        }

        /// <summary>
        /// Used by GetDirectoryEntry only when both UserId and Password are non-empty; otherwise
        /// the entry binds as the current process identity.
        /// </summary>
        public static string UserId;
        public static string Password;

        /// <summary>
        /// ValidateName rejects any name containing one of these characters.
        /// </summary>
        public static readonly string BadNameCharacters = "/\\[];:|=,+*?<>\"\n\t";


        /// <summary>
        /// Filter text for each object class; the user filter requires both the Person category and
        /// the user class.
        /// </summary>
        public static Dictionary<eObjectClass, string> Search = new Dictionary<eObjectClass, string>
        {
            {eObjectClass.computer,"(&(objectCategory=Computer)"},
            {eObjectClass.contact,"(objectClass=contact)"},
            {eObjectClass.domainDNS,"(objectCategory=DomainDNS)"},
            {eObjectClass.group,"(objectCategory=Group)"},
            {eObjectClass.organizationalUnit,"(objectCategory=OrganizationalUnit)"},
            {eObjectClass.user,"(&(objectCategory=Person)(objectClass=user))"},
            {eObjectClass.volume,"(objectClass=volume)"}
        };

        
        public static string ServerName;
        /// <summary>
        /// Set by each successful GetRoot call; GetOUs and the windowsId overload of
        /// SetAccessRights build on it, so GetRoot must have run against the same domain first.
        /// </summary>
        public static string DomainDN { get; private set; }

        /// <summary>
        /// Stores the server and credentials for later binds and always returns an empty string,
        /// the same value the write methods use for success.
        /// </summary>
        public static string Initialize(string serverName, string userId = "", string password = "") { ServerName = serverName; UserId = userId; Password = password; return ""; }

        public static List<vAttribute> GetAttributes(string serverName, string dn)
        {
            var entry = GetDirectoryEntry(serverName, dn);

            // allowedAttributes is computed on request, so it is loaded explicitly before it is
            // read.
            entry.RefreshCache(new string[] { "allowedAttributes" });

            var attributes = new List<vAttribute>();

            foreach (string attributeName in entry.Properties["allowedAttributes"])
            {
                    // Each attribute costs one schema lookup against the server to fetch its
                    // syntax, index and global catalog flags.
                    var attr = new ActiveDirectorySchemaProperty(new DirectoryContext(DirectoryContextType.DirectoryServer, serverName), attributeName);

                    var value = new vAttribute(attributeName, attr.Syntax, attr.IsIndexed, attr.IsInGlobalCatalog);

                    attributes.Add(value);
            }

            return attributes;
        }

        /// <summary>
        /// Arrays compare by reference by default, so lookups by a newly read byte key depend on
        /// the comparer passed here.
        /// </summary>
        public static Dictionary<byte[], cUserInfo> Users = new Dictionary<byte[], cUserInfo>(new cByteComparer());
        public static Dictionary<byte[], cContactInfo> Contacts = new Dictionary<byte[], cContactInfo>(new cByteComparer());
        public static Dictionary<string,User> Entities = new Dictionary<string, User>();


        // Members
        public static string AddGroupMember(string serverName, string groupDN, string memberDN)
        {
            string groupName = cDN.GetName(groupDN);
            string memberName = cDN.GetName(memberDN);

            DirectoryEntry entry = GetDirectoryEntry(serverName, groupDN);
            if (entry == null) return "Group " + groupName + " not found in Active Directory";

            // Checking first keeps an existing member from being added a second time.
            if (!entry.Properties["member"].Contains(memberDN))
            {
                try
                {
                    entry.Properties["member"].Add(memberDN);
                    entry.CommitChanges();
                }
                catch (Exception ex)
                { return "Error Adding Group Member " + memberName + " to " + groupName + ":  " + ex.Message; }
            }

            return "";
        }

        /// <summary>
        /// A member that is not in the group also gives an empty string; unlike AddGroupMember, an
        /// exception from the commit reaches the caller.
        /// </summary>
        public static string RemoveGroupMember(string serverName, string groupDN, string memberDN)
        {
            DirectoryEntry entry = GetDirectoryEntry(serverName, groupDN);

            if (entry == null) return "Could not find " + cDN.GetName(groupDN) + " in AD";

            if (entry.Properties["member"].Contains(memberDN))
            {
                entry.Properties["member"].Remove(memberDN);
                entry.CommitChanges();
                return "";
            }

            return "";
        }

        public static DirectoryEntry AddOU(string serverName, string ouName, string parentDN = "")
        {
            DirectoryEntry entry;
            // With no parent given, the OU goes directly under the domain root, whose
            // distinguishedName is read from the root entry.
            if (sCore.Empty(parentDN))
            {
                entry = GetRoot(serverName);
                parentDN = entry.Properties["distinguishedName"].Value.ToString();
            }

            var newOU = new cOUInfo(serverName);
            // cOUInfo.New receives the parent DN, the OU= prefix, the name and the object class;
            // the entry it holds is returned.
            newOU.New(parentDN, "OU=", ouName, "organizationalUnit");
            return newOU.Entry;
        }

        /// <summary>
        /// Collects each distinct keyword across all volume objects, in first-seen order; volumes
        /// without the attribute add nothing because AttributeValues returns an empty list.
        /// </summary>
        public static List<string> GetVolumeKeywords(string serverName)
        {
            var keywords = new List<string>();
            var results = SearchLDAP(serverName, "(objectClass=volume)", null);

            foreach (var result in results)
            {
                var values = result.AttributeValues("keywords");

                foreach (var value in values)
                {
                    if (!keywords.Contains(value)) keywords.Add(value);
                }
            }

            return keywords;
        }

        public static void RemoveKeyword(string serverName, string keyword)
        {
            // Every volume carrying the keyword is found first, then each is told to drop it.
            var volumes = GetVolumesByKeyword(serverName, keyword);
            volumes.ForEach(x => x.RemoveKeyword(keyword));
        }

        public static List<cVolumeInfo> GetVolumesByKeyword(string serverName, string keyword)
        {
            var volumes = new List<cVolumeInfo>();
            // The keyword is escaped so it matches literally: a*b is sent as a\2ab rather than
            // acting as a wildcard.
            var results = SearchLDAP(serverName, string.Format("(&(objectClass=volume)(keywords={0}))", EscapeFilterValue(keyword)), null);

            results.ForEach(x => volumes.Add(new cVolumeInfo(serverName,x)));

            return volumes;
        }

        public static cVolumeInfo GetVolumeByUNCName(string serverName, string uncName)
        {
            // The UNC name is lowercased and its filter metacharacters escaped before it goes into
            // the filter. For example, \\srv\share becomes \5c\5csrv\5cshare.
            var name = EscapeFilterValue(uncName.ToLower());
            // Only the first match is used; with none, null is returned.
            var result = SearchLDAP(serverName, string.Format("(&(uNCName={0})(objectClass=volume))", name), null).FirstOrDefault();
            if (result == null) return null;
                     
            return new cVolumeInfo(serverName, result);
        }

        public static DirectoryEntry GetWindowsUser(string serverName, string windowsId)
        {
            // samAccountName is matched exactly after escaping; the first result is bound to a
            // full entry, or null is returned when nothing matches.
            SearchResult result = SearchLDAP(serverName, string.Format("(samAccountName={0})", EscapeFilterValue(windowsId)), null).FirstOrDefault();

            if (result == null) return null;

            return result.GetDirectoryEntry();
        }

        public static DirectoryEntry GetPerson(string serverName, string name)
        {
            // Several people can share a name; the first in the name-sorted results wins.
            SearchResult result = SearchLDAP(serverName, string.Format("(&(name={0})(objectCategory=Person))", EscapeFilterValue(name)), null).FirstOrDefault();

            if (result == null) return null;

            return result.GetDirectoryEntry();
        }

        /// <summary>
        /// Replaces the five LDAP filter metacharacters with a backslash and two hex digits,
        /// leaving all other characters as they are; for example (a*) becomes \28a\2a\29. Null
        /// comes back as null, which string.Format then renders as empty text.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (value == null) return null;

            var builder = new System.Text.StringBuilder();

            foreach (var ch in value)
            {
                switch (ch)
                {
                    case '\\': builder.Append(@"\5c"); break;
                    case '*': builder.Append(@"\2a"); break;
                    case '(': builder.Append(@"\28"); break;
                    case ')': builder.Append(@"\29"); break;
                    case '\0': builder.Append(@"\00"); break;
                    default: builder.Append(ch); break;
                }
            }

            return builder.ToString();
        }

        public static List<cComputerInfo> GetComputers(string serverName, bool domainControllersOnly = false)
        {
            var results = SearchLDAP(serverName, "(objectCategory=Computer)", cComputerInfo.PropertyNames());

            var computers = results.Select(c => new cComputerInfo(serverName, c)).ToList();

            if (domainControllersOnly)
            {
                // ouShort is compared with ordinal, case-sensitive equality, so only an exact
                // OU=Domain Controllers value is kept.
                computers = computers.Where(x => x.ouShort == @"OU=Domain Controllers").ToList();
            }

            return computers;
        }

        public static List<cContactInfo> GetContacts(string serverName)
        {
            var timer = DateTime.UtcNow;
            var results = SearchLDAP(serverName, "(&(objectCategory=Person)(objectClass=contact))", cContactInfo.PropertyNames(), QueryLimit);

            var contacts = results.Select(c => new cContactInfo(serverName, c)).ToList();

            // Elapsed milliseconds divided by 1000 give seconds with three decimals, so 1534 ms is
            // shown as 1.534.
            Trace.WriteLine(String.Format("{0} Contacts retrieved from LDAP in {1:N3} seconds", results.Count, (DateTime.UtcNow - timer).TotalMilliseconds / 1000.0));

            return contacts;
        }

        public static List<cGroupInfo> GetGroups(string serverName)
        {
            var timer = DateTime.UtcNow;

            // The group search uses the default limit of 100000 rather than QueryLimit.
            var groupResults = SearchLDAP(serverName, "(objectCategory=Group)", cGroupInfo.PropertyNames());
            
            var groups = groupResults.Select(g => new cGroupInfo(serverName,g)).ToList();

            Trace.WriteLine(String.Format("{0} Groups retrieved from LDAP in {1:N3} seconds", groupResults.Count, (DateTime.UtcNow - timer).TotalMilliseconds / 1000.0));

            return groups;
        }

        public static List<cOUInfo> GetOUs(string serverName)
        {
            var timer = DateTime.UtcNow;

            var OUs = new List<cOUInfo>();

            // The root itself is not read, but GetRoot refreshes DomainDN, from which the three
            // container paths below are built.
            using (var root = GetRoot(serverName))
            {
                DirectoryEntry entry;

                // Users, Computers and Builtin are containers rather than OUs, so the OU search
                // below would miss them; they are added first by path.
                entry = GetDirectoryEntry(serverName, "CN=Users," + DomainDN);
                OUs.Add(new cOUInfo(serverName, entry));
                entry = GetDirectoryEntry(serverName, "CN=Computers," + DomainDN);
                OUs.Add(new cOUInfo(serverName, entry));

                entry = GetDirectoryEntry(serverName, "CN=Builtin," + DomainDN);
                OUs.Add(new cOUInfo(serverName, entry));

                var OUresults = SearchLDAP(serverName, "(objectCategory=organizationalUnit)", cOUInfo.PropertyNames(), QueryLimit);
                OUs.AddRange(OUresults.Select(o => new cOUInfo(serverName, o)).ToList());

                // The count logged includes the three containers.
                Trace.WriteLine(String.Format("{0} OUs retrieved from LDAP in {1:N3} seconds", OUs.Count, (DateTime.UtcNow - timer).TotalMilliseconds / 1000.0));

                return OUs;
            }
        }
        /// <summary>
        /// Each unit is searched with subtree scope, so if the list holds a unit and one nested in
        /// it, users of the nested unit are added once per search.
        /// </summary>
        public static List<cUserInfo> GetUsers(string serverName, List<OU> ous)
        {
            var stopWatch = Stopwatch.StartNew();

            var properties = cUserInfo.PropertyNames();

            var users = new List<cUserInfo>();

            foreach (var ou in ous)
            {
                var entry = GetDirectoryEntry(serverName, ou.DistinguishedName);
                var results = LDAPSearcher(entry, "(&(objectCategory=Person)(objectClass=user))", properties, QueryLimit);
                // A unit that is gone or cannot be read has no searcher, and is passed over.
                if (results == null) continue;
                foreach (SearchResult result in results)
                    users.Add(new cUserInfo(serverName, result));
            }

            stopWatch.Stop();
            Trace.WriteLine(String.Format("{0} OU Users retrieved from LDAP in {1:N3} seconds", users.Count, stopWatch.ElapsedMilliseconds / 1000.0));

            return users;
        }

        public static List<cVolumeInfo> GetVolumes(string serverName)
        {
            var results = SearchLDAP(serverName, "(objectClass=volume)", cVolumeInfo.PropertyNames());
            return results.Select(v => new cVolumeInfo(serverName, v)).ToList();
        }

        /// <summary>
        /// Reading Count makes the searcher fetch every match up to the default limit of 100000.
        /// </summary>
        public static int GetCount(string serverName,string search)
        {
            var root = GetRoot(serverName);
            var results = LDAPSearcher(root, search, null);
            return results.Count;
        }

        public static double GetLoadRate(string serverName, string search)
        {
            var timer = DateTime.UtcNow;

            // Times a search capped at 20 results and divides the minutes by 20, giving minutes
            // per object; a 3-second search gives 0.05 / 20 = 0.0025. The divisor stays 20 even
            // when fewer objects come back.
            SearchLDAP(serverName, search, null, 20);

            return (DateTime.UtcNow - timer).TotalMinutes / 20.0;
        }

        /// <summary>
        /// Returns an empty list when the domain root cannot be bound; on a search error it shows a
        /// message box and returns whatever results were read before the failure.
        /// </summary>
        public static List<SearchResult> SearchLDAP(string serverName, string search, string[] properties, int limit = 100000)
        {
            var results = new List<SearchResult>();

            using (var root = GetRoot(serverName))
            {
                if (root == null) return results;
                
                SearchResultCollection result;
                try
                {
                    result = LDAPSearcher(root, search, properties, limit);

                    // Enumerating the collection is what pulls the pages from the server, so it
                    // stays inside the try.
                    foreach (SearchResult entry in result) results.Add(entry);
                }
                catch (Exception ex)
                {
                    // An error whose text contains this code is reported as a search timeout, any
                    // other as a general retrieval failure.
                    if (ex.ToString().Contains("0x800705B4")) MessageBox.Show("Active Directory Search Timed Out - Increase MaxQueryDuration for the Server's LDAP Limits", "Some Results Will Not Show");
                    else MessageBox.Show("Cannot Retrieve Data From Active Directory:" + "\r\n" + ex.Message);
                }
                return results;
            }
        }

        /// <summary>
        /// Returns null for a null root, which callers such as GetUsers treat as nothing to search.
        /// A null property list asks for all attributes of each match.
        /// </summary>
        public static SearchResultCollection LDAPSearcher(DirectoryEntry root, string search, string[] properties, int limit = 100000)
        {
            if (root == null) return null;

            var searcher = (properties == null) ? new DirectorySearcher(root, search) : new DirectorySearcher(root, search, properties);

            using (var deSearch = searcher)
            {
                // Results are not cached on the client, and a non-zero PageSize makes the server
                // return pages of 1000, so totals beyond one page can still be read up to
                // SizeLimit; the client gives up after 20 seconds.
                deSearch.CacheResults = false;
                deSearch.PageSize = 1000;
                deSearch.ClientTimeout = new TimeSpan(0, 0, 20);
                deSearch.SizeLimit = limit;
                // Results come back sorted by name ascending, which decides which match
                // FirstOrDefault picks in the single-object lookups.
                deSearch.Sort = new SortOption("name", SortDirection.Ascending);
                deSearch.SearchScope = SearchScope.Subtree;

                return deSearch.FindAll();
            }

        }


        /// <summary>
        /// A missing attribute gives an empty list rather than null; each value is turned into text
        /// with ToString.
        /// </summary>
        public static List<string> AttributeValues(this DirectoryEntry dir, string attributeName)
        {
            var results = new List<string>();

            if (!dir.Properties.Contains(attributeName)) return results;

            PropertyValueCollection col = dir.Properties[attributeName];

            foreach (var v in col)
            {
                results.Add(v.ToString());
            }

            return results;
        }

        /// <summary>
        /// Same contract as the DirectoryEntry overload, read from the properties a search
        /// returned.
        /// </summary>
        public static List<string> AttributeValues(this SearchResult result, string attributeName)
        {
            var results = new List<string>();

            if (!result.Properties.Contains(attributeName)) return results;

            ResultPropertyValueCollection col = result.Properties[attributeName];

            foreach (var v in col)
            {
                results.Add(v.ToString());
            }

            return results;
        }

        /// <summary>
        /// Any failure, including a null entry from a failed bind, lands in the catch, shows a
        /// logon message and returns null; an entry with no properties returns null with no
        /// message.
        /// </summary>
        public static DirectoryEntry GetRoot(string serverName)
        {
            try
            {
                var entry = GetDirectoryEntry(serverName, "");
                
                if (entry.Properties.Count == 0) return null;

                // The first domainDNS object in name order is taken as the domain; its DN is
                // stored in DomainDN before its entry is returned.
                var result = LDAPSearcher(entry, "(objectClass=domainDNS)", null);

                if (result.Count == 0)
                {
                    MessageBox.Show("Domain Controller " + serverName + " Not Found");
                    return null;
                }

                DomainDN = result[0].Properties["distinguishedName"][0].ToString();
                return result[0].GetDirectoryEntry();
            }
            catch { MessageBox.Show("Could Not Logon to " + serverName); return null; }
        }

        public static List<string> GetDomainControllers(string serverName)
        {
            List<cComputerInfo> results = GetComputers(serverName, true);

            // Each name is joined by a dot to the DNS domain name cDN derives from that computer's
            // distinguished name.
            return results.Select(x => x.name + "." + cDN.GetDNSDomainName(x.distinguishedName)).ToList();
        }

        public static bool IsConnectedToInternet(string url)
        {
            // Waits up to 3000 ms for one reply; any exception, such as an unresolvable host,
            // counts as not connected.
            System.Net.NetworkInformation.Ping myPing = new System.Net.NetworkInformation.Ping();

            try
            {
                System.Net.NetworkInformation.PingReply reply = myPing.Send(url, 3000);
                return (reply.Status == System.Net.NetworkInformation.IPStatus.Success);
            }
            catch { }
            return false;
        }

        public static bool GetCannotChangePassword(string serverName, string dn)
        {
            try
            {
                var entry = GetDirectoryEntry(serverName, dn);

                // Only explicit rules are read, with identities as SIDs so they can be compared
                // with the Everyone SID; only a deny of the ChangePasswordGuid right to Everyone
                // counts, and any error reads as false.
                var rules = entry.ObjectSecurity.GetAccessRules(true, false, typeof(SecurityIdentifier));

                foreach (ActiveDirectoryAccessRule rule in rules)
                {
                    if (rule.IdentityReference == Everyone && rule.ObjectType == ChangePasswordGuid && rule.AccessControlType == AccessControlType.Deny)
                        return true;
                }

                return false;
            }
            catch { return false; }
        }

        public static string SetCannotChangePassword(string serverName, string dn, bool value)
        {
            try
            {
                var entry = GetDirectoryEntry(serverName, dn);

                // Both Self and Everyone are denied the ChangePasswordGuid extended right when
                // setting; clearing removes only rules that match these exactly, leaving other
                // rules in place.
                var selfRule = new ActiveDirectoryAccessRule(Self, ActiveDirectoryRights.ExtendedRight, AccessControlType.Deny, ChangePasswordGuid);
                var everyoneRule = new ActiveDirectoryAccessRule(Everyone, ActiveDirectoryRights.ExtendedRight, AccessControlType.Deny, ChangePasswordGuid);

                if (value)
                {
                    entry.ObjectSecurity.AddAccessRule(selfRule);
                    entry.ObjectSecurity.AddAccessRule(everyoneRule);
                }
                else
                {
                    entry.ObjectSecurity.RemoveAccessRuleSpecific(selfRule);
                    entry.ObjectSecurity.RemoveAccessRuleSpecific(everyoneRule);
                }

                entry.CommitChanges();
                return "";
            }
            catch (Exception ex)
            { return "Cannot Change Password:  " + ex.Message; }
        }

        public static bool GetPreventDelete(string serverName, string dn)
        {
            try
            {
                var entry = GetDirectoryEntry(serverName,dn);

                var rules = entry.ObjectSecurity.GetAccessRules(true, false, typeof(SecurityIdentifier));

                foreach (ActiveDirectoryAccessRule rule in rules)
                {
                    // HasFlag matches any deny rule for Everyone that includes Delete, such as the
                    // Delete and DeleteTree rule PreventDelete adds.
                    if (rule.IdentityReference == Everyone && rule.ActiveDirectoryRights.HasFlag(ActiveDirectoryRights.Delete) && rule.AccessControlType == AccessControlType.Deny)
                        return true;
                }

                return false;
            }
            catch { return false; }
        }

        public static string PreventDelete(string serverName, string dn, bool value)
        {
            try
            {
                var entry = GetDirectoryEntry(serverName, dn);

                // Denies Delete and DeleteTree to Everyone; RemoveAccessRuleSpecific needs the
                // same rights, identity and type, so only a rule matching this one exactly is
                // removed.
                var newRule = new ActiveDirectoryAccessRule(Everyone, ActiveDirectoryRights.Delete | ActiveDirectoryRights.DeleteTree, AccessControlType.Deny);

                if (value)
                {
                    entry.ObjectSecurity.AddAccessRule(newRule);
                }
                else
                {
                    entry.ObjectSecurity.RemoveAccessRuleSpecific(newRule);
                }

                entry.CommitChanges();
                return "";
            }
            catch (Exception ex)
            { return "Cannot Enforce Prevent Deletion Rule:  " + ex.Message; }
        }

        /// <summary>
        /// Strips the domain from either logon form: dom\name gives name and name@dom gives name. A
        /// separator at the start, or a backslash at the end, leaves the text as it is, and what
        /// sCore.Empty treats as empty gives an empty string.
        /// </summary>
        public static string GetUserName(this string windowsId)
        {
            if (sCore.Empty(windowsId)) return "";
            
            int separatorIndex = windowsId.IndexOf(@"\");

            if (separatorIndex > 0 && separatorIndex+1 < windowsId.Length) return windowsId.Substring(separatorIndex+1);

            separatorIndex = windowsId.IndexOf("@");

            if (separatorIndex > 0) return windowsId.Substring(0,separatorIndex);

            return windowsId;    
        }
        // PRIME FUNCTIONS
        public static IdentityReference Self = new SecurityIdentifier(WellKnownSidType.SelfSid, null);
        /// <summary>
        /// Everyone is the well-known World SID and Self the Self SID; the deny rules above are
        /// built with them and compared against them.
        /// </summary>
        public static IdentityReference Everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
        public static Guid ChangePasswordGuid = new Guid("{ab721a53-1e2f-11d0-9819-00aa0040529b}");

        public static DirectoryEntry GetDirectoryEntry(string serverName, string distinguishedName)
        {
            try
            {
                // cDN builds the full path from server and DN; GetRoot starts from the path an
                // empty DN gives.
                var path = cDN.FullPath(serverName, distinguishedName);
                var newEntry = new DirectoryEntry();

                newEntry.Path = path;
                // Requesting the DACL lets ObjectSecurity read and commit access rules, which the
                // password and deletion methods rely on.
                newEntry.Options.SecurityMasks = SecurityMasks.Dacl;

                if (!sCore.Empty(UserId) && !sCore.Empty(Password))
                {
                    newEntry.Username = UserId;
                    newEntry.Password = Password;
                    newEntry.AuthenticationType = AuthenticationTypes.Secure;
                }

                // RefreshCache forces the bind now, so a bad path or logon throws here and becomes
                // null, rather than failing on first use.
                newEntry.RefreshCache();
                return newEntry;
            }
            catch { return null; }
        }

        public static List<DirectoryEntry> SelectChildren(string serverName, string dn)
        {
            var children = new List<DirectoryEntry>();
            var parent = GetDirectoryEntry(serverName, dn);

            var searcher = new DirectorySearcher(parent);
            // Only direct children are returned, with no page size or limit set on this searcher.
            searcher.SearchScope = SearchScope.OneLevel;

            foreach (SearchResult child in searcher.FindAll())
                children.Add(child.GetDirectoryEntry());

            return children;
        }

        public static bool ValidateName(this string ldapName)
        {
            if (sCore.Empty(ldapName)) return false;

            // Splitting on the bad characters leaves one piece only when none occur; a,b splits
            // into two and is rejected.
            var parsed = ldapName.Split(BadNameCharacters.ToCharArray());
            return parsed.Length == 1;
        }

        public static void SetAccessRights(DirectoryEntry entry, WellKnownSidType sidType, ActiveDirectoryRights rights, AccessControlType ruleType)
        {
            var sidReference = new SecurityIdentifier(sidType, null);

            var security = entry.ObjectSecurity;
            // ExtendedRight is always added to the requested rights; SetAccessRule replaces
            // existing rules for the same SID and access type, and the change is committed at
            // once.
            var rule = new ActiveDirectoryAccessRule(sidReference, rights | ActiveDirectoryRights.ExtendedRight, ruleType);
            security.SetAccessRule(rule);
            entry.CommitChanges();
        }

        public static void SetAccessRights(DirectoryEntry entry, string windowsId, ActiveDirectoryRights rights, AccessControlType ruleType)
        {
            // The domain name comes from DomainDN through cDN, so GetRoot must have run first;
            // Translate throws when the account cannot be mapped to a SID.
            var user = new NTAccount(cDN.GetName(DomainDN), windowsId);

            var security = entry.ObjectSecurity;
            var rule = new ActiveDirectoryAccessRule(user.Translate(typeof(SecurityIdentifier)), rights | ActiveDirectoryRights.ExtendedRight, ruleType);
            security.SetAccessRule(rule);
            entry.CommitChanges();
        }
    }
}
