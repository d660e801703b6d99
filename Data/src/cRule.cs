/*
 * Flattens one FileSystemAccessRule and its folder path into a string and integers, so that
 * XmlSerializer can write and read the rule.
 */
using System.Security.AccessControl;

namespace Data
{
    /// <summary>
    /// An access rule with its folder path, in the flat form tACLs.Export writes as XML.
    /// </summary>
    public class cRule
    {
        public string Path { get; set; }
        public string Identity { get; set; }
        public int Rights { get; set; }
        public int InheritanceFlags { get; set; }
        public int PropagationFlags { get; set; }
        public int ACType { get; set; }
        public bool IsInherited { get; set; }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create instances when
        /// reading.
        /// </summary>
        public cRule()
        {
        }

        public cRule(string path, FileSystemAccessRule rule)
        {
            Path = path;
            Identity = rule.IdentityReference.Value;
            // The enum casts keep the raw flag bits, so casting them back rebuilds the same rights
            // and flags.
            Rights = (int)rule.FileSystemRights;
            InheritanceFlags = (int)rule.InheritanceFlags;
            PropagationFlags = (int)rule.PropagationFlags;
            ACType = (int)rule.AccessControlType;
            IsInherited = rule.IsInherited;
        }
    }
}
