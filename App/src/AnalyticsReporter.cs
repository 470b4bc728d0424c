/*
 * Builds the app's analytics context and sends events to NamedPipeGA. The static constructor maps
 * the app trademark to a product id and a market, then calls RefreshAccount. RefreshAccount stores
 * the account and pid, and NetWorkGAAction fills the shared common-fields dictionary and the flat
 * ProductDimension string. Most Report methods pack those values with a category, action and
 * labels into a GAPipeMsg for NamedPipeGA.Instance.GAReport. Login subscribers live in one
 * delegate that is updated with compare-and-swap loops and is called after each refresh. LogBridge
 * sends ILogBase calls to ProcessHelper's logging methods.
 */
using App;
using System;
using System.Collections.Generic;
using System.Threading;
using TS.Base;
using TS.Language;
using TS.MsgSupport;
using TSCommon;
using LogLevel = TS.Base.LogLevel;

public static class AnalyticsReporter
{
    /// <summary>
    /// Steps run in a fixed order: the two maps are stored, then productId and _market are chosen,
    /// then RefreshAccount runs. NetWorkGAAction reads GetChannel() and _market, so calling
    /// RefreshAccount earlier would record nulls. commonFieldsDictionary has a field initializer,
    /// and C# runs those before this body, so the dictionary already exists here.
    /// </summary>
    static AnalyticsReporter()
    {
        // Keys match case-insensitively. Some trademarks map to themselves and others map to a
        // different product id string.
        var products = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { RuntimeGuard.dpy(2051021244), RuntimeGuard.dpy(2051021244) },
            { RuntimeGuard.dpy(2051068241), RuntimeGuard.dpy(2051068241) },
            { RuntimeGuard.dpy(2051068192), RuntimeGuard.dpy(2051068202) },
            { RuntimeGuard.dpy(2051068222), RuntimeGuard.dpy(2051068172) },
            { RuntimeGuard.dpy(2051068188), RuntimeGuard.dpy(2051069666) },
            { RuntimeGuard.dpy(2051069687), RuntimeGuard.dpy(2051069687) },
            { RuntimeGuard.dpy(2051018574), RuntimeGuard.dpy(2051018574) },
            { RuntimeGuard.dpy(2051018622), RuntimeGuard.dpy(2051018622) },
            { RuntimeGuard.dpy(2051018578), RuntimeGuard.dpy(2051018578) },
            { RuntimeGuard.dpy(2051069636), RuntimeGuard.dpy(2051069646) },
            { RuntimeGuard.dpy(2051069656), RuntimeGuard.dpy(2051069656) },
            { RuntimeGuard.dpy(2051069615), RuntimeGuard.dpy(2051069615) },
            { RuntimeGuard.dpy(2051069625), RuntimeGuard.dpy(2051069625) },
            { RuntimeGuard.dpy(2051069577), RuntimeGuard.dpy(2051069577) },
            { RuntimeGuard.dpy(2051069593), RuntimeGuard.dpy(2051069547) },
            { RuntimeGuard.dpy(2051069562), RuntimeGuard.dpy(2051069527) }
        };

        // Uses the same sixteen trademark keys as the products map, in four groups. Each trademark
        // in a group shares one market value.
        var markets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { RuntimeGuard.dpy(2051021244), RuntimeGuard.dpy(2051069485) },
            { RuntimeGuard.dpy(2051018574), RuntimeGuard.dpy(2051069485) },
            { RuntimeGuard.dpy(2051018622), RuntimeGuard.dpy(2051069485) },
            { RuntimeGuard.dpy(2051018578), RuntimeGuard.dpy(2051069485) },
            { RuntimeGuard.dpy(2051069577), RuntimeGuard.dpy(2051069485) },

            { RuntimeGuard.dpy(2051068192), RuntimeGuard.dpy(2051069495) },
            { RuntimeGuard.dpy(2051068241), RuntimeGuard.dpy(2051069495) },
            { RuntimeGuard.dpy(2051069687), RuntimeGuard.dpy(2051069495) },
            { RuntimeGuard.dpy(2051068222), RuntimeGuard.dpy(2051069495) },
            { RuntimeGuard.dpy(2051068188), RuntimeGuard.dpy(2051069495) },

            { RuntimeGuard.dpy(2051069636), RuntimeGuard.dpy(2051069497) },
            { RuntimeGuard.dpy(2051069656), RuntimeGuard.dpy(2051069497) },
            { RuntimeGuard.dpy(2051069615), RuntimeGuard.dpy(2051069497) },
            { RuntimeGuard.dpy(2051069625), RuntimeGuard.dpy(2051069497) },

            { RuntimeGuard.dpy(2051069593), RuntimeGuard.dpy(2051069442) },
            { RuntimeGuard.dpy(2051069562), RuntimeGuard.dpy(2051069442) }
        };

        TrademarkToProductId = products;
        TrademarkToMarket = markets;

        // Starts empty, so a report sent before NetWorkGAAction first succeeds carries an empty
        // dimension.
        ProductDimension = string.Empty;
        // 初始化产品ID
        SetChannel(AppInfo.Instance.Trademark is { } productTrademark && TrademarkToProductId.ContainsKey(productTrademark) ? TrademarkToProductId[productTrademark] : RuntimeGuard.dpy(2051018574));
        // 初始化埋点渠道
        _market = AppInfo.Instance.Trademark is { } marketTrademark && TrademarkToMarket.ContainsKey(marketTrademark) ? TrademarkToMarket[marketTrademark] : RuntimeGuard.dpy(2051069485);
        // Also sets Account and pid for the first time. No login handler can be subscribed yet, so
        // the event raised inside does nothing here.
        RefreshAccount();
    }
    /// <summary>
    /// productId holds the value chosen in the static constructor. commonFieldsDictionary is a
    /// single shared map that NetWorkGAAction rewrites in place. The same instance, not a snapshot,
    /// is put into each GAInfo.
    /// </summary>
    private static string? productId;private static readonly Dictionary<string, string> commonFieldsDictionary = new Dictionary<string, string>();

    private static string ProductDimension;

    private static readonly Dictionary<string, string> TrademarkToProductId;

    private static readonly Dictionary<string, string> TrademarkToMarket;

    public static string? GetChannel()
    {
        return productId;
    }

    private static void SetChannel(string? value)
    {
        productId = value;
    }

    private static int pid;


    /// <summary>
    /// Market value from TrademarkToMarket, set once in the static constructor. When the trademark
    /// is null or unknown, it falls back to the value shared by the first trademark group.
    /// </summary>
    private static string _market;

    public static int GetPid()
    {
        return pid;
    }

    private static void SetPid(int value)
    {
        pid = value;
    }

    private static string account;

    public static string Account { get => account; private set => account = value; }

    /// <summary>
    /// Raised by RefreshAccount with the login result. Changes go through the CAS loops below,
    /// never a plain += or -=.
    /// </summary>
    private static event Action<bool> AccountChangedEvent;

    /// <summary>
    /// Lock-free add: it reads the current delegate, builds a combined one and swaps it in only if
    /// the field still holds what was read. If another thread changed the field in between,
    /// CompareExchange returns the newer value and the loop retries with it. Combine with a null
    /// current gives just the added action.
    /// </summary>
    public static void AddLoginHandler(Action<bool> action)
    {
        Action<bool> handler = AccountChangedEvent;
        Action<bool> current;
        do
        {
            current = handler;
            Action<bool> combined = (Action<bool>) Delegate.Combine(current, action);
            handler = Interlocked.CompareExchange(ref AccountChangedEvent, combined, current);
        } while (handler != current);
    }


    /// <summary>
    /// Same compare-and-swap retry as AddLoginHandler. Removing an action that is not subscribed
    /// makes Delegate.Remove return the same delegate, so the swap succeeds and nothing changes.
    /// </summary>
    public static void RemoveLoginHandler(Action<bool> action)
    {
        Action<bool> handler = AccountChangedEvent;
        Action<bool> current;
        do
        {
            current = handler;
            Action<bool> remaining = (Action<bool>) Delegate.Remove(current, action);
            handler = Interlocked.CompareExchange(ref AccountChangedEvent, remaining, current);
        } while (handler != current);
    }

    public static void InvokeLoginHandlers()
    {
        try
        {
            if (AccountChangedEvent != null)
            {
                Delegate[] invokes = AccountChangedEvent.GetInvocationList();
                if (null != invokes && invokes.Length > 0)
                {
                    for (int i = 0; i < invokes.Length; i++)
                    {
                        var action = invokes[i] as Action<bool>;
                        if (null != action)
                        {
                            RemoveLoginHandler(action);
                        }
                    }
                }
            }
        }
        catch (Exception)
        { }
    }

    /// <summary>
    /// Only forwards to NamedPipeGA.InitPipe. The parameter hides the static productId field and
    /// does not change it.
    /// </summary>
    public static void InitializeChannel(string productId, Version currentVersion)
    {
        NamedPipeGA.Instance.InitPipe(productId, currentVersion);
    }

    /// <summary>
    /// Rebuilds the common fields with a network-status value picked by
    /// PurchaseFlow.HasEntitlement(). It chooses between the same two values RefreshAccount uses.
    /// </summary>
    public static void ReportAppStart()
    {
        NetWorkGAAction(PurchaseFlow.HasEntitlement() ? RuntimeGuard.dpy(2051030423) : RuntimeGuard.dpy(2051030458));
    }

    /// <summary>
    /// 账户状态改变时，调用一次
    /// </summary>
    public static void RefreshAccount()
    {
        // The returned flag picks the status value below and is passed to subscribers. The out
        // account replaces Account even when the flag is false.
        var isLogin = PurchaseFlow.HasEntitlementWithEmail(out string account);

        Account = account;
        // Pid is refreshed on every account change, so later reports carry the current PidProvider
        // value.
        SetPid(PidProvider.Instance().GetPID());
        // Runs after Account and pid are updated and before subscribers are notified. Handlers
        // that report from inside the event therefore see the rebuilt common fields and dimension.
        NetWorkGAAction(isLogin ? RuntimeGuard.dpy(2051030423) : RuntimeGuard.dpy(2051030458));

        AccountChangedEvent?.Invoke(isLogin);
    }

    /// <summary>
    /// 设置GA平台公共字段的值，必须在埋点使用前设置，
    /// 并且必须在设备唯一码和登录状态更改后重新设置GA平台公共字段的值
    /// </summary>
    private static void NetWorkGAAction(string netStatus)
    {
        var appInfo= AppInfo.Instance;
        try
        {
            // Writes by index, which overwrites existing keys, so repeated calls keep the same key
            // set and only change values. If any step throws, the fields written before it stay
            // and ProductDimension keeps its previous value.
            commonFieldsDictionary[RuntimeGuard.dpy(2051030334)] = appInfo.Version3;
            commonFieldsDictionary[RuntimeGuard.dpy(2051030272)] = GetChannel();
            commonFieldsDictionary[RuntimeGuard.dpy(2051030282)] = AnalyticsReporter2.GetMemoryLevelText();
            commonFieldsDictionary[RuntimeGuard.dpy(2051030300)] = netStatus;
            // This constant field goes into the dictionary but is not part of the dimension string
            // built below.
            commonFieldsDictionary[RuntimeGuard.dpy(2051023590)] = RuntimeGuard.dpy(2051069460);
            commonFieldsDictionary[RuntimeGuard.dpy(2051023592)] = LanguageService.Instance.RegLanName;
            commonFieldsDictionary[RuntimeGuard.dpy(2051023602)] = AppInfo.GetFileVersion();
            commonFieldsDictionary[RuntimeGuard.dpy(2051023556)] = AppConfig.Instance.EnableABTest == 0 ? RuntimeGuard.dpy(2051069942) : RuntimeGuard.dpy(2051069471);
            // In FollowSystem mode, the effective dark or light theme decides the value. Any mode
            // other than FollowSystem or Dark takes the default branch.
            commonFieldsDictionary[RuntimeGuard.dpy(2051032361)] = ThemeManager.Instance.CurrentMode switch
            {
                ThemeMode.FollowSystem => ThemeManager.Instance.CurThemeType == ThemeType.Dark ? RuntimeGuard.dpy(2051069876) : RuntimeGuard.dpy(2051069915),
                ThemeMode.Dark => RuntimeGuard.dpy(2051069910),
                _ => RuntimeGuard.dpy(2051069890)
            };
            commonFieldsDictionary[RuntimeGuard.dpy(2051025237)] = _market;
            commonFieldsDictionary[RuntimeGuard.dpy(2051069830)] = SystemInfo.GetPlatformCode();

            // Joins ten of the common fields, in a fixed order, with a fixed separator before each
            // one. Values are read back from the dictionary, so a null channel or status becomes
            // an empty piece in the string.
            var dimension = RuntimeGuard.dpy(2051069843) + commonFieldsDictionary[RuntimeGuard.dpy(2051030334)] + RuntimeGuard.dpy(2051069799) +
                            commonFieldsDictionary[RuntimeGuard.dpy(2051030272)] + RuntimeGuard.dpy(2051069803) +
                            commonFieldsDictionary[RuntimeGuard.dpy(2051030282)] + RuntimeGuard.dpy(2051069823) +
                            commonFieldsDictionary[RuntimeGuard.dpy(2051030300)] + RuntimeGuard.dpy(2051069763) +
                            commonFieldsDictionary[RuntimeGuard.dpy(2051023592)] + RuntimeGuard.dpy(2051069788) +
                            commonFieldsDictionary[RuntimeGuard.dpy(2051023602)] + RuntimeGuard.dpy(2051069728) +
                            commonFieldsDictionary[RuntimeGuard.dpy(2051023556)] + RuntimeGuard.dpy(2051069748) +
                            commonFieldsDictionary[RuntimeGuard.dpy(2051025237)] + RuntimeGuard.dpy(2051069754) +
                            commonFieldsDictionary[RuntimeGuard.dpy(2051069830)] + RuntimeGuard.dpy(2051069713) +
                            commonFieldsDictionary[RuntimeGuard.dpy(2051032361)];
            // Assigned only after the whole string is built, so a failure part way leaves the old
            // dimension in place.
            ProductDimension = dimension;
        }
        catch
        {
        }
    }

    #region Call NamedPipeGA
    /// <summary>
    /// Not wrapped in try/catch like the core-event methods, so a failure in GAReport reaches the
    /// caller. isExit is passed through unchanged.
    /// </summary>
    public static void ReportActionWithExit(EventCategory commondity, AnalyticsEvent action, string label, bool isExit)
    {
        NamedPipeGA.Instance.GAReport(new GAPipeMsg
        {
            GAType = GAType.GAEvent,
            IsExit = isExit,
            Info = new GAInfo
            {
                Pid = GetPid(),
                Category = commondity.ToString(),
                Action = getActionName(commondity, action),
                Label = label,
                Dimension = ProductDimension,
                CommonFields = commonFieldsDictionary,
                Account = Account
            }
        });
    }

    /// <summary>
    /// Sends category and action strings as given, with no enum conversion and no prefix removal.
    /// </summary>
    public static void ReportActionEvent(string category, string action, string label)
    {
        NamedPipeGA.Instance.GAReport(new GAPipeMsg
        {
            GAType = GAType.GAEvent,
            IsExit = false,
            Info = new GAInfo
            {
                Pid = GetPid(),
                Category = category,
                Action = action,
                Label = label,
                Dimension = ProductDimension,
                CommonFields = commonFieldsDictionary,
                Account = Account
            }
        });
    }

    /// <summary>
    /// Sends a label dictionary as Labels with type GAEventWithLabels. The single Label field is
    /// left unset.
    /// </summary>
    public static void ReportLabelsEvent(EventCategory commodity, AnalyticsEvent action, Dictionary<string, string> label)
    {
        NamedPipeGA.Instance.GAReport(new GAPipeMsg
        {
            GAType = GAType.GAEventWithLabels,
            IsExit = false,
            Info = new GAInfo
            {
                Pid = GetPid(),
                Category = commodity.ToString(),
                Action = getActionName(commodity, action),
                Labels = label,
                Dimension = ProductDimension,
                CommonFields = commonFieldsDictionary,
                Account = Account
            }
        });
    }


    /// <summary>
    /// Reports a GAGeneral event with the caller's sync and exit flags. EventType is lower-cased
    /// only for EventLevel.Event, so Event becomes "event" while other levels keep their enum
    /// names. Exceptions are swallowed.
    /// </summary>
    public static void ReportCoreEventSynced(OperationKind coreFunc, EventLevel eventType, int stepNum, EventCategory commondity, AnalyticsEvent action, Dictionary<string, string> label, bool isSync, bool isExit)
    {
        try
        {
            NamedPipeGA.Instance.GAReport(new GAPipeMsg
            {
                GAType = GAType.GAGeneral,
                IsSync = isSync,
                IsExit = isExit,
                Info = new GAInfo
                {
                    Pid = GetPid(),
                    Category = commondity.ToString(),
                    Action = getActionName(commondity, action),
                    Labels = label,
                    Label = null,
                    StepNum = stepNum,
                    EventType = eventType == EventLevel.Event ? eventType.ToString().ToLower() : eventType.ToString(),
                    CoreFuncName = coreFunc.ToString(),
                    Dimension = ProductDimension,
                    CommonFields = commonFieldsDictionary,
                    Account = Account
                }
            });
        }
        catch
        {
        }
    }

    /// <summary>
    /// Single-label form of a core event: StepNum is fixed at 0, and it is never sync or exit.
    /// </summary>
    public static void ReportCoreEventLabel(OperationKind coreFunc, EventLevel eventType, EventCategory commondity, AnalyticsEvent action, string label)
    {
        try
        {
            NamedPipeGA.Instance.GAReport(new GAPipeMsg
            {
                GAType = GAType.GAGeneral,
                IsSync = false,
                IsExit = false,
                Info = new GAInfo
                {
                    Pid = GetPid(),
                    Category = commondity.ToString(),
                    Action = getActionName(commondity, action),
                    Label = label,
                    StepNum = 0,
                    EventType = eventType == EventLevel.Event ? eventType.ToString().ToLower() : eventType.ToString(),
                    CoreFuncName = coreFunc.ToString(),
                    Dimension = ProductDimension,
                    CommonFields = commonFieldsDictionary,
                    Account = Account
                }
            });
        }
        catch { }
    }

    /// <summary>
    /// Reports a page view as a GAGeneral event with StepNum 1, event type "event" and
    /// OperationKind.Null as the core function name.
    /// </summary>
    public static void ReportPageEvent(string category, string action, Dictionary<string, string> label)
    {
        try
        {
            NamedPipeGA.Instance.GAReport(new GAPipeMsg
            {
                GAType = GAType.GAGeneral,
                IsSync = false,
                IsExit = false,
                Info = new GAInfo
                {
                    Pid = GetPid(),
                    Category = category,
                    Action = action,
                    Labels = label,
                    Label = null,
                    StepNum = 1,
                    EventType = EventLevel.Event.ToString().ToLower(),
                    CoreFuncName = OperationKind.Null.ToString(),
                    Dimension = ProductDimension,
                    CommonFields = commonFieldsDictionary,
                    Account = Account
                }
            });
        }
        catch
        {
        }
    }

    /// <summary>
    /// Same message as ReportCoreEventSynced but without setting IsSync, so that field keeps
    /// GAPipeMsg's default.
    /// </summary>
    public static void ReportCoreEvent(OperationKind coreFunc, EventLevel eventType, int stepNum, EventCategory commondity, AnalyticsEvent action, Dictionary<string, string> labels)
    {
        try
        {
            NamedPipeGA.Instance.GAReport(new GAPipeMsg
            {
                GAType = GAType.GAGeneral,
                IsExit = false,
                Info = new GAInfo
                {
                    Pid = GetPid(),
                    Category = commondity.ToString(),
                    Action = getActionName(commondity, action),
                    Labels = labels,
                    Label = null,
                    StepNum = stepNum,
                    EventType = eventType == EventLevel.Event ? eventType.ToString().ToLower() : eventType.ToString(),
                    CoreFuncName = coreFunc.ToString(),
                    Dimension = ProductDimension,
                    CommonFields = commonFieldsDictionary,
                    Account = Account
                }
            }
            );
        }
        catch
        {
        }

    }

    /// <summary>
    /// Skips the shared context: the caller gives the dimension and common fields, and productId
    /// goes to GA4Id. Pid and Account still come from this class.
    /// </summary>
    public static void ReportRawEvent(string productId, string category, string action, string label,
        string dimension, Dictionary<string, string> commonFields)
    {
        NamedPipeGA.Instance.GAReport(new GAPipeMsg
        {
            GAType = GAType.GAReportDirectly,
            IsExit = false,
            Info = new GAInfo
            {
                Pid = GetPid(),
                GA4Id = productId,
                Category = category,
                Action = action,
                Label = label,
                Dimension = dimension,
                CommonFields = commonFields,
                Account = Account
            }
        });
    }
    /// <summary>
    /// Sends only the login flag. No GAInfo is attached.
    /// </summary>
    public static void ReportLoginState(bool isLogin)
    {
        NamedPipeGA.Instance.GAReport(new GAPipeMsg
        {
            GAType = GAType.GAReportLoginStatus,
            IsExit = false,
            IsLogin = isLogin
        });
    }

    public static void ReportCracked()
    {
        NamedPipeGA.Instance.GAReport(new GAPipeMsg
        {
            GAType = GAType.GAReportCrackProduct,
            IsExit = false,
            IsCracked = true
        });
    }

    /// <summary>
    /// Removes the category name and one following character from the front of the action enum
    /// name. For example, category Home (4 chars) and action Home_Open give position 5, and the
    /// result is "Open".
    /// </summary>
    private static string getActionName(EventCategory commondity, AnalyticsEvent action)
    {
        var actionName = action.ToString();
        int position = commondity.ToString().Length + 1;
        // If the action name is no longer than the prefix, it is returned whole, so Substring
        // never goes out of range.
        if (position >= actionName.Length)
            return actionName;
        return actionName.Substring(position);
    }

    #endregion
}

/// <summary>
/// Adapts ILogBase to ProcessHelper's static logging calls.
/// </summary>
public sealed class LogBridge: ILogBase
{
    /// <summary>
    /// Passes the exception before the message, which is the order ProcessHelper.LogError takes.
    /// </summary>
    public void Error(string message, Exception ex)
    {
        ProcessHelper.LogError(ex, message);
    }

    public void Info(string message, params object[] args)
    {
        // A null message is dropped silently and nothing is logged.
        if (message is null)
        {
            return;
        }

        ProcessHelper.LogInfo(message);
    }

    public void Log(object message, LogLevel level = LogLevel.Info)
    {
        if (message is null)
        {
            return;
        }

        // Every level uses the same format string around the message. Only the ProcessHelper
        // method chosen differs.
        switch (level)
        {
            case LogLevel.Debug:
                ProcessHelper.LogDebug(string.Format(RuntimeGuard.dpy(2051039829), message));
                break;
            case LogLevel.Error:
                ProcessHelper.LogError(string.Format(RuntimeGuard.dpy(2051039829), message));
                break;
            case LogLevel.Fatal:
                ProcessHelper.LogFatal(string.Format(RuntimeGuard.dpy(2051039829), message));
                break;
            case LogLevel.Info:
                ProcessHelper.LogInfo(string.Format(RuntimeGuard.dpy(2051039829), message));
                break;
            case LogLevel.Warn:
                ProcessHelper.LogWarn(string.Format(RuntimeGuard.dpy(2051039829), message));
                break;
            // Any level outside the five handled ones is logged as Info.
            default:
                ProcessHelper.LogInfo(string.Format(RuntimeGuard.dpy(2051039829), message));
                break;
        }
    }
}
