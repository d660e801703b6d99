/*
 * Keeps a per-grid record of DataGridView column layout (visibility, width and display position)
 * in a static dictionary, and defines a caption-and-bounds attribute and a group-membership row
 * type. SaveColumns copies a grid's current columns into the store through Insert, and SetColumns
 * reads them back onto a grid. Export writes the stored columns to an XML file in the data
 * directory, and Import clears the store and reloads it from that file. Both key entries as grid
 * name, a tab, then column name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Data
{
    public class vFieldCaption : Attribute
    {
        public string Caption { get; set; }
        public int MaxValue { get; set; }
        public int MinValue { get; set; }
        /// <summary>
        /// The bounds default to the full int range, so only a caption is required.
        /// </summary>
        public vFieldCaption(string caption, int maxValue = int.MaxValue, int minValue = int.MinValue) 
        {
            this.Caption = caption;
            this.MaxValue = maxValue;
            this.MinValue = minValue;
        }
    }

    public static class tGridColumns
    {
        /// <summary>
        /// Returns null when no column is stored under this grid and column name.
        /// </summary>
        public static GridColumn Get(string gridName, string columnName)
        {
            var columnId = gridName + '\t' + columnName;
            GridColumn column = null;
            GridColumns.TryGetValue(columnId, out column);
            return column;
        }

        public static List<GridColumn> Select(string gridName)
        {
            // Sorts by the stored display position, so a grid's columns come back in display
            // order.
            return GridColumns.Where(g => g.Value.GridName == gridName).OrderBy(x => x.Value.Position).Select(y => y.Value).ToList();
        }

        /// <summary>
        /// Creates the entry only on first sight and gives it the next Id. Later calls for the same
        /// grid and column overwrite visibility, width and position on the existing object, keeping
        /// its Id.
        /// </summary>
        public static GridColumn Insert(string gridName, string columnName, bool isVisible, int width, int position)
        {
            var c = Get(gridName, columnName);
            if (c == null)
            {
                c = new GridColumn();
                c.ColumnName = columnName;
                c.GridName = gridName;
                c.Id = Interlocked.Increment(ref LastId);
                GridColumns.Add(c.GridName + '\t' + c.ColumnName, c);
            }

            c.IsVisible = isVisible;
            c.Width = width;
            c.Position = position;
            return c;
        }

        public static void SaveColumns(this DataGridView grid)
        {
            foreach (var col in grid.Columns.Cast<DataGridViewColumn>())
            {
                Insert(grid.Name, col.Name, col.Visible, col.Width, col.DisplayIndex);
            }
        }

        public static void SetColumns(this DataGridView grid)
        {
            // Stored columns the grid no longer has are skipped, and grid columns with no stored
            // entry keep their current settings.
            var cvs = tGridColumns.Select(grid.Name);
            foreach (var cv in cvs)
            {
                if (grid.Columns.Contains(cv.ColumnName))
                {
                    var col = grid.Columns[cv.ColumnName];
                    col.Visible = cv.IsVisible;
                    // A stored width of null leaves the column's current width unchanged.
                    col.Width = cv.Width ?? col.Width;
                    // A position at or beyond the column count is ignored, so a stored position of
                    // 5 on a four-column grid leaves DisplayIndex alone.
                    if (cv.Position < grid.Columns.Count && cv.Position.HasValue)
                    {
                        col.DisplayIndex = cv.Position.Value;
                    }
                }
            }
        }

        public static Dictionary<string, GridColumn> GridColumns = new Dictionary<string, GridColumn>();
        public static int LastId = 0;

        public static void Export()
        {
            // An empty store writes nothing, so an existing file is left as it is.
            if (GridColumns.Count == 0)
            {
                return;
            }
            var file = sCore.DataDirectory + @"\" + "gridcolumns1" + sCore.Product + ".xml";
            sCore.WriteXML(GridColumns.ToValueList(), file);
        }

        public static void Import()
        {
            lock (GridColumns)
            {
                // The store is emptied even when the file is missing.
                GridColumns.Clear();
                var fi = new System.IO.FileInfo(sCore.DataDirectory + @"\" + "gridcolumns1" + sCore.Product + ".xml");
                if (fi.Exists)
                {
                    LastId = 0;
                    var cs = sCore.ReadXML<List<GridColumn>>(fi.FullName);
                    foreach (var c in cs)
                    {
                        // LastId becomes the highest Id read, so later inserts continue above it.
                        // With Ids 3, 7 and 5 in the file, the next new column gets 8.
                        LastId = Math.Max(LastId, c.Id);
                        var cId = c.GridName + '\t' + c.ColumnName;
                        // When the file holds duplicate grid and column pairs, the first one read
                        // is kept.
                        if (!GridColumns.ContainsKey(cId))
                            GridColumns.Add(cId, c);
                    }
                }
            }
        }
    }

    public class vGroupMember
    {
        public string GroupName { get; set; }
        public string Description { get; set; }
        public string GroupOU { get; set; }
        public string GroupType { get; set; }
        public string Notes { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }

        public string Member { get; set; }
        public string MemberOU { get; set; }
        public string MemberType { get; set; }

        public vGroupMember(string groupName, string description, string groupOU, string groupType, DateTime created, DateTime updated, string member, string memberOU, string memberType, string info)
        {
            this.GroupName = groupName;
            this.Description = description;
            this.GroupOU = groupOU;
            this.GroupType = groupType;

            this.Created = created;
            this.Updated = updated;
            this.Member = member;
            this.MemberOU = memberOU;
            this.MemberType = memberType;
            // Notes is filled from the info argument.
            this.Notes = info;
        }
    }
}
