/*
 * Dialog that writes directory groups to an Excel or CSV export through sExcel, in one of three
 * modes picked by checkboxes. The modes are all groups, every member of every group, or the
 * members of the group passed in as SelectedGroup. One click handler serves both export buttons:
 * it hooks StatusUpdater to sExcel's progress event, runs the chosen export synchronously, unhooks
 * it and closes the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Data;

namespace PermissionMe {
    public class ExportGroups : Form {
        public Domain Domain;
        /// <summary>
        /// Group list written by the "Groups" mode and expanded into member rows by the "All
        /// Groups' Members" mode.
        /// </summary>
        public List<User> Groups;
        public string SelectedGroup;

        public DataGridView Grid;
        bool Busy;

        private IContainer components;
        private CheckBox chkMembers;
        private ToolStrip toolStrip2;
        private ToolStripButton btnExcel;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnCancel;
        private ToolStripSeparator toolStripSeparator4;
        private CheckBox chkAll;
        private ToolStripButton btnCSV;
        private ToolStripSeparator toolStripSeparator1;
        private CheckBox chkOneGroup;
        private TextBox MessageBar;

        public ExportGroups(Domain domain, List<User> groups, string selectedDN, DataGridView grid) {
            Domain = domain;
            Groups = groups;
            SelectedGroup = selectedDN;
            Grid = grid;
            InitializeComponent();
        }

        private void btnExport_Click(object sender, EventArgs e) {
            sExcel.ProcessItem += StatusUpdater;            // send status messages to us
            // Both export buttons share this handler, so the button name set in
            // InitializeComponent picks the format; any other sender means CSV.
            bool excel = (sender as ToolStripButton).Name == "btnExcel";
            if (chkAll.Checked) {
                string[] headers = { "Name", "OU", "GroupType", "Members", "Created", "Updated", "Email", "Description", "Info" };
                if (!excel)   
                        sExcel.ExportToCSV(Groups, headers);
                else    sExcel.Export(Groups, headers, "Groups");
            }
            else if (chkMembers.Checked) {
                string[] headers = { "GroupName", "GroupOU", "GroupType", "Created", "Updated", "Member", "MemberOU", "MemberType", "Notes" };
                List<vGroupMember> vlist = tGroups.SelectGroupsMembers(Groups, false);
                if (!excel)
                        sExcel.ExportToCSV(vlist, headers);
                else    sExcel.Export(vlist, headers, "Groups");
            }
            else if (chkOneGroup.Checked) {
                string[] headers = { "GroupName", "GroupOU", "GroupType", "Created", "Updated", "Member", "MemberOU", "MemberType", "Notes" };
                User selected = tGroups.GetByDN(SelectedGroup);
                // With no match the message is shown, nothing is exported, and the form still
                // closes below.
                if (selected == null) 
                    MessageBox.Show("No Group was selected in the grid");
                else {
                    List<vGroupMember> mlist = tGroups.SelectGroupsMembers(new List<User> { selected }, false);
                    if (!excel)
                            sExcel.ExportToCSV(mlist, headers);
                    else    sExcel.Export(mlist, headers, "Groups");
                }
            }
            // Unhooked so later exports stop writing to this form's message bar once it closes.
            sExcel.ProcessItem -= StatusUpdater;        // stop sending status updates
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e) {
            Close();
        }

        // make the checkboxes behave like radio buttons
        private void chkChanged(object sender, EventArgs e) {
            // The sender ends checked and the other two unchecked. So unchecking chkAll fires this
            // handler, the loop sets chkAll back to true, and one mode always stays chosen.
            List<CheckBox> list = new List<CheckBox> { chkAll, chkMembers, chkOneGroup };
            // Setting Checked inside the loop raises CheckedChanged again, and Busy makes those
            // nested calls skip the loop.
            if (Busy == false) {            // check to stop recursion
                Busy = true;
                foreach (CheckBox chk in list)
                    chk.Checked = (sender == chk);
            }
            Busy = false;
        }

        // update the message bar
        private void StatusUpdater(string status) {
            MessageBar.Text = "Processing:  " + status + "...";
            // The export runs on the UI thread, so without Refresh the text would not repaint
            // until it finished.
            MessageBar.Refresh();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ExportGroups));
            chkMembers = new CheckBox();
            toolStrip2 = new ToolStrip();
            btnExcel = new ToolStripButton();
            toolStripSeparator2 = new ToolStripSeparator();
            btnCSV = new ToolStripButton();
            toolStripSeparator4 = new ToolStripSeparator();
            btnCancel = new ToolStripButton();
            toolStripSeparator1 = new ToolStripSeparator();
            chkAll = new CheckBox();
            chkOneGroup = new CheckBox();
            MessageBar = new TextBox();
            toolStrip2.SuspendLayout();
            SuspendLayout();
            // 
            // chkMembers
            // 
            chkMembers.Checked = true;
            chkMembers.CheckState = CheckState.Checked;
            chkMembers.Location = new Point(37, 122);
            chkMembers.Margin = new Padding(4);
            chkMembers.Name = "chkMembers";
            chkMembers.Size = new Size(275, 22);
            chkMembers.TabIndex = 4;
            chkMembers.Text = "All Groups' Members";
            chkMembers.UseVisualStyleBackColor = true;
            chkMembers.CheckedChanged += new EventHandler(chkChanged);
            // 
            // toolStrip2
            // 
            toolStrip2.AutoSize = false;
            toolStrip2.BackColor = Color.PaleGoldenrod;
            toolStrip2.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            toolStrip2.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip2.ImageScalingSize = new Size(20, 20);
            toolStrip2.Items.AddRange(new ToolStripItem[] { btnExcel, toolStripSeparator2, btnCSV, toolStripSeparator4, btnCancel, toolStripSeparator1 });
            toolStrip2.Location = new Point(0, 0);
            toolStrip2.Name = "toolStrip2";
            toolStrip2.Size = new Size(656, 48);
            toolStrip2.TabIndex = 43;
            toolStrip2.Text = "toolStrip2";
            // 
            // btnExcel
            // 
            btnExcel.DisplayStyle = ToolStripItemDisplayStyle.Text;
            btnExcel.Image = (Image)resources.GetObject("btnExcel.Image");
            btnExcel.ImageTransparentColor = Color.Magenta;
            btnExcel.Name = "btnExcel";
            btnExcel.Size = new Size(125, 45);
            btnExcel.Text = "Export to Excel";
            btnExcel.ToolTipText = "Export to an Excel File";
            btnExcel.Click += new EventHandler(btnExport_Click);
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new Size(6, 48);
            // 
            // btnCSV
            // 
            btnCSV.DisplayStyle = ToolStripItemDisplayStyle.Text;
            btnCSV.Image = (Image)resources.GetObject("btnCSV.Image");
            btnCSV.ImageTransparentColor = Color.Magenta;
            btnCSV.Name = "btnCSV";
            btnCSV.Size = new Size(118, 45);
            btnCSV.Text = "Export to CSV";
            btnCSV.ToolTipText = "Export to a CSV file";
            btnCSV.Click += new EventHandler(btnExport_Click);
            // 
            // toolStripSeparator4
            // 
            toolStripSeparator4.Name = "toolStripSeparator4";
            toolStripSeparator4.Size = new Size(6, 48);
            // 
            // btnCancel
            // 
            btnCancel.DisplayStyle = ToolStripItemDisplayStyle.Text;
            btnCancel.Image = (Image)resources.GetObject("btnCancel.Image");
            btnCancel.ImageTransparentColor = Color.Magenta;
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(61, 45);
            btnCancel.Text = "Cancel";
            btnCancel.ToolTipText = "Close this screen";
            btnCancel.Click += new EventHandler(btnCancel_Click);
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(6, 48);
            // 
            // chkAll
            // 
            chkAll.Location = new Point(37, 89);
            chkAll.Margin = new Padding(4);
            chkAll.Name = "chkAll";
            chkAll.Size = new Size(275, 22);
            chkAll.TabIndex = 2;
            chkAll.Text = "Groups";
            chkAll.UseVisualStyleBackColor = true;
            chkAll.CheckedChanged += new EventHandler(chkChanged);
            // 
            // chkOneGroup
            // 
            chkOneGroup.Location = new Point(37, 155);
            chkOneGroup.Margin = new Padding(4);
            chkOneGroup.Name = "chkOneGroup";
            chkOneGroup.Size = new Size(275, 22);
            chkOneGroup.TabIndex = 44;
            chkOneGroup.Text = "Selected Group's Members";
            chkOneGroup.UseVisualStyleBackColor = true;
            chkOneGroup.CheckedChanged += new EventHandler(chkChanged);
            // 
            // MessageBar
            // 
            MessageBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            MessageBar.Font = new Font("Verdana", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            MessageBar.ForeColor = Color.OrangeRed;
            MessageBar.Location = new Point(0, 46);
            MessageBar.Margin = new Padding(6);
            MessageBar.Name = "MessageBar";
            MessageBar.Size = new Size(653, 26);
            MessageBar.TabIndex = 49;
            MessageBar.Text = "Check Export Type and click button";
            // 
            // ExportGroups
            // 
            AutoScaleDimensions = new SizeF(9F, 18F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(656, 197);
            Controls.Add(MessageBar);
            Controls.Add(chkOneGroup);
            Controls.Add(chkAll);
            Controls.Add(toolStrip2);
            Controls.Add(chkMembers);
            Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Margin = new Padding(4);
            Name = "ExportGroups";
            Text = "Export Groups";
            toolStrip2.ResumeLayout(false);
            toolStrip2.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
