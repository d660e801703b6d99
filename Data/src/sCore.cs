using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Data
{
    /// <summary>
    /// Core helpers: the data folder and the tables' XML files, dictionary, string and flag
    /// helpers, and the grid and form helpers the screens share.
    /// </summary>
    public static class sCore
    {
        public static string Product = "NTFS";

        /// <summary>
        /// Non-empty in this build, so the trial limits hold.
        /// </summary>
        public static readonly string TrialSuffix = " Trial";

        /// <summary>
        /// A folder named after Product under the user's application data, made when missing.
        /// </summary>
        public static string DataDirectory
        {
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Product);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        #region Strings and lists
        public static bool Empty(this string s) { return string.IsNullOrEmpty(s); }

        public static bool Empty<T>(this IEnumerable<T> list) { return list == null || !list.Any(); }

        public static string Truncate(string s, int length)
        {
            return (s == null || s.Length <= length) ? s : s.Substring(0, length);
        }

        /// <summary>
        /// The part before the first delimiter, or the whole string when there is none.
        /// </summary>
        public static string Truncate(string s, string delimiter)
        {
            var index = s == null ? -1 : s.IndexOf(delimiter);
            return index < 0 ? s : s.Substring(0, index);
        }

        public static bool IsLower(string s) { return !Empty(s) && char.IsLower(s[0]); }

        public static int ParseInteger(string s, int defaultValue)
        {
            int value;
            return int.TryParse(s, out value) ? value : defaultValue;
        }

        public static bool InList<T>(T value, params T[] list) { return list.Contains(value); }

        public static bool HasAnyBits<T>(this T value, T bits) where T : struct
        {
            return (Convert.ToInt64(value) & Convert.ToInt64(bits)) != 0;
        }

        public static bool HasAllBits<T>(this T value, T bits) where T : struct
        {
            return (Convert.ToInt64(value) & Convert.ToInt64(bits)) == Convert.ToInt64(bits);
        }
        #endregion

        #region Dictionaries and XML
        /// <summary>
        /// Adds the value, or replaces the one already held under the key.
        /// </summary>
        public static void Insert<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue value) { dict[key] = value; }

        public static TValue GetValue<TKey, TValue>(Dictionary<TKey, TValue> dict, TKey key)
        {
            TValue value;
            dict.TryGetValue(key, out value);
            return value;
        }

        public static List<TValue> ToValueList<TKey, TValue>(this Dictionary<TKey, TValue> dict) { return dict.Values.ToList(); }

        public static List<cKeyValue<TKey, TValue>> ToKeyValueList<TKey, TValue>(this Dictionary<TKey, TValue> dict)
        {
            return dict.Select(x => new cKeyValue<TKey, TValue> { Key = x.Key, Value = x.Value }).ToList();
        }

        public static void WriteXML<T>(T obj, string fileName)
        {
            using (var writer = new StreamWriter(fileName))
                new XmlSerializer(typeof(T)).Serialize(writer, obj);
        }

        public static T ReadXML<T>(string fileName)
        {
            using (var reader = new StreamReader(fileName))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        /// <summary>
        /// Removes the table file "&lt;DataDirectory&gt;\&lt;name&gt;.&lt;table&gt;.xml" when it exists.
        /// </summary>
        public static void DeleteXML(string table, string name)
        {
            File.Delete(DataDirectory + "\\" + name + "." + table + ".xml");
        }
        #endregion

        #region Dates
        /// <summary>
        /// An unset (minimum) date gives null.
        /// </summary>
        public static DateTime? GetLocalTime(DateTime dt) { return dt == DateTime.MinValue ? (DateTime?)null : dt.ToLocalTime(); }

        public static DateTime? ToLocalTime(DateTime? dt, DateTime? valueIfNull) { return dt == null ? valueIfNull : dt.Value.ToLocalTime(); }

        /// <summary>
        /// A null date gives DateTime.MinValue.
        /// </summary>
        public static DateTime Base(this DateTime? dt) { return dt ?? DateTime.MinValue; }
        #endregion

        #region Paths
        public static bool IsNetworkPath(string path) { return Regex.IsMatch(path ?? "", @"^\\\\[^\\]+\\[^\\]+"); }

        public static bool IsLocalPath(string path) { return Regex.IsMatch(path ?? "", @"^[A-Za-z]:(\\|$)"); }

        /// <summary>
        /// Makes a user's folder; %username% in the path stands for the account. The final path is
        /// returned through finalPath, also when the folder could not be made.
        /// </summary>
        public static string CreateDirectory(string path, Domain domain, string windowsId, out string finalPath)
        {
            finalPath = Regex.Replace(path, "%username%", windowsId ?? "", RegexOptions.IgnoreCase);
            try
            {
                Directory.CreateDirectory(finalPath);
                return "";
            }
            catch (Exception ex) { return ex.Message; }
        }
        #endregion

        #region Screens
        public static void InitiateGrid(DataGridView grid)
        {
            grid.AutoGenerateColumns = true;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.MultiSelect = false;
            grid.RowHeadersVisible = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        }

        /// <summary>
        /// Binds the list and restores the grid's saved column layout.
        /// </summary>
        public static void FillGrid<T>(DataGridView grid, List<T> list)
        {
            grid.DataSource = null;
            grid.DataSource = list;
            grid.SetColumns();
        }

        public static void FormLauncher(Form form, Form owner, dRefreshCallback callback, bool modal)
        {
            if (callback != null)
                form.FormClosed += (s, e) => callback(s, e);
            if (modal)
                using (form)
                    form.ShowDialog(owner);
            else
                form.Show(owner);
        }

        /// <summary>
        /// Called on a timer: while on, the label's text ends in one to three dots that cycle.
        /// </summary>
        public static void ProgressIndicator(this ToolStripLabel label, bool on)
        {
            var text = (label.Text ?? "").TrimEnd('.');
            var dots = (label.Text ?? "").Length - text.Length;
            label.Text = on ? text + new string('.', dots % 3 + 1) : text;
        }
        #endregion
    }
}
