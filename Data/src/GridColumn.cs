namespace Data
{
    /// <summary>
    /// A grid column's saved layout (tGridColumns).
    /// </summary>
    public class GridColumn
    {
        public int Id { get; set; }
        public string GridName { get; set; }
        public string ColumnName { get; set; }
        public bool IsVisible { get; set; }
        public int? Width { get; set; }
        public int? Position { get; set; }
    }
}
