/// <summary>
/// Hashes a string by XOR-ing each UTF-16 char into a 32-bit state and multiplying; null gives 0.
/// </summary>
internal sealed class HashHelper
{
    internal static uint Fnv1aHash(string value)
    {
        uint hash = 0;
        if (value != null)
        {
            hash = 2166136261u;
            for (int i = 0; i < value.Length; i++)
            {
                hash = (value[i] ^ hash) * 16777619u;
            }
        }
        return hash;
    }
}
