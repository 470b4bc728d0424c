// Stand-in for the maker's TSCommon library (the product's ids and its web links). Written from
// the app's callers only. The ids are read from the program's .config appSettings (PID, MainPID,
// UpdatePID); an unset or unreadable id is 0. The product, purchase and renew links it would open
// do nothing here.
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;

namespace TSCommon
{
    public enum ProductLinkType
    {
        Default,
        buy,
        Buy,
        Renew,
        Upgrade_PE,
        License,
        ThanksRegister,
        Help,
        HelpCenter,
        FAQ,
        Support,
        Support_NXZ,
        CustomerCenter,
        OrderFAQ,
        UserAgreementCN,
        PrivacyPolicyCN,
        Privacy,
        EditPassword,
        TSPassportPrice,
        DebProductPage,
        MyNetdiskVIP,
        UserOpRefresh
    }

    public enum StartupUrl
    {
        None,
        Buy,
        Upgrade
    }

    public static class StartupUrlHelper
    {
        /// <summary>No buy or upgrade page is opened at start.</summary>
        public static StartupUrl CheckOnStart(int mainPid, string arg1, string arg2, string arg3)
        {
            return StartupUrl.None;
        }
    }

    /// <summary>
    /// The updater's notifications; no update is ever found here, so they are never raised.
    /// </summary>
    public sealed class UpdaterNotifier
    {
        private static readonly UpdaterNotifier instance = new UpdaterNotifier();

        public static UpdaterNotifier Instance() => instance;

        public event System.EventHandler DownloadBeginHandler;

        public event System.EventHandler UpdaterInstallWillRelanchHandler;
    }

    public sealed class PidProvider
    {
        private static readonly PidProvider instance = new PidProvider();

        public static PidProvider Instance()
        {
            return instance;
        }

        public int GetPID()
        {
            return Read("PID");
        }

        public int GetMainPID()
        {
            return Read("MainPID");
        }

        public int GetUpdatePID()
        {
            return Read("UpdatePID");
        }

        /// <summary>The ids that are set, without repeats.</summary>
        public List<int> GetAllPIDs()
        {
            return new[] { GetPID(), GetMainPID(), GetUpdatePID() }.Where(x => x > 0).Distinct().ToList();
        }

        /// <summary>No link is opened here, so there is no language to keep for one.</summary>
        public void ChangedLanguage(CultureInfo culture)
        {
        }

        /// <summary>The product's home address is not known here.</summary>
        public string GetHomeAddressForAboutShow()
        {
            return string.Empty;
        }

        /// <summary>Purchase and product links do nothing.</summary>
        public void JumpLink(ProductLinkType linkType, string param, string placement = null)
        {
        }

        private static int Read(string key)
        {
            try
            {
                int value;
                return int.TryParse(ConfigurationManager.AppSettings[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
            }
            catch (ConfigurationErrorsException)
            {
                return 0;
            }
        }
    }
}
