/*
 * Holds one entity's name, identifiers, OU and type plus a selection flag, turns it into a
 * five-column WinForms list row, and sorts by name.
 */
using System.Windows.Forms;

namespace Data
{
    public class vEntityItem : System.IComparable
    {
        #region Getter/Setter

        public string Name { get; set; }
        public string DistinguishedName { get; set; }
        public string WindowsId { get; set; }
        public string OU { get; set; }
        public string ItemType { get; set; }

        public bool Selected {
            get; set;
        }

        #endregion

        #region Constructors

        public vEntityItem()
        {
        }

        public vEntityItem(string name, string windowsId, string ou, string itemType, string distinguishedName, bool selected)
        {
            Name = name;
            WindowsId = windowsId;
            OU = ou;
            ItemType = itemType;
            DistinguishedName = distinguishedName;
            Selected = selected;
        }

        #endregion

        public ListViewItem ToListViewItem()
        {
            // Subitem indexes follow this array order, so index 0 is Name and index 4 is
            // DistinguishedName.
            var temp = new ListViewItem(new[] { Name, WindowsId, OU, ItemType, DistinguishedName });
            temp.Checked = Selected;
            return temp;
        }

        public int CompareTo(object obj)
        {
            // Uses culture-sensitive string comparison; a non-vEntityItem argument throws
            // InvalidCastException, and a null argument or null Name throws
            // NullReferenceException.
            return Name.CompareTo(((vEntityItem)obj).Name);
        }

    }
}
