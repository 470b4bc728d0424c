/*
 * Helpers for the program's temporary folders, a remote size probe, and launching and watching
 * helper processes. The folder helpers create missing directories and return the path. The probe,
 * the window wait and the launcher each turn failures into a default return value, logging through
 * ProcessHelper where shown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

using TSLang;

public sealed class SystemHelper {
   /// <summary>
   /// 临时路径
   /// </summary>
   public static string GetTempFolder() {
      // The folder sits under the user's temp path, with a name from the language definitions;
      // CreateDirectory also builds missing parents, and its failures propagate to the caller.
      string temp = Path.Combine(Path.GetTempPath(), LangDefIUI.DirSets__Name);
      if (Directory.Exists(temp)) {
         return temp;
      } else {
         Directory.CreateDirectory(temp);
         return temp;
      }
   }

   /// <summary>
   /// 临时路径
   /// </summary>
   /// <param name="basePath">The base path.</param>
   /// <param name="key">The key.</param>
   /// <returns>System.String.</returns>
   public static string GetSubFolder(string basePath, string key) {
      // Same create-if-missing rule as GetTempFolder, for any base path and key.
      string folderPath = Path.Combine(basePath, key);
      if (Directory.Exists(folderPath)) {
         return folderPath;
      } else {
         Directory.CreateDirectory(folderPath);
         return folderPath;
      }
   }

   /// <summary>
   /// 获取远程 content length
   /// </summary>
   /// <param name="url">The URL.</param>
   /// <returns>Task&lt;System.Int64&gt;.</returns>
   internal static async Task<long> GetContentLengthAsync(string url) {
      try {
         using (HttpClient client = new HttpClient()) {
            client.Timeout = TimeSpan.FromSeconds(30d);
            // A HEAD request reads only headers; the status code is not checked, so any response's
            // Content-Length is returned, and a missing header, a timeout or any error yields 0.
            HttpResponseMessage response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, url));
            long? length = response?.Content?.Headers?.ContentLength;
            return length.HasValue ? length.Value : 0L;
         }
      } catch (Exception ex) {
         ProcessHelper.LogError(ex);
      }
      return 0L;
   }

   /// <summary>
   /// Waits for exe started.
   /// </summary>
   /// <param name="process">The process.</param>
   /// <returns><c>true</c> if [wait for started] [the specified process]; otherwise, <c>false</c>.</returns>
   internal static bool WaitForMainWindow(Process process) {
      if (process == null) return false;
      Stopwatch sw = Stopwatch.StartNew();
      // Polls every 200 ms for up to 30 seconds; false means the process was null, exited, or
      // showed no main window in time.
      while (sw.ElapsedMilliseconds < 30000) {
         try {
            if (process.HasExited) return false;
            process.Refresh();
            if (process.MainWindowHandle != IntPtr.Zero) {
               return true;
            }
         } catch { }
         Thread.Sleep(200);
      }
      return false;
   }

   /// <summary>
   /// RunApp
   /// </summary>
   /// <param name="appName">aryRainHelper's FullName.</param>
   /// <param name="pName">Path or ModuleName</param>
   /// <param name="path"></param>
   /// <returns></returns>
   internal static int RunProcess(string appName, string pName, string path) {
      String args = String.Empty;
      int exitCode = -1;
      try {
         string langName = TS.Language.LanguageService.Instance.RegLanName;
         // With pName abc and language x, the arguments are /ctl RAINPRESENTER "{abc}" /lan "x"; a
         // non-empty path p adds /fr pointing at DLGSp.xml in the temp folder.
         args = @"/ctl RAINPRESENTER ""{" + pName + @"}""" + @" /lan """ + langName + @"""";
         if (!String.IsNullOrEmpty(path)) {
            string dlgStatusXMLFile = Path.Combine(SystemHelper.GetTempFolder(), @"DLGS" + path + ".xml");
            args += @" /fr """ + dlgStatusXMLFile + @"""";
         }
         ProcessStartInfo startInfo = new ProcessStartInfo() {
            WorkingDirectory = pName,
            FileName = appName,
            Arguments = args,
         };
         ProcessHelper.LogInfo(LangRtIUI.RunHelperApp_Filename + Path.GetFileName(appName));
         startInfo.CreateNoWindow = true;
         using (Process process = Process.Start(startInfo)) {
            // Waits up to 300000 ms, which is five minutes; on timeout the process is killed and
            // 65535 is returned in place of an exit code.
            if (!process.WaitForExit(300000)) {
               ProcessHelper.LogWarn(LangRtIUI.WaitHelperFail);
               process.Kill();
               exitCode = 65535;
            } else {
               exitCode = process.ExitCode;
               ProcessHelper.LogInfo(string.Format(LangRtIUI.RunHelperCode, exitCode));
            }
         }
      } catch (Exception ex) {
         // Any exception, including a failed start, is logged with its HResult and leaves the
         // result at -1.
         ProcessHelper.LogError(string.Format(LangRtIUI.RunHelperError, ex.HResult, ex.Message));
      }
      return exitCode;
   }
}
