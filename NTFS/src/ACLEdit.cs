/*
 * Edits one access rule on a file or folder. The constructor loads the target's ACL object and,
 * unless a new entry is being added, the existing rule, and keeps its rights as an integer
 * bitmask. ShowData shows that bitmask and the rule's flags in the check boxes, and Security_Click
 * writes clicks back by reading each box's hex value from its name. Saving builds a new rule and
 * hands it to a background thread that removes the old rule, adds the new one and writes the ACL.
 * The thread reports through SyncStatus, which a half-second timer polls to show progress and to
 * close the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Threading;
using System.Windows.Forms;
using Data;
using PermissionMe;
using NTFS.Properties;

namespace NTFS
   {
   public partial class ACLEdit:Form
      {
      vACE ACE;
      Domain Domain;
      Folder Folder;
      FileInfo FileInfo;
      cFileACL FileACL;
      eFileSystemType FileSystemType;
      cFolderACL FolderACL;
      DirectoryInfo FolderInfo;
      /// <summary>
      /// The entry being replaced on save. While it is null, saving adds a new entry instead of
      /// replacing one; see IsNew.
      /// </summary>
      FileSystemAccessRule Rule;
      /// <summary>
      /// The FileSystemRights bits being edited, kept as an int so the check boxes can OR and mask
      /// hex values into it. It is 0 for a new entry, and saving is refused while it is 0.
      /// </summary>
      int Rights;
      /// <summary>
      /// Written by the UpdateACL thread and read by Timer_Tick and btnCancel_Click on the UI
      /// thread.
      /// </summary>
      eSyncStatus SyncStatus;
      Thread Thread;
      
      bool IsNew {get {return Rule == null;} }
      
      List<string> Principals = new List<string>();
      /// <summary>
      /// Starts true so that check-box events raised while the constructor fills the screen do not
      /// change Rights or clear Rule.
      /// </summary>
      bool Busy = true;

      public ACLEdit(Domain domain,vACE ace,Folder folder,eFileSystemType fileSystemType,bool addNew)
         {
         Domain         = domain;
         ACE            = ace;
         Folder         = folder;
         FileSystemType = fileSystemType;
      
         if (fileSystemType==eFileSystemType.File)
            {
            // In the file case the path comes from the entry's own folder object, not from the
            // folder parameter.
            FileInfo = ace.Folder.GetFileInfo();
            
            if (!FileInfo.Exists)
               {
               MessageBox.Show(folder.FullName + " does not exist");
               // The form has no handle yet, so it is closed as soon as it loads.
               Load += delegate { Close(); };
               return;
               }
               
            FolderInfo = FileInfo.Directory;
            FileACL  = new cFileACL(FileInfo);
            }
            
         else
         if (fileSystemType==eFileSystemType.Folder)
            {
            FolderInfo = tFolders.GetFolderInfo(folder.FullName);
               
            if (FolderInfo==null)
               {
               MessageBox.Show(folder.FullName + " does not exist");
               Load += delegate { Close(); };
               return;
               }
               
            FolderACL = new cFolderACL(FolderInfo.FullName);
            }
            
         // An existing rule is taken only when editing, so Rights starts from its bits or from 0.
         Rule   = addNew || ace==null ? null : ace.GetRule();
         Rights = Rule == null? 0 : (int)Rule.FileSystemRights;
            
         InitializeComponent();
         
         SetUpScreen(null,null);
         Busy = false;
         } //New

      /// <summary>
      /// This is the primary data refresh feature.  THis will Refresh data in the UI
      /// </summary>
      public void ShowData()
         {
         if (Rule!=null)
            {
            chkInherited.Checked = Rule.IsInherited;
            rbAllow.Checked = Rule.AccessControlType == AccessControlType.Allow;
            rbDeny.Checked  = Rule.AccessControlType == AccessControlType.Deny;
            
            // HasAllBits tests the flag, so a rule with both inheritance flags ticks both boxes.
            chkFolderInherit.Checked = Rule.InheritanceFlags.HasAllBits(InheritanceFlags.ContainerInherit); //Folders
            chkFileInherit.Checked   = Rule.InheritanceFlags.HasAllBits(InheritanceFlags.ObjectInherit);    //Files
            
            // An InheritOnly rule does not apply to the object itself, so "This Folder" is ticked
            // only when that flag is absent.
            chkThisFolder.Checked = !Rule.PropagationFlags.HasAllBits(PropagationFlags.InheritOnly);
            chkNoChild.Checked    =  Rule.PropagationFlags.HasAllBits(PropagationFlags.NoPropagateInherit);
            }
            
         else
         if (FileSystemType==eFileSystemType.Folder)
            {
            // A new folder entry defaults to inheriting into both subfolders and files.
            chkFolderInherit.Checked = true;
            chkFileInherit.Checked   = true;
            }
            
         r0x1.Checked     = (Rights & 0x1)      == 0x1;     //  ListDirectory
         r0x2.Checked     = (Rights & 0x2)      == 0x2;     //  CreateFiles
         r0x4.Checked     = (Rights & 0x4)      == 0x4;     //  CreateDirectories
         r0x8.Checked     = (Rights & 0x8)      == 0x8;     //  ReadExtendedAttributes
         r0x10.Checked    = (Rights & 0x10)     == 0x10;    //  WriteExtendedAttributes
         r0x20.Checked    = (Rights & 0x20)     == 0x20;    //  ExecuteFile
         r0x40.Checked    = (Rights & 0x40)     == 0x40;    //  DeleteSubdirectoriesAndFiles
         r0x80.Checked    = (Rights & 0x80)     == 0x80;    //  ReadAttributes
         r0x100.Checked   = (Rights & 0x100)    == 0x100;   //  WriteAttributes
         r0x10000.Checked = (Rights & 0x10000)  == 0x10000; //  Delete
         r0x20000.Checked = (Rights & 0x20000)  == 0x20000; //  ReadPermissions
         r0x40000.Checked = (Rights & 0x40000)  == 0x40000; //  ChangePermissions
         r0x80000.Checked = (Rights & 0x80000)  == 0x80000; //  TakeOwnership
         
         // Each combined box is ticked only when every bit of its mask is set. For example, Read
         // needs 0x20000, 0x1, 0x8 and 0x80, which add up to 0x20089.
         r0x116.Checked   = (Rights & (0x100+0x10+0x4+0x2))==(0x100+0x10+0x4+0x2);
         r0x200A9.Checked = (Rights & (0x20000+0x1+0x8+0x80+0x20))==(0x20000+0x1+0x8+0x80+0x20); // Read and Execute
         r0x0200A9.Checked= (Rights & (0x20000+0x1+0x8+0x80+0x20))==(0x20000+0x1+0x8+0x80+0x20);
         r0x20089.Checked = (Rights & (0x20000+0x1+0x8+0x80))     ==(0x20000+0x1+0x8+0x80);
         r0x301BF.Checked = (Rights & (0x20000+0x10000+0x1+0x2+0x4+0x8+0x10+0x80+0x100+0x20)) == (0x20000+0x10000+0x1+0x2+0x4+0x8+0x10+0x80+0x100+0x20); //Modify
         r0xF01FF.Checked = (Rights & (0x80000+0x40000+0x20000+0x10000+0x1+0x2+0x4+0x8+0x10+0x40+0x80+0x100+0x20)) == (0x80000+0x40000+0x20000+0x10000+0x1+0x2+0x4+0x8+0x10+0x40+0x80+0x100+0x20);//Full Control
         
         // The union of the masks of the ticked combined boxes.
         int known     = (r0x116.Checked?0x116:0)|(r0x20089.Checked?0x20089:0)|(r0x0200A9.Checked?0x20089:0)|(r0x200A9.Checked?0x200A9:0)|(r0x301BF.Checked?0x301BF:0)|(r0xF01FF.Checked?0xF01FF:0);
         
         // Special is ticked when Rights holds a bit outside every ticked combined mask. With
         // Rights = 0x20089, only Read is ticked, known is 0x20089 and Special is clear. Adding
         // 0x40 leaves 0x40 outside known, so Special is ticked.
         chkSpecial.Checked = (Rights & ~known) != 0;
         }
         
      public void SetUpScreen(object sender,EventArgs e)
         {
         tFormSettings.SetForm(this);
      
         MessageBar.Text = "Permissions Entry for " + Folder.FullName;

         txtPrincipal.Text      = ACE == null || Rule == null ? "" : ACE.WindowsId;
         // An existing entry keeps its principal. Only a new entry can have one typed in or picked
         // with Select.
         txtPrincipal.ReadOnly  = Rule != null;
         btnSelect.Visible      = Rule == null;
         
         chkInherited.Enabled   = Rule != null && Rule.IsInherited; 
         
         // Undo reloads the rule's own rights, so it is shown only for an existing explicit rule.
         btnUndo.Visible        =
         sepUndo.Visible        = Rule != null && !Rule.IsInherited;
         
         // Inheritance and propagation apply only to folders. For a file, "This Folder" stays
         // ticked, as it is in the designer, and cannot be changed.
         chkFileInherit.Visible    =
         chkFolderInherit.Visible  = 
         chkNoChild.Visible        = 
         chkThisFolder.Enabled     = FileSystemType==eFileSystemType.Folder;

         ShowData();
         } //SetUpScreen
         
      public bool SaveData()
         {
         /*
          *  Saving data to NTFS is quite tricky.  Not every combination of rights and propagation values are valid.
          */
         string Principal = txtPrincipal.Text.Trim();
         
         // An inherited entry cannot be saved as it is. Unticking the box first turns it into a
         // new explicit entry.
         if (chkInherited.Checked)
            {
            MessageBox.Show("You cannot modify an Inhherited Permissions Entry.\nUn-Click 'This Entry Is Inherited' to save as an Explicit Entry","Save Permission");
            return false;
            }
         
         if (Rights==0 || Principal.Empty())
            {
            MessageBox.Show("You must specify a Security Principal AND at least one Right","Cannot Save Permission");
            return false;
            }
            
         AccessControlType type  = rbAllow.Checked ? AccessControlType.Allow : AccessControlType.Deny;
         FileSystemRights  rights = (FileSystemRights)Rights; 

         InheritanceFlags inherit = (chkFolderInherit.Checked ? InheritanceFlags.ContainerInherit : InheritanceFlags.None) 
                                  | (chkFileInherit.Checked   ? InheritanceFlags.ObjectInherit    : InheritanceFlags.None);
         
         // Unticking "This Folder" makes the rule InheritOnly. NoPropagateInherit limits
         // inheritance to direct children.
         PropagationFlags propagation = (chkThisFolder.Checked ? PropagationFlags.None : PropagationFlags.InheritOnly) |
                                        (chkNoChild.Checked    ? PropagationFlags.NoPropagateInherit : PropagationFlags.None);
                                
         
         // Rejects a rule with no inheritance that also skips the object itself, because it would
         // apply to nothing.
         if (inherit==InheritanceFlags.None && !chkThisFolder.Checked)
            {
            MessageBox.Show("This Permissions Entry must apply to at least ONE of:  Files, Subfolders or This Folder","Save Permission");
            return false;
            }
            
         FileSystemAccessRule newRule = new FileSystemAccessRule(txtPrincipal.Text.Trim(),rights,inherit,propagation,type);
         
         MessageBar.Text = "Updating Permissions Entry";
         
         // A save still running is not started again.
         if (Thread!=null && Thread.IsAlive)
            return false;
            
         // The rule goes to UpdateACL as the thread argument. SaveData returns false on every
         // path, so the form is closed by Timer_Tick once the thread reports Quitting.
         Thread = new Thread(UpdateACL);
         Thread.Start(newRule);
         return false;
         } //SaveData

      void UpdateACL(object obj)
         {
         // Awake turns on the progress indicator and makes Cancel ask before aborting.
         SyncStatus = eSyncStatus.Awake;
      
         try
            {
            FileSystemAccessRule newRule = (FileSystemAccessRule)obj;

            if (FileSystemType==eFileSystemType.File)
               {
               // The old rule is removed before the new one is added, so an edit replaces the
               // entry instead of adding a second one.
               if (!IsNew)
                  FileACL.Remove(Rule);
                  
               FileACL.Change(newRule);
               // The file case saves the ACLs of this folder's files, and the folder case saves
               // the folder itself.
               tFiles.SaveFilesACLs(0,Folder,eSubFolders.ThisFolder); 
               }  
            
            else
            if (FileSystemType==eFileSystemType.Folder)
               {
               if (!IsNew)
                  FolderACL.Remove(Rule); 
                  
               FolderACL.Change(newRule);
               
               tFolders.SaveFolder(Folder); 
               }  
               
            // The worker thread keeps the new rule in Rule, so a later save replaces it.
            Rule = newRule; //  Make this edit an update, not an add.
            }
         
         catch (Exception x)
            {
            // An abort started by Cancel is not reported as an error.
            if (!(x is ThreadAbortException))
               {
               MessageBox.Show("Error trying to Save the Access Control Entry:  " + x.Message);
               
               Trace.WriteLine("Error trying to Save ACE: " + x.ToString());
               
               // The form stays open with the user's edits, so they can be changed and saved again.
               SyncStatus = eSyncStatus.None;
               return;
               }
            }
            
         // Quitting tells Timer_Tick to show the result and close the form.
         SyncStatus = eSyncStatus.Quitting; 
         } //Update ACL
         
      void Timer_Tick(object sender,EventArgs e)
         {
         // The indicator shows only while the worker is Awake.
         MessageBar.ProgressIndicator(SyncStatus==eSyncStatus.Awake);
      
         if (SyncStatus==eSyncStatus.Quitting)
            {
            MessageBar.Text = "Permissions Updated";
            Close();
            }
         } //Timer_Tick

      void btnSave_Click(object sender,EventArgs e)
         {
         btnSave.Enabled = false;
         
         // Marks the kind of object being edited as changed in the main screen's sync types before
         // the save starts.
         MainScreen.SyncTypes |= FileSystemType.HasAllBits(eFileSystemType.File)   ? eSyncType.Files   : eSyncType.None;
         MainScreen.SyncTypes |= FileSystemType.HasAllBits(eFileSystemType.Folder) ? eSyncType.Folders : eSyncType.None;
         
         if (SaveData())
            Close();
            
         btnSave.Enabled = true;
         }
      void btnCancel_Click(object sender,EventArgs e)
         {
         // While a save is running, Cancel asks first. Yes aborts the worker thread, and No leaves
         // the form open.
         if (SyncStatus==eSyncStatus.Awake)
            {
            if (MessageBox.Show("Cancel Update of Permissions Entry?","Cancel Update",MessageBoxButtons.YesNo)==DialogResult.Yes)
               Thread.Abort();
               
            else
               return;
            }

         Close();
         } //btnCancel_Click
      
      void Security_Click(object sender,EventArgs e)
         { 
         if (Busy)
            return;
            
         Busy = true;
         
         CheckBox chk   = (CheckBox)sender;
         // The box name carries its mask after the first three characters. For "r0x301BF",
         // Substring(3) is "301BF", which parses as hex to 0x301BF.
         int      value = int.Parse(chk.Name.Substring(3),System.Globalization.NumberStyles.HexNumber);
         
         // Ticking ORs in the whole mask, and unticking clears the whole mask. Unticking Modify
         // therefore also clears bits shared with Read, which ShowData then shows as unticked.
         if (chk.Checked)
            Rights |= value;
         else
            Rights &= ~value;
      
         ShowData();
         Busy = false;
         } //Security_Click
         
      void btnUser_Click(object sender,EventArgs e)
         {
         // Seeds the picker with the name now typed. After the launch returns, the first selection
         // is stored as domain\name.
         Principals = new List<string>() {sLDAP.GetUserName(txtPrincipal.Text.Trim())};
      
         sCore.FormLauncher(new EntitySelect(Domain,ref Principals,eEntityType.User,false,eEntityReturnValue.SID,"Select Security Identifier"),this,null,true);
         if (!EntitySelect.Selected.Empty())
            txtPrincipal.Text = Domain.Name + "\\" + EntitySelect.Selected[0];
         } //btnUSer_Click
         
      void chkInherited_CheckedChanged(object sender,EventArgs e)
         {
         // An inherited entry locks every check box and radio button.
         foreach(Control control in Controls)
            {
            if (control is CheckBox)
               (control as CheckBox).Enabled = !chkInherited.Checked;
               
            if (control is RadioButton)
               (control as RadioButton).Enabled = !chkInherited.Checked;
            }
            
         // After it is unticked, the box is disabled so the entry cannot be switched back to
         // inherited.
         chkInherited.Enabled = chkInherited.Checked;
         
         // Clearing Rule makes the next save add the entry as a new explicit rule without removing
         // the inherited one. Busy skips this while the constructor is filling the screen.
         if (!Busy && !chkInherited.Checked)   //  This puts us in the mode of an Explicit Rule.
            Rule = null;
         } //chk_CheckedChanged

      void btnUndo_Click(object sender,EventArgs e)
         {
         // Only the rights are restored. The inheritance, propagation and allow/deny settings keep
         // their current values.
         Rights = (int)Rule.FileSystemRights;
         ShowData();
         }

      void ACLEdit_FormClosing(object sender,FormClosingEventArgs e)
         {
         // Stores the form's settings, which SetUpScreen reloads through tFormSettings.SetForm.
         tFormSettings.SaveForm(this);
         } //form_closing
   } //class ACLEdit
   } //namespace
