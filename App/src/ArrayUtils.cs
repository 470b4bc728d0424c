/// <summary>
/// Compares two int arrays by value: the same reference (including both null) gives true, exactly
/// one null gives false, otherwise the lengths and each element in order must match.
/// </summary>
internal static class ArrayUtils
{
    public static bool ArraysEqual(int[] first, int[] second)
    {
        if (first == second)
        {
            return true;
        }
        if (first == null || second == null)
        {
            return false;
        }
        if (first.Length != second.Length)
        {
            return false;
        }
        for (int i = 0; i < first.Length; i++)
        {
            if (first[i] != second[i])
            {
                return false;
            }
        }
        return true;
    }
}
