using System.Collections.Generic;
using System.Linq;

namespace Data
{
    /// <summary>
    /// Compares byte arrays by content, for dictionaries keyed by GUID bytes.
    /// </summary>
    public class cByteComparer : IEqualityComparer<byte[]>
    {
        public bool Equals(byte[] x, byte[] y)
        {
            return x == y || (x != null && y != null && x.SequenceEqual(y));
        }

        public int GetHashCode(byte[] obj)
        {
            return obj == null ? 0 : obj.Aggregate(17, (hash, b) => hash * 31 + b);
        }
    }
}
