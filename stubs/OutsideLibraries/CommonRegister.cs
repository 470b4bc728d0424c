// Stand-in for the maker's CommonRegister library (the register/buy window of the NXZ editions,
// its resources and the link callbacks it raises). Written from the app's callers only. It always
// refuses: nobody is registered, there is no user, registration fails, and the register window it
// would show does not exist here, so nothing is shown and no callback is raised.
using System;
using System.Globalization;
using System.Windows;
using CommonRegister.Models;
using CommonRegister.ViewModels;
using TS.Base;

namespace DllWrapper.Register
{
    public enum RegisterResult
    {
        Success = 0,
        Failed = 1
    }
}

namespace CommonRegister.Models
{
    /// <summary>The product description read from ProductInfo.json.</summary>
    public sealed class ProductInfo
    {
    }
}

namespace CommonRegister.ViewModels
{
    public enum EnumBuyType
    {
        Buy
    }

    public sealed class RegisterInfoModel
    {
        public string RegisterEmail { get; set; }
    }
}

namespace CommonRegister.Helpers
{
    public sealed class RegisterAuthInfo
    {
        public int? total_pcs { get; set; }
    }

    public sealed class RegisterUserInfo
    {
        public string email { get; set; }

        public RegisterAuthInfo auth { get; set; }
    }

    public static class NewRegisterBuyHelper
    {
        /// <summary>The account servers are not known here.</summary>
        public static readonly string CnDomain = string.Empty;

        public static readonly string OutsideDomain = string.Empty;

        public static string AccountDomain { get; set; }

        public static bool IsRegisted
        {
            get { return false; }
        }

        public static RegisterUserInfo UserInfo
        {
            get { return null; }
        }

        public static void ShowRegister()
        {
        }

        public static void ShowRegister(string email, string code)
        {
        }

        public static bool AotoRegisterAccountSystem(string email, string code)
        {
            return false;
        }

        public static void AutoLogon()
        {
        }

        public static void LogoutAndClearAccountInfo()
        {
        }
    }

    /// <summary>The callbacks the register window raises; it never does here.</summary>
    public static class CommonUrlAction
    {
        public static event Action<EnumBuyType> BuyProductAction;

        public static event Action CustomerCenterAction;

        public static event Action SupportAction;

        public static event Action OrderFAQAction;

        public static event Action RegisterQueryAction;

        public static event Action ThanksRegisterAction;

        public static event Action UnRegisterSuccessAction;

        public static event Action<DllWrapper.Register.RegisterResult, RegisterInfoModel> RegisterStateChangedAction;

        public static event Action<string, string, string> GACollectAction;

        public static Action<string> OpenBrowserAction { get; set; }

        public static IHttpRequestBase HttpRequest { get; private set; }

        public static void InitHttpRequest(IHttpRequestBase request)
        {
            HttpRequest = request;
        }
    }

    /// <summary>Images, texts and services the register window would use.</summary>
    public static class ResourceDictionaryHelper
    {
        public static ILogBase Logger { get; private set; }

        public static ProductInfo ProductInfo { get; private set; }

        public static void InitLogger(ILogBase logger, bool debug)
        {
            Logger = logger;
        }

        public static void InitProductInfo(ProductInfo info)
        {
            ProductInfo = info;
        }

        public static void InitLanguageResource(CultureInfo culture)
        {
        }

        public static void SetSuccessImagePath(string path)
        {
        }

        public static void SetErrorImagePath(string path)
        {
        }

        public static void SetLogonBanner(UIElement banner)
        {
        }

        public static void SetLogonSuccess(bool success, Action callback)
        {
        }
    }
}
