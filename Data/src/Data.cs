/*
 * Converts Active Directory large-integer values to and from DateTime and TimeSpan, and wraps a
 * folder's access rules as a list. The helpers join or split the 64-bit value as a signed high
 * part and an unsigned low part, and treat null and zero as no value in both directions. In cACL
 * every edit changes the DirectorySecurity in Rules and then calls Refresh(true), which writes
 * Rules to the folder, reads it back and rebuilds the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Diagnostics;

namespace Data {
    public static class sADsLargeInteger {
        public static DateTime? ToDateTime(this ActiveDs.IADsLargeInteger input) {
            if (input == null) {
                return null;
            }

            // A zero value means no date is set, so ToLDAPDate(null), which writes 0/0, comes back
            // as null.
            if ((input.HighPart == 0) && (input.LowPart == 0))
                return null;

            // LowPart goes through uint so it is not sign-extended: a LowPart of -1 becomes
            // 0xFFFFFFFF, whereas a direct cast would set all 64 bits and wipe out HighPart in the
            // OR below.
            var lower = (Int64)(uint)input.LowPart;
            var higher = (Int64)input.HighPart;
            var fileTime = (higher << 32) | lower;
            try {
                // The joined value is a Windows file time, and FromFileTime already gives local
                // time; values outside the DateTime range throw and come back as null.
                return DateTime.FromFileTime(fileTime).ToLocalTime();
            } catch {
                return null;
            }
        }
        /// <summary>
        /// Durations are stored as negative counts, so the value is negated: a stored -36000000000
        /// gives 36000000000 ticks, one hour. Null gives a zero span.
        /// </summary>
        public static TimeSpan ToTimeSpan(this ActiveDs.IADsLargeInteger input) {
            if (input == null) {
                return new TimeSpan(0);
            }

            var lower = (Int64)(uint)input.LowPart;
            var higher = (Int64)input.HighPart;

            var fullValue = (higher << 32) | lower;

            return new TimeSpan(-fullValue);
        }

        /// <summary>
        /// Inverse of ToDateTime: null becomes 0/0. Otherwise the UTC ticks since the epoch below
        /// are split into the upper 32 bits and a low part whose int cast may turn negative, which
        /// ToDateTime undoes with its uint cast.
        /// </summary>
        public static ActiveDs.LargeInteger ToLDAPDate(this DateTime? input) {
            ActiveDs.LargeInteger output = new ActiveDs.LargeIntegerClass();

            if (input == null) {
                output.HighPart = 0;
                output.LowPart = 0;
                return output;
            }
            var date = new DateTime(1601, 01, 01, 0, 0, 0, DateTimeKind.Utc);
            var inputUTC = input.Value.ToUniversalTime();
            var delta = inputUTC.Subtract(date);
            var ticks = delta.Ticks;
            output.HighPart = (int)(ticks >> 32);
            output.LowPart = (int)(ticks & uint.MaxValue);
            return output;
        }

        public static ActiveDs.LargeInteger ToLDAPTimeSpan(this TimeSpan? input) {
            ActiveDs.LargeInteger output = new ActiveDs.LargeIntegerClass();

            if (input == null) {
                output.HighPart = 0;
                output.LowPart = 0;
                return output;
            }

            // Negated to match ToTimeSpan, so one hour is stored as -36000000000.
            Int64 ticks = -input.Value.Ticks;
            output.HighPart = (int)(ticks >> 32);
            output.LowPart = (int)(ticks & uint.MaxValue);

            return output;
        }
        /// <summary>
        /// Unlike the other ToDateTime, this reads DateTime ticks counted from year 1, not a file
        /// time. Zero and out-of-range values give null, and the result is marked UTC.
        /// </summary>
        public static DateTime? ToDateTime(this Int64 tick) {
            return (tick == 0 || tick < DateTime.MinValue.Ticks || tick > DateTime.MaxValue.Ticks) ? (DateTime?)null : new DateTime(tick, DateTimeKind.Utc);
        }
    }
    /// <summary>
    /// Keeps explicit and inherited rules that share any bit with FullControl, so partial rights
    /// such as read also qualify.
    /// </summary>
    public class cACL : List<FileSystemAccessRule> {
        #region Properties
        public DirectoryInfo Folder { get; private set; }
        public string Path { get; private set; }
        public DirectorySecurity Rules { get; set; }

        /// <summary>
        /// Read-only indexer, so entries cannot be replaced without going through Rules.
        /// </summary>
        new public FileSystemAccessRule this[int i] {
            get {
                return base[i];
            }
        }
        #endregion Properties

        #region Create
        /// <summary>
        /// Refresh(false) only reads, so constructing never writes to the folder. A missing folder
        /// leaves the list empty and Rules null.
        /// </summary>
        public cACL(string path) {
            Folder = new DirectoryInfo(path);
            Path = path;
            Refresh(false);
        }
        public cACL(DirectoryInfo folder) {
            Folder = folder;
            Path = folder.FullName;
            Refresh(false);
        }
        #endregion Create

        // Actions
        public string Refresh(bool setAccess = true) {
            // Returns an empty string on success or for a missing folder, otherwise the error
            // text, which is also traced.
            var error = "";
            if (Folder != null && Folder.Exists) {
                try {
                    Clear();

                    // Writing before reading applies any change made to Rules, and the list then
                    // shows what the folder reports.
                    if (setAccess)
                        Folder.SetAccessControl(Rules);

                    Rules = Folder.GetAccessControl(AccessControlSections.Access);
                    var list = new List<FileSystemAccessRule>();
                    // Identities are translated to NTAccount names, which GetIndex and
                    // GetWindowsIds compare as strings.
                    foreach (FileSystemAccessRule rule in Rules.GetAccessRules(true, true, typeof(NTAccount))) {
                        if (((rule.FileSystemRights & FileSystemRights.FullControl) != 0))
                            list.Add(rule);
                    }
                    base.AddRange(list);
                } catch (System.Threading.ThreadAbortException) {
                    // Normal Program Stop - Do Nothing  
                } catch (Exception e) {
                    error = "Folder Set/Get Access Control Error for " + Folder.FullName + "\r\n" + e.Message;
                    Trace.WriteLine(error);
                }
            } else {
                Clear();
                Rules = null;
            }
            return error;
        }
        public void Add(string account, FileSystemRights rights, AccessControlType controlType) {
            var rule = new FileSystemAccessRule(account, rights, controlType);
            Add(rule);
        }
        public void Add(string account,
            FileSystemRights rights,
            InheritanceFlags iFlags,
            PropagationFlags pFlags,
            AccessControlType controlType) {
            var rule = new FileSystemAccessRule(account, rights, iFlags, pFlags, controlType);
            Add(rule);
        }
        /// <summary>
        /// Any failure here, including a null Rules, is swallowed, so the caller sees no error.
        /// </summary>
        new public void Add(FileSystemAccessRule rule) {
            try {
                Rules.AddAccessRule(rule);
                Refresh(true);
            } catch {
            }
        }
        new public void AddRange(IEnumerable<FileSystemAccessRule> rules) {
            foreach (var rule in rules)
                Rules.AddAccessRule(rule);
            Refresh(true);
        }
        /// <summary>
        /// SetAccessRule replaces the rules for the same identity and access type instead of
        /// merging with them as Add does.
        /// </summary>
        public void Change(FileSystemAccessRule rule) {
            try {
                Rules.SetAccessRule(rule);
                Refresh(true);
            } catch {
            }
        }
        /// <summary>
        /// The index is ignored because each Refresh takes the list order from the folder.
        /// </summary>
        new public void Insert(int index, FileSystemAccessRule rule) {
            Add(rule);
        }
        new public void InsertRange(int index, IEnumerable<FileSystemAccessRule> rules) {
            AddRange(rules);
        }

        public void Remove(string account, FileSystemRights rights, AccessControlType controlType) {
            var rule = new FileSystemAccessRule(account, rights, controlType);
            Remove(rule);
        }
        new public void Remove(FileSystemAccessRule rule) {
            try {
                Rules.RemoveAccessRule(rule);
                Refresh(true);
            } catch {
            }
        }
        new public void RemoveAt(int index) {
            if (index < Count && index >= 0)
                Remove(this[index]);
        }
        new public void RemoveRange(int index, int count) {
            // Invalid ranges do nothing. For example, index 1 and count 2 on three entries removes
            // entries 1 and 2 from Rules before one write.
            if ((index + count) <= Count && index >= 0 && count >= 0) {
                for (int i = index; i < (index + count); i++) {
                    Rules.RemoveAccessRule(this[i]);
                }
                base.RemoveRange(index, count);
                Refresh(true);
            }
        }
        /// <summary>
        /// True when every kept rule is inherited, and also for an empty list.
        /// </summary>
        public bool IsInherited() {
            foreach (var rule in this) {
                if (!rule.IsInherited)
                    return false;
            }
            return true;
        }
        public string GetFolderOwner() {
            try {
                var security = Folder.GetAccessControl(AccessControlSections.Owner);
                return security.GetOwner(typeof(NTAccount)).Value;
            } catch {
            }
            return null;
        }
        /// <summary>
        /// Keys are list positions at call time, so they match this[i] only until the next Refresh.
        /// </summary>
        public Dictionary<int, string> GetWindowsIds() {
            Dictionary<int, string> ids = new Dictionary<int, string>();
            int index = 0;
            foreach (var rule in this) {
                ids.Add(index, rule.IdentityReference.Value);
                index++;
            }
            return ids;
        }
        /// <summary>
        /// Matches on identity name (case-insensitive, current culture), access type and the
        /// requested inherited flag, ignoring rights. Returns the first match, or -1, also for a
        /// null rule.
        /// </summary>
        public int GetIndex(FileSystemAccessRule rule, bool isInherited) {
            if (rule != null) {
                for (int i = 0; i < Count; i++) {
                    if (this[i].IdentityReference.Value.Equals(rule.IdentityReference.Value, StringComparison.CurrentCultureIgnoreCase)
                        && this[i].AccessControlType == rule.AccessControlType
                        && this[i].IsInherited == isInherited
                        ) {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
