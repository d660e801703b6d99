using System;

namespace Data
{
    /// <summary>
    /// Scopes combine, for example ThisObject | Files is 0x05.
    /// </summary>
    [Flags]
    public enum eACScope
    {
        None = 0,
        ThisObject = 0x00000001,
        SubFolders = 0x00000002,
        Files = 0x00000004
    }

    [Flags]
    public enum eChangeType
    {
        /// <summary>
        /// Zero is kept for "not yet determined", so None (1) can be tested as a real flag.
        /// </summary>
        Not_Determined = 0x00000000,
        None = 0x00000001,
        Added = 0x00000002,
        Updated_Old = 0x00000004,
        Updated_New = 0x00000008,
        /// <summary>
        /// Updated holds both the old and new halves of a change, 0x0C.
        /// </summary>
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
        /// <summary>
        /// All is 0x7F. Removing Sunday and Saturday leaves 0x3E.
        /// </summary>
        Weekdays = All ^ (Sunday | Saturday)
    }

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
}
