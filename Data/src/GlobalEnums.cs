/*
 * Defines the enumerations and the one interface shared across Data. eACScope, eChangeType,
 * eDaysOfWeek, eSyncType and eFileSystemType are [Flags] sets: their members are single bits or
 * named unions of them, so values combine with | and are tested bit by bit. The three rights enums
 * give names to access-mask values, with composite members built from the single rights listed
 * beside them.
 */
using System;
using System.Security.AccessControl;

namespace Data
{
    [Flags]
    public enum eACScope
    {
        None = 0,
        ThisObject = 0x00000001,
        SubFolders = 0x00000002,
        Files = 0x00000004
    }

    /// <summary>
    /// Not_Determined is 0 and None is its own bit (0x1), so "no change" can be set and tested like
    /// the other flags. Added_Updated_Deleted works out to 0x2 | 0xC | 0x10 = 0x1E, which leaves
    /// out None.
    /// </summary>
    [Flags]
    public enum eChangeType
    {
        Not_Determined = 0x00000000,
        None = 0x00000001,
        Added = 0x00000002,
        Updated_Old = 0x00000004,
        Updated_New = 0x00000008,
        Updated = Updated_New | Updated_Old,
        Deleted = 0x00000010,
        Added_Updated = Added | Updated,
        Added_Updated_Deleted = Added_Updated | Deleted
    }

    internal enum eDACLType
    {
        None,
        Deny,
        DenyChildren,
        Allow,
        AllowChildren,
        Inherited
    }

    /// <summary>
    /// Weekdays is 0x7F ^ 0x41 = 0x3E, which is Monday through Friday.
    /// </summary>
    [Flags]
    public enum eDaysOfWeek
    {
        None = 0x00000000,
        Sunday = 0x00000001,
        Monday = 0x00000002,
        Tuesday = 0x00000004,
        Wednesday = 0x00000008,
        Thursday = 0x00000010,
        Friday = 0x00000020,
        Saturday = 0x00000040,
        All = Sunday | Monday | Tuesday | Wednesday | Thursday | Friday | Saturday,
        Weekdays = All ^ (Sunday | Saturday)
    }

    /// <summary>
    /// Stored as a byte; the three members are 0, 1 and 2.
    /// </summary>
    public enum eFileNameType : byte
    {
        WindowsId,
        DisplayName,
        LDAPName
    }
    
    public enum eIdentityClass
    {
        none,
        undefined,
        user,
        contact,
        group,
        computer,
        organizationalUnit,
        volume,
        dnsDomain,
        nonDomain
    }

    public enum eInheritedType
    {
        Und,   // Undefined (None)
        Inh,   // Inherited
        Exp,   // Explicit
        Mix    // Mixed
    }

    public interface iKeyed { string GetKey(); }

    public enum eMachineRole
    {
        Standalone_Workstation,
        Member_Workstation,
        Standalone_Server,
        Member_Server,
        Backup_DC,
        Primary_DC
    }

    public enum eMessageType { None, Error, Status, Notification }

    public enum eObjectType
    {
        Users,
        Contacts,
        Computers
    }

    public enum eViewType
    {
        User,
        BreakOut_Groups,
        User_Effective
    }

    /// <summary>
    /// Top is the folder alone, ThisFolder adds its direct children and All every level below.
    /// </summary>
    public enum eSubFolders
    {
        Top,
        ThisFolder,
        All
    }

    /// <summary>
    /// Files, Folders and Profiles can be combined, for example Files | Folders = 0x3.
    /// </summary>
    [Flags]
    public enum eSyncType
    {
        None = 0x00000000,
        Files = 0x00000001,
        Folders = 0x00000002,
        Profiles = 0x00000004
    }

    /// <summary>
    /// None is the state before a save starts; Awake and Quitting must not be 0.
    /// </summary>
    public enum eSyncStatus
    {
        None,
        Awake,
        Quitting
    }

    [Flags]
    public enum eFileSystemType
    {
        File = 0x00000001,
        Folder = 0x00000002
    }

    public enum eEntityType
    {
        User
    }

    public enum eEntityReturnValue
    {
        SID
    }

    /// <summary>
    /// Win32_Share Type. In Data it hides System.Security.AccessControl.ResourceType.
    /// </summary>
    public enum ResourceType
    {
        Disk = 0
    }

    public enum eRightsOutputType
    {
        ADRights = 0,
        Basic = 1,
        Advanced = 2
    }

    // The three rights lists of sNTFS.RightsToString. Values ascend and none is 0; in names "__"
    // shows as " / " and "_" as a space.

    /// <summary>
    /// The directory object rights, composites included.
    /// </summary>
    public enum eADRights
    {
        Create_Child = 0x1,
        Delete_Child = 0x2,
        List_Children = 0x4,
        Self = 0x8,
        Read_Property = 0x10,
        Write_Property = 0x20,
        Delete_Tree = 0x40,
        List_Object = 0x80,
        Extended_Right = 0x100,
        Delete = 0x10000,
        Read_Control = 0x20000,
        /// <summary>
        /// Generic_Execute is Read_Control | List_Children (0x20000 | 0x4), and Generic_Write is
        /// Read_Control | Self | Write_Property (0x20000 | 0x8 | 0x20).
        /// </summary>
        Generic_Execute = 0x20004,
        Generic_Write = 0x20028,
        /// <summary>
        /// Generic_Read is Read_Control | List_Object | Read_Property | List_Children = 0x20000 |
        /// 0x80 | 0x10 | 0x4 = 0x20094.
        /// </summary>
        Generic_Read = 0x20094,
        Write_Dacl = 0x40000,
        Write_Owner = 0x80000,
        /// <summary>
        /// Generic_All is Delete, Read_Control, Write_Dacl and Write_Owner (0xF0000) plus all nine
        /// low rights (0x1FF).
        /// </summary>
        Generic_All = 0xF01FF,
        Access_System_Security = 0x1000000
    }

    /// <summary>
    /// The combined rights, without Synchronize, which RightsToString strips.
    /// </summary>
    public enum eADRightsBasic
    {
        /// <summary>
        /// These come from the framework's FileSystemRights: Write is 0x116, Read 0x20089,
        /// ReadAndExecute 0x200A9 and Modify 0x301BF, which is why Write comes first in ascending
        /// order.
        /// </summary>
        Write = (int)FileSystemRights.Write,
        Read = (int)FileSystemRights.Read,
        Read_and_Execute = (int)FileSystemRights.ReadAndExecute,
        Modify = (int)FileSystemRights.Modify,
        /// <summary>
        /// FullControl is 0x1F01FF; removing Synchronize (0x100000) leaves 0xF01FF.
        /// </summary>
        Full_Control = (int)(FileSystemRights.FullControl & ~FileSystemRights.Synchronize)
    }

    public enum eADRightsAdvanced
    {
        /// <summary>
        /// Under the naming rule above, this member shows as "List Folder / Read Data".
        /// </summary>
        List_Folder__Read_Data = 0x1,
        Create_Files__Write_Data = 0x2,
        Create_Folders__Append_Data = 0x4,
        Read_Extended_Attributes = 0x8,
        Write_Extended_Attributes = 0x10,
        Traverse_Folder__Execute_File = 0x20,
        Delete_Subfolders_and_Files = 0x40,
        Read_Attributes = 0x80,
        Write_Attributes = 0x100,
        Delete = 0x10000,
        Read_Permissions = 0x20000,
        Change_Permissions = 0x40000,
        Take_Ownership = 0x80000
    }

    /// <summary>
    /// The directory object classes that sLDAP.Search holds a filter for.
    /// </summary>
    public enum eObjectClass
    {
        computer,
        contact,
        domainDNS,
        group,
        organizationalUnit,
        user,
        volume
    }
}
