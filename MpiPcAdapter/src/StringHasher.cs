/// <summary>
/// Computes the 32-bit FNV-1a hash of a string's UTF-16 chars; null hashes to 0.
/// </summary>
internal sealed class StringHasher
{
    internal static uint ComputeStringHash(string s)
    {
        uint num = 0;
        if (s != null)
        {
            // FNV offset basis; an empty string returns it unchanged.
            num = 2166136261;
            for (int i = 0; i < s.Length; i++)
            {
                // XOR then multiply by the FNV prime, wrapping mod 2^32; "a" gives 0xE40C292C.
                num = (s[i] ^ num) * 0x1000193;
            }
        }
        return num;
    }
}
