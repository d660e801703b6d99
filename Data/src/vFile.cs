/*
 * Holds a snapshot of a file's full path, name, creation time and size, along with an IsActive
 * flag. Both filling constructors pass a FileInfo to FillProperties.
 */
using System;
using System.IO;

namespace Data
{
    public class vFile
    {
        public DateTime CreationTime { get; set; }
        public string FullName { get; set; }
        public bool IsActive { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }

        public vFile()
        { }

        public vFile(string fullName)
        {
            FillProperties(new FileInfo(fullName));
        }

        public vFile(FileInfo fileInfo)
        {
            FillProperties(fileInfo);
        }

        public void FillProperties(FileInfo fileInfo)
        {
            // For a missing file nothing is set, so the properties keep their earlier values:
            // defaults on a new object.
            if (fileInfo.Exists)
            {
                this.IsActive = false;
                this.FullName = fileInfo.FullName;
                this.Name = fileInfo.Name;
                this.CreationTime = fileInfo.CreationTime;
                this.Size = fileInfo.Length;
            }
        }

        /// <summary>
        /// Shows Name after passing it through sCore.Truncate with ".".
        /// </summary>
        public override string ToString()
        {
            return sCore.Truncate(Name, ".");
        }
    }
}
