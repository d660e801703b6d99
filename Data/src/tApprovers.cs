using System.Collections.Generic;
using System.IO;

namespace Data
{
    /// <summary>
    /// Folder categories keyed by full path; Export and Import persist them per domain to
    /// "&lt;DataDirectory&gt;\&lt;domain&gt;.approvers.xml".
    /// </summary>
    public static class tApprovers
    {
        public static Dictionary<string, Approver> Approvers = new Dictionary<string, Approver>();

        public static Approver GetRow(string fullName)
        {
            lock (Approvers)
            {
                Approver row;
                Approvers.TryGetValue(fullName, out row);
                return row;
            }
        }
        /// <summary>
        /// A known path keeps its row and takes the new name.
        /// </summary>
        public static Approver Insert(string fullName, string name)
        {
            lock (Approvers)
            {
                var row = GetRow(fullName);
                if (row == null)
                {
                    row = new Approver { FullName = fullName };
                    Approvers.Add(fullName, row);
                }
                row.Name = name;
                return row;
            }
        }
        public static void Remove(string fullName)
        {
            lock (Approvers)
                Approvers.Remove(fullName);
        }

        public static void Export(Domain domain)
        {
            var file = sCore.DataDirectory + "\\" + domain.Name + ".approvers.xml";
            lock (Approvers)
            {
                // An empty table removes the file, so cleared categories do not come back.
                if (Approvers.Count == 0)
                {
                    File.Delete(file);
                    return;
                }
                sCore.WriteXML(Approvers.ToValueList(), file);
            }
        }
        public static void Import(Domain domain)
        {
            var info = new FileInfo(sCore.DataDirectory + "\\" + domain.Name + ".approvers.xml");
            lock (Approvers)
            {
                Approvers.Clear();
                if (info.Exists)
                    foreach (var row in sCore.ReadXML<List<Approver>>(info.FullName))
                        Approvers.Insert(row.FullName, row);
            }
        }
    }
}
