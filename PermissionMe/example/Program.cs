using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Data;

namespace PermissionMe.Example {
    /// <summary>
    /// Example.exe server user password: loads the directory's domain, units, groups, users and
    /// contacts, shows the groups in a grid and opens ExportGroups for them, with the grid's
    /// selected group.
    /// </summary>
    static class Program {
        [STAThread]
        static void Main(string[] args) {
            if (args.Length < 3) {
                Console.Error.WriteLine("usage: Example.exe server user password");
                return;
            }
            Application.EnableVisualStyles();
            sLDAP.Initialize(args[0], args[1], args[2]);
            tDomains.SaveDomain(args[0]);
            Domain domain = tDomains.SelectRows().First();
            tOUs.Save(args[0], domain);
            tGroups.Save(args[0], domain);
            tUsers.Save(args[0], domain);
            tContacts.Save(args[0], domain);
            List<User> groups = tUsers.Select(domain, "group");

            Form form = new Form { Text = "Groups of " + domain.Name, ClientSize = new Size(900, 500) };
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill, DataSource = groups.Select(g => new { g.Name, g.OU, g.GroupType, g.Members, g.DistinguishedName }).ToList(), ReadOnly = true, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
            ToolStripButton btnExport = new ToolStripButton("Export Groups");
            btnExport.Click += (s, e) => {
                string dn = grid.SelectedRows.Count == 0 ? "" : (string)grid.SelectedRows[0].Cells["DistinguishedName"].Value;
                // Disposed here: under Mono an undisposed owned dialog's finalizer crashes the exit.
                using (ExportGroups export = new ExportGroups(domain, groups, dn, grid))
                    export.ShowDialog(form);
            };
            form.Controls.Add(grid);
            ToolStrip bar = new ToolStrip();
            bar.Items.Add(btnExport);
            form.Controls.Add(bar);
            Application.Run(form);
        }
    }
}
