/// <summary>
/// Keeps only the highest eight bits of an int, e.g. 0x12345678 gives 0x12000000.
/// </summary>
internal static class BitMasks
{
    public static int TopByte(int value)
    {
        return value & unchecked((int)0xFF000000);
    }
}
