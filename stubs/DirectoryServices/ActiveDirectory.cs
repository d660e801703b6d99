// Stand-in for System.DirectoryServices' ActiveDirectorySecurity and ActiveDirectoryAccessRule, and for
// System.DirectoryServices.ActiveDirectory's schema property lookup: the members the Data code calls.
// The security descriptor is kept in binary form (RawSecurityDescriptor) so it goes back unchanged but for
// the rules added or removed.
using System;
using System.Security.AccessControl;
using System.Security.Principal;

namespace System.DirectoryServices
{
    [Flags]
    public enum ActiveDirectoryRights
    {
        /// <summary>
        /// Only four of the real enum's flags are defined here, with the same values;
        /// System.DirectoryServices also has others such as WriteProperty and GenericAll.
        /// </summary>
        ReadProperty = 16, DeleteTree = 64, ExtendedRight = 256, Delete = 65536
    }

    public class ActiveDirectoryAccessRule : ObjectAccessRule
    {
        /// <summary>
        /// Only two of the real public constructors are here, and the rules they build never
        /// inherit; the real class also has constructors that take an
        /// ActiveDirectorySecurityInheritance.
        /// </summary>
        public ActiveDirectoryAccessRule(IdentityReference identity, ActiveDirectoryRights adRights, AccessControlType type)
            : this(identity, (int)adRights, type, Guid.Empty, Guid.Empty, InheritanceFlags.None, PropagationFlags.None, false) { }
        public ActiveDirectoryAccessRule(IdentityReference identity, ActiveDirectoryRights adRights, AccessControlType type, Guid objectType)
            : this(identity, (int)adRights, type, objectType, Guid.Empty, InheritanceFlags.None, PropagationFlags.None, false) { }
        internal ActiveDirectoryAccessRule(IdentityReference identity, int mask, AccessControlType type, Guid objectType, Guid inheritedObjectType, InheritanceFlags inheritance, PropagationFlags propagation, bool inherited)
            : base(identity, mask, inherited, inheritance, propagation, objectType, inheritedObjectType, type) { }

        public ActiveDirectoryRights ActiveDirectoryRights { get { return (ActiveDirectoryRights)AccessMask; } }

        internal QualifiedAce Ace()
        {
            var sid = (SecurityIdentifier)IdentityReference.Translate(typeof(SecurityIdentifier));
            var flags = (AceFlags)(((int)InheritanceFlags & 1) << 1 | ((int)InheritanceFlags & 2) >> 1 | (int)PropagationFlags << 2);
            var q = AccessControlType == AccessControlType.Allow ? AceQualifier.AccessAllowed : AceQualifier.AccessDenied;
            if (ObjectFlags == ObjectAceFlags.None) return new CommonAce(flags, q, AccessMask, sid, false, null);
            return new ObjectAce(flags, q, AccessMask, sid, ObjectFlags, ObjectType, InheritedObjectType, false, null);
        }
    }

    public class ActiveDirectorySecurity
    {
        readonly RawSecurityDescriptor sd;
        internal bool modified;

        /// <summary>
        /// The real class has a public empty constructor and gets its descriptor through
        /// SetSecurityDescriptorBinaryForm; here the binary form must be passed at construction.
        /// </summary>
        internal ActiveDirectorySecurity(byte[] binary) { sd = new RawSecurityDescriptor(binary, 0); }

        internal byte[] Bytes() { var b = new byte[sd.BinaryLength]; sd.GetBinaryForm(b, 0); return b; }

        RawAcl Acl { get { return sd.DiscretionaryAcl ?? (sd.DiscretionaryAcl = new RawAcl(GenericAcl.AclRevisionDS, 0)); } }

        public AuthorizationRuleCollection GetAccessRules(bool includeExplicit, bool includeInherited, Type targetType)
        {
            var rules = new AuthorizationRuleCollection();
            foreach (GenericAce g in Acl)
            {
                var a = g as QualifiedAce;
                if (a == null || a.AceQualifier > AceQualifier.AccessDenied || (a.IsInherited ? !includeInherited : !includeExplicit)) continue;
                var o = a as ObjectAce;
                bool type = o != null && (o.ObjectAceFlags & ObjectAceFlags.ObjectAceTypePresent) != 0, inh = o != null && (o.ObjectAceFlags & ObjectAceFlags.InheritedObjectAceTypePresent) != 0;
                rules.AddRule(new ActiveDirectoryAccessRule(a.SecurityIdentifier.Translate(targetType), a.AccessMask, a.AceQualifier == AceQualifier.AccessAllowed ? AccessControlType.Allow : AccessControlType.Deny,
                    type ? o.ObjectAceType : Guid.Empty, inh ? o.InheritedObjectAceType : Guid.Empty, a.InheritanceFlags, a.PropagationFlags, a.IsInherited));
            }
            return rules;
        }

        // Same explicit ACE but for the mask (or also with the same mask).
        static bool Same(GenericAce g, QualifiedAce b, bool mask)
        {
            var a = g as QualifiedAce;
            if (a == null || a.AceFlags != b.AceFlags || a.AceQualifier != b.AceQualifier || a.SecurityIdentifier != b.SecurityIdentifier || (mask && a.AccessMask != b.AccessMask)) return false;
            ObjectAce oa = a as ObjectAce, ob = b as ObjectAce;
            return oa == null ? ob == null : ob != null && oa.ObjectAceFlags == ob.ObjectAceFlags && oa.ObjectAceType == ob.ObjectAceType && oa.InheritedObjectAceType == ob.InheritedObjectAceType;
        }

        // Merges into a matching explicit ACE, else inserts in canonical order (explicit deny, explicit allow).
        public void AddAccessRule(ActiveDirectoryAccessRule rule)
        {
            var ace = rule.Ace();
            var acl = Acl;
            modified = true;
            for (int i = 0; i < acl.Count; i++)
                if (Same(acl[i], ace, false)) { ((QualifiedAce)acl[i]).AccessMask |= ace.AccessMask; return; }
            int at = 0;
            if (ace.AceQualifier == AceQualifier.AccessAllowed)
                while (at < acl.Count && !acl[at].IsInherited && (acl[at] as QualifiedAce)?.AceQualifier == AceQualifier.AccessDenied) at++;
            acl.InsertAce(at, ace);
        }

        public void RemoveAccessRuleSpecific(ActiveDirectoryAccessRule rule)
        {
            var ace = rule.Ace();
            for (int i = Acl.Count - 1; i >= 0; i--)
                if (Same(Acl[i], ace, true)) { Acl.RemoveAce(i); modified = true; }
        }

        // Drops the explicit ACEs of the rule's identity and access type, then adds the rule.
        public void SetAccessRule(ActiveDirectoryAccessRule rule)
        {
            var ace = rule.Ace();
            for (int i = Acl.Count - 1; i >= 0; i--)
            {
                var a = Acl[i] as QualifiedAce;
                if (a != null && !a.IsInherited && a.AceQualifier == ace.AceQualifier && a.SecurityIdentifier == ace.SecurityIdentifier) Acl.RemoveAce(i);
            }
            AddAccessRule(rule);
        }
    }
}

namespace System.DirectoryServices.ActiveDirectory
{
    /// <summary>
    /// Only DirectoryServer is defined, with its real value; the real enum also has Domain, Forest,
    /// ConfigurationSet and ApplicationPartition.
    /// </summary>
    public enum DirectoryContextType { DirectoryServer = 2 }

    public enum ActiveDirectorySyntax
    {
        CaseExactString, CaseIgnoreString, NumericString, DirectoryString, OctetString, SecurityDescriptor, Int, Int64, Bool, Oid, GeneralizedTime,
        UtcTime, DN, DNWithBinary, DNWithString, Enumeration, IA5String, PrintableString, Sid, AccessPointDN, ORName, PresentationAddress, ReplicaLink
    }

    public class DirectoryContext
    {
        internal readonly string password;
        public DirectoryContext(DirectoryContextType contextType, string name) : this(contextType, name, null, null) { }
        public DirectoryContext(DirectoryContextType contextType, string name, string username, string password)
        {
            Name = name; UserName = username; this.password = password;
        }
        public string Name { get; }
        public string UserName { get; }
    }

    // Without credentials the context uses the connection this process already holds to the server.
    public class ActiveDirectorySchemaProperty
    {
        readonly SchemaAttr a;

        public ActiveDirectorySchemaProperty(DirectoryContext context, string ldapDisplayName)
        {
            var c = context.password == null ? Ldap.AnyConn(context.Name) : Ldap.Conn(context.Name, context.UserName, context.password);
            if (!Ldap.Schema(c, context.Name).TryGetValue(ldapDisplayName, out a)) throw Ldap.Err(32, "Attribute " + ldapDisplayName + " not found in the schema.");
        }

        public bool IsIndexed { get { return (a.Flags & 1) != 0; } }
        public bool IsInGlobalCatalog { get { return a.GC; } }

        public ActiveDirectorySyntax Syntax
        {
            get
            {
                switch (a.Syntax)
                {
                    case "2.5.5.1": return ActiveDirectorySyntax.DN;
                    case "2.5.5.2": return ActiveDirectorySyntax.Oid;
                    case "2.5.5.3": return ActiveDirectorySyntax.CaseExactString;
                    case "2.5.5.4": return ActiveDirectorySyntax.CaseIgnoreString;
                    case "2.5.5.5": return a.OM == 22 ? ActiveDirectorySyntax.IA5String : ActiveDirectorySyntax.PrintableString;
                    case "2.5.5.6": return ActiveDirectorySyntax.NumericString;
                    case "2.5.5.7": return ActiveDirectorySyntax.DNWithBinary;
                    case "2.5.5.8": return ActiveDirectorySyntax.Bool;
                    case "2.5.5.9": return a.OM == 10 ? ActiveDirectorySyntax.Enumeration : ActiveDirectorySyntax.Int;
                    case "2.5.5.10": return a.OM == 127 ? ActiveDirectorySyntax.ReplicaLink : ActiveDirectorySyntax.OctetString;
                    case "2.5.5.11": return a.OM == 23 ? ActiveDirectorySyntax.UtcTime : ActiveDirectorySyntax.GeneralizedTime;
                    case "2.5.5.13": return ActiveDirectorySyntax.PresentationAddress;
                    case "2.5.5.14": return ActiveDirectorySyntax.DNWithString;
                    case "2.5.5.15": return ActiveDirectorySyntax.SecurityDescriptor;
                    case "2.5.5.16": return ActiveDirectorySyntax.Int64;
                    case "2.5.5.17": return ActiveDirectorySyntax.Sid;
                    default: return ActiveDirectorySyntax.DirectoryString;
                }
            }
        }
    }
}
