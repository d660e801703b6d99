namespace Data
{
    /// <summary>
    /// The category of one folder, keyed by its full path in tApprovers.
    /// </summary>
    public class Approver
    {
        public string FullName { get; set; }
        public string Name { get; set; }
    }
}
