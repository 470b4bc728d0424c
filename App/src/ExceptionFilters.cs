/// <summary>
/// IsRepeatedFailure records exception HResults in a static dictionary that is never cleared and
/// reports repeats. IsKnownErrorMessage tests message and stack trace against two patterns.
/// CheckDeployedFiles compares MD5 hashes of files beside the entry assembly with a list from an
/// embedded resource, returning false only on a mismatch.
/// </summary>
public static class ExceptionFilters {
  private static readonly SytaRel.Helper.SafeDictionary<int, byte> seenHResults = new SytaRel.Helper.SafeDictionary<int, byte>();
  private static readonly System.Text.RegularExpressions.Regex knownErrorPattern = new System.Text.RegularExpressions.Regex(RuntimeGuard.dpy(2051028329), System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
  private static readonly System.Text.RegularExpressions.Regex knownErrorPatternAlt = new System.Text.RegularExpressions.Regex(RuntimeGuard.dpy(2051028292), System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
  /// <summary>
  /// Synchronized on a static method locks on the type, so lookup and insert act as one step across
  /// threads.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
  public static bool IsRepeatedFailure(this System.Exception exception) {
    if (exception == null) {
      return false;
    }
    int hResult = exception.HResult;
    int innerHResult = exception.InnerException != null ? exception.InnerException.HResult : 0;
    // Zero HResults are never looked up or stored. For example, a first exception with HResult X
    // returns false and records X; a later one whose own or inner HResult is X returns true.
    if (hResult != 0 && seenHResults.ContainsKey(hResult) || innerHResult != 0 && seenHResults.ContainsKey(innerHResult)) {
      return true;
    }
    if (hResult != 0) {
      seenHResults.TryAdd(hResult, (byte) 0);
    }
    if (innerHResult != 0) {
      seenHResults.TryAdd(innerHResult, (byte) 0);
    }
    return false;
  }

  public static bool IsKnownErrorMessage(this System.Exception exception) {
    if (exception == null) {
      return false;
    }
    // The stack trace is tested only when the message is null or matches neither pattern.
    if (exception.Message != null && (knownErrorPattern.IsMatch(exception.Message) || knownErrorPatternAlt.IsMatch(exception.Message))) {
      return true;
    }
    if (exception.StackTrace != null) {
      return knownErrorPattern.IsMatch(exception.StackTrace) || knownErrorPatternAlt.IsMatch(exception.StackTrace);
    }
    return false;
  }

  public static bool CheckDeployedFiles() {
    try {
      System.Windows.Resources.StreamResourceInfo resource = System.Windows.Application.GetResourceStream(new System.Uri(RuntimeGuard.dpy(2051028305), System.UriKind.Absolute));
      System.IO.Stream stream = resource.Stream;
      try {
        System.IO.StreamReader reader = new System.IO.StreamReader(resource.Stream, System.Text.Encoding.UTF8);
        try {
          // The resource holds Base64 text decoding to UTF-8 JSON that maps file names to expected
          // MD5 hashes. Empty or whitespace JSON means nothing to check.
          string json = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(reader.ReadToEnd()));
          if (string.IsNullOrWhiteSpace(json)) {
            return true;
          }
          System.Collections.Generic.Dictionary<string, string> expectedHashes = SytaRel.Helper.SerializableHelper.JsonDerialize<System.Collections.Generic.Dictionary<string, string>>(json);
          string actualHash;
          foreach (string fileName in expectedHashes.Keys) {
            actualHash = SystemInfo.HashFileMd5(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), fileName));
            // An empty or whitespace actual hash skips the file, and the comparison ignores case,
            // so upper- and lower-case hex digests match.
            if (!string.IsNullOrWhiteSpace(actualHash) && !expectedHashes[fileName].Equals(actualHash, System.StringComparison.OrdinalIgnoreCase)) {
              ProcessHelper.LogFatal(string.Concat(new string[]{
                          fileName,
                          RuntimeGuard.dpy(2051028247),
                          expectedHashes[fileName],
                          RuntimeGuard.dpy(2051029732),
                          actualHash,
                          RuntimeGuard.dpy(2051029744)
                      }));
              DialogHelper.ShowImageMessage(string.Concat(string.Format(App.LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051029709)), App.AppInfo.Instance.Title), TSCommon.PidProvider.Instance().GetHomeAddressForAboutShow(), App.LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051029723))), App.LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051032720)), null, NoticeType.Error);
              // Stops at the first mismatch after logging and showing the dialog, so later files
              // go unchecked.
              return false;
            }
          }
        } finally {
          reader.Dispose();
        }
      } finally {
        if (stream != null) {
          stream.Dispose();
        }
      }
    } catch (System.Exception ex) {
      // Any exception, such as a missing resource, bad Base64 or JSON, or a hashing failure, is
      // logged and the method still returns true.
      ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051029681));
    }
    return true;
  }
}
