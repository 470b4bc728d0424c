/*
 * Starts an update check either automatically or from the menu, passing the current UI culture, a
 * process id and the main window. When AppInfo reports IsMicroStore, both methods return at once.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Windows;
using App;
using TS.Language;
using TSCommon;
using UpdateCom.Helpers;

public sealed class UpdateChecker
{
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [HandleProcessCorruptedStateExceptions]
    public static void CheckForAutoUpdate()
    {
        if (AppInfo.Instance.IsMicroStore)
        {
            return;
        }
        try
        {
            // The update process id is preferred; zero or a negative value falls back to GetPID.
            int pid = PidProvider.Instance().GetUpdatePID();
            if (pid <= 0)
            {
                pid = PidProvider.Instance().GetPID();
            }
            UpdaterHelper.CheckUpdateWithAutoCheck(LanguageService.Instance.CurrentLanguage.Culture, pid, Application.Current.MainWindow);
        }
        catch (Exception ex)
        {
            // Any exception is only logged, so callers never see the check fail.
            ProcessHelper.LogError(ex);
        }
    }

    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [HandleProcessCorruptedStateExceptions]
    public static void CheckForMenuUpdate()
    {
        if (AppInfo.Instance.IsMicroStore)
        {
            return;
        }
        try
        {
            // Same process id choice as the automatic check.
            int pid = PidProvider.Instance().GetUpdatePID();
            if (pid <= 0)
            {
                pid = PidProvider.Instance().GetPID();
            }
            UpdaterHelper.CheckUpdateWithMenu(LanguageService.Instance.CurrentLanguage.Culture, pid, Application.Current.MainWindow);
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
    }
}
