/*
 * Describes one Active Directory schema attribute by its name, syntax, and whether it is indexed
 * and in the global catalog; the parameterless constructor leaves all four at their defaults.
 */
using System.DirectoryServices.ActiveDirectory;

namespace Data {
    public class vAttribute {
        public string Name { get; set; }
        public ActiveDirectorySyntax Syntax { get; set; }
        public bool IsIndexed { get; set; }
        public bool IsInGlobalCatalog { get; set; }

        public vAttribute() {
        }

        public vAttribute(string name, ActiveDirectorySyntax syntax, bool isIndexed, bool isInGlobalCatalog) {
            this.Name = name;
            this.Syntax = syntax;
            this.IsIndexed = isIndexed;
            this.IsInGlobalCatalog = isInGlobalCatalog;
        }
    }
}
