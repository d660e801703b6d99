// Stand-in for System.DirectoryServices (ADSI over LDAP): the connection pool, searches, errors and
// value conversions shared by DirectoryEntry, DirectorySearcher and the ActiveDirectory classes,
// over Mono's Novell.Directory.Ldap client.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Novell.Directory.Ldap;
using Novell.Directory.Ldap.Asn1;

namespace System.DirectoryServices
{
    internal class SchemaAttr { public string Syntax; public int OM, Flags; public bool GC; }

    internal static class Ldap
    {
        const string PagedOid = "1.2.840.113556.1.4.319";
        static readonly Dictionary<string, LdapConnection> pool = new Dictionary<string, LdapConnection>();
        static readonly Dictionary<string, string[]> roots = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Dictionary<string, SchemaAttr>> schemas = new Dictionary<string, Dictionary<string, SchemaAttr>>(StringComparer.OrdinalIgnoreCase);

        static Ldap()
        {
            EventHandler closeAll = (o, e) => { lock (pool) { foreach (var c in pool.Values) Close(c); pool.Clear(); } };
            AppDomain.CurrentDomain.ProcessExit += closeAll;
            AppDomain.CurrentDomain.DomainUnload += closeAll;
        }

        // One bound connection per (server, user, password, TLS), kept until the process ends.
        internal static LdapConnection Conn(string server, string user, string password, bool tls = false)
        {
            // An empty password is refused with a logon failure before any connection is made,
            // unlike System.DirectoryServices, where a DirectoryEntry given no credentials binds
            // as the current Windows user.
            if (string.IsNullOrEmpty(password)) throw Err(49, "Logon failure: unknown user name or bad password.");
            var key = server.ToLowerInvariant() + "\n" + user + "\n" + password + "\n" + tls;
            lock (pool)
            {
                LdapConnection c;
                if (pool.TryGetValue(key, out c) && c.Connected) return c;
                c = new LdapConnection();
                try
                {
                    if (tls)
                    {
                        // The test server's certificate is self-signed; the library's own callback is never called.
                        var s = Mono.Security.Interface.MonoTlsSettings.CopyDefaultSettings();
                        s.RemoteCertificateValidationCallback = (h, cert, chain, errors) => true;
                        Mono.Security.Interface.MonoTlsSettings.DefaultSettings = s;
                        c.SecureSocketLayer = true;
                    }
                    c.Connect(server, tls ? 636 : 389);
                    c.Bind(LdapConnection.Ldap_V3, user, password);
                }
                catch (LdapException e) { Close(c); throw Err(e); }
                return pool[key] = c;
            }
        }

        internal static LdapConnection AnyConn(string server)
        {
            lock (pool) foreach (var p in pool) if (p.Key.StartsWith(server.ToLowerInvariant() + "\n")) return p.Value;
            throw Err(49, "Not logged on to " + server);
        }

        // Unbind and wait for the server to close before Disconnect: a bare Disconnect races the reader thread.
        static void Close(LdapConnection c)
        {
            try
            {
                if (c.Connected) c.SendRequest(new LdapUnbindRequest(null), null);
                for (int i = 0; i < 200 && c.Connected; i++) Thread.Sleep(10);
                c.Disconnect();
            }
            catch { }
        }

        internal static COMException Err(LdapException e)
        {
            return Err(e.ResultCode, e.Message + (string.IsNullOrEmpty(e.LdapErrorMessage) ? "" : ": " + e.LdapErrorMessage.Trim('\0', ' ')));
        }

        internal static COMException Err(int rc, string message)
        {
            int hr = (rc == 3 || rc == 85) ? unchecked((int)0x800705B4) : unchecked((int)0x80072000) + rc;
            return new COMException(message + " (0x" + hr.ToString("X8") + ")", hr);
        }

        internal static void Run(Action a) { Run(() => { a(); return 0; }); }

        internal static T Run<T>(Func<T> f)
        {
            try { return f(); } catch (LdapException e) { throw Err(e); }
        }

        internal static LdapSearchConstraints Cons(params LdapControl[] controls)
        {
            var cons = new LdapSearchConstraints { MaxResults = 0, ReferralFollowing = false };
            if (controls.Length > 0) cons.setControls(controls);
            return cons;
        }

        internal static LdapControl SdFlags(int mask) { return new LdapControl("1.2.840.113556.1.4.801", true, new sbyte[] { 0x30, 3, 2, 1, (sbyte)mask }); }

        // Paged (PageSize > 0) search; the size limit is counted here, as the server ignores it.
        internal static List<LdapEntry> Search(LdapConnection c, string dn, int scope, string filter, string[] attrs, LdapControl[] controls, int limit = 0, int page = 0, int ms = 0)
        {
            var list = new List<LdapEntry>();
            var cookie = new sbyte[0];
            do
            {
                var ctl = new List<LdapControl>(controls);
                if (page > 0)
                {
                    var seq = new Asn1Sequence();
                    seq.add(new Asn1Integer(page));
                    seq.add(new Asn1OctetString(cookie));
                    ctl.Add(new LdapControl(PagedOid, false, seq.getEncoding(new LBEREncoder())));
                }
                var cons = Cons(ctl.ToArray());
                cons.TimeLimit = ms;
                var res = Run(() => c.Search(dn, scope, filter, attrs, false, cons));
                try
                {
                    while (res.hasMore())
                    {
                        // Referral results are skipped and never followed, because Cons turns
                        // referral following off; DirectorySearcher by default chases external
                        // referrals.
                        try { list.Add(res.next()); } catch (LdapReferralException) { continue; }
                        if (limit > 0 && list.Count >= limit) { c.Abandon(res); return list; }
                    }
                }
                catch (LdapException e) { throw Err(e); }
                cookie = new sbyte[0];
                if (page > 0 && res.ResponseControls != null)
                    foreach (var rc in res.ResponseControls.Where(x => x.ID == PagedOid))
                        cookie = ((Asn1OctetString)((Asn1Sequence)new LBERDecoder().decode(rc.getValue())).get_Renamed(1)).byteValue();
            } while (cookie.Length > 0);
            return list;
        }

        // rootDSE: { defaultNamingContext, schemaNamingContext }
        internal static string[] Root(LdapConnection c, string server)
        {
            lock (roots)
            {
                string[] r;
                if (roots.TryGetValue(server, out r)) return r;
                var e = Search(c, "", 0, "(objectClass=*)", new[] { "defaultNamingContext", "schemaNamingContext" }, new LdapControl[0])[0];
                return roots[server] = new[] { e.getAttribute("defaultNamingContext").StringValue, e.getAttribute("schemaNamingContext").StringValue };
            }
        }

        // Every attribute's syntax, read once per server.
        internal static Dictionary<string, SchemaAttr> Schema(LdapConnection c, string server)
        {
            lock (schemas)
            {
                Dictionary<string, SchemaAttr> s;
                if (schemas.TryGetValue(server, out s)) return s;
                s = new Dictionary<string, SchemaAttr>(StringComparer.OrdinalIgnoreCase);
                foreach (var e in Search(c, Root(c, server)[1], 1, "(objectClass=attributeSchema)", new[] { "lDAPDisplayName", "attributeSyntax", "oMSyntax", "searchFlags", "isMemberOfPartialAttributeSet" }, new LdapControl[0], 0, 1000))
                {
                    Func<string, string> v = n => { var a = e.getAttribute(n); return a == null ? null : a.StringValue; };
                    s[v("lDAPDisplayName")] = new SchemaAttr { Syntax = v("attributeSyntax"), OM = int.Parse(v("oMSyntax") ?? "0"), Flags = int.Parse(v("searchFlags") ?? "0"), GC = v("isMemberOfPartialAttributeSet") == "TRUE" };
                }
                return schemas[server] = s;
            }
        }

        internal static string MakePath(string server, string dn) { return "LDAP://" + server + (dn == "" ? "" : "/" + dn.Replace("/", "\\/")); }

        // Index of the comma that ends the first RDN of a DN, or -1.
        internal static int Comma(string dn)
        {
            for (int i = 0; i < dn.Length; i++) { if (dn[i] == '\\') i++; else if (dn[i] == ',') return i; }
            return -1;
        }

        internal static byte[] B(sbyte[] s) { var b = new byte[s.Length]; Buffer.BlockCopy(s, 0, b, 0, s.Length); return b; }
        internal static sbyte[] S(byte[] b) { var s = new sbyte[b.Length]; Buffer.BlockCopy(b, 0, s, 0, b.Length); return s; }

        // LDAP value to the type ADSI gives: entry = DirectoryEntry (large integers as IADsLargeInteger), else SearchResult (long).
        internal static object[] Values(LdapAttribute a, Dictionary<string, SchemaAttr> schema, bool entry)
        {
            SchemaAttr sa;
            schema.TryGetValue(a.Name, out sa);
            return a.ByteValueArray.Select(v => Read(B(v), sa == null ? "" : sa.Syntax, entry)).ToArray();
        }

        static object Read(byte[] v, string syntax, bool entry)
        {
            if (syntax == "2.5.5.10" || syntax == "2.5.5.15" || syntax == "2.5.5.17") return v;
            var s = Encoding.UTF8.GetString(v);
            switch (syntax)
            {
                case "2.5.5.8": return s == "TRUE";
                case "2.5.5.9": return int.Parse(s, CultureInfo.InvariantCulture);
                case "2.5.5.11":
                    return DateTime.ParseExact(s.Length > 13 ? s.Substring(0, 14) : s.Substring(0, 12), s.Length > 13 ? "yyyyMMddHHmmss" : "yyMMddHHmmss",
                        CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                case "2.5.5.16":
                    long l = long.Parse(s, CultureInfo.InvariantCulture);
                    return entry ? new ActiveDs.LargeIntegerClass { HighPart = (int)(l >> 32), LowPart = (int)l } : (object)l;
                default: return s;
            }
        }

        internal static LdapAttribute Attr(string name, IEnumerable<object> values)
        {
            var a = new LdapAttribute(name);
            foreach (var o in values) a.addValue(S(Write(o)));
            return a;
        }

        static byte[] Write(object o)
        {
            var b = o as byte[];
            if (b != null) return b;
            var li = o as ActiveDs.IADsLargeInteger;
            string s = li != null ? (((long)li.HighPart << 32) | (uint)li.LowPart).ToString(CultureInfo.InvariantCulture)
                : o is bool ? ((bool)o ? "TRUE" : "FALSE")
                : o is DateTime ? ((DateTime)o).ToUniversalTime().ToString("yyyyMMddHHmmss'.0Z'", CultureInfo.InvariantCulture)
                : Convert.ToString(o, CultureInfo.InvariantCulture);
            return Encoding.UTF8.GetBytes(s);
        }
    }
}
