/*
 * Lists the domain's users and groups with checkboxes and returns the Windows IDs the user ticked.
 * The constructor reads both kinds through tUsers.Select, pre-checks rows whose Windows ID is in
 * the passed list (case ignored), sorts them and fills the ListView through vEntityItem. Select
 * copies column 1 of the checked rows into Selected and closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Data;

namespace PermissionMe {
    /// <summary>
    /// Dialog that lists the domain's users and groups from the tables; on Select, Selected holds
    /// the Windows IDs of the checked rows, and after Cancel it is empty.
    /// </summary>
    public class EntitySelect : Form {
        /// <summary>
        /// Static, so callers can read it after the dialog is gone; each constructor empties it, so
        /// it only holds the last dialog's choice.
        /// </summary>
        public static List<string> Selected = new List<string>();

        public Domain Domain;
        public bool MultiSelect;
        bool Busy;

        private ToolStrip toolStrip1;
        private ToolStripButton btnOK;
        private ToolStripButton btnCancel;
        public ListView List;

        public EntitySelect(Domain domain, ref List<string> selected, eEntityType entityType, bool multiSelect, eEntityReturnValue returnValue, string title) {
            Domain = domain;
            MultiSelect = multiSelect;
            Selected = new List<string>();
            InitializeComponent();
            Text = title;

            var seed = new HashSet<string>(selected, StringComparer.CurrentCultureIgnoreCase);
            var rows = tUsers.Select(domain, "user").Concat(tUsers.Select(domain, "group"))
                .Select(u => new vEntityItem(u.Name, u.WindowsId, u.OU, u.Class, u.DistinguishedName, seed.Contains(u.WindowsId ?? "")))
                .ToList();
            rows.Sort();
            List.Items.AddRange(rows.Select(r => r.ToListViewItem()).ToArray());
        }

        private void btnOK_Click(object sender, EventArgs e) {
            // The Windows ID (sAMAccountName) names the security principal; the caller prefixes the domain.
            Selected = List.CheckedItems.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToList();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e) {
            Close();
        }

        // with MultiSelect off, checking a row clears the others
        private void List_ItemChecked(object sender, ItemCheckedEventArgs e) {
            // Busy guards against re-entry, because setting Checked in the loop below raises
            // ItemChecked again.
            if (Busy || MultiSelect || !e.Item.Checked) return;
            Busy = true;
            // ToList copies the checked items first, because unchecking them changes CheckedItems
            // during the loop.
            foreach (ListViewItem item in List.CheckedItems.Cast<ListViewItem>().ToList())
                item.Checked = item == e.Item;
            Busy = false;
        }

        private void InitializeComponent() {
            toolStrip1 = new ToolStrip();
            btnOK = new ToolStripButton();
            btnCancel = new ToolStripButton();
            List = new ListView();
            toolStrip1.SuspendLayout();
            SuspendLayout();

            toolStrip1.AutoSize = false;
            toolStrip1.BackColor = Color.PaleGoldenrod;
            toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip1.Items.AddRange(new ToolStripItem[] { btnOK, new ToolStripSeparator(), btnCancel });
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new Size(760, 40);

            btnOK.DisplayStyle = ToolStripItemDisplayStyle.Text;
            btnOK.Name = "btnOK";
            btnOK.Text = "Select";
            btnOK.Click += new EventHandler(btnOK_Click);

            btnCancel.DisplayStyle = ToolStripItemDisplayStyle.Text;
            btnCancel.Name = "btnCancel";
            btnCancel.Text = "Cancel";
            btnCancel.Click += new EventHandler(btnCancel_Click);

            // columns in the order vEntityItem.ToListViewItem fills them
            List.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            List.CheckBoxes = true;
            List.Columns.Add("Name", 180);
            List.Columns.Add("Windows ID", 130);
            List.Columns.Add("OU", 120);
            List.Columns.Add("Type", 60);
            List.Columns.Add("Distinguished Name", 260);
            List.FullRowSelect = true;
            List.Location = new Point(0, 40);
            List.Name = "List";
            List.Size = new Size(760, 420);
            List.View = View.Details;
            List.ItemChecked += new ItemCheckedEventHandler(List_ItemChecked);

            ClientSize = new Size(760, 460);
            Controls.Add(List);
            Controls.Add(toolStrip1);
            Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            Name = "EntitySelect";
            StartPosition = FormStartPosition.CenterParent;
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
