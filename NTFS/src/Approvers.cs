/*
 * A Windows Forms dialog that shows the category recorded for one folder and lets the user set or
 * clear it on that folder, its subfolder tree, or both. The constructor stores the folder, builds
 * the controls and then reads the current category from tApprovers. Update Category asks for
 * confirmation, builds a folder list from the checkboxes, narrows it with the overwrite and
 * update-only filters, and writes each change to both the Folder and tApprovers before closing.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Data;
using System.Windows.Forms;

#endregion

namespace NTFS
{
    public class Approvers : Form
    {
        #region Private Member Variables

        private Folder Folder;
        private Domain Domain;

        #endregion

        #region Constructors

        public Approvers(Domain domain, Folder folder)
        {
            Domain = domain;
            Folder = folder;
            // The controls must exist before SetUpScreen and ShowData write to them.
            InitializeComponent();
            // This replaces the designer's default message bar text with the folder's full name.
            SetUpScreen(null, null);
            ShowData();
        }

        private void ShowData()
        {
            var approver = tApprovers.GetRow(Folder.FullName);
            txtExisting.Text = (approver == null) ? "" : approver.Name;
            txtChangeTo.Text = "";
            // The checkbox caption shows the value that the update-only filter compares against,
            // or "(Blank)" when there is none.
            chkUpdateOnly.Text = "Update only if Existing Category = " + (sCore.Empty(txtExisting.Text) ? "(Blank)" : txtExisting.Text);
        }

        private void Update(object sender, EventArgs e)
        {
            if (MessageBox.Show("Update ALL categories for this folder and/or subfolers?", "Delete Warning", MessageBoxButtons.OKCancel) == DialogResult.Cancel) return;

            string oldName = txtExisting.Text.Trim();
            string newName = txtChangeTo.Text.Trim();

            // If neither "This Folder" nor "Subfolders" is checked, the list stays empty and no
            // folder is changed.
            var folders = chkThisFolder.Checked ? new List<Folder> { Folder } : new List<Folder>();

            if (chkSubfolders.Checked)
                folders.AddRange(tFolders.SelectSubFolders(Folder, true));

            // Only tackle the folders without a category, unless user has previously specified to overwrite with another category...
            if (!chkOverwrite.Checked)
                folders = (from x in folders where sCore.Empty(x.Approver) select x).ToList();
            
            // The two filters stack. With Overwrite unchecked only blank folders remain, so if the
            // existing category is "HR" and update-only is on, no folder matches.
            if (chkUpdateOnly.Checked)
                folders = (from x in folders where x.Approver.Equals(oldName, StringComparison.OrdinalIgnoreCase) select x).ToList();

            // ReSharper disable PossibleNullReferenceException
            if (sCore.Empty(txtChangeTo.Text))
                folders.ForEach(x => { x.Approver = ""; tApprovers.Remove(x.FullName); });
            else
                folders.ForEach(x => x.Approver = tApprovers.Insert(x.FullName, newName).Name);
            //ReSharper restore PossibleNullReferenceException

            MessageBar.Text = "Folder Categories have been changed or added";
            // By this point each selected folder has either been cleared, with an empty Change To
            // removing its tApprovers row, or given the Name returned by tApprovers.Insert.
            Close();
        }

        #endregion

        #region Event Handlers

        public void SetUpScreen(object sender, EventArgs e)
        {
            MessageBar.Text = Folder.FullName;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion

        #region Designer Code

        private IContainer components;
        private ToolStrip toolStrip1;
        private ToolStrip toolStrip3;
        private ToolStripLabel MessageBar;
        private ToolStripButton btnStats;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnCancel;
        private TextBox txtTitle1;
        private CheckBox chkSubfolders;
        private CheckBox chkOverwrite;
        private CheckBox chkThisFolder;
        private ToolStripSeparator toolStripSeparator3;
        private TextBox txtExisting;
        private Label label1;
        private TextBox txtChangeTo;
        private Label label2;
        private CheckBox chkUpdateOnly;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Approvers));

            this.toolStrip1 = new ToolStrip();
            this.btnStats = new ToolStripButton();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.btnCancel = new ToolStripButton();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.toolStrip3 = new ToolStrip();
            this.MessageBar = new ToolStripLabel();
            this.txtTitle1 = new TextBox();
            this.chkSubfolders = new CheckBox();
            this.chkOverwrite = new CheckBox();
            this.chkThisFolder = new CheckBox();
            this.txtExisting = new TextBox();
            this.label1 = new Label();
            this.txtChangeTo = new TextBox();
            this.label2 = new Label();
            this.chkUpdateOnly = new CheckBox();
            this.toolStrip1.SuspendLayout();
            this.toolStrip3.SuspendLayout();
            this.SuspendLayout();

            // 
            // toolStrip1
            // 
            this.toolStrip1.AutoSize = false;
            this.toolStrip1.BackColor = Color.PaleGoldenrod;
            this.toolStrip1.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.ImageScalingSize = new Size(20, 20);
            this.toolStrip1.Items.AddRange(new ToolStripItem[] { this.btnStats, this.toolStripSeparator2, this.btnCancel, this.toolStripSeparator3 });
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(707, 38);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";

            // 
            // btnStats
            // 
            this.btnStats.Image = Properties.Resources.tick;
            this.btnStats.ImageTransparentColor = Color.Magenta;
            this.btnStats.Name = "btnStats";
            this.btnStats.Size = new Size(159, 35);
            this.btnStats.Text = "Update Category";
            this.btnStats.Click += Update;

            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(6, 38);

            // 
            // btnCancel
            // 
            this.btnCancel.Image = Properties.Resources.back_icon;
            this.btnCancel.ImageTransparentColor = Color.Magenta;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(81, 35);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);

            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new Size(6, 38);

            // 
            // toolStrip3
            // 
            this.toolStrip3.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            this.toolStrip3.AutoSize = false;
            this.toolStrip3.BackColor = Color.White;
            this.toolStrip3.Dock = DockStyle.None;
            this.toolStrip3.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.toolStrip3.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip3.ImageScalingSize = new Size(20, 20);
            this.toolStrip3.Items.AddRange(new ToolStripItem[] { this.MessageBar });
            this.toolStrip3.Location = new Point(0, 38);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.RenderMode = ToolStripRenderMode.System;
            this.toolStrip3.Size = new Size(707, 25);
            this.toolStrip3.TabIndex = 38;
            this.toolStrip3.Text = "toolStrip3";

            // 
            // MessageBar
            // 
            this.MessageBar.Font = new Font("Verdana", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.MessageBar.ForeColor = Color.DarkOrange;
            this.MessageBar.Name = "MessageBar";
            this.MessageBar.Size = new Size(303, 22);
            this.MessageBar.Text = "Add / Remove Folder Category";

            // 
            // txtTitle1
            // 
            this.txtTitle1.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            this.txtTitle1.BackColor = Color.PowderBlue;
            this.txtTitle1.BorderStyle = BorderStyle.None;
            this.txtTitle1.Font = new Font("Verdana", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.txtTitle1.Location = new Point(0, 157);
            this.txtTitle1.Margin = new Padding(3, 4, 3, 4);
            this.txtTitle1.MinimumSize = new Size(0, 19);
            this.txtTitle1.Name = "txtTitle1";
            this.txtTitle1.Size = new Size(707, 23);
            this.txtTitle1.TabIndex = 150;
            this.txtTitle1.TabStop = false;
            this.txtTitle1.Text = "New Folder Category Applies to...";
            this.txtTitle1.TextAlign = HorizontalAlignment.Center;

            // 
            // chkSubfolders
            // 
            this.chkSubfolders.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.chkSubfolders.Location = new Point(20, 219);
            this.chkSubfolders.Margin = new Padding(3, 4, 3, 4);
            this.chkSubfolders.Name = "chkSubfolders";
            this.chkSubfolders.Size = new Size(248, 22);
            this.chkSubfolders.TabIndex = 4;
            this.chkSubfolders.Text = "Apply to entire Subfolder tree";
            this.chkSubfolders.UseVisualStyleBackColor = true;

            // 
            // chkOverwrite
            // 
            this.chkOverwrite.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            this.chkOverwrite.Checked = true;
            this.chkOverwrite.CheckState = CheckState.Checked;
            this.chkOverwrite.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.chkOverwrite.Location = new Point(291, 218);
            this.chkOverwrite.Margin = new Padding(3, 4, 3, 4);
            this.chkOverwrite.Name = "chkOverwrite";
            this.chkOverwrite.Size = new Size(404, 22);
            this.chkOverwrite.TabIndex = 6;
            this.chkOverwrite.Text = "Overwrite Existing Categories";
            this.chkOverwrite.UseVisualStyleBackColor = true;

            // 
            // chkThisFolder
            // 
            this.chkThisFolder.Checked = true;
            this.chkThisFolder.CheckState = CheckState.Checked;
            this.chkThisFolder.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.chkThisFolder.Location = new Point(20, 188);
            this.chkThisFolder.Margin = new Padding(3, 4, 3, 4);
            this.chkThisFolder.Name = "chkThisFolder";
            this.chkThisFolder.Size = new Size(176, 22);
            this.chkThisFolder.TabIndex = 3;
            this.chkThisFolder.Text = "Apply to This Folder";
            this.chkThisFolder.UseVisualStyleBackColor = true;

            // 
            // txtExisting
            // 
            this.txtExisting.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            this.txtExisting.Location = new Point(141, 77);
            this.txtExisting.Name = "txtExisting";
            this.txtExisting.ReadOnly = true;
            this.txtExisting.Size = new Size(539, 26);
            this.txtExisting.TabIndex = 203;

            // 
            // label1
            // 
            this.label1.ImageAlign = ContentAlignment.MiddleRight;
            this.label1.Location = new Point(2, 81);
            this.label1.Name = "label1";
            this.label1.Size = new Size(138, 18);
            this.label1.TabIndex = 204;
            this.label1.Text = "Existing Category";
            this.label1.TextAlign = ContentAlignment.MiddleRight;

            // 
            // txtChangeTo
            // 
            this.txtChangeTo.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            this.txtChangeTo.Location = new Point(141, 109);
            this.txtChangeTo.Name = "txtChangeTo";
            this.txtChangeTo.Size = new Size(539, 26);
            this.txtChangeTo.TabIndex = 2;

            // 
            // label2
            // 
            this.label2.ImageAlign = ContentAlignment.MiddleRight;
            this.label2.Location = new Point(52, 112);
            this.label2.Name = "label2";
            this.label2.Size = new Size(86, 18);
            this.label2.TabIndex = 206;
            this.label2.Text = "Change To";
            this.label2.TextAlign = ContentAlignment.MiddleRight;

            // 
            // chkUpdateOnly
            // 
            this.chkUpdateOnly.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            this.chkUpdateOnly.Checked = true;
            this.chkUpdateOnly.CheckState = CheckState.Checked;
            this.chkUpdateOnly.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.chkUpdateOnly.Location = new Point(234, 188);
            this.chkUpdateOnly.Margin = new Padding(3, 4, 3, 4);
            this.chkUpdateOnly.Name = "chkUpdateOnly";
            this.chkUpdateOnly.Size = new Size(461, 22);
            this.chkUpdateOnly.TabIndex = 5;
            this.chkUpdateOnly.Text = "Update only for";
            this.chkUpdateOnly.UseVisualStyleBackColor = true;

            // 
            // Approvers
            // 
            this.AutoScaleDimensions = new SizeF(9F, 18F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(707, 254);
            this.Controls.Add(this.chkUpdateOnly);
            this.Controls.Add(this.txtChangeTo);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtExisting);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chkThisFolder);
            this.Controls.Add(this.chkOverwrite);
            this.Controls.Add(this.chkSubfolders);
            this.Controls.Add(this.txtTitle1);
            this.Controls.Add(this.toolStrip3);
            this.Controls.Add(this.toolStrip1);
            this.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(3, 4, 3, 4);
            this.MinimumSize = new Size(725, 299);
            this.Name = "Approvers";
            this.Text = "Add or Change Folder Category";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
