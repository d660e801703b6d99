using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Data
{
    /// <summary>
    /// The file counterpart of cFolderACL: the access rules of one file's DACL. Every edit goes
    /// through Rules, which is written back to the file and re-read.
    /// </summary>
    public class cFileACL : List<FileSystemAccessRule>
    {
        public FileInfo File { get; private set; }
        public FileSecurity Rules { get; private set; }

        public cFileACL(FileInfo file)
        {
            File = file;
            // Rules is still null here, so nothing is written.
            Refresh(false);
        }

        public void Refresh(bool setAccess = true)
        {
            Clear();
            if (File == null || !File.Exists)
            {
                Rules = null;
                return;
            }
            try
            {
                if (setAccess)
                    File.SetAccessControl(Rules);

                Rules = File.GetAccessControl(AccessControlSections.Access);
                foreach (FileSystemAccessRule rule in Rules.GetAccessRules(true, true, typeof(NTAccount)))
                    if (sCore.HasAnyBits(rule.FileSystemRights, FileSystemRights.FullControl))
                        base.Add(rule);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // A failed write goes to the caller. After a failed read, a null Rules makes Change
                // and Remove throw until a later Refresh succeeds.
                Trace.WriteLine("cFileACL() Error for " + File.FullName + ":  " + ex.Message);
                if (setAccess) throw;
                Rules = null;
            }
        }

        public void Change(FileSystemAccessRule rule)
        {
            Rules.SetAccessRule(rule);
            Refresh();
        }

        public new void Remove(FileSystemAccessRule rule)
        {
            Rules.RemoveAccessRule(rule);
            Refresh();
        }
    }
}
