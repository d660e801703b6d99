/*
 * Edits the list of folders and shares that belong to one profile. The constructor stores the
 * profile id, builds the controls, applies saved form settings, prepares the grid and loads that
 * profile's shares from tShares into it. Both add buttons first run ValidateFolder, which trims
 * the typed path, turns a drive path into an admin-share path on this machine, checks that the
 * folder exists and checks the trial limit; each new row is then inserted through tShares and the
 * grid is reloaded. Saving flags profiles for syncing on MainScreen, and closing the form stores
 * the form settings and the grid column layout.
 */
using System;
using System.Linq;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using Data;

namespace NTFS
{
	public class ProfilesEdit : Form
	{
		#region Private Vars

		/// <summary>
		/// Set once by the constructor; it selects which shares are listed and is the profile every
		/// new share is attached to.
		/// </summary>
		private int ProfileId;
		/// <summary>
		/// The Share objects bound to the grid, replaced on every RefreshGrid, so the All checkbox
		/// changes only the rows currently shown.
		/// </summary>
		private List<Share> Shares = new List<Share>();

		#endregion

		#region Constructors

		public ProfilesEdit(int profileId)
		{
			ProfileId = profileId;

			InitializeComponent();

            // Runs after InitializeComponent so the controls already exist when the saved settings
            // are applied to this form.
            tFormSettings.Import();
            tFormSettings.SetForm(this);

            sCore.InitiateGrid(ProfilesGrid);

            SetUpScreen();
        }

		#endregion

		#region Screen Methods

		private void SetUpScreen()
		{
			MessageBar.Text = "Add or remove Folders/Shares";
            RefreshGrid();
        }

		private void RefreshGrid()
		{
            // Reads again from tShares so the grid shows inserts and deletes made since the last
            // load.
            Shares = tShares.Select(ProfileId);

            sCore.FillGrid(ProfilesGrid, Shares);
			if (Shares.Count == 0)
				MessageBar.Text = "Please add the Folders for display";
		}

		private void SaveScreen()
		{
			// Commits a pending cell edit, such as an Active? tick, to the bound Share; Cancel
			// calls this too.
			ProfilesGrid.EndEdit();
		}

		#endregion

		#region Main Screen Events

		private void btnSave_Click(object sender, EventArgs e)
		{
			SaveScreen();
            // OR-ing keeps any sync types already requested by other screens.
            MainScreen.SyncTypes |= eSyncType.Profiles;
            Close();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			SaveScreen();
			Close();
		}

		private void ProfilesEdit_FormClosing(object sender, FormClosingEventArgs e)
		{
            tFormSettings.SaveForm(this);
            tFormSettings.Export();

            tGridColumns.SaveColumns(ProfilesGrid);
        }

		private void btnAddFolder_Click(object sender, EventArgs e)
		{
			DirectoryInfo dirInfo = ValidateFolder();

			if (dirInfo == null)
				return;

			// The path as checked (ToString), not FullName: Mono gives a UNC FullName as /server/share/...
			var share = tShares.InsertNamed(tDomains.GetRow(tProfiles.GetRow(ProfileId).DomainId), ProfileId, dirInfo.ToString());
			share.ProfileId = ProfileId;

			SaveScreen();
			RefreshGrid();

			txtShareName.Text = "";
		}

		private void btnAddSubfolders_Click(object sender, EventArgs e)
		{
			DirectoryInfo dirInfo = ValidateFolder();

			if (dirInfo == null)
				return;

			// Only the immediate children are listed; the chosen folder itself is not added.
			var subFolders = dirInfo.GetDirectories();
			var domain = tDomains.GetRow(tProfiles.GetRow(ProfileId).DomainId);
			foreach (var subFolder in subFolders)
			{
				// The trial's folder limit holds for each subfolder added.
				if (TrialLimitReached())
					break;
				// Built from the path as validated, e.g. \\PC1\D$\Data plus \ plus Logs gives
				// \\PC1\D$\Data\Logs.
				var share = tShares.InsertNamed(domain, ProfileId, dirInfo + @"\" + subFolder.Name);
				share.ProfileId = ProfileId;
			}

			SaveScreen();
			RefreshGrid();

			txtShareName.Text = "";
		}

		private DirectoryInfo ValidateFolder()
		{
			string folderPath = txtShareName.Text.Trim();
			// Rejects empty input and a single character such as a lone backslash.
			if (sCore.Empty(folderPath) || folderPath.Length <= 1)
			{
				MessageBox.Show("Please enter a Share or Folder Path first", "Add Share / Folder");
				return null;
			}

			// Strips one trailing backslash, so \\srv\share\ becomes \\srv\share.
			if (folderPath.EndsWith("\\"))
				folderPath = folderPath.Substring(0, folderPath.Length - 1);

			if (!sCore.IsNetworkPath(folderPath) && !sCore.IsLocalPath(folderPath))
			{
				MessageBox.Show(@"The Path must start with \\[computername]\[share] or [Drive Letter]:", "Add Folder");
				return null;
			}

			DirectoryInfo dirInfo;

			// The drive letter becomes an admin share on this machine, e.g. D:\Data on machine PC1
			// gives \\PC1\D$\Data.
			if (sCore.IsLocalPath(folderPath))
				folderPath = @"\\" + Environment.MachineName + @"\" + folderPath.Substring(0, 1) + @"$" + folderPath.Substring(2);

			// A malformed path can make the DirectoryInfo constructor throw; the catch turns that
			// into the generic message.
			try
			{
				dirInfo = new DirectoryInfo(folderPath);
				if (!dirInfo.Exists)
				{
					MessageBox.Show("'" + folderPath + "' does not exist - Please Try Again", "Add Folder");
					return null;
				}
			}
			catch
			{
				MessageBox.Show("Invalid Share or Folder Path -- Please Try Again", "Add Folder");
				return null;
			}

            // The folder limit applies only after the path is known to exist.
            if (TrialLimitReached())
                return null;


            return dirInfo;
		}

		/// <summary>
		/// The folder limit applies only when TrialSuffix is non-empty; it counts the folders of
		/// all profiles.
		/// </summary>
		private bool TrialLimitReached()
		{
			// For example, if sNTFS.MaxFolders is 3 and three shares already exist, it shows the
			// message and returns true.
			if (sCore.Empty(sCore.TrialSuffix) || tShares.Shares.Count < sNTFS.MaxFolders)
				return false;

			MessageBox.Show("You may only add up to 3 Folders in the Trial Version");
			return true;
		}

		private void btnDeleteShare_Click(object sender, EventArgs e)
		{
			if (ProfilesGrid.CurrentRow == null)
			{
				MessageBox.Show("You must click on a grid row for the Folder you want to Delete", "Delete Folder");
				return;
			}

			// Deletes by the Id of the Share bound to the selected row, then reloads the grid.
			tShares.Delete((ProfilesGrid.CurrentRow.DataBoundItem as Share).Id);
			RefreshGrid();
		}

		private void btnViewProfile_Click(object sender, EventArgs e)
		{
			// Does the same as Save and Exit.
			btnSave_Click(sender, e);
		}

		#endregion

		private void txtShareName_KeyPress(object sender, KeyPressEventArgs e)
		{
            // Enter in the path box acts like Add Folder, and Handled stops the key from reaching
            // the text box.
            if (sCore.InList(e.KeyChar, '\n', '\r'))
            {
                e.Handled = true;
                btnAddFolder_Click(null, null);
            }
        }

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			dialog.Description = "Select a Folder for the Profile";
			// Opens at the typed path; the dialog result is not checked, and the text is replaced
			// only when a path comes back.
			dialog.SelectedPath = txtShareName.Text;

			dialog.ShowDialog(this);
			if (!sCore.Empty(dialog.SelectedPath))
				txtShareName.Text = dialog.SelectedPath;
			dialog.Dispose();
		}

        private void chkAll_CheckedChanged(object sender, EventArgs e)
        {
            // Sets IsEnabled on every bound Share; Refresh repaints the grid so the ticks show the
            // new value.
            Shares.ForEach(x => x.IsEnabled = chkAll.Checked);
            ProfilesGrid.Refresh();
        }

		#region Windows Form Designer generated code

		private System.ComponentModel.IContainer components = null;
		private DataGridView ProfilesGrid;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
		private DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1;
		private ToolStrip toolStrip1;
		private ToolStripButton btnSave;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton btnCancel;
		private ToolStripSeparator toolStripSeparator2;
		private TextBox MessageBar;
		private Label label3;
		private TextBox txtShareName;
		private Button btnAddShare;
		private ToolStripButton btnDeleteShare;
		private ToolStripSeparator toolStripSeparator5;
		private Label label4;
		private Button btnBrowse;
		private Label label2;
		private Button btnAddSubfolders;
		private CheckBox chkAll;
		private DataGridViewTextBoxColumn Id;
		private DataGridViewCheckBoxColumn IsActive;
		private DataGridViewTextBoxColumn SharePath;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Binds the grid columns to the Share properties Id (hidden), IsEnabled (editable Active?)
		/// and FolderPath (read-only).
		/// </summary>
		private void InitializeComponent()
		{
			DataGridViewCellStyle headerStyle = new DataGridViewCellStyle();
			DataGridViewCellStyle rowHeaderStyle = new DataGridViewCellStyle();
			DataGridViewCellStyle rowStyle = new DataGridViewCellStyle();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfilesEdit));
			this.ProfilesGrid = new DataGridView();
			this.Id = new DataGridViewTextBoxColumn();
			this.IsActive = new DataGridViewCheckBoxColumn();
			this.SharePath = new DataGridViewTextBoxColumn();
			this.toolStrip1 = new ToolStrip();
			this.btnDeleteShare = new ToolStripButton();
			this.toolStripSeparator5 = new ToolStripSeparator();
			this.btnSave = new ToolStripButton();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.btnCancel = new ToolStripButton();
			this.toolStripSeparator2 = new ToolStripSeparator();
			this.MessageBar = new TextBox();
			this.label3 = new Label();
			this.txtShareName = new TextBox();
			this.btnAddShare = new Button();
			this.label4 = new Label();
			this.dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
			this.dataGridViewCheckBoxColumn1 = new DataGridViewCheckBoxColumn();
			this.btnBrowse = new Button();
			this.label2 = new Label();
			this.btnAddSubfolders = new Button();
			this.chkAll = new CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.ProfilesGrid)).BeginInit();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// ProfilesGrid
			// 
			this.ProfilesGrid.AllowUserToAddRows = false;
			this.ProfilesGrid.AllowUserToDeleteRows = false;
			this.ProfilesGrid.AllowUserToOrderColumns = true;
			this.ProfilesGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.ProfilesGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			headerStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			headerStyle.BackColor = SystemColors.Control;
			headerStyle.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			headerStyle.ForeColor = SystemColors.WindowText;
			headerStyle.SelectionBackColor = SystemColors.Highlight;
			headerStyle.SelectionForeColor = SystemColors.HighlightText;
			headerStyle.WrapMode = DataGridViewTriState.True;
			this.ProfilesGrid.ColumnHeadersDefaultCellStyle = headerStyle;
			this.ProfilesGrid.ColumnHeadersHeight = 45;
			this.ProfilesGrid.Columns.AddRange(new DataGridViewColumn[] {
				this.Id,
				this.IsActive,
				this.SharePath});
			this.ProfilesGrid.Location = new Point(0, 206);
			this.ProfilesGrid.Margin = new Padding(4);
			this.ProfilesGrid.Name = "ProfilesGrid";
			rowHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
			rowHeaderStyle.BackColor = SystemColors.Control;
			rowHeaderStyle.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			rowHeaderStyle.ForeColor = SystemColors.WindowText;
			rowHeaderStyle.SelectionBackColor = SystemColors.Highlight;
			rowHeaderStyle.SelectionForeColor = SystemColors.HighlightText;
			rowHeaderStyle.WrapMode = DataGridViewTriState.False;
			this.ProfilesGrid.RowHeadersDefaultCellStyle = rowHeaderStyle;
			this.ProfilesGrid.RowHeadersWidth = 20;
			rowStyle.Font = new Font("Verdana", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			rowStyle.Padding = new Padding(2, 0, 2, 0);
			rowStyle.WrapMode = DataGridViewTriState.False;
			this.ProfilesGrid.RowsDefaultCellStyle = rowStyle;
			this.ProfilesGrid.Size = new Size(802, 373);
			this.ProfilesGrid.TabIndex = 7;
			// 
			// Id
			// 
			this.Id.DataPropertyName = "Id";
			this.Id.FillWeight = 60F;
			this.Id.Frozen = true;
			this.Id.HeaderText = "Id";
			this.Id.Name = "Id";
			this.Id.ReadOnly = true;
			this.Id.Visible = false;
			// 
			// IsActive
			// 
			this.IsActive.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
			this.IsActive.DataPropertyName = "IsEnabled";
			this.IsActive.FillWeight = 60F;
			this.IsActive.Frozen = true;
			this.IsActive.HeaderText = "Active?";
			this.IsActive.Name = "IsActive";
			this.IsActive.Width = 80;
			// 
			// SharePath
			// 
			this.SharePath.DataPropertyName = "FolderPath";
			this.SharePath.FillWeight = 5.076141F;
			this.SharePath.HeaderText = "Share/Folder Path";
			this.SharePath.Name = "SharePath";
			this.SharePath.ReadOnly = true;
			// 
			// toolStrip1
			// 
			this.toolStrip1.AutoSize = false;
			this.toolStrip1.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
			this.toolStrip1.ImageScalingSize = new Size(20, 20);
			this.toolStrip1.Items.AddRange(new ToolStripItem[] {
				this.btnDeleteShare,
				this.toolStripSeparator5,
				this.btnSave,
				this.toolStripSeparator1,
				this.btnCancel,
				this.toolStripSeparator2});
			this.toolStrip1.Location = new Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new Size(802, 43);
			this.toolStrip1.TabIndex = 1;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// btnDeleteShare
			// 
			this.btnDeleteShare.Image = NTFS.Properties.Resources.delete;
			this.btnDeleteShare.ImageTransparentColor = Color.Magenta;
			this.btnDeleteShare.Name = "btnDeleteShare";
			this.btnDeleteShare.Size = new Size(130, 40);
			this.btnDeleteShare.Text = "Delete Folder";
			this.btnDeleteShare.Click += new EventHandler(this.btnDeleteShare_Click);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new Size(6, 43);
			// 
			// btnSave
			// 
			this.btnSave.Image = NTFS.Properties.Resources.contract;
			this.btnSave.ImageTransparentColor = Color.Magenta;
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new Size(133, 40);
			this.btnSave.Text = "Save and Exit";
			this.btnSave.Click += new EventHandler(this.btnSave_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new Size(6, 43);
			// 
			// btnCancel
			// 
			this.btnCancel.Image = NTFS.Properties.Resources.back_icon;
			this.btnCancel.ImageTransparentColor = Color.Magenta;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(81, 40);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new Size(6, 43);
			// 
			// MessageBar
			// 
			this.MessageBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.MessageBar.Font = new Font("Verdana", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.MessageBar.ForeColor = Color.Tomato;
			this.MessageBar.Location = new Point(0, 39);
			this.MessageBar.Margin = new Padding(4);
			this.MessageBar.Name = "MessageBar";
			this.MessageBar.Size = new Size(800, 26);
			this.MessageBar.TabIndex = 18;
			this.MessageBar.Text = "Add or remove Shares and Folders";
			// 
			// label3
			// 
			this.label3.Location = new Point(12, 96);
			this.label3.Margin = new Padding(4, 0, 4, 0);
			this.label3.Name = "label3";
			this.label3.Size = new Size(158, 18);
			this.label3.TabIndex = 19;
			this.label3.Text = "Fully Qualified Path";
			this.label3.TextAlign = ContentAlignment.MiddleRight;
			// 
			// txtShareName
			// 
			this.txtShareName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.txtShareName.Location = new Point(170, 93);
			this.txtShareName.Margin = new Padding(4);
			this.txtShareName.Name = "txtShareName";
			this.txtShareName.Size = new Size(541, 26);
			this.txtShareName.TabIndex = 2;
			this.txtShareName.KeyPress += new KeyPressEventHandler(this.txtShareName_KeyPress);
			// 
			// btnAddShare
			// 
			this.btnAddShare.Font = new Font("Verdana", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.btnAddShare.ForeColor = Color.DarkGreen;
			this.btnAddShare.Location = new Point(212, 126);
			this.btnAddShare.Name = "btnAddShare";
			this.btnAddShare.Size = new Size(209, 35);
			this.btnAddShare.TabIndex = 4;
			this.btnAddShare.Text = "Add Folder";
			this.btnAddShare.UseVisualStyleBackColor = true;
			this.btnAddShare.Click += new EventHandler(this.btnAddFolder_Click);
			// 
			// label4
			// 
			this.label4.ForeColor = Color.DarkBlue;
			this.label4.Location = new Point(142, 165);
			this.label4.Name = "label4";
			this.label4.Size = new Size(648, 45);
			this.label4.TabIndex = 23;
			this.label4.Text = "Caution - Syncing can take several minutes for large folder structures - Display is limited to approximately 1,000,000 permissions";
			this.label4.TextAlign = ContentAlignment.TopCenter;
			// 
			// dataGridViewTextBoxColumn1
			// 
			this.dataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			this.dataGridViewTextBoxColumn1.FillWeight = 194.9239F;
			this.dataGridViewTextBoxColumn1.HeaderText = "Share Name";
			this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			this.dataGridViewTextBoxColumn1.ReadOnly = true;
			// 
			// dataGridViewTextBoxColumn2
			// 
			this.dataGridViewTextBoxColumn2.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
			this.dataGridViewTextBoxColumn2.FillWeight = 5.076141F;
			this.dataGridViewTextBoxColumn2.HeaderText = "SharePath";
			this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
			this.dataGridViewTextBoxColumn2.ReadOnly = true;
			// 
			// dataGridViewCheckBoxColumn1
			// 
			this.dataGridViewCheckBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
			this.dataGridViewCheckBoxColumn1.HeaderText = "Include In Profile?";
			this.dataGridViewCheckBoxColumn1.Name = "dataGridViewCheckBoxColumn1";
			this.dataGridViewCheckBoxColumn1.ReadOnly = true;
			this.dataGridViewCheckBoxColumn1.Resizable = DataGridViewTriState.True;
			this.dataGridViewCheckBoxColumn1.SortMode = DataGridViewColumnSortMode.Automatic;
			// 
			// btnBrowse
			// 
			this.btnBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnBrowse.Location = new Point(717, 93);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new Size(77, 26);
			this.btnBrowse.TabIndex = 3;
			this.btnBrowse.Text = "Browse";
			this.btnBrowse.UseVisualStyleBackColor = true;
			this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new Font("Verdana", 7.8F, FontStyle.Italic, GraphicsUnit.Point, ((byte)(0)));
			this.label2.ForeColor = Color.DarkBlue;
			this.label2.Location = new Point(167, 72);
			this.label2.Margin = new Padding(4, 0, 4, 0);
			this.label2.Name = "label2";
			this.label2.Size = new Size(244, 17);
			this.label2.TabIndex = 26;
			this.label2.Text = "Format:  \\\\Server\\Share\\Folder...";
			// 
			// btnAddSubfolders
			// 
			this.btnAddSubfolders.Font = new Font("Verdana", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.btnAddSubfolders.ForeColor = Color.DarkOrange;
			this.btnAddSubfolders.Location = new Point(438, 126);
			this.btnAddSubfolders.Name = "btnAddSubfolders";
			this.btnAddSubfolders.Size = new Size(209, 35);
			this.btnAddSubfolders.TabIndex = 5;
			this.btnAddSubfolders.Text = "Add SubFolders";
			this.btnAddSubfolders.UseVisualStyleBackColor = true;
			this.btnAddSubfolders.Click += new EventHandler(this.btnAddSubfolders_Click);
			// 
			// chkAll
			// 
			this.chkAll.AutoSize = true;
			this.chkAll.Location = new Point(12, 182);
			this.chkAll.Name = "chkAll";
			this.chkAll.Size = new Size(46, 22);
			this.chkAll.TabIndex = 6;
			this.chkAll.Text = "All";
			this.chkAll.UseVisualStyleBackColor = true;
			this.chkAll.CheckedChanged += new EventHandler(this.chkAll_CheckedChanged);
			// 
			// ProfilesEdit
			// 
			this.AutoScaleDimensions = new SizeF(9F, 18F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(802, 581);
			this.Controls.Add(this.chkAll);
			this.Controls.Add(this.btnAddSubfolders);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.btnAddShare);
			this.Controls.Add(this.txtShareName);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.MessageBar);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.ProfilesGrid);
			this.Controls.Add(this.label4);
			this.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new Padding(4);
			this.Name = "ProfilesEdit";
			this.Text = "Edit Folders and Shares";
			this.FormClosing += new FormClosingEventHandler(this.ProfilesEdit_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.ProfilesGrid)).EndInit();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
    }
}
