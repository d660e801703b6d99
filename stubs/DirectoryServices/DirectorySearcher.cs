// Stand-in for System.DirectoryServices' DirectorySearcher and its results: the members the Data code
// calls, over LDAP (see Ldap.cs): paged, sorted searches with a client-side size limit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Novell.Directory.Ldap;
using Novell.Directory.Ldap.Controls;

namespace System.DirectoryServices
{
    /// <summary>
    /// Base scope is not defined here; the real enum has Base, OneLevel and Subtree, with OneLevel
    /// and Subtree at these same values.
    /// </summary>
    public enum SearchScope { OneLevel = 1, Subtree = 2 }
    public enum SortDirection { Ascending, Descending }

    public class SortOption
    {
        public SortOption() { }
        public SortOption(string propertyName, SortDirection direction) { PropertyName = propertyName; Direction = direction; }
        /// <summary>
        /// These are read-only here, while the real SortOption lets PropertyName and Direction be
        /// set after construction.
        /// </summary>
        public string PropertyName { get; }
        public SortDirection Direction { get; }
    }

    public class DirectorySearcher : IDisposable
    {
        public DirectorySearcher(DirectoryEntry searchRoot) : this(searchRoot, null, null) { }
        public DirectorySearcher(DirectoryEntry searchRoot, string filter) : this(searchRoot, filter, null) { }
        public DirectorySearcher(DirectoryEntry searchRoot, string filter, string[] propertiesToLoad)
        {
            SearchRoot = searchRoot;
            Filter = filter ?? "(objectClass=*)";
            if (propertiesToLoad != null) PropertiesToLoad.AddRange(propertiesToLoad);
        }

        /// <summary>
        /// SearchRoot and Filter are fixed by the constructor here; the real DirectorySearcher lets
        /// both be set.
        /// </summary>
        public DirectoryEntry SearchRoot { get; }
        public string Filter { get; }
        public StringCollection PropertiesToLoad { get; } = new StringCollection();
        public SearchScope SearchScope { get; set; } = SearchScope.Subtree;
        public int PageSize { get; set; }
        public int SizeLimit { get; set; }
        public TimeSpan ClientTimeout { get; set; } = TimeSpan.FromSeconds(-1);
        public bool CacheResults { get; set; } = true;
        public SortOption Sort { get; set; } = new SortOption();

        public SearchResultCollection FindAll() { return Find(SizeLimit); }

        SearchResultCollection Find(int limit)
        {
            var c = SearchRoot.C;
            var schema = Ldap.Schema(c, SearchRoot.server);
            var sort = Sort.PropertyName == null ? new LdapControl[0] : new LdapControl[] { new LdapSortControl(new LdapSortKey(Sort.PropertyName, Sort.Direction == SortDirection.Descending), true) };
            var attrs = PropertiesToLoad.Count == 0 ? null : PropertiesToLoad.Cast<string>().ToArray();
            var found = Ldap.Search(c, SearchRoot.DN(), (int)SearchScope, Filter, attrs, sort, limit, PageSize, (int)Math.Max(0, ClientTimeout.TotalMilliseconds));
            return new SearchResultCollection(found.Select(e => new SearchResult(SearchRoot, e, schema)));
        }

        public void Dispose() { }
    }

    public class SearchResultCollection : ReadOnlyCollectionBase
    {
        internal SearchResultCollection(IEnumerable<SearchResult> results) { InnerList.AddRange(results.ToList()); }
        public SearchResult this[int index] { get { return (SearchResult)InnerList[index]; } }
    }

    public class SearchResult
    {
        readonly DirectoryEntry root;

        internal SearchResult(DirectoryEntry root, LdapEntry e, Dictionary<string, SchemaAttr> schema)
        {
            this.root = root;
            Path = Ldap.MakePath(root.server, e.DN);
            foreach (LdapAttribute a in e.getAttributeSet()) Properties.values[a.Name.ToLowerInvariant()] = new ResultPropertyValueCollection(Ldap.Values(a, schema, false));
            Properties.values["adspath"] = new ResultPropertyValueCollection(new object[] { Path });
        }

        public string Path { get; }
        public ResultPropertyCollection Properties { get; } = new ResultPropertyCollection();
        public DirectoryEntry GetDirectoryEntry() { return new DirectoryEntry(Path, root.Username, root.Password, root.AuthenticationType); }
    }

    public class ResultPropertyCollection
    {
        internal readonly Dictionary<string, ResultPropertyValueCollection> values = new Dictionary<string, ResultPropertyValueCollection>();

        public ResultPropertyValueCollection this[string name]
        {
            get { ResultPropertyValueCollection v; return values.TryGetValue(name.ToLowerInvariant(), out v) ? v : new ResultPropertyValueCollection(new object[0]); }
        }

        public bool Contains(string propertyName) { return values.ContainsKey(propertyName.ToLowerInvariant()); }
    }

    public class ResultPropertyValueCollection : ReadOnlyCollectionBase
    {
        internal ResultPropertyValueCollection(object[] values) { InnerList.AddRange(values); }
        public object this[int index] { get { return InnerList[index]; } }
    }
}
