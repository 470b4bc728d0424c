using System.Diagnostics;

/// <summary>
/// Calls are removed unless DEBUG is defined, so arguments are not evaluated in release builds.
/// </summary>
internal sealed class DebugLogger
{
  [Conditional("DEBUG")]
  public static void Write(string message)
  {
  }
}
