namespace Data
{
    /// <summary>
    /// A dictionary entry that XmlSerializer can write and read.
    /// </summary>
    public class cKeyValue<TKey, TValue>
    {
        public TKey Key { get; set; }
        public TValue Value { get; set; }
    }
}
