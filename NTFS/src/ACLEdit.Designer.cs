using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NTFS.Properties;

namespace NTFS
   {
   public partial class ACLEdit:Form
      {
      IContainer components;
      ToolStrip toolStrip1;
      ToolStrip toolStrip3;
      ToolStripLabel MessageBar;
      ToolStripButton btnSave;
      ToolStripSeparator toolStripSeparator2;
      ToolStripButton btnCancel;
      ToolStripSeparator sepUndo;
      CheckBox r0xF01FF;
      CheckBox r0x301BF;
      CheckBox r0x200A9;
      CheckBox r0x20089;
      TextBox txtTitle1;
      Label label22;
      CheckBox r0x116;
      CheckBox chkSpecial;
      CheckBox r0x20;
      CheckBox r0x10;
      CheckBox r0x8;
      CheckBox r0x4;
      CheckBox r0x2;
      CheckBox r0x1;
      CheckBox r0x100;
      CheckBox r0x80;
      CheckBox r0x40;
      CheckBox r0x10000;
      CheckBox r0x20000;
      CheckBox r0x40000;
      CheckBox r0x80000;
      TextBox textBox1;
      CheckBox chkInherited;
      RadioButton rbAllow;
      RadioButton rbDeny;
      Label label1;
      TextBox txtPrincipal;
      CheckBox chkFolderInherit;
      CheckBox chkFileInherit;
      CheckBox chkNoChild;
      CheckBox chkThisFolder;
      Button btnSelect;
      CheckBox r0x0200A9;
      Label label2;
      Label label3;
      ToolStripButton btnUndo;
      ToolStripSeparator toolStripSeparator1;
      Timer Timer1;
      
      protected override void Dispose(bool disposing)
         {
         if (disposing && (components != null))
            components.Dispose();
        
         base.Dispose(disposing);
         } //Dispose
        
      void InitializeComponent()
         {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ACLEdit));
         this.toolStrip1 = new System.Windows.Forms.ToolStrip();
         this.btnUndo = new System.Windows.Forms.ToolStripButton();
         this.sepUndo = new System.Windows.Forms.ToolStripSeparator();
         this.btnSave = new System.Windows.Forms.ToolStripButton();
         this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
         this.btnCancel = new System.Windows.Forms.ToolStripButton();
         this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
         this.toolStrip3 = new System.Windows.Forms.ToolStrip();
         this.MessageBar = new System.Windows.Forms.ToolStripLabel();
         this.r0xF01FF = new System.Windows.Forms.CheckBox();
         this.r0x301BF = new System.Windows.Forms.CheckBox();
         this.r0x200A9 = new System.Windows.Forms.CheckBox();
         this.r0x20089 = new System.Windows.Forms.CheckBox();
         this.txtTitle1 = new System.Windows.Forms.TextBox();
         this.label22 = new System.Windows.Forms.Label();
         this.r0x116 = new System.Windows.Forms.CheckBox();
         this.chkSpecial = new System.Windows.Forms.CheckBox();
         this.r0x20 = new System.Windows.Forms.CheckBox();
         this.r0x10 = new System.Windows.Forms.CheckBox();
         this.r0x8 = new System.Windows.Forms.CheckBox();
         this.r0x4 = new System.Windows.Forms.CheckBox();
         this.r0x2 = new System.Windows.Forms.CheckBox();
         this.r0x1 = new System.Windows.Forms.CheckBox();
         this.r0x100 = new System.Windows.Forms.CheckBox();
         this.r0x80 = new System.Windows.Forms.CheckBox();
         this.r0x40 = new System.Windows.Forms.CheckBox();
         this.r0x10000 = new System.Windows.Forms.CheckBox();
         this.r0x20000 = new System.Windows.Forms.CheckBox();
         this.r0x40000 = new System.Windows.Forms.CheckBox();
         this.r0x80000 = new System.Windows.Forms.CheckBox();
         this.textBox1 = new System.Windows.Forms.TextBox();
         this.chkInherited = new System.Windows.Forms.CheckBox();
         this.rbAllow = new System.Windows.Forms.RadioButton();
         this.rbDeny = new System.Windows.Forms.RadioButton();
         this.label1 = new System.Windows.Forms.Label();
         this.txtPrincipal = new System.Windows.Forms.TextBox();
         this.chkFolderInherit = new System.Windows.Forms.CheckBox();
         this.chkFileInherit = new System.Windows.Forms.CheckBox();
         this.chkNoChild = new System.Windows.Forms.CheckBox();
         this.chkThisFolder = new System.Windows.Forms.CheckBox();
         this.btnSelect = new System.Windows.Forms.Button();
         this.r0x0200A9 = new System.Windows.Forms.CheckBox();
         this.label2 = new System.Windows.Forms.Label();
         this.label3 = new System.Windows.Forms.Label();
         this.Timer1 = new System.Windows.Forms.Timer(this.components);
         this.toolStrip1.SuspendLayout();
         this.toolStrip3.SuspendLayout();
         this.SuspendLayout();
         // 
         // toolStrip1
         // 
         this.toolStrip1.AutoSize = false;
         this.toolStrip1.BackColor = System.Drawing.Color.PaleGoldenrod;
         this.toolStrip1.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
         this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
         this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnUndo,
            this.sepUndo,
            this.btnSave,
            this.toolStripSeparator2,
            this.btnCancel,
            this.toolStripSeparator1});
         this.toolStrip1.Location = new System.Drawing.Point(0, 0);
         this.toolStrip1.Name = "toolStrip1";
         this.toolStrip1.Size = new System.Drawing.Size(747, 38);
         this.toolStrip1.TabIndex = 9;
         this.toolStrip1.Text = "toolStrip1";
         // 
         // btnUndo
         // 
         this.btnUndo.Image = global::NTFS.Properties.Resources.refresh;
         this.btnUndo.ImageTransparentColor = System.Drawing.Color.Magenta;
         this.btnUndo.Name = "btnUndo";
         this.btnUndo.Size = new System.Drawing.Size(140, 35);
         this.btnUndo.Text = "Undo Changes";
         this.btnUndo.Click += new System.EventHandler(this.btnUndo_Click);
         // 
         // sepUndo
         // 
         this.sepUndo.Name = "sepUndo";
         this.sepUndo.Size = new System.Drawing.Size(6, 38);
         // 
         // btnSave
         // 
         this.btnSave.Image = global::NTFS.Properties.Resources.contract;
         this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
         this.btnSave.Name = "btnSave";
         this.btnSave.Size = new System.Drawing.Size(133, 35);
         this.btnSave.Text = "Save and Exit";
         this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
         // 
         // toolStripSeparator2
         // 
         this.toolStripSeparator2.Name = "toolStripSeparator2";
         this.toolStripSeparator2.Size = new System.Drawing.Size(6, 38);
         // 
         // btnCancel
         // 
         this.btnCancel.Image = global::NTFS.Properties.Resources.back_icon;
         this.btnCancel.ImageTransparentColor = System.Drawing.Color.Magenta;
         this.btnCancel.Name = "btnCancel";
         this.btnCancel.Size = new System.Drawing.Size(81, 35);
         this.btnCancel.Text = "Cancel";
         this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
         // 
         // toolStripSeparator1
         // 
         this.toolStripSeparator1.Name = "toolStripSeparator1";
         this.toolStripSeparator1.Size = new System.Drawing.Size(6, 38);
         // 
         // toolStrip3
         // 
         this.toolStrip3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.toolStrip3.AutoSize = false;
         this.toolStrip3.BackColor = System.Drawing.Color.White;
         this.toolStrip3.Dock = System.Windows.Forms.DockStyle.None;
         this.toolStrip3.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.toolStrip3.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
         this.toolStrip3.ImageScalingSize = new System.Drawing.Size(20, 20);
         this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MessageBar});
         this.toolStrip3.Location = new System.Drawing.Point(0, 38);
         this.toolStrip3.Name = "toolStrip3";
         this.toolStrip3.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
         this.toolStrip3.Size = new System.Drawing.Size(747, 25);
         this.toolStrip3.TabIndex = 38;
         this.toolStrip3.Text = "toolStrip3";
         // 
         // MessageBar
         // 
         this.MessageBar.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.MessageBar.ForeColor = System.Drawing.Color.DarkOrange;
         this.MessageBar.Name = "MessageBar";
         this.MessageBar.Size = new System.Drawing.Size(215, 22);
         this.MessageBar.Text = "Edit Permission Entry";
         // 
         // r0xF01FF
         // 
         this.r0xF01FF.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.r0xF01FF.Location = new System.Drawing.Point(22, 267);
         this.r0xF01FF.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.r0xF01FF.Name = "r0xF01FF";
         this.r0xF01FF.Size = new System.Drawing.Size(201, 22);
         this.r0xF01FF.TabIndex = 2;
         this.r0xF01FF.Text = "Full Control";
         this.r0xF01FF.UseVisualStyleBackColor = true;
         this.r0xF01FF.Click += new System.EventHandler(this.Security_Click);
         // 
         // r0x301BF
         // 
         this.r0x301BF.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.r0x301BF.Location = new System.Drawing.Point(22, 291);
         this.r0x301BF.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.r0x301BF.Name = "r0x301BF";
         this.r0x301BF.Size = new System.Drawing.Size(201, 22);
         this.r0x301BF.TabIndex = 3;
         this.r0x301BF.Text = "Modify";
         this.r0x301BF.UseVisualStyleBackColor = true;
         this.r0x301BF.Click += new System.EventHandler(this.Security_Click);
         // 
         // r0x200A9
         // 
         this.r0x200A9.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.r0x200A9.Location = new System.Drawing.Point(22, 315);
         this.r0x200A9.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.r0x200A9.Name = "r0x200A9";
         this.r0x200A9.Size = new System.Drawing.Size(201, 22);
         this.r0x200A9.TabIndex = 4;
         this.r0x200A9.Text = "Read and Execute";
         this.r0x200A9.UseVisualStyleBackColor = true;
         this.r0x200A9.Click += new System.EventHandler(this.Security_Click);
         // 
         // r0x20089
         // 
         this.r0x20089.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.r0x20089.Location = new System.Drawing.Point(22, 362);
         this.r0x20089.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.r0x20089.Name = "r0x20089";
         this.r0x20089.Size = new System.Drawing.Size(201, 22);
         this.r0x20089.TabIndex = 6;
         this.r0x20089.Text = "Read";
         this.r0x20089.UseVisualStyleBackColor = true;
         this.r0x20089.Click += new System.EventHandler(this.Security_Click);
         // 
         // txtTitle1
         // 
         this.txtTitle1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.txtTitle1.BackColor = System.Drawing.Color.PowderBlue;
         this.txtTitle1.BorderStyle = System.Windows.Forms.BorderStyle.None;
         this.txtTitle1.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.txtTitle1.Location = new System.Drawing.Point(0, 99);
         this.txtTitle1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.txtTitle1.MinimumSize = new System.Drawing.Size(0, 24);
         this.txtTitle1.Name = "txtTitle1";
         this.txtTitle1.Size = new System.Drawing.Size(747, 23);
         this.txtTitle1.TabIndex = 150;
         this.txtTitle1.TabStop = false;
         this.txtTitle1.Text = "This Permission Entry Applies To...";
         this.txtTitle1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
         // 
         // label22
         // 
         this.label22.AutoSize = true;
         this.label22.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
         this.label22.Location = new System.Drawing.Point(64, 205);
         this.label22.Name = "label22";
         this.label22.Size = new System.Drawing.Size(159, 18);
         this.label22.TabIndex = 171;
         this.label22.Text = "Access Control Type";
         this.label22.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
         // 
         // r0x116
         // 
         this.r0x116.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.r0x116.Location = new System.Drawing.Point(22, 386);
         this.r0x116.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.r0x116.Name = "r0x116";
         this.r0x116.Size = new System.Drawing.Size(201, 22);
         this.r0x116.TabIndex = 7;
         this.r0x116.Text = "Write";
         this.r0x116.UseVisualStyleBackColor = true;
         this.r0x116.Click += new System.EventHandler(this.Security_Click);
         // 
         // chkSpecial
         // 
         this.chkSpecial.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.chkSpecial.Location = new System.Drawing.Point(22, 410);
         this.chkSpecial.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.chkSpecial.Name = "chkSpecial";
         this.chkSpecial.Size = new System.Drawing.Size(201, 22);
         this.chkSpecial.TabIndex = 8;
         this.chkSpecial.Text = "Special";
         this.chkSpecial.UseVisualStyleBackColor = true;
         // 
         // r0x20
         // 
         this.r0x20.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.r0x20.Location = new System.Drawing.Point(237, 267);
         this.r0x20.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.r0x20.Name = "r0x20";
         this.r0x20.Size = new System.Drawing.Size(248, 22);
         this.r0x20.TabIndex = 9;
         this.r0x20.Text = "Traverse Folder / Execute File";
         this.r0x20.UseVisualStyleBackColor = true;
         this.r0x20.Click += new System.EventHandler(this.Security_Click);
         // 
         // r0x10
         // 
         this.r0x10.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.r0x10.Location = new System.Drawing.Point(493, 267);
         this.r0x10.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.r0x10.Name = "r0x10";
         this.r0x10.Size = new System.Drawing.Size(242, 22);
         this.r0x10.TabIndex = 16;
         this.r0x10.Text = "Write Extended Attributes";
         this.r0x10.UseVisualStyleBackColor = true;
         this.r0x10.Click += new System.EventHandler(this.Security_Click);
         // 
         // r0x8
         // 
         this.r0x8.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.r0x8.Location = new System.Drawing.Point(237, 339);
         this.r0x8.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.r0x8.Name = "r0x8";
         this.r0x8.Size = new System.Drawing.Size(248, 22);
         this.r0x8.TabIndex = 12;
         this.r0x8.Text = "Read Extended Attributes";
         this.r0x8.UseVisualStyleBackColor = true;
         this.r0x8.Click += new System.EventHandler(this.Security_Click);
         // 
         // r0x4
         // 
         this.r0x4.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.r0x4.Location = new System.Drawing.Point(237, 386);
         this.r0x4.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.r0x4.Name = "r0x4";
         this.r0x4.Size = new System.Drawing.Size(248, 22);
         this.r0x4.TabIndex = 14;
         this.r0x4.Text = "Create Folders / Append Data";
         this.r0x4.UseVisualStyleBackColor = true;
         this.r0x4.Click += new System.EventHandler(this.Security_Click);
         // 
         // r0x2
         // 
         this.r0x2.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.r0x2.Location = new System.Drawing.Point(237, 363);
         this.r0x2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.r0x2.Name = "r0x2";
         this.r0x2.Size = new System.Drawing.Size(248, 22);
         this.r0x2.TabIndex = 13;
         this.r0x2.Text = "Create Files / Write Data";
         this.r0x2.UseVisualStyleBackColor = true;
         this.r0x2.Click += new System.EventHandler(this.Security_Click);
         // 
         // r0x1
         // 
         this.r0x1.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.r0x1.Location = new System.Drawing.Point(237, 291);
         this.r0x1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.r0x1.Name = "r0x1";
         this.r0x1.Size = new System.Drawing.Size(248, 22);
         this.r0x1.TabIndex = 10;
         this.r0x1.Text = "List Folder / Read Data";
         this.r0x1.UseVisualStyleBackColor = true;
         this.r0x1.Click += new System.EventHandler(this.Security_Click);
         // 
         // r0x100
         // 
         this.r0x100.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.r0x100.Location = new System.Drawing.Point(237, 410);
         this.r0x100.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.r0x100.Name = "r0x100";
         this.r0x100.Size = new System.Drawing.Size(248, 22);
         this.r0x100.TabIndex = 15;
         this.r0x100.Text = "Write Attributes";
         this.r0x100.UseVisualStyleBackColor = true;
         this.r0x100.Click += new System.EventHandler(this.Security_Click);
         // 
         // r0x80
         // 
         this.r0x80.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.r0x80.Location = new System.Drawing.Point(237, 315);
         this.r0x80.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.r0x80.Name = "r0x80";
         this.r0x80.Size = new System.Drawing.Size(248, 22);
         this.r0x80.TabIndex = 11;
         this.r0x80.Text = "Read Attributes";
         this.r0x80.UseVisualStyleBackColor = true;
         this.r0x80.Click += new System.EventHandler(this.Security_Click);
         // 
         // r0x40
         // 
         this.r0x40.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.r0x40.Location = new System.Drawing.Point(493, 315);
         this.r0x40.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.r0x40.Name = "r0x40";
         this.r0x40.Size = new System.Drawing.Size(242, 22);
         this.r0x40.TabIndex = 18;
         this.r0x40.Text = "Delete Subfolders and Files";
         this.r0x40.UseVisualStyleBackColor = true;
         this.r0x40.Click += new System.EventHandler(this.Security_Click);
         // 
         // r0x10000
         // 
         this.r0x10000.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.r0x10000.Location = new System.Drawing.Point(493, 291);
         this.r0x10000.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.r0x10000.Name = "r0x10000";
         this.r0x10000.Size = new System.Drawing.Size(242, 22);
         this.r0x10000.TabIndex = 17;
         this.r0x10000.Text = "Delete";
         this.r0x10000.UseVisualStyleBackColor = true;
         this.r0x10000.Click += new System.EventHandler(this.Security_Click);
         // 
         // r0x20000
         // 
         this.r0x20000.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.r0x20000.Location = new System.Drawing.Point(493, 339);
         this.r0x20000.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.r0x20000.Name = "r0x20000";
         this.r0x20000.Size = new System.Drawing.Size(242, 22);
         this.r0x20000.TabIndex = 19;
         this.r0x20000.Text = "Read Permissions";
         this.r0x20000.UseVisualStyleBackColor = true;
         this.r0x20000.Click += new System.EventHandler(this.Security_Click);
         // 
         // r0x40000
         // 
         this.r0x40000.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.r0x40000.Location = new System.Drawing.Point(493, 362);
         this.r0x40000.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.r0x40000.Name = "r0x40000";
         this.r0x40000.Size = new System.Drawing.Size(242, 22);
         this.r0x40000.TabIndex = 20;
         this.r0x40000.Text = "Change Permissions";
         this.r0x40000.UseVisualStyleBackColor = true;
         this.r0x40000.Click += new System.EventHandler(this.Security_Click);
         // 
         // r0x80000
         // 
         this.r0x80000.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.r0x80000.Location = new System.Drawing.Point(493, 386);
         this.r0x80000.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.r0x80000.Name = "r0x80000";
         this.r0x80000.Size = new System.Drawing.Size(242, 22);
         this.r0x80000.TabIndex = 21;
         this.r0x80000.Text = "Take Ownership";
         this.r0x80000.UseVisualStyleBackColor = true;
         this.r0x80000.Click += new System.EventHandler(this.Security_Click);
         // 
         // textBox1
         // 
         this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.textBox1.BackColor = System.Drawing.Color.PowderBlue;
         this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
         this.textBox1.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.textBox1.Location = new System.Drawing.Point(0, 176);
         this.textBox1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.textBox1.MinimumSize = new System.Drawing.Size(0, 24);
         this.textBox1.Name = "textBox1";
         this.textBox1.Size = new System.Drawing.Size(747, 23);
         this.textBox1.TabIndex = 188;
         this.textBox1.TabStop = false;
         this.textBox1.Text = "Rights";
         this.textBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
         // 
         // chkInherited
         // 
         this.chkInherited.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.chkInherited.Location = new System.Drawing.Point(419, 205);
         this.chkInherited.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.chkInherited.Name = "chkInherited";
         this.chkInherited.Size = new System.Drawing.Size(189, 22);
         this.chkInherited.TabIndex = 1;
         this.chkInherited.Text = "This Entry is Inherited";
         this.chkInherited.UseVisualStyleBackColor = true;
         this.chkInherited.CheckedChanged += new System.EventHandler(this.chkInherited_CheckedChanged);
         // 
         // rbAllow
         // 
         this.rbAllow.AutoSize = true;
         this.rbAllow.Checked = true;
         this.rbAllow.Location = new System.Drawing.Point(230, 204);
         this.rbAllow.Name = "rbAllow";
         this.rbAllow.Size = new System.Drawing.Size(68, 22);
         this.rbAllow.TabIndex = 22;
         this.rbAllow.TabStop = true;
         this.rbAllow.Text = "Allow";
         this.rbAllow.UseVisualStyleBackColor = true;
         // 
         // rbDeny
         // 
         this.rbDeny.AutoSize = true;
         this.rbDeny.Location = new System.Drawing.Point(295, 204);
         this.rbDeny.Name = "rbDeny";
         this.rbDeny.Size = new System.Drawing.Size(67, 22);
         this.rbDeny.TabIndex = 23;
         this.rbDeny.Text = "Deny";
         this.rbDeny.UseVisualStyleBackColor = true;
         // 
         // label1
         // 
         this.label1.AutoSize = true;
         this.label1.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
         this.label1.Location = new System.Drawing.Point(23, 72);
         this.label1.Name = "label1";
         this.label1.Size = new System.Drawing.Size(132, 18);
         this.label1.TabIndex = 194;
         this.label1.Text = "Security Principal";
         this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
         // 
         // txtPrincipal
         // 
         this.txtPrincipal.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.txtPrincipal.Location = new System.Drawing.Point(156, 69);
         this.txtPrincipal.Name = "txtPrincipal";
         this.txtPrincipal.Size = new System.Drawing.Size(499, 26);
         this.txtPrincipal.TabIndex = 0;
         // 
         // chkFolderInherit
         // 
         this.chkFolderInherit.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.chkFolderInherit.Location = new System.Drawing.Point(22, 126);
         this.chkFolderInherit.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.chkFolderInherit.Name = "chkFolderInherit";
         this.chkFolderInherit.Size = new System.Drawing.Size(200, 22);
         this.chkFolderInherit.TabIndex = 22;
         this.chkFolderInherit.Text = "Apply to Subfolders";
         this.chkFolderInherit.UseVisualStyleBackColor = true;
         // 
         // chkFileInherit
         // 
         this.chkFileInherit.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.chkFileInherit.Location = new System.Drawing.Point(22, 148);
         this.chkFileInherit.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.chkFileInherit.Name = "chkFileInherit";
         this.chkFileInherit.Size = new System.Drawing.Size(187, 22);
         this.chkFileInherit.TabIndex = 23;
         this.chkFileInherit.Text = "Apply to Files";
         this.chkFileInherit.UseVisualStyleBackColor = true;
         // 
         // chkNoChild
         // 
         this.chkNoChild.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.chkNoChild.Location = new System.Drawing.Point(228, 148);
         this.chkNoChild.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.chkNoChild.Name = "chkNoChild";
         this.chkNoChild.Size = new System.Drawing.Size(465, 22);
         this.chkNoChild.TabIndex = 25;
         this.chkNoChild.Text = "Apply only to objects in This Folder - Not in Subfolders";
         this.chkNoChild.UseVisualStyleBackColor = true;
         // 
         // chkThisFolder
         // 
         this.chkThisFolder.Checked = true;
         this.chkThisFolder.CheckState = System.Windows.Forms.CheckState.Checked;
         this.chkThisFolder.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.chkThisFolder.Location = new System.Drawing.Point(228, 126);
         this.chkThisFolder.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.chkThisFolder.Name = "chkThisFolder";
         this.chkThisFolder.Size = new System.Drawing.Size(465, 22);
         this.chkThisFolder.TabIndex = 24;
         this.chkThisFolder.Text = "Apply to This Folder / File";
         this.chkThisFolder.UseVisualStyleBackColor = true;
         // 
         // btnSelect
         // 
         this.btnSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.btnSelect.Location = new System.Drawing.Point(658, 70);
         this.btnSelect.Name = "btnSelect";
         this.btnSelect.Size = new System.Drawing.Size(75, 25);
         this.btnSelect.TabIndex = 0;
         this.btnSelect.Text = "Select";
         this.btnSelect.UseVisualStyleBackColor = true;
         this.btnSelect.Click += new System.EventHandler(this.btnUser_Click);
         // 
         // r0x0200A9
         // 
         this.r0x0200A9.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.r0x0200A9.Location = new System.Drawing.Point(22, 339);
         this.r0x0200A9.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.r0x0200A9.Name = "r0x0200A9";
         this.r0x0200A9.Size = new System.Drawing.Size(201, 22);
         this.r0x0200A9.TabIndex = 5;
         this.r0x0200A9.Text = "List Folder Contents";
         this.r0x0200A9.UseVisualStyleBackColor = true;
         this.r0x0200A9.Click += new System.EventHandler(this.Security_Click);
         // 
         // label2
         // 
         this.label2.AutoSize = true;
         this.label2.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.label2.ForeColor = System.Drawing.SystemColors.ActiveCaption;
         this.label2.Location = new System.Drawing.Point(347, 243);
         this.label2.Name = "label2";
         this.label2.Size = new System.Drawing.Size(192, 18);
         this.label2.TabIndex = 201;
         this.label2.Text = "Individual Permissions";
         // 
         // label3
         // 
         this.label3.AutoSize = true;
         this.label3.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.label3.ForeColor = System.Drawing.SystemColors.ActiveCaption;
         this.label3.Location = new System.Drawing.Point(16, 243);
         this.label3.Name = "label3";
         this.label3.Size = new System.Drawing.Size(193, 18);
         this.label3.TabIndex = 202;
         this.label3.Text = "Combined Permissions";
         // 
         // Timer1
         // 
         this.Timer1.Enabled = true;
         this.Timer1.Interval = 500;
         this.Timer1.Tick += new System.EventHandler(this.Timer_Tick);
         // 
         // ACLEdit
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(747, 451);
         this.Controls.Add(this.label3);
         this.Controls.Add(this.label2);
         this.Controls.Add(this.r0x0200A9);
         this.Controls.Add(this.btnSelect);
         this.Controls.Add(this.chkNoChild);
         this.Controls.Add(this.chkThisFolder);
         this.Controls.Add(this.chkFileInherit);
         this.Controls.Add(this.txtPrincipal);
         this.Controls.Add(this.label1);
         this.Controls.Add(this.rbDeny);
         this.Controls.Add(this.rbAllow);
         this.Controls.Add(this.chkFolderInherit);
         this.Controls.Add(this.chkInherited);
         this.Controls.Add(this.textBox1);
         this.Controls.Add(this.r0x80000);
         this.Controls.Add(this.r0x40000);
         this.Controls.Add(this.r0x20000);
         this.Controls.Add(this.r0x10000);
         this.Controls.Add(this.r0x100);
         this.Controls.Add(this.r0x80);
         this.Controls.Add(this.r0x40);
         this.Controls.Add(this.r0x20);
         this.Controls.Add(this.r0x10);
         this.Controls.Add(this.r0x8);
         this.Controls.Add(this.r0x4);
         this.Controls.Add(this.r0x2);
         this.Controls.Add(this.r0x1);
         this.Controls.Add(this.chkSpecial);
         this.Controls.Add(this.r0x116);
         this.Controls.Add(this.label22);
         this.Controls.Add(this.txtTitle1);
         this.Controls.Add(this.r0x20089);
         this.Controls.Add(this.r0x200A9);
         this.Controls.Add(this.r0x301BF);
         this.Controls.Add(this.r0xF01FF);
         this.Controls.Add(this.toolStrip3);
         this.Controls.Add(this.toolStrip1);
         this.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.MinimumSize = new System.Drawing.Size(755, 483);
         this.Name = "ACLEdit";
         this.Text = "Edit Permission Entry";
         this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ACLEdit_FormClosing);
         this.toolStrip1.ResumeLayout(false);
         this.toolStrip1.PerformLayout();
         this.toolStrip3.ResumeLayout(false);
         this.toolStrip3.PerformLayout();
         this.ResumeLayout(false);
         this.PerformLayout();

         }
      }
   }
