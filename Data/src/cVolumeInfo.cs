using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;

namespace Data
{
    /// <summary>
    /// A published share (volume object): its UNC name and the keywords it is found by.
    /// </summary>
    public class cVolumeInfo : cBaseInfo
    {
        public List<string> keywords { get; set; }

        public string uNCName { get; set; }

        public string ObjectClass = "volume";

        public cVolumeInfo(string serverName, SearchResult result) : base(serverName, result) { }

        /// <summary>
        /// Takes the keyword off the volume (without regard to case) and saves it.
        /// </summary>
        public string RemoveKeyword(string keyword)
        {
            keywords.RemoveAll(k => string.Equals(k, keyword, System.StringComparison.OrdinalIgnoreCase));
            return Save(false);
        }

        public static string[] PropertyNames()
        {
            return typeof(cVolumeInfo).GetProperties().Where(p => sCore.IsLower(p.Name)).Select(p => p.Name).ToArray();
        }
    }
}
