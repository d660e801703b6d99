using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Data
{
    /// <summary>
    /// The directory's users, groups and contacts, one row each keyed by distinguished name, so
    /// that a group member's DN finds its row whatever its class. tGroups and tContacts add their
    /// rows here.
    /// </summary>
    public static class tUsers
    {
        public static Dictionary<string, User> Users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        public static object LockUsers = false;
        public static int LastId = 0;

        public static User GetByDN(string dn)
        {
            User u = null;
            if (dn != null) Users.TryGetValue(dn, out u);
            return u;
        }

        public static List<User> Select(Domain domain, string objectClass)
        {
            return Users.Values.Where(x => x.DomainId == domain.Id && x.Class == objectClass).OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Reads the users of the domain's OUs (tOUs must be loaded). Any error gives false.
        /// </summary>
        public static bool Save(string serverName, Domain domain)
        {
            try
            {
                Remove(domain, "user");
                sLDAP.GetUsers(serverName, tOUs.Select(domain)).ForEach(x => Insert(domain, x));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static User Insert(Domain domain, cUserInfo info)
        {
            var u = InsertRow(domain, info, "user");
            SetPerson(u, info);
            u.WindowsId = info.sAMAccountName;
            u.IsEnabled = !info.AccountIsDisabled;
            return u;
        }

        /// <summary>
        /// Drops the domain's rows of one class and returns their DNs.
        /// </summary>
        internal static List<string> Remove(Domain domain, string objectClass)
        {
            lock (LockUsers)
            {
                var keys = Users.Where(x => x.Value.DomainId == domain.Id && x.Value.Class == objectClass).Select(x => x.Key).ToList();
                keys.ForEach(x => Users.Remove(x));
                return keys;
            }
        }

        /// <summary>
        /// The row of the entry's DN, added when new, with the fields every class has.
        /// </summary>
        internal static User InsertRow(Domain domain, cBaseInfo info, string objectClass)
        {
            User u;
            lock (LockUsers)
            {
                u = GetByDN(info.distinguishedName);
                if (u == null)
                {
                    u = new User { Id = Interlocked.Increment(ref LastId) };
                    Users.Insert(info.distinguishedName, u);
                }
            }
            u.DomainId = domain.Id;
            u.Class = objectClass;
            u.Name = info.name;
            u.DistinguishedName = info.distinguishedName;
            u.OU = info.ouShort;
            u.Description = info.description;
            u.Created = sCore.GetLocalTime(info.whenCreated);
            u.Updated = sCore.GetLocalTime(info.whenChanged);
            return u;
        }

        internal static void SetPerson(User u, cContactInfo info)
        {
            u.FirstName = info.givenName;
            u.LastName = info.sn;
            u.Department = info.department;
            u.Title = info.title;
            u.Manager = info.ManagerName;
            u.Email = info.mail;
            u.Info = info.info;
        }
    }
}
