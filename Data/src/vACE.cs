using System;
using System.ComponentModel;
using System.Linq;
using System.Security.AccessControl;

namespace Data
{
    /// <summary>
    /// One access rule of one folder as the views show it: the rule's rights and type, the folder,
    /// and the directory's user or group the rule names, where the domain's tables know it.
    /// </summary>
    public class vACE
    {
        private FileSystemAccessRule Rule;

        public int Id { get; set; }
        public string Path { get; set; }
        public string FileName { get; set; }
        public string Approver { get; set; }
        public string WindowsId { get; set; }
        public string LDAPName { get; set; }
        public string Class { get; set; }
        public string Group { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Department { get; set; }
        public string Title { get; set; }
        public string Manager { get; set; }
        public string DistinguishedName { get; set; }
        public bool IsEnabled { get; set; }
        public int UserId { get; set; }
        public int Rights { get; set; }
        /// <summary>
        /// 0 allow, 1 deny (AccessControlType).
        /// </summary>
        public int ACType { get; set; }
        public bool IsInherited { get; set; }
        [Browsable(false)]
        public Folder Folder { get; set; }

        public vACE()
        {
        }

        /// <summary>
        /// index is the rule's position in the list the view is built from; fileName names the
        /// file of a file rule and is "" for a folder rule. Only an identity of the domain, such
        /// as "EXAMPLE\jdoe", is looked up in tUsers by its WindowsId; any other keeps its full
        /// name as LDAPName.
        /// </summary>
        public vACE(FileSystemAccessRule rule, Folder folder, Domain domain, int index, string fileName)
        {
            Rule = rule;
            Folder = folder;
            Id = index;
            FileName = fileName;
            Path = folder.FullName;
            Approver = folder.Approver;
            Rights = (int)rule.FileSystemRights;
            ACType = (int)rule.AccessControlType;
            IsInherited = rule.IsInherited;
            var identity = rule.IdentityReference.Value;
            WindowsId = identity.GetWindowsId();
            LDAPName = identity;
            if (domain == null || !identity.StartsWith(domain.Name + "\\", StringComparison.OrdinalIgnoreCase))
                return;
            User user;
            lock (tUsers.LockUsers)
                user = tUsers.Users.Values.FirstOrDefault(x => x.DomainId == domain.Id && string.Equals(x.WindowsId, WindowsId, StringComparison.OrdinalIgnoreCase));
            if (user == null)
                return;
            Class = user.Class;
            LDAPName = user.Name;
            FirstName = user.FirstName;
            LastName = user.LastName;
            Department = user.Department;
            Title = user.Title;
            Manager = user.Manager;
            DistinguishedName = user.DistinguishedName;
            IsEnabled = user.IsEnabled;
            UserId = user.Id;
        }

        public FileSystemAccessRule GetRule() { return Rule; }

        public vACE GetCopy() { return (vACE)MemberwiseClone(); }
    }
}
