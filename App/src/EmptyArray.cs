/// <summary>
/// Shares one zero-length array per element type T, created once per T.
/// </summary>
internal static class EmptyArray<T> {
   public static readonly T[] Empty = new T[0];
}
