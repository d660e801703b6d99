using System;

namespace Data
{
    /// <summary>
    /// A user, group or contact of the directory (Class tells which), as the views and exports
    /// read it.
    /// </summary>
    public class User : BaseRow
    {
        public int DomainId { get; set; }
        public string Class { get; set; }
        public string Name { get; set; }
        public string WindowsId { get; set; }
        public string DistinguishedName { get; set; }
        public string OU { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Department { get; set; }
        public string Title { get; set; }
        public string Manager { get; set; }
        public string Email { get; set; }
        public string Description { get; set; }
        public string Info { get; set; }
        public string GroupType { get; set; }
        public int Members { get; set; }
        public bool IsEnabled { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Updated { get; set; }
    }
}
