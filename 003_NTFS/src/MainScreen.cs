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

        Domain Domain;
        Profile Profile;
        DataGridView FoldersGrid = new DataGridView { Name = "FoldersGrid", Dock = DockStyle.Left, Width = 420 };
        DataGridView RulesGrid = new DataGridView { Name = "RulesGrid", Dock = DockStyle.Fill };
        ToolStripComboBox cboView = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

        Folder Folder { get { return FoldersGrid.CurrentRow == null ? null : FoldersGrid.CurrentRow.DataBoundItem as Folder; } }
        vACE ACE { get { return RulesGrid.CurrentRow == null ? null : RulesGrid.CurrentRow.DataBoundItem as vACE; } }

        public MainScreen()
        {
            tSettings.Import();
            tDomains.Import();
            tGridColumns.Import();

            // The settings name the directory server; the stored domain row for that server holds
            // the logon.
            var server = tSettings.Setting.DomainController;
            var logon = tDomains.SelectRows().FirstOrDefault(x => x.PreferredServer == server) ?? new Domain();
            sLDAP.Initialize(server, logon.UserName, sEncryption.Decrypt(logon.Password));
            tDomains.SaveDomain(server);
            Domain = tDomains.SelectRows().First(x => x.DistinguishedName == sLDAP.DomainDN);
            tOUs.Save(server, Domain);
            tUsers.Save(server, Domain);
            tGroups.Save(server, Domain);

            tProfiles.Import(Domain);
            tShares.Import(Domain);
            tFolders.Import(Domain);
            tApprovers.Import(Domain);
            Profile = tProfiles.GetRow(tSettings.Setting.InitialProfile) ?? tProfiles.Select(Domain).FirstOrDefault() ?? tProfiles.Insert(Domain, "Default");

            Text = sCore.Product + sCore.TrialSuffix + " - " + Domain.Name + " - " + Profile.Name;
            Width = 1100;
            Height = 600;
            var tools = new ToolStrip();
            tools.Items.Add("Folders", null, (s, e) => Launch(new ProfilesEdit(Profile.Id)));
            tools.Items.Add("Category", null, (s, e) => { if (Folder != null) Launch(new Approvers(Domain, Folder)); });
            tools.Items.Add("New Entry", null, (s, e) => { if (Folder != null) Launch(new ACLEdit(Domain, null, Folder, eFileSystemType.Folder, true)); });
            tools.Items.Add("Edit Entry", null, (s, e) => { if (ACE != null) Launch(new ACLEdit(Domain, ACE, ACE.Folder, eFileSystemType.Folder, false)); });
            tools.Items.Add("Sync", null, (s, e) => { SyncTypes |= eSyncType.Profiles; Sync(); });
            tools.Items.Add(new ToolStripLabel("View"));
            tools.Items.Add(cboView);
            cboView.Items.AddRange(Enum.GetNames(typeof(eViewType)));
            cboView.SelectedIndex = 0;
            cboView.SelectedIndexChanged += (s, e) => RefreshRules();
            sCore.InitiateGrid(FoldersGrid);
            sCore.InitiateGrid(RulesGrid);
            FoldersGrid.SelectionChanged += (s, e) => RefreshRules();
            Controls.Add(RulesGrid);
            Controls.Add(FoldersGrid);
            Controls.Add(tools);

            SyncTypes = eSyncType.Profiles;
            Sync();
        }

        void Launch(Form form)
        {
            sCore.FormLauncher(form, this, null, true);
            Sync();
        }

        void Sync()
        {
            if (SyncTypes.HasAnyBits(eSyncType.Profiles))
            {
                tFolders.SaveProfile(Domain, Profile);
                tACLs.SaveACLs(Profile, null, eSubFolders.All);
            }
            if (SyncTypes.HasAnyBits(eSyncType.Folders))
                tACLs.SaveACLs(Profile, Folder, eSubFolders.All);
            if (SyncTypes.HasAnyBits(eSyncType.Files))
                tFiles.SaveFilesACLs(Profile.Id, Folder, eSubFolders.ThisFolder);
            SyncTypes = eSyncType.None;
            sCore.FillGrid(FoldersGrid, tFolders.SelectFolders(Profile, null, eSubFolders.All));
            RefreshRules();
        }

        void RefreshRules()
        {
            var folders = Folder == null ? new List<Folder>() : new List<Folder> { Folder };
            var view = (eViewType)Enum.Parse(typeof(eViewType), cboView.Text);
            sCore.FillGrid(RulesGrid, tACLs.SelectDisplay(tACLs.SelectByFolders(folders), Domain, view).ToList());
        }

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
    }
}
