using System;
using System.IO;

namespace Data
{
    /// <summary>
    /// A folder found by scanning a share. ParentId is -1 for a share's top folder.
    /// </summary>
    public class Folder
    {
        public int Id { get; set; }
        public int ParentId { get; set; }
        public int ShareId { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public string Owner { get; set; }
        /// <summary>
        /// The folder's category, from tApprovers.
        /// </summary>
        public string Approver { get; set; }
        public int Attributes { get; set; }
        public int Count { get; set; }
        public long? Size { get; set; }
        public bool IsActive { get; set; }
        public bool IsInherited { get; set; }
        public bool InheritanceIsBlocked { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public DateTime LastWriteTime { get; set; }
        public DateTime? Updated { get; set; }
        public DateTime? UpdatedACL { get; set; }
        public DateTime? UpdatedFiles { get; set; }

        public FileInfo GetFileInfo() { return new FileInfo(FullName); }
    }
}
