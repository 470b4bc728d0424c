// Stand-in for the maker's TSEmbeddedPurchase library (the purchase dialog built into the NXZ
// editions and its payment set-up). Written from the app's callers only. The init helpers keep what
// they are handed; the payment environments are not set up and the purchase dialog does nothing,
// so no purchase is made and none of its callbacks is raised.
using System;
using System.Windows.Media;
using TS.Base;
using TSEmbeddedPurchase.Services;

namespace TSEmbeddedPurchase.Services
{
    /// <summary>The registration the purchase dialog asks the program about.</summary>
    public interface IRegisters
    {
        bool IsRegister { get; }

        bool IsEmailRegister { get; }

        string GetRegisterPhone();

        bool IPhoneRegister(string phone);

        void SetPhoneOnRegisterWin(string phone);

        void SetEmailAndCodeOnRegisterWin(string email, string code);

        bool IEmailAndCodeRegister(string email, string code);
    }

    /// <summary>Where the purchase dialog reports its events.</summary>
    public interface IGABase
    {
        void SendEvent(string category, string action, string label);
    }

    public static class SDK360_PayServer
    {
        public static void InitializeEnv(string appKey, ulong flags)
        {
        }
    }

    public static class Lenovo_PayServer
    {
        public static void InitializeEnv()
        {
        }
    }
}

namespace TSEmbeddedPurchase.Helpers
{
    public static class TSChinesePurchaseInitHelper
    {
        public static event Action FeedBackFunc;

        public static event Action JumpWebBuyFunc;

        public static event Action UserAgreementFunc;

        public static event Action PrivacyPolicyFunc;

        public static event Action UserRegisterSuccesFunc;

        public static ILogBase Logger { get; private set; }

        public static IGABase GA { get; private set; }

        public static IRegisters Registers { get; private set; }

        public static IHttpRequestBase NetworkRequests { get; private set; }

        public static void InitLogger(ILogBase logger)
        {
            Logger = logger;
        }

        public static void InitGABase(IGABase ga)
        {
            GA = ga;
        }

        public static void InitRegisters(IRegisters registers)
        {
            Registers = registers;
        }

        public static void InitNetworkRequests(IHttpRequestBase requests)
        {
            NetworkRequests = requests;
        }
    }

    public static class TSResourceResetHelper
    {
        public static int ProductMinPid { get; private set; }

        public static FontFamily FontFamily { get; private set; }

        public static DrawingImage WinBanner { get; private set; }

        public static void SetProductMinPid(int pid)
        {
            ProductMinPid = pid;
        }

        public static void SetFontFamily(FontFamily fontFamily)
        {
            FontFamily = fontFamily;
        }

        public static void SetWinBannerIoc(DrawingImage banner)
        {
            WinBanner = banner;
        }
    }

    public static class TSChinesePurchaseBaseHelper
    {
        /// <summary>The purchase dialog does nothing.</summary>
        public static void ShowPurchaseDialog()
        {
        }
    }
}
