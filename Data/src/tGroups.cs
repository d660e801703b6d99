using System;
using System.Collections.Generic;
using System.Linq;

namespace Data
{
    /// <summary>
    /// The directory's groups: rows of class "group" in tUsers, and the group entries with their
    /// members keyed by distinguished name.
    /// </summary>
    public static class tGroups
    {
        public static Dictionary<string, cGroupInfo> Groups = new Dictionary<string, cGroupInfo>(StringComparer.OrdinalIgnoreCase);

        public static bool Save(string serverName, Domain domain)
        {
            try
            {
                var keys = tUsers.Remove(domain, "group");
                lock (tUsers.LockUsers) keys.ForEach(x => Groups.Remove(x));
                sLDAP.GetGroups(serverName).ForEach(x => InsertGroup(domain, x));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static User InsertGroup(Domain domain, cGroupInfo info)
        {
            var u = tUsers.InsertRow(domain, info, "group");
            u.WindowsId = info.sAMAccountName;
            u.Email = info.mail;
            u.Info = info.info;
            u.IsEnabled = true;
            u.Members = info.member == null ? 0 : info.member.Count;
            // The type as ImportGroups reads it, e.g. "Global Security".
            u.GroupType = ((info.IsGlobal ? "Global" : info.IsUniversal ? "Universal" : info.IsDomainLocal ? "Domain Local" : "") +
                (info.IsSecurity ? " Security" : " Distribution")).Trim();
            lock (tUsers.LockUsers) Groups.Insert(info.distinguishedName, info);
            return u;
        }

        public static User GetByDN(string dn)
        {
            var u = tUsers.GetByDN(dn);
            return u != null && u.Class == "group" ? u : null;
        }

        public static cGroupInfo GetInfoByDN(string dn)
        {
            cGroupInfo info = null;
            if (dn != null) Groups.TryGetValue(dn, out info);
            return info;
        }

        /// <summary>
        /// One row per member of each group, with the member's name, OU (without the DC parts) and
        /// class; includeEmpty adds a row without member for a group that has none.
        /// </summary>
        public static List<vGroupMember> SelectGroupsMembers(List<User> groups, bool includeEmpty)
        {
            var list = new List<vGroupMember>();
            foreach (var g in groups)
            {
                var info = GetInfoByDN(g.DistinguishedName);
                var members = info == null || info.member == null ? new List<string>() : info.member;
                foreach (var m in members)
                {
                    var row = tUsers.GetByDN(m);
                    list.Add(new vGroupMember(g.Name, g.Description, g.OU, g.GroupType, g.Created.Base(), g.Updated.Base(), cDN.GetName(m), cDN.GetOU(m, true), row == null ? "" : row.Class, g.Info));
                }
                if (includeEmpty && members.Count == 0)
                    list.Add(new vGroupMember(g.Name, g.Description, g.OU, g.GroupType, g.Created.Base(), g.Updated.Base(), "", "", "", g.Info));
            }
            return list;
        }
    }
}
