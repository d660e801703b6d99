/*
 * Refreshes the directory's contacts for one domain: Save drops the domain's contact rows from
 * tUsers, then rebuilds one row per contact the server returns.
 */
namespace Data
{
    /// <summary>
    /// The directory's contacts, held as rows of class "contact" in tUsers.
    /// </summary>
    public static class tContacts
    {
        public static bool Save(string serverName, Domain domain)
        {
            try
            {
                // Any error returns false, leaving whatever rows were already dropped or refilled.
                tUsers.Remove(domain, "contact");
                sLDAP.GetContacts(serverName).ForEach(x => Insert(domain, x));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static User Insert(Domain domain, cContactInfo info)
        {
            var u = tUsers.InsertRow(domain, info, "contact");
            tUsers.SetPerson(u, info);
            // Contacts are always marked enabled.
            u.IsEnabled = true;
            return u;
        }
    }
}
