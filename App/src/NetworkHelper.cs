/*
 * Wraps network queries and URL-style pattern checks so that errors become empty or false results
 * instead of exceptions. The two interface queries swallow every exception, and the two pattern
 * checks turn a regex timeout into false.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text.RegularExpressions;

public static class NetworkHelper {
   /// <summary>
   /// Mac集合
   /// </summary>
   /// <returns>List&lt;System.String&gt;.</returns>
   [HandleProcessCorruptedStateExceptions]
   [SecurityCritical]
   [SuppressUnmanagedCodeSecurity]
   public static List<string> GetMacAddresses() {
      List<string> _macAddr = new List<string>();
      try {
         NetworkInterface[] nis = NetworkInterface.GetAllNetworkInterfaces();
         foreach (NetworkInterface ni in nis) {
            var bytes = ni.GetPhysicalAddress().GetAddressBytes();
            // Keeps only interfaces that are up and report a non-empty hardware address;
            // BitConverter.ToString renders each one as hyphen-separated hex pairs such as
            // AA-BB-CC.
            if (bytes != null && bytes.Length > 0 && ni.OperationalStatus == OperationalStatus.Up) {
               _macAddr.Add(BitConverter.ToString(bytes));
            }
         }
      } catch { }
      return _macAddr;
   }

   /// <summary>
   /// 网络检测状态
   /// </summary>
   /// <returns><c>true</c> if a network is available; otherwise, <c>false</c>.</returns>
   [HandleProcessCorruptedStateExceptions]
   [SecurityCritical]
   [SuppressUnmanagedCodeSecurity]
   public static bool IsNetworkAvailable() {
      bool result = false;
      try {
         result = NetworkInterface.GetIsNetworkAvailable();
      } catch { }
      return result;
   }

   /// <summary>
   /// 合法网址
   /// </summary>
   /// <param name="input">The input.</param>
   /// <returns><c>true</c> if [is URL valid] [the specified input]; otherwise, <c>false</c>.</returns>
   public static bool MatchesPrimaryPattern(this String input) {
      try {
         // Accepts an optional http, https or ftp scheme, then a host of dot-separated labels
         // ending in a label of two or more letters, then nothing, a single slash, or text
         // starting with a slash or hash; a null input throws ArgumentNullException, which is not
         // caught here.
         return System.Text.RegularExpressions.Regex.IsMatch(input, @"^((http|ftp|https)://)?((([-_A-Za-z0-9]{1,}\.){1,}[A-Za-z]{2,})|(([\w-]+\.)+([a-z,A-Z][a-z,A-Z]+)))+((/{0,1})|([/#].+))$", RegexOptions.None, TimeSpan.FromSeconds(1));
      } catch (RegexMatchTimeoutException) {
         return false;
      }
   }

   /// <summary>
   /// 域名和IP
   /// </summary>
   /// <param name="input">The input.</param>
   /// <returns><c>true</c> if the specified input is domin; otherwise, <c>false</c>.</returns>
   public static bool MatchesSecondaryPattern(this String input) {
      try {
         // Host, port, path and query parts are all optional, so an empty string matches; the
         // nested repetition can backtrack heavily, and the one-second timeout bounds that by
         // reporting false.
         return System.Text.RegularExpressions.Regex.IsMatch(input, @"^((http|ftp|https)://)?((([-_A-Za-z0-9]{1,}\.){1,}[A-Za-z]{2,})|(([\w-]+\.)+([a-z,A-Z][a-z,A-Z]+)))*((:\d{1,})*[/\w \.-]*)*((\w|=|\?|&)*)((:\d{1,})*[/\w \.-]*)*$", RegexOptions.None, TimeSpan.FromSeconds(1));
      } catch (RegexMatchTimeoutException) {
         return false;
      }
   }
}
