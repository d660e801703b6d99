/*
 * Extends the contact data with user-account attributes and account operations on the directory
 * entry held in Entry. New creates a user under a parent container and then loads it through
 * Populate. ChangePassword, the lock setter and ForceChangePassword write to Entry and commit at
 * once, while the flag properties only change userAccountControl in memory. Failures set Error and
 * return it, and an empty string means success.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace Data {
    public class cUserInfo : cContactInfo, IDisposable, IComparable {
        #region Properties
        public DateTime? accountExpires { get; set; }
        public Int32? adminCount { get; set; }
        public DateTime? badPasswordTime { get; protected set; }
        public int badPwdCount { get; protected set; }
        public string homeDirectory { get; set; }
        public string homeDrive { get; set; }
        public DateTime? lastLogoff { get; protected set; }
        public DateTime? lastLogon { get; protected set; }
        public DateTime? lastLogonTimestamp { get; protected set; }
        public int logonCount { get; protected set; }
        public byte[] objectSid { get; protected set; }
        public int primaryGroupID { get; protected set; }
        public string profilePath { get; set; }
        public DateTime? pwdLastSet { get; protected set; }
        public string sAMAccountName { get; set; }
        public string scriptPath { get; set; }
        public Int32? userAccountControl { get; set; }
        public string userPrincipalName { get; set; }
        #endregion Properties
        #region Commands
        /// <summary>
        /// This hides the contact's field, so the value read depends on the reference's static
        /// type.
        /// </summary>
        public string ObjectClass = "user";
        public cUserInfo(string serverName) : base(serverName) { }
        public cUserInfo(string serverName, DirectoryEntry entry) : base(serverName, entry) { }
        public cUserInfo(string serverName, SearchResult result) : base(serverName, result) { }
        public cUserInfo(string serverName, string dn) : base(serverName, dn) { }
        /// <summary>
        /// Returns Populate's result on success. Any failure gives a fixed message instead of the
        /// exception text.
        /// </summary>
        public string New(string parentDN, string newName, string windowsId) {
            Error = "";
            try {
                using (var dirEntry = sLDAP.GetDirectoryEntry(ServerName, parentDN)) {
                    // Only the parent is disposed by the using block, and the new child stays in
                    // Entry for later calls.
                    Entry = dirEntry.Children.Add("CN=" + newName, "user");
                    Entry.Properties["sAMAccountName"].Value = windowsId;
                    // The UPN suffix comes from the parent's distinguishedName through
                    // cDN.GetDNSDomainName, so it follows the container the user is created in.
                    var UPN = windowsId + "@" + cDN.GetDNSDomainName(dirEntry.Properties["distinguishedName"].Value.ToString());
                    Entry.Properties["userPrincipalName"].Value = UPN;
                    // The account name and UPN go into the same commit that creates the object.
                    Entry.CommitChanges();
                    return Populate(Entry);
                }
            } catch {
                Error = "Error adding " + windowsId + " to " + parentDN + ":  AD Name may already exist Or OU is invalid";
            }
            return Error;
        }
        /// <summary>
        /// A null result is rejected with a message. Otherwise the result is stored and loading is
        /// left to PopulateSub.
        /// </summary>
        public string Populate(SearchResult result) {
            if (result == null) {
                return "Active Directory Search Result is not defined";
            }
            Result = result;
            return PopulateSub(false);
        }
        /// <summary>
        /// An empty password skips SetPassword, so the method can also just unlock or force a
        /// reset. Each step commits on its own, so a later failure leaves earlier steps applied.
        /// ForceChangePassword sets Error itself, so its message becomes the return value.
        /// </summary>
        public string ChangePassword(string newPassword, bool unlock = true, bool forceReset = false) {
            Error = "";
            try {
                if (!sCore.Empty(newPassword)) {
                    Entry.Invoke("SetPassword", new object[] { newPassword });
                    Entry.CommitChanges();
                }
                if (unlock) {
                    AccountIsLocked = false;
                    Entry.CommitChanges();
                }
                if (forceReset)
                    ForceChangePassword();
            } catch (Exception e) {
                Error = "Error changing Password: " + e.Message;
            }
            return Error;
        }
        #region Password Sub Section
        /// <summary>
        /// Getters use lifted nullable operators. With userAccountControl null the AND is null and
        /// the comparison false, so this, PasswordIsExpired and EncryptedTextPasswordIsAllowed read
        /// false. AccountIsDisabled, IsNormalAccount, SmartCardRequired and CanDelegate read true
        /// through their null test, and setters leave a null value null.
        /// </summary>
        public bool PasswordNeverExpires {
            get {
                return ((userAccountControl & (int)sLDAP.ADS_USER_FLAG.UF_DONT_EXPIRE_PASSWD) > 0) &&
                    (userAccountControl != null);
            }
            set {
                // Setting ORs the flag in and clearing ANDs with its complement, so other bits are
                // untouched.
                if (value)
                    userAccountControl = (userAccountControl | (int)sLDAP.ADS_USER_FLAG.UF_DONT_EXPIRE_PASSWD);
                else
                    userAccountControl = (userAccountControl & ~(int)sLDAP.ADS_USER_FLAG.UF_DONT_EXPIRE_PASSWD);
            }
        }
        public bool PasswordIsExpired {
            get { return ((userAccountControl & (int)sLDAP.ADS_USER_FLAG.UF_PASSWORD_EXPIRED) > 0) && (userAccountControl != null); }
        }
        public bool EncryptedTextPasswordIsAllowed {
            get { return ((userAccountControl & (int)sLDAP.ADS_USER_FLAG.UF_ENCRYPTED_TEXT_PASSWORD_ALLOWED) > 0) && (userAccountControl != null); }
            set {
                if (value)
                    userAccountControl = (userAccountControl | (int)sLDAP.ADS_USER_FLAG.UF_ENCRYPTED_TEXT_PASSWORD_ALLOWED);
                else
                    userAccountControl = (userAccountControl & ~(int)sLDAP.ADS_USER_FLAG.UF_ENCRYPTED_TEXT_PASSWORD_ALLOWED);
            }
        }
        public bool AccountIsDisabled {
            get { return ((userAccountControl & (int)sLDAP.ADS_USER_FLAG.UF_ACCOUNTDISABLE) > 0) || (userAccountControl == null); }
            set {
                if (value)
                    userAccountControl = (userAccountControl | (int)sLDAP.ADS_USER_FLAG.UF_ACCOUNTDISABLE);
                else
                    userAccountControl = (userAccountControl & ~(int)sLDAP.ADS_USER_FLAG.UF_ACCOUNTDISABLE);
            }
        }
        public bool IsNormalAccount {
            get { return ((userAccountControl & (int)sLDAP.ADS_USER_FLAG.UF_NORMAL_ACCOUNT) > 0) || (userAccountControl == null); }
            set {
                if (value)
                    userAccountControl = (userAccountControl | (int)sLDAP.ADS_USER_FLAG.UF_NORMAL_ACCOUNT);
                else
                    userAccountControl = (userAccountControl & ~(int)sLDAP.ADS_USER_FLAG.UF_NORMAL_ACCOUNT);
            }
        }
        public bool AccountIsLocked {
            get {
                // Reads the lock state live from the directory through ADSI, and reports unlocked
                // when there is no Entry.
                return (Entry != null) ? (bool)Entry.InvokeGet("IsAccountLocked") : false;
            }
            set {
                Entry.InvokeSet("IsAccountLocked", new object[] { false });
            }
        }
        public bool SmartCardRequired {
            get { return ((userAccountControl & (int)sLDAP.ADS_USER_FLAG.UF_SMARTCARD_REQUIRED) > 0) || (userAccountControl == null); }
            set {
                if (value)
                    userAccountControl = (userAccountControl | (int)sLDAP.ADS_USER_FLAG.UF_SMARTCARD_REQUIRED);
                else
                    userAccountControl = (userAccountControl & ~(int)sLDAP.ADS_USER_FLAG.UF_SMARTCARD_REQUIRED);
            }
        }
        /// <summary>
        /// Read and written through sLDAP by distinguishedName on every access, not cached here.
        /// </summary>
        public bool CannotChangePassword {
            get { return sLDAP.GetCannotChangePassword(ServerName, distinguishedName); }
            set { sLDAP.SetCannotChangePassword(ServerName, distinguishedName, value); }
        }
        #region Account Delegation Section
        public bool CanDelegate {
            // Uses the raw bit 0x1000000 with the same null handling as the other flags.
            get { return ((userAccountControl & 0x1000000) > 0) || (userAccountControl == null); }
            set {
                if (value)
                    userAccountControl = (userAccountControl | 0x1000000);
                else
                    userAccountControl = (userAccountControl & ~0x1000000);
            }
        }
        #endregion
        /// <summary>
        /// A shallow copy, so objectSid and the inherited lists are shared with the original.
        /// </summary>
        public cUserInfo GetCopy() {
            return (cUserInfo)(MemberwiseClone());
        }
        public string ForceChangePassword() {
            Error = "";
            try {
                // Setting pwdLastSet to 0 requires a new password at next logon. The local copy is
                // then cleared to null.
                Entry.InvokeSet("pwdLastSet", new object[] { 0 });
                Entry.CommitChanges();
                pwdLastSet = null;
            } catch (Exception e) {
                Error = "Error forcing password change on next logon for " + name + ": " + e.Message;
            }
            return Error;
        }
        #endregion
        /// <summary>
        /// Uses the same filter as the contact list on the user's properties, so inherited contact
        /// attributes are included.
        /// </summary>
        public static string[] PropertyNames() {
            var list = new List<string>();
            var cols = typeof(cUserInfo).GetProperties();
            foreach (var col in cols) {
                if (sCore.IsLower(col.Name) &&
                    col.Name != "memberOf" &&
                    col.Name != "thumbnailPhoto" &&
                    col.Name != "directReports")
                    list.Add(col.Name);
            }

            return list.ToArray();
        }
        #endregion Commands
    }
}
