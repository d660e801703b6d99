/*
 * Keeps each form's bounds, keyed by its type name, so every instance of one form class shares one
 * entry. SetForm applies the stored bounds, SaveForm records them, and Export and Import write and
 * read them as XML.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Data
{
    /// <summary>
    /// Each form's last place and size, keyed by the form's type name, kept in
    /// "&lt;DataDirectory&gt;\forms.xml".
    /// </summary>
    public static class tFormSettings
    {
        public static Dictionary<string, Rectangle> Forms = new Dictionary<string, Rectangle>();

        public static void SetForm(Form form)
        {
            Rectangle bounds;
            // A form with no stored entry keeps its designer start position.
            if (Forms.TryGetValue(form.GetType().Name, out bounds))
            {
                // Manual is needed so the assigned Bounds are used when the form is shown, instead
                // of being replaced by the default placement.
                form.StartPosition = FormStartPosition.Manual;
                form.Bounds = bounds;
            }
        }

        /// <summary>
        /// A minimized or maximized form keeps its earlier place.
        /// </summary>
        public static void SaveForm(Form form)
        {
            if (form.WindowState == FormWindowState.Normal)
                Forms.Insert(form.GetType().Name, form.Bounds);
        }

        public static void Export()
        {
            // An empty table writes nothing, so any existing file stays as it is.
            if (Forms.Count == 0)
                return;
            sCore.WriteXML(Forms.ToKeyValueList(), sCore.DataDirectory + "\\forms.xml");
        }

        public static void Import()
        {
            var info = new FileInfo(sCore.DataDirectory + "\\forms.xml");
            // Without a file, the current entries are left untouched.
            if (!info.Exists)
                return;
            Forms.Clear();
            foreach (var entry in sCore.ReadXML<List<cKeyValue<string, Rectangle>>>(info.FullName))
                Forms.Insert(entry.Key, entry.Value);
        }
    }
}
