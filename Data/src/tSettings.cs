using System.IO;

namespace Data
{
    /// <summary>
    /// The program's settings row, kept in "&lt;DataDirectory&gt;\settings.xml".
    /// </summary>
    public static class tSettings
    {
        public static Setting Setting = new Setting();

        /// <summary>
        /// When false, inherited rules are left out of a folder's rule list.
        /// </summary>
        public static bool SyncInheritedFolders = false;

        public static void Export()
        {
            sCore.WriteXML(Setting, sCore.DataDirectory + "\\settings.xml");
        }

        public static void Import()
        {
            var info = new FileInfo(sCore.DataDirectory + "\\settings.xml");
            if (info.Exists)
                Setting = sCore.ReadXML<Setting>(info.FullName);
        }
    }
}
