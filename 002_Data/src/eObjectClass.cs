namespace Data
{
    /// <summary>
    /// The directory object classes that sLDAP.Search holds a filter for.
    /// </summary>
    public enum eObjectClass
    {
        computer,
        contact,
        domainDNS,
        group,
        organizationalUnit,
        user,
        volume
    }
}
