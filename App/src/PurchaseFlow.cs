/*
 * Routes the program's licensing and purchase actions: the login or register and feedback windows,
 * the entitlement checks, the account service's entitlement polling, and purchase or product
 * links. Nearly every branch first tests AppInfo.Instance.IsNXZ. When it is set, the work goes to
 * NewRegisterBuyHelper and the embedded purchase dialog; otherwise it goes to AccountCenterManager
 * and links opened through PidProvider. An entitlement counts as held when any permission's
 * TimestampSeconds lies after the current Unix time, and that test feeds the disk-space gate, the
 * polling methods and ActivityManager. InitializePayment wires logging, analytics, networking and
 * link callbacks into the embedded purchase helpers, and ActivityManager keeps a one-day offer end
 * time as shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SytaRel.Models;
using SytaRel.Helper;
using TSEmbeddedPurchase.Services;
using TSEmbeddedPurchase.Helpers;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Windows.Threading;
using App;

public static class PurchaseFlow
{
    #region 登录注册

    /// <summary>
    /// Re-entry guard for ShowFeedback, set for the length of one call so a second call made while
    /// the first is still inside returns at once; it is cleared in finally.
    /// </summary>
    private static bool _isDoingShowFeedback = false;

    /// <summary>
    /// The same re-entry guard, used by ShowRegisterOrLogin.
    /// </summary>
    private static bool _isDoingShowRegisterOrLogin = false;

    /// <summary>
    /// 调用登录窗口
    /// </summary>
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [HandleProcessCorruptedStateExceptions]
    public static void ShowRegisterOrLogin()
    {
        // Returns without showing anything if an earlier call has not yet reached its finally
        // block.
        if (_isDoingShowRegisterOrLogin) return;
        _isDoingShowRegisterOrLogin = true;

        // Remembers whether the background was already gray, so the finally block only undoes gray
        // that this call applied; a caller that grayed it first keeps it gray.
        bool IsCurrBackGray = MainViewModel.Instance.IsBackGray;
        if (!IsCurrBackGray)
        {
            MainViewModel.Instance.IsBackGray = true;
        }

        // Any exception from the window is swallowed, and the finally block still resets the guard
        // and the background, so a failed window never leaves the flag stuck.
        try
        {
            // IsNXZ editions register through NewRegisterBuyHelper; all others log in through the
            // account center window.
            if (AppInfo.Instance.IsNXZ)
            {
                CommonRegister.Helpers.NewRegisterBuyHelper.ShowRegister();
            }
            else
            {
                AccountCenterV3.Services.AccountCenterManager.Instance.ShowLoginWindow();
            }
        }
        catch
        {
        }
        finally
        {
            _isDoingShowRegisterOrLogin = false;
            if (!IsCurrBackGray)
            {
                MainViewModel.Instance.IsBackGray = false;
            }
        }
    }

    #endregion

    #region 意见反馈
    /// <summary>
    /// Same guard and gray-background handling as ShowRegisterOrLogin, wrapped around the feedback
    /// window.
    /// </summary>
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [HandleProcessCorruptedStateExceptions]
    public static void ShowFeedback()
    {
        if (_isDoingShowFeedback) return;
        _isDoingShowFeedback = true;

        bool IsCurrBackGray = MainViewModel.Instance.IsBackGray;
        if (!IsCurrBackGray)
        {
            MainViewModel.Instance.IsBackGray = true;
        }

        try
        {
            // Passes the current UI culture, the OS version string with a trailing space, and the
            // main window as owner to the feedback window.
            System.Globalization.CultureInfo culture = TS.Language.LanguageService.Instance.CurrentLanguage.Culture;
            string osVersion = Environment.OSVersion.VersionString + " ";
            Window owner = Application.Current.MainWindow;
            FeedbackCommon.Helpers.FeedBackHelper.ShowFeedBackWin(culture, osVersion, owner);
        }
        catch
        {
        }
        finally
        {
            _isDoingShowFeedback = false;
            if (!IsCurrBackGray)
            {
                MainViewModel.Instance.IsBackGray = false;
            }
        }

    }

    #endregion


    #region 终身会员授权码
    /// <summary>
    /// 检查授权或免费恢复额度，不足时弹出优惠窗口
    /// </summary>
    public static bool EnsureDiskSpaceAvailable(DiskScanResult scanResult)
    {
        // A licensed user passes at once and sees no dialog.
        if (HasEntitlement())
        {
            return true;
        }

        // In the free edition outside the recovery partition, the user may still recover within
        // the free quota, which is the total minus the amount used, floored at zero.
        if (AppInfo.Instance.Is4DDiGFree && !DiskScanner.Instance.IsRecoveryPartition())
        {
            List<DiskFile> list = scanResult.GetFiles();

            long minFileSize = list.Where(x => x.IsGenuineFile).Min(x => x.Length);

            long needReovsize = Math.Max(0L, AppInfo.Instance.FreeRecoveryedTotalSize - AppInfo.Instance.FreeUsedSize);

            // The smallest genuine file is compared with the quota that is left. Example: a total
            // of 500 MB with 480 MB used leaves 20 MB, so a smallest genuine file of 15 MB passes,
            // while one of 25 MB falls through to the coupon.
            if (minFileSize <= needReovsize)
            {
                return true;
            }
        }

        // Shows the offer dialog with the scan's type, source, file count and size, then checks
        // again, so a purchase made from the dialog makes the call return true.
        DialogHelper.ShowCoupon(scanResult.Type, scanResult.Source, scanResult.FileCount, scanResult.FileSize, null);
        return HasEntitlement();
    }

    /// <summary>
    /// 取得可用次数
    /// </summary>
    /// <returns></returns>
    public static int GetAuthorizedPcCount()
    {
        // Stays 0 unless a branch below finds a count; an exception is logged and also gives 0.
        int count = 0;
        try
        {
            // The loop runs once, and each break just ends that single pass with count already
            // set.
            while (true)
            {
                if (AppInfo.Instance.IsNXZ)
                {
                    // Null propagation turns a missing user info or auth block into 0.
                    int? total_count = CommonRegister.Helpers.NewRegisterBuyHelper.UserInfo?.auth?.total_pcs;
                    count = total_count ?? 0;
                    break;
                }
                else
                {
                    AccountCenterV3.Services.Interfaces.UserEntitlementsSnapshot userEntitlements = AccountCenterV3.Services.AccountCenterManager.Instance.GetUserEntitlements();
                    // No snapshot or an empty permission list means no licensed PCs.
                    if (userEntitlements == null || userEntitlements?.Permissions == null ||
                        userEntitlements?.Permissions?.Length == 0)
                    {
                        count = 0;
                        break;
                    }

                    // The current time as whole Unix seconds in UTC; a permission counts while its
                    // TimestampSeconds is later than this.
                    long lastCheckTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1))
                    .TotalSeconds;

                    // Takes the PC count of the first unexpired permission in array order, and the
                    // count stays 0 if all have expired. Example: timestamps {900, 2000} at a
                    // current time of 1000 give the second permission's TotalPcs.
                    var tmpPer = userEntitlements.Permissions.FirstOrDefault(t =>
                   t.TimestampSeconds > lastCheckTime);

                    if (tmpPer != null)
                    {
                        count = tmpPer.TotalPcs;
                        break;
                    }
                }

                break;
            }
        }
        catch (Exception ex)
        {
            ProcessHelper.LogInfo(ex, "GetAvailableCount exception");
        }
        return count;
    }

    /// <summary>
    /// 是否终身会员授权码
    /// </summary>
    /// <returns></returns>
    public static bool HasEntitlement()
    {
        // Defaults to false, which is also the result after a logged exception.
        bool flag = false;

        try
        {
            while (true)
            {
                if (AppInfo.Instance.IsNXZ)
                {
                    // IsNXZ editions treat registration itself as the entitlement.
                    bool isRegisted = CommonRegister.Helpers.NewRegisterBuyHelper.IsRegisted;
                    flag = isRegisted;
                    break;
                }
                else
                {
                    AccountCenterV3.Services.Interfaces.UserEntitlementsSnapshot userEntitlements = AccountCenterV3.Services.AccountCenterManager.Instance.GetUserEntitlements();
                    if (userEntitlements == null || userEntitlements?.Permissions == null ||
                        userEntitlements?.Permissions?.Length == 0)
                    {
                        flag = false;
                        break;
                    }

                    long lastCheckTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1))
                        .TotalSeconds;
                    // True when at least one permission expires after now; a timestamp equal to
                    // now already counts as expired.
                    flag = userEntitlements.Permissions.Any(t =>
                       t.TimestampSeconds > lastCheckTime);
                }
                break;

            }
        }
        catch (Exception ex)
        {
            ProcessHelper.LogInfo(ex, "IsLifetime exception");
        }

        return flag;
    }

    /// <summary>
    /// 是否授权码
    /// </summary>
    /// <returns></returns>
    public static bool HasEntitlementWithEmail(out string email)
    {
        // On the account path, the email stays empty when the snapshot has no nonblank email. On
        // the IsNXZ path it takes UserInfo's email as it is, which is null when UserInfo is null.
        email = string.Empty;
        bool flag = false;


        try
        {
            while (true)
            {
                if (AppInfo.Instance.IsNXZ)
                {
                    email = CommonRegister.Helpers.NewRegisterBuyHelper.UserInfo?.email;
                    bool isRegisted = CommonRegister.Helpers.NewRegisterBuyHelper.IsRegisted;
                    flag = isRegisted;
                    break;
                }
                else
                {
                    AccountCenterV3.Services.Interfaces.UserEntitlementsSnapshot userEntitlements = AccountCenterV3.Services.AccountCenterManager.Instance.GetUserEntitlements();
                    string userEmail = userEntitlements?.UserInfo?.Email;
                    // The email is filled in before the permission check, so a signed-in user
                    // without a licence still gets their email back along with false.
                    if (!string.IsNullOrWhiteSpace(userEmail))
                    {
                        email = userEntitlements?.UserInfo?.Email;
                    }

                    if (userEntitlements == null || userEntitlements?.Permissions == null ||
                        userEntitlements?.Permissions?.Length == 0)
                    {
                        flag = false;
                        break;
                    }

                    long lastCheckTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1))
                        .TotalSeconds;
                    flag = userEntitlements.Permissions.Any(t =>
                       t.TimestampSeconds > lastCheckTime);
                }

                break;

            }
        }
        catch (Exception ex)
        {
            ProcessHelper.LogInfo(ex, "IsLifetime exception");
        }

        return flag;
    }


    /// <summary>
    /// 购买成功之后再启动 查询平台授权
    /// </summary>
    public static void UpdateEntitlementsPolling()
    {
        try
        {
            // IsNXZ editions skip every polling method, because polling goes only through the
            // account center.
            if (AppInfo.Instance.IsNXZ)
            {
                return;
            }
            AccountCenterV3.Services.Interfaces.EntitlementsPollingState pollState = AccountCenterV3.Services.AccountCenterManager.Instance.GetEntitlementsPollingState();

            // A logged-in user without a licence gets polling started, but only from Stopped.
            // HasClickBuy is set so the resume and pause methods know a purchase is pending.
            if (MainViewModel.Instance.IsLogined &&
                !HasEntitlement())
            {
                if (pollState == AccountCenterV3.Services.Interfaces.EntitlementsPollingState.Stopped)
                {
                    MainViewModel.Instance.HasClickBuy = true;
                    bool ok = AccountCenterV3.Services.AccountCenterManager.Instance.StartEntitlementsPolling();
                }
            }
            else
            {
                // Otherwise any running or paused polling is stopped and the pending mark cleared;
                // nothing is done when polling is already Stopped.
                if (pollState != AccountCenterV3.Services.Interfaces.EntitlementsPollingState.Stopped)
                {
                    MainViewModel.Instance.HasClickBuy = false;
                    bool ok = AccountCenterV3.Services.AccountCenterManager.Instance.StopEntitlementsPolling();
                }
            }
        }
        catch
        {
        }
    }


    /// <summary>
    /// Resumes paused polling only while a purchase is pending and no licence is held; once a
    /// licence appears or nothing is pending, polling is stopped instead.
    /// </summary>
    public static void ResumePollingIfPending()
    {
        try
        {
            if (AppInfo.Instance.IsNXZ)
            {
                return;
            }
            AccountCenterV3.Services.Interfaces.EntitlementsPollingState pollState = AccountCenterV3.Services.AccountCenterManager.Instance.GetEntitlementsPollingState();

            if (MainViewModel.Instance.HasClickBuy &&
                !HasEntitlement())
            {
                if (pollState == AccountCenterV3.Services.Interfaces.EntitlementsPollingState.Paused)
                {
                    bool ok = AccountCenterV3.Services.AccountCenterManager.Instance.ResumeEntitlementsPolling();
                }
            }
            else
            {
                if (pollState != AccountCenterV3.Services.Interfaces.EntitlementsPollingState.Stopped)
                {
                    MainViewModel.Instance.HasClickBuy = false;
                    bool ok = AccountCenterV3.Services.AccountCenterManager.Instance.StopEntitlementsPolling();
                }
            }
        }
        catch
        {
        }
    }


    /// <summary>
    /// Mirror of ResumePollingIfPending: it pauses running polling while a purchase is pending and
    /// no licence is held, and otherwise stops it.
    /// </summary>
    public static void PausePollingIfPending()
    {
        try
        {
            if (AppInfo.Instance.IsNXZ)
            {
                return;
            }
            AccountCenterV3.Services.Interfaces.EntitlementsPollingState pollState = AccountCenterV3.Services.AccountCenterManager.Instance.GetEntitlementsPollingState();

            if (MainViewModel.Instance.HasClickBuy &&
                !HasEntitlement())
            {
                if (pollState == AccountCenterV3.Services.Interfaces.EntitlementsPollingState.Running)
                {
                    bool ok = AccountCenterV3.Services.AccountCenterManager.Instance.PauseEntitlementsPolling();
                }
            }
            else
            {
                if (pollState != AccountCenterV3.Services.Interfaces.EntitlementsPollingState.Stopped)
                {
                    MainViewModel.Instance.HasClickBuy = false;
                    bool ok = AccountCenterV3.Services.AccountCenterManager.Instance.StopEntitlementsPolling();
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Stops polling in any state other than Stopped and clears the pending-purchase mark, whether
    /// or not a licence is held.
    /// </summary>
    public static void StopPolling()
    {
        try
        {
            if (AppInfo.Instance.IsNXZ)
            {
                return;
            }
            if (AccountCenterV3.Services.AccountCenterManager.Instance.GetEntitlementsPollingState() != AccountCenterV3.Services.Interfaces.EntitlementsPollingState.Stopped)
            {
                MainViewModel.Instance.HasClickBuy = false;
                bool ok = AccountCenterV3.Services.AccountCenterManager.Instance.StopEntitlementsPolling();
            }
        }
        catch
        {
        }
    }

    #endregion
    #region 购买链接
    /// <summary>
    /// 0：购买页
    /// 1：浏览初始化
    /// 2：扫描前
    /// 3：扫描后
    /// 4：还原前
    /// 5：还原国外落地页
    /// 6：还原国内落地页
    /// </summary>
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [HandleProcessCorruptedStateExceptions]
    public static void OpenPurchaseLink(PromoPlacement placement, NavigationAction buyPage)
    {
        try
        {
            SytaRel.Models.ReInfo.Instance.SetFirstBuyTime();

            // The analytics label packs several ScanState counters into URL query fields, two of
            // which each carry the sum of two counters. The label is only reported, never opened.
            string label = string.Format("https://www.vendor-site.example/renew-license.html?source=4dd&aid={0}&pid={1}&btid={2}&activity=in_{3}&fakerand={4}&ptid={5}", ScanState.GetRetryCount(), ScanState.GetPassCount(), ScanState.GetChunkSize(), ScanState.GetItemCount(), ScanState.GetErrorCount() + ScanState.GetProgressMax(), ScanState.GetSkippedCount() + ScanState.GetScanDepth());

            // Reporting failures are swallowed, so the purchase flow below still runs.
            AnalyticsReporter.ReportActionWithExit(EventCategory.Purchase, AnalyticsEvent.BuyNow, label, false);
        }
        catch
        {
        }

        // IsNXZ editions buy inside the program: the product PID is handed to the embedded
        // purchase resources and its dialog is shown, and no web link is opened.
        if (AppInfo.Instance.IsNXZ)
        {
            try
            {
                int pid = TSCommon.PidProvider.Instance().GetPID();

                TSEmbeddedPurchase.Helpers.TSResourceResetHelper.SetProductMinPid(pid);

                TSEmbeddedPurchase.Helpers.TSChinesePurchaseBaseHelper.ShowPurchaseDialog();
            }
            catch
            {

            }

            return;
        }

        try
        {
            // The page tag picks the link kind: a nonblank tag opens a renew link and a blank one
            // opens the buy link. Example: ScanAfter gives "scanafter" and a renew link, while
            // None gives "" and a buy link. When IsUltFone is set the tag is always blank, so the
            // buy link is used.
            string parseStr = AppInfo.Instance.IsUltFone ? string.Empty : ParseLinkType(buyPage);
            TSCommon.ProductLinkType linkType = string.IsNullOrWhiteSpace(parseStr) ? TSCommon.ProductLinkType.buy : TSCommon.ProductLinkType.Renew;
            // These editions also pass the placement as "placement_" followed by the enum member's
            // name.
            if (AppInfo.Instance.Is4DDiG || AppInfo.Instance.Is4DDiGFree)
            {
                TSCommon.PidProvider.Instance().JumpLink(linkType, parseStr, string.Concat("placement_", placement.ToString()));
            }
            else
            {
                TSCommon.PidProvider.Instance().JumpLink(linkType, parseStr);
            }
        }
        catch
        {

        }
    }

    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [HandleProcessCorruptedStateExceptions]
    public static void OpenProductLink(TSCommon.ProductLinkType linkType, string url)
    {
        // A failure to open the link is swallowed.
        try
        {
            TSCommon.PidProvider.Instance().JumpLink(linkType, url);
        }
        catch
        {

        }
    }


    /// <summary>
    /// Maps the page to the tag used in renew links. Pages without a case, such as None and both
    /// PreviewSFWindow values, give an empty string, which OpenPurchaseLink treats as a plain buy
    /// link. Both RecoverySuccAfter values share "recoverysucc".
    /// </summary>
    private static string ParseLinkType(NavigationAction buyPage)
    {
        string result = string.Empty;
        switch (buyPage)
        {
            case NavigationAction.PreviewInit:
                result = "previewinit";
                break;
            case NavigationAction.ScanBefore:
                result = "scanbefore";
                break;
            case NavigationAction.ScanAfter:
                result = "scanafter";
                break;
            case NavigationAction.RecoverySuccBefore:
                result = "recoveryinit";
                break;
            case NavigationAction.RecoverySuccAfterIn:
                result = "recoverysucc";
                break;
            case NavigationAction.RecoverySuccAfterOut:
                result = "recoverysucc";
                break;
        }
        return result;
    }

    #endregion

    #region 嵌入支付初始化
    /// <summary>
    /// 初始化嵌入支付
    /// </summary>
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [HandleProcessCorruptedStateExceptions]
    public static void InitializePayment()
    {
        try
        {
            // Only the two edition flags tested here set up an edition-specific payment
            // environment first; every edition then runs the shared setup.
            if (AppInfo.Instance.IsNXZ360)
            {
                TSEmbeddedPurchase.Services.SDK360_PayServer.InitializeEnv("YOUR_PAY_APP_KEY", 0UL);
            }
            else if (AppInfo.Instance.IsNXZLenovo)
            {
                TSEmbeddedPurchase.Services.Lenovo_PayServer.InitializeEnv();
            }

            // Adapters that route the embedded purchase helpers' logging, analytics and
            // registration calls back into this program.
            LogBridge logger = new LogBridge();
            GaReporter ga = new GaReporter();
            RegisterStub registers = new RegisterStub();

            TSEmbeddedPurchase.Helpers.TSChinesePurchaseInitHelper.InitLogger(logger);
            TSEmbeddedPurchase.Helpers.TSChinesePurchaseInitHelper.InitGABase(ga);
            TSEmbeddedPurchase.Helpers.TSChinesePurchaseInitHelper.InitRegisters(registers);
            TSEmbeddedPurchase.Helpers.TSResourceResetHelper.SetFontFamily(Application.Current.MainWindow.FontFamily);
            // The banner is read from application resources; if the key holds something other than
            // a DrawingImage, the as cast passes null.
            TSEmbeddedPurchase.Helpers.TSResourceResetHelper.SetWinBannerIoc(Application.Current.Resources["Drawing_WinBanner_Png"] as DrawingImage);

            // Removing each handler before adding it leaves exactly one subscription per handler,
            // so a repeated InitializePayment does not make one click open its link twice.
            TSEmbeddedPurchase.Helpers.TSChinesePurchaseInitHelper.FeedBackFunc -= BtnMsgFeedbackClick;
            TSEmbeddedPurchase.Helpers.TSChinesePurchaseInitHelper.JumpWebBuyFunc -= BuNxzOnClick;
            TSEmbeddedPurchase.Helpers.TSChinesePurchaseInitHelper.UserAgreementFunc -= BtnUserAgreement_Click;
            TSEmbeddedPurchase.Helpers.TSChinesePurchaseInitHelper.PrivacyPolicyFunc -= BtnPrivacyPolicy_Click;
            TSEmbeddedPurchase.Helpers.TSChinesePurchaseInitHelper.UserRegisterSuccesFunc -= NxzRegisterSucc;

            TSEmbeddedPurchase.Helpers.TSChinesePurchaseInitHelper.FeedBackFunc += BtnMsgFeedbackClick;
            TSEmbeddedPurchase.Helpers.TSChinesePurchaseInitHelper.JumpWebBuyFunc += BuNxzOnClick;
            TSEmbeddedPurchase.Helpers.TSChinesePurchaseInitHelper.UserAgreementFunc += BtnUserAgreement_Click;
            TSEmbeddedPurchase.Helpers.TSChinesePurchaseInitHelper.PrivacyPolicyFunc += BtnPrivacyPolicy_Click;
            TSEmbeddedPurchase.Helpers.TSChinesePurchaseInitHelper.UserRegisterSuccesFunc += NxzRegisterSucc;

            TSEmbeddedPurchase.Helpers.TSChinesePurchaseInitHelper.InitNetworkRequests(new HttpRequestAdapter());
        }
        catch (Exception ex)
        {
            // A failure is logged, and setup stops at the failing step, leaving every later step
            // undone.
            ProcessHelper.LogError(ex, ".InitializePaySerer");
        }
    }


    /// <summary>
    /// Each callback handler opens its product link with an empty URL argument, so the link kind
    /// alone picks the page.
    /// </summary>
    private static void BtnMsgFeedbackClick()
    {
        OpenProductLink(TSCommon.ProductLinkType.HelpCenter, string.Empty);
    }

    private static void BuNxzOnClick()
    {
        OpenProductLink(TSCommon.ProductLinkType.buy, string.Empty);
    }

    private static void BtnUserAgreement_Click()
    {
        OpenProductLink(TSCommon.ProductLinkType.UserAgreementCN, string.Empty);
    }

    private static void BtnPrivacyPolicy_Click()
    {
        OpenProductLink(TSCommon.ProductLinkType.PrivacyPolicyCN, string.Empty);
    }

    private static void NxzRegisterSucc()
    {
        OpenProductLink(TSCommon.ProductLinkType.License, string.Empty);
    }


    #endregion
}

/// <summary>
/// The page a purchase link is opened from; ParseLinkType turns it into the link's page tag.
/// </summary>
public enum NavigationAction
{
    /// <summary>
    /// None has no tag in ParseLinkType, so it opens the buy link.
    /// </summary>
    None,
    PreviewInit,
    ScanBefore,
    ScanAfter,
    /// <summary>
    /// Tagged "recoveryinit"; the two values after it both map to "recoverysucc".
    /// </summary>
    RecoverySuccBefore,
    RecoverySuccAfterOut,
    RecoverySuccAfterIn,
    /// <summary>
    /// Neither this value nor the next has a case in ParseLinkType, so both open the buy link.
    /// </summary>
    PreviewSFWindowLifetimeClick,
    PreviewSFWindowMonthlyClick
}

/// <summary>
/// Hands the embedded purchase dialog's events on to the program's analytics.
/// </summary>
public sealed class GaReporter : IGABase
{
    /// <summary>
    /// Passes category, action and label through unchanged.
    /// </summary>
    public void SendEvent(string category, string action, string label)
    {
        AnalyticsReporter.ReportActionEvent(category, action, label);
    }
}

/// <summary>
/// The time-limited offer (activity) made to users without a licence: it runs for one day from
/// StartActivity and ends early with StopActivity.
/// </summary>
public sealed class ActivityManager
{
    /// <summary>
    /// One day in seconds.
    /// </summary>
    private const long ActivityLengthSeconds = 86400L;

    /// <summary>
    /// A UTC epoch, which is why ToUnixSeconds converts every time to UTC before subtracting.
    /// </summary>
    private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// The single instance, created eagerly and shared through Instance.
    /// </summary>
    private static readonly ActivityManager instance = new ActivityManager();

    /// <summary>End of the running offer in Unix seconds; 0 when none runs.</summary>
    private long endSeconds;

    public static ActivityManager Instance
    {
        get { return instance; }
    }

    public bool IsSaved { get; set; }

    public bool DisplayActivity { get; set; }

    public bool DisplayMain { get; set; } = true;

    /// <summary>
    /// Offers are made only by the editions that sell through the web site; the NXZ and store
    /// editions buy inside the program.
    /// </summary>
    public bool IsSupport
    {
        get { return !AppInfo.Instance.IsNXZ && !AppInfo.Instance.IsMicroStore; }
    }

    /// <summary>
    /// Returns the same value as IsSupport.
    /// </summary>
    public bool IsSupportSite
    {
        get { return IsSupport; }
    }

    /// <summary>Seconds left of the running offer, 0 when none runs.</summary>
    public long ActivitySeconds
    {
        // Interlocked.Read gives an untorn 64-bit read even in a 32-bit process. Example: an end
        // of 87400 at a current time of 1500 leaves 85900. After StopActivity the end is 0, the
        // difference is negative, and Max clamps it to 0.
        get { return Math.Max(0L, System.Threading.Interlocked.Read(ref endSeconds) - ToUnixSeconds(DateTime.Now)); }
    }

    public bool HasActivity
    {
        // Turns false in the same second that the end time is reached.
        get { return ActivitySeconds > 0L; }
    }

    /// <summary>The offer's best price holds while the offer runs.</summary>
    public bool IsBestPrice
    {
        get { return HasActivity; }
    }

    /// <summary>A running offer keeps its end; a new one starts only when none runs.</summary>
    public void StartActivity()
    {
        if (!HasActivity)
        {
            // Example: started at Unix second 1000, the offer ends at 87400, and a second call at
            // 5000 leaves that end unchanged.
            System.Threading.Interlocked.Exchange(ref endSeconds, ToUnixSeconds(DateTime.Now) + ActivityLengthSeconds);
        }
    }

    public void StopActivity()
    {
        // A zero end makes ActivitySeconds 0 at once.
        System.Threading.Interlocked.Exchange(ref endSeconds, 0L);
    }

    /// <summary>A licensed user gets no offer, so a licence found at start ends the running one.</summary>
    public void SyncActivityTime()
    {
        // Uses PurchaseFlow.HasEntitlement, so on IsNXZ editions registration alone ends the
        // offer.
        if (PurchaseFlow.HasEntitlement())
        {
            StopActivity();
        }
    }

    public static long ToUnixSeconds(DateTime time)
    {
        // ToUniversalTime treats an Unspecified DateTime as local time, and the cast truncates
        // fractional seconds toward zero.
        return (long)(time.ToUniversalTime() - UnixEpoch).TotalSeconds;
    }
}
