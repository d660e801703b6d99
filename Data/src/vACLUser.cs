using System.Security.AccessControl;

namespace Data
{
    /// <summary>
    /// One access rule of one folder, before tACLs.SelectDisplay turns it into a vACE.
    /// </summary>
    public class vACLUser
    {
        public FileSystemAccessRule Rule { get; set; }
        public Folder Folder { get; set; }
    }
}
