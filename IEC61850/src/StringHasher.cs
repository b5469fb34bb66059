/// <summary>
/// Hashes a string with 32-bit FNV-1a over its UTF-16 code units, returning 0 for null.
/// </summary>
internal sealed class StringHasher
{
    internal static uint ComputeStringHash(string s)
    {
        // 2166136261 -> 32 bit
        uint b = 2166136261;
        if (s != null)
        {
            for (int c = 0; c < s.Length; c++)
            {
                b = ((uint)s[c] ^ b) * 16777619u;
            }

            // An empty string skips the loop and returns the starting value.
            return b;
        }
        else
        {
            return 0;
        }
    }
}
