using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Data
{
    /// <summary>
    /// File-system helpers: a folder's parent path and drive mappings for paths too long to reach
    /// directly.
    /// </summary>
    public static class sFS
    {
        public static string GetPath(string fullName)
        {
            var index = fullName.TrimEnd('\\').LastIndexOf('\\');
            return index <= 0 ? fullName : fullName.Substring(0, index);
        }

        /// <summary>
        /// Maps the path to the last free drive letter and returns the letter.
        /// </summary>
        public static char MapDrive(string path)
        {
            var used = DriveInfo.GetDrives().Select(d => char.ToUpper(d.Name[0])).ToList();
            var letter = "ZYXWVUTSRQPONMLKJIHGFED".First(c => !used.Contains(c));
            // Type 1 is RESOURCETYPE_DISK, which a mapping with a local name needs.
            var result = sNTFS.WNetAddConnection(IntPtr.Zero, new cNetUse { Type = 1, LocalName = letter + ":", RemoteName = path }, null, null, 0);
            if (result != 0)
                throw new Win32Exception(result);
            return letter;
        }

        /// <summary>
        /// A blank letter means nothing was mapped.
        /// </summary>
        public static void UnmapDrive(char letter)
        {
            if (letter != ' ')
                sNTFS.WNetCancelConnection(letter + ":", 0, true);
        }
    }
}
