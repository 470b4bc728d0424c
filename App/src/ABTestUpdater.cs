/*
 * Runs a one-time A/B test check and reports the outcome. It first marks the check as done in
 * AppConfig. It then reads a value from an HKLM registry subkey, chosen by the product trademark,
 * and asks ABTestHeper, with a 5000 timeout, whether an update applies. A positive answer enables
 * the A/B test and then either updates in place through a path next to the entry assembly or
 * restarts the app. That answer is returned, and 0 in every other case.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using TS.Common.Helper;
using App;

public static class ABTestUpdater
{
    public static int UpdateABTest()
    {
        // Proceeds only while HasABTest is still 0 and a URL is configured.
        if (AppConfig.Instance.HasABTest != 0 || string.IsNullOrEmpty(AppConfig.Instance.ABTestUrl))
        {
            return 0;
        }
        try
        {
            // Set before any request, so a failed or throwing check is not retried on a later
            // call.
            AppConfig.Instance.HasABTest = 1;
            string trademark = AppInfo.Instance.Trademark;
            string version = AppInfo.Instance.Version3;
            string settingsName = trademark.StartsWith(RuntimeGuard.dpy(2051021244)) ? RuntimeGuard.dpy(2051021210) : RuntimeGuard.dpy(2051021186);
            string onlineValue = GetLastOnlineValue(settingsName);
            int? abTestVersion = ABTestHeper.CanUpdateABTest(new HttpRequestAdapter(), new LogBridge(), AppConfig.Instance.ABTestUrl, trademark, onlineValue, version, 5000);
            if (abTestVersion.HasValue)
            {
                if (abTestVersion.Value > 0)
                {
                    AppConfig.Instance.EnableABTest = 1;
                    // An answer of 1 updates in place; 2 or more restarts the app, passing that
                    // number along.
                    if (abTestVersion.Value <= 1)
                    {
                        string mainPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), RuntimeGuard.dpy(2051021126));
                        ABTestHeper.UpdateABTest(abTestVersion.Value, mainPath, null);
                    }
                    else
                    {
                        TaskbarProgress.RestartApp(abTestVersion.Value);
                    }
                    return abTestVersion.Value;
                }
            }
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051021143));
        }
        return 0;
    }
    /// <summary>
    /// 取注册表的值
    /// </summary>
    /// <param name="settings"></param>
    /// <returns></returns>
    private static string GetLastOnlineValue(string settings)
    {
        try
        {
            // The key is opened read-only. A missing key or value yields null, and any exception
            // yields an empty string.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RuntimeGuard.dpy(2051021146) + RuntimeGuard.dpy(2051021084) + settings + RuntimeGuard.dpy(2051022567), false))
            {
                return key?.GetValue(RuntimeGuard.dpy(2051022571))?.ToString();
            }
        }
        catch { }
        return string.Empty;
    }
}
