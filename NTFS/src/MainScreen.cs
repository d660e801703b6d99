/*
 * The constructor loads the stored settings and tables, connects to the directory server and
 * refreshes its OUs, users and groups. It then loads the domain's profiles, shares, folders and
 * categories, picks a profile and syncs. Each button opens a dialog through Launch, which
 * afterwards runs Sync. Sync does the reads that the dialogs flagged in SyncTypes, clears the
 * flags and refills both grids. Closing the form writes every table back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Data;

namespace NTFS
{
    /// <summary>
    /// The main window: the profile's folders and the selected folder's permission rows, with the
    /// buttons that open the dialogs and sync.
    /// </summary>
    public class MainScreen : Form
    {
        /// <summary>
        /// Set by the dialogs: what to sync when they close.
        /// </summary>
        public static eSyncType SyncTypes;

        /// <summary>
        /// The stored domain row whose DN matches the directory the connection reports.
        /// </summary>
        Domain Domain;
        Profile Profile;

        /// <summary>
        /// Null when no row is current or the row is not bound to a Folder.
        /// </summary>
        Folder Folder { get { return FoldersGrid.CurrentRow == null ? null : FoldersGrid.CurrentRow.DataBoundItem as Folder; } }
        vACE ACE { get { return RulesGrid.CurrentRow == null ? null : RulesGrid.CurrentRow.DataBoundItem as vACE; } }

        public MainScreen()
        {
            InitializeComponent();

            // Settings load first because they supply the server name and the initial profile.
            tSettings.Import();
            tDomains.Import();
            tGridColumns.Import();

            // The settings name the directory server; the stored domain row for that server holds
            // the logon.
            var server = tSettings.Setting.DomainController;
            // With no stored row for this server, a blank Domain supplies the logon.
            var logon = tDomains.SelectRows().FirstOrDefault(x => x.PreferredServer == server) ?? new Domain();
            sLDAP.Initialize(server, logon.UserName, sEncryption.Decrypt(logon.Password));
            tDomains.SaveDomain(server);
            // First throws when no stored domain row has the DN the connection reports, and the
            // window is not built.
            Domain = tDomains.SelectRows().First(x => x.DistinguishedName == sLDAP.DomainDN);
            // OUs must be read before users, because tUsers.Save reads only users in
            // tOUs.Select(domain).
            tOUs.Save(server, Domain);
            tUsers.Save(server, Domain);
            tGroups.Save(server, Domain);

            tProfiles.Import(Domain);
            tShares.Import(Domain);
            tFolders.Import(Domain);
            tApprovers.Import(Domain);
            // Uses the settings' initial profile if present, else the domain's first profile, else
            // a new "Default" one.
            Profile = tProfiles.GetRow(tSettings.Setting.InitialProfile) ?? tProfiles.Select(Domain).FirstOrDefault() ?? tProfiles.Insert(Domain, "Default");

            this.Text = sCore.Product + sCore.TrialSuffix + " - " + Domain.Name + " - " + Profile.Name;

            // The first Sync reads the profile's folders and their access rules.
            SyncTypes = eSyncType.Profiles;
            Sync();
        }

        #region Event Handlers
        private void btnFolders_Click(object sender, EventArgs e)
        {
            Launch(new ProfilesEdit(Profile.Id));
        }

        private void btnCategory_Click(object sender, EventArgs e)
        {
            if (Folder != null) Launch(new Approvers(Domain, Folder));
        }

        private void btnNewEntry_Click(object sender, EventArgs e)
        {
            if (Folder != null) Launch(new ACLEdit(Domain, null, Folder, eFileSystemType.Folder, true));
        }

        private void btnEditEntry_Click(object sender, EventArgs e)
        {
            if (ACE != null) Launch(new ACLEdit(Domain, ACE, ACE.Folder, eFileSystemType.Folder, false));
        }

        private void btnSync_Click(object sender, EventArgs e)
        {
            // The flag is OR-ed in, so flags a dialog already set are kept.
            SyncTypes |= eSyncType.Profiles;
            Sync();
        }

        private void cboView_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshRules();
        }

        private void FoldersGrid_SelectionChanged(object sender, EventArgs e)
        {
            RefreshRules();
        }
        #endregion

        void Launch(Form form)
        {
            sCore.FormLauncher(form, this, null, true);
            // Runs after FormLauncher returns, acting on whatever flags the dialog set in
            // SyncTypes.
            Sync();
        }

        void Sync()
        {
            if (SyncTypes.HasAnyBits(eSyncType.Profiles))
            {
                // The profile's folder list is saved before its rules are read, so the rules are
                // read for that saved list.
                tFolders.SaveProfile(Domain, Profile);
                tACLs.SaveACLs(Profile, null, eSubFolders.All);
            }
            if (SyncTypes.HasAnyBits(eSyncType.Folders))
                tACLs.SaveACLs(Profile, Folder, eSubFolders.All);
            // File ACLs are read only for the current folder itself, not for the folders below it.
            if (SyncTypes.HasAnyBits(eSyncType.Files))
                tFiles.SaveFilesACLs(Profile.Id, Folder, eSubFolders.ThisFolder);
            // Clearing the flags keeps the next Sync from repeating the same reads.
            SyncTypes = eSyncType.None;
            sCore.FillGrid(FoldersGrid, tFolders.SelectFolders(Profile, null, eSubFolders.All));
            RefreshRules();
        }

        void RefreshRules()
        {
            // With no current folder, the list is empty and the rules grid is cleared.
            var folders = Folder == null ? new List<Folder>() : new List<Folder> { Folder };
            // cboView holds exactly the eViewType names, so the selected text always parses.
            var view = (eViewType)Enum.Parse(typeof(eViewType), cboView.Text);
            sCore.FillGrid(RulesGrid, tACLs.SelectDisplay(tACLs.SelectByFolders(folders), Domain, view).ToList());
        }

        /// <summary>
        /// The tables are written back before the base class runs the closing event.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            tSettings.Export();
            tDomains.Export();
            tProfiles.Export(Domain);
            tShares.Export(Domain);
            tFolders.Export(Domain);
            tACLs.Export(Domain);
            tApprovers.Export(Domain);
            tGridColumns.Export();
            base.OnFormClosing(e);
        }

        #region Designer Code
        private ToolStrip toolStrip1;
        private ToolStripButton btnFolders;
        private ToolStripButton btnCategory;
        private ToolStripButton btnNewEntry;
        private ToolStripButton btnEditEntry;
        private ToolStripButton btnSync;
        private ToolStripLabel lblView;
        private ToolStripComboBox cboView;
        private DataGridView FoldersGrid;
        private DataGridView RulesGrid;

        /// <summary>
        /// cboView.SelectedIndex is set before its handler is attached, so no rule refresh runs
        /// before Domain is set. Docking is applied from the last control added to the first: the
        /// tool strip takes the top, FoldersGrid the left, and RulesGrid fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip1 = new ToolStrip();
            this.btnFolders = new ToolStripButton();
            this.btnCategory = new ToolStripButton();
            this.btnNewEntry = new ToolStripButton();
            this.btnEditEntry = new ToolStripButton();
            this.btnSync = new ToolStripButton();
            this.lblView = new ToolStripLabel();
            this.cboView = new ToolStripComboBox();
            this.FoldersGrid = new DataGridView();
            this.RulesGrid = new DataGridView();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();

            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new ToolStripItem[] { this.btnFolders, this.btnCategory, this.btnNewEntry, this.btnEditEntry, this.btnSync, this.lblView, this.cboView });
            this.toolStrip1.Name = "toolStrip1";

            // 
            // btnFolders
            // 
            this.btnFolders.Name = "btnFolders";
            this.btnFolders.Text = "Folders";
            this.btnFolders.Click += new EventHandler(this.btnFolders_Click);

            // 
            // btnCategory
            // 
            this.btnCategory.Name = "btnCategory";
            this.btnCategory.Text = "Category";
            this.btnCategory.Click += new EventHandler(this.btnCategory_Click);

            // 
            // btnNewEntry
            // 
            this.btnNewEntry.Name = "btnNewEntry";
            this.btnNewEntry.Text = "New Entry";
            this.btnNewEntry.Click += new EventHandler(this.btnNewEntry_Click);

            // 
            // btnEditEntry
            // 
            this.btnEditEntry.Name = "btnEditEntry";
            this.btnEditEntry.Text = "Edit Entry";
            this.btnEditEntry.Click += new EventHandler(this.btnEditEntry_Click);

            // 
            // btnSync
            // 
            this.btnSync.Name = "btnSync";
            this.btnSync.Text = "Sync";
            this.btnSync.Click += new EventHandler(this.btnSync_Click);

            // 
            // lblView
            // 
            this.lblView.Name = "lblView";
            this.lblView.Text = "View";

            // 
            // cboView
            // 
            this.cboView.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboView.Items.AddRange(Enum.GetNames(typeof(eViewType)));
            this.cboView.Name = "cboView";
            this.cboView.SelectedIndex = 0;
            this.cboView.SelectedIndexChanged += new EventHandler(this.cboView_SelectedIndexChanged);

            // 
            // FoldersGrid
            // 
            sCore.InitiateGrid(this.FoldersGrid);
            this.FoldersGrid.Dock = DockStyle.Left;
            this.FoldersGrid.Name = "FoldersGrid";
            this.FoldersGrid.Width = 420;
            this.FoldersGrid.SelectionChanged += new EventHandler(this.FoldersGrid_SelectionChanged);

            // 
            // RulesGrid
            // 
            sCore.InitiateGrid(this.RulesGrid);
            this.RulesGrid.Dock = DockStyle.Fill;
            this.RulesGrid.Name = "RulesGrid";

            // 
            // MainScreen
            // 
            this.Controls.Add(this.RulesGrid);
            this.Controls.Add(this.FoldersGrid);
            this.Controls.Add(this.toolStrip1);
            this.Height = 600;
            this.Name = "MainScreen";
            this.Width = 1100;
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
