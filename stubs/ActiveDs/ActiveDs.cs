// Stand-in for the ADSI type library interop (ActiveDs): the large-integer value the directory
// hands out for 64-bit attributes, with its two 32-bit halves. Only what Data.cs uses.
namespace ActiveDs
{
    public interface IADsLargeInteger
    {
        int HighPart { get; set; }
        int LowPart { get; set; }
    }

    public interface LargeInteger : IADsLargeInteger { }

    public class LargeIntegerClass : LargeInteger
    {
        public int HighPart { get; set; }
        public int LowPart { get; set; }
    }
}
