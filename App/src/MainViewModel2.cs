/*
 * Acts as the main window's view model: it holds the bindable state for the title bar, menu, tips,
 * guides and scan history, and exposes a command for each user action. OnWindowLoaded starts
 * everything. It builds the language list, queues InitRegister on the dispatcher to wire
 * registration and account callbacks, and starts StartupCheck. StartupCheck loads disks behind a
 * progress value and then calls RegisterMessages, which subscribes to messenger traffic and starts
 * the update and history loads. The register, login and entitlement callbacks all pass through
 * ApplyRegisterState and then UpdatePCUpgradeInfo. Flags that background tasks touch are kept in
 * long fields and read and written through Interlocked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AccountCenterV3.Services;
using AccountCenterV3.Services.Interfaces;
using App;
using CommonRegister.Helpers;
using CommonRegister.ViewModels;
using FeedbackCommon;
using FeedbackCommon.Helpers;
using TS.Common.Helper;
using TS.Language;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;
using TS.MvvmLight.Threading;
using TSCommon;
using SytaRel.Helper;
using SytaRel.Models;
using SytaRel.Utils;

public sealed partial class MainViewModel2 : ViewModelBase
{
	private bool _isBuyHover;

	private bool _enableMain = true;

	private bool _enableHistory = true;

	private bool _isCoverMenu;

	private bool _isOpenAiGuide;

	private List<SelectedLanguageItem> _languageItems;

	private bool _isMenuChecked;

	private bool _logined;

	private bool _isRegsitered;

	private bool _isFreeShared;

	private bool _isCheckConnection = true;

	private TaskEvent _topTipsType = TaskEvent.Start;

	private object _topTipsObject;

	private HelpTopic _tipsType;

	private object _tipObject;

	private ProgressKind _secondTipsType;

	private object _secondTipsObject;

	private ScanGuideKind _guideTipsType;

	private object _guideTipsObject;

	private ViewMode _scanGuideStep;

	private double _hotProgress;

	private bool _isDisplayGuide;

	private bool _isDisplayRaidGuide;

	/// <summary>
	/// Stored as a long so that Interlocked can read and write it from background tasks and the UI
	/// thread; 1 means disconnected and 0 means connected.
	/// </summary>
	private long _isDisconnected;

	private long _isDeviceDisconnected;

	private long _isOpenFreeSharing;

	private bool _isShareRu;

	private bool _isOpenHistory;

	private ObservableCollection<ScanHistory> _scanHistorys;

	private SourceKind _menuType;

	private List<TypeTreeNode> _homeGuideInfos;

	private List<TypeTreeNode> _scanGuideInfos;

	private bool _showPCUpgrade;

	private bool _showPCUpgradeIcon;

	/// <summary>
	/// Holds a RegisterResultCode as a long for Interlocked access. It is read by
	/// UpdatePCUpgradeInfo to decide whether the upgrade check runs.
	/// </summary>
	private long _registerResult = 99L;

	private long _userEmailAuth;

	/// <summary>
	/// Re-entrance guard for Buy. It is set on entry and cleared in a finally block, so it only
	/// blocks a nested Buy call while one is still running.
	/// </summary>
	private bool _isClickBuy;

	/// <summary>
	/// Goods data that ShowPCUpgradeDialog passes to DialogHelper.ShowGoodsDialog.
	/// </summary>
	private GoodsInfo _goodsInfo;

	/// <summary>
	/// Every command here is an expression-bodied property, so each read creates a new
	/// DelegateCommand. A binding keeps the instance it read. This command can execute only while
	/// LanguageItems is still null, which means before InitLanguages has filled the list.
	/// </summary>
	public DelegateCommand ExecuteWindowLoaded => new DelegateCommand(OnWindowLoaded, CanLoadWindow);

	public DelegateCommand ExecuteMaximizeWindow => new DelegateCommand(ToggleMaximize);

	public DelegateCommand ExecuteOpenProgram => new DelegateCommand(OpenProgram);

	public DelegateCommand ExecuteExitProgram => new DelegateCommand(ExitProgram);

	/// <summary>
	/// The can-execute delegate CloseMenuAndAllow clears IsMenuChecked as a side effect and always
	/// returns true. Commands that use it close the menu whenever their availability is queried,
	/// and they are never disabled.
	/// </summary>
	public DelegateCommand<object> ExecuteLanguageChanged => new DelegateCommand<object>(ChangeLanguage, CloseMenuAndAllow);

	public DelegateCommand<object> ExecuteBuy => new DelegateCommand<object>(Buy, CloseMenuAndAllow);

	public DelegateCommand ExecuteOpenDiscountCode => new DelegateCommand(OpenDiscountCode);

	public DelegateCommand ExecuteOpenHistory => new DelegateCommand(OpenHistory);

	public DelegateCommand ExecuteImportExportHistory => new DelegateCommand(ImportExportHistory);

	public DelegateCommand<object> ExecuteHistoryChanged => new DelegateCommand<object>(SelectHistory);

	public DelegateCommand<object> ExecuteDeleteHistory => new DelegateCommand<object>(DeleteHistory);

	public DelegateCommand ExecuteClickMenu => new DelegateCommand(ClickMenu);

	public DelegateCommand<object> ExecuteRegister => new DelegateCommand<object>(Register, CloseMenuAndAllow);

	public DelegateCommand ExecuteHelp => new DelegateCommand(OpenHelp, CloseMenuAndAllow);

	public DelegateCommand ExecuteHelpCenter => new DelegateCommand(OpenHelpCenter, CloseMenuAndAllow);

	public DelegateCommand<object> ExecuteFeedback => new DelegateCommand<object>(Feedback, CloseMenuAndAllow);

	public DelegateCommand ExecuteLookLog => new DelegateCommand(LookLog, CloseMenuAndAllow);

	public DelegateCommand<object> ExecuteCheckUpdate => new DelegateCommand<object>(CheckUpdate, CloseMenuAndAllow);

	public DelegateCommand ExecuteAbout => new DelegateCommand(ShowAbout, CloseMenuAndAllow);

	public DelegateCommand<object> ExecuteThemeChanged => new DelegateCommand<object>(ChangeTheme, CloseMenuAndAllow);

	public DelegateCommand ExecuteDisplayFailGuide => new DelegateCommand(DisplayFailGuide);

	public DelegateCommand ExecuteDisplayRaidFailGuide => new DelegateCommand(ShowRaidFailTips);

	public DelegateCommand ExecuteCancelTopTips => new DelegateCommand(CancelTopTips);

	public DelegateCommand ExecuteCancelSecondTips => new DelegateCommand(CancelSecondTips);

	public DelegateCommand ExecuteCancelTips => new DelegateCommand(CancelTips);

	public DelegateCommand ExecuteCancelGuideTips => new DelegateCommand(CancelGuideTips);

	public DelegateCommand ExecuteDeviceStop => new DelegateCommand(StopDevice);

	public DelegateCommand ExecuteDeviceRetry => new DelegateCommand(RetryDevice);

	public DelegateCommand ExecuteOpenDiskManagement => new DelegateCommand(OpenDiskManagement);

	public DelegateCommand ExecuteOpenDiskConnection => new DelegateCommand(OpenDiskConnection);

	public DelegateCommand ExecuteOpenDiskSolution => new DelegateCommand(OpenDiskSolution);

	public DelegateCommand ExecuteUltDataLink => new DelegateCommand(OpenUltDataLink);

	public DelegateCommand ExecuteAdvancedRepair => new DelegateCommand(AdvancedRepair);

	public DelegateCommand<object> ExecuteUseGuide => new DelegateCommand<object>(UseGuide);

	public DelegateCommand ExecuteOpenFreeShare => new DelegateCommand(OpenFreeShare);

	public DelegateCommand<object> ExecuteOpenFreeShareLink => new DelegateCommand<object>(OpenFreeShareLink);

	public DelegateCommand<object> ExecuteLastResultScan => new DelegateCommand<object>(LastResultScan);

	public DelegateCommand ExecuteCloseLastScan => new DelegateCommand(CloseLastScan);

	public DelegateCommand<object> ExecuteAIGuideExpanded => new DelegateCommand<object>(AIGuideExpanded);

	public DelegateCommand ExecuteCreateCrash => new DelegateCommand(CreateCrash);

	public DelegateCommand ExecuteRecoveryLearnMore => new DelegateCommand(RecoveryLearnMore);

	public DelegateCommand ExecuteCustomerCenter => new DelegateCommand(OpenCustomerCenter);

	public DelegateCommand ExecuteAICustomer => new DelegateCommand(OpenAICustomer);

	public DelegateCommand<object> ExecuteShowPCUpgrade => new DelegateCommand<object>(ShowPCUpgradeDialog);

	public DelegateCommand ExecuteShowPCUpgradeIcon => new DelegateCommand(ShowUpgradeIcon);

	public DelegateCommand<object> ExecuteFreeBuy => new DelegateCommand<object>(FreeBuy);

	public DelegateCommand<object> ExecuteUltdataDetail => new DelegateCommand<object>(ShowUltdataDetail);

	public bool IsBuyHover
	{
		get
		{
			return _isBuyHover;
		}
		set
		{
			// Like the other plain properties in this class, the setter raises PropertyChanged
			// only when the value actually changes. Reference-typed properties compare by
			// reference, so assigning the same object again raises nothing.
			if (_isBuyHover != value)
			{
				_isBuyHover = value;
				RaisePropertyChanged("IsBuyHover");
			}
		}
	}

	public bool EnableMain
	{
		get
		{
			return _enableMain;
		}
		set
		{
			if (_enableMain != value)
			{
				_enableMain = value;
				RaisePropertyChanged("EnableMain");
			}
		}
	}

	public bool EnableHistory
	{
		get
		{
			return _enableHistory;
		}
		set
		{
			if (_enableHistory != value)
			{
				_enableHistory = value;
				RaisePropertyChanged("EnableHistory");
			}
		}
	}

	public bool IsCoverMenu
	{
		get
		{
			return _isCoverMenu;
		}
		set
		{
			if (_isCoverMenu != value)
			{
				_isCoverMenu = value;
				RaisePropertyChanged("IsCoverMenu");
			}
		}
	}

	public bool IsOpenAiGuide
	{
		get
		{
			return _isOpenAiGuide;
		}
		set
		{
			if (_isOpenAiGuide != value)
			{
				_isOpenAiGuide = value;
				RaisePropertyChanged("IsOpenAiGuide");
				// Any real change also calls RefreshGuideInfos. That collapses every guide node,
				// and when the panel is now open it reports the open to analytics.
				RefreshGuideInfos();
			}
		}
	}

	public List<SelectedLanguageItem> LanguageItems
	{
		get
		{
			return _languageItems;
		}
		set
		{
			if (_languageItems != value)
			{
				_languageItems = value;
				RaisePropertyChanged("LanguageItems");
			}
		}
	}

	public bool IsMenuChecked
	{
		get
		{
			return _isMenuChecked;
		}
		set
		{
			if (_isMenuChecked != value)
			{
				_isMenuChecked = value;
				RaisePropertyChanged("IsMenuChecked");
			}
		}
	}

	public bool Logined
	{
		get
		{
			return _logined;
		}
		set
		{
			if (_logined != value)
			{
				_logined = value;
				RaisePropertyChanged("Logined");
			}
		}
	}

	public bool IsRegsitered
	{
		get
		{
			return _isRegsitered;
		}
		set
		{
			if (_isRegsitered != value)
			{
				_isRegsitered = value;
				RaisePropertyChanged("IsRegsitered");
			}
		}
	}

	public bool IsFreeShared
	{
		get
		{
			return _isFreeShared;
		}
		set
		{
			if (_isFreeShared != value)
			{
				_isFreeShared = value;
				RaisePropertyChanged("IsFreeShared");
			}
		}
	}

	public bool IsCheckConnection
	{
		get
		{
			return _isCheckConnection;
		}
		set
		{
			if (_isCheckConnection != value)
			{
				_isCheckConnection = value;
				RaisePropertyChanged("IsCheckConnection");
			}
		}
	}

	public TaskEvent TopTipsType
	{
		get
		{
			return _topTipsType;
		}
		set
		{
			if (_topTipsType != value)
			{
				_topTipsType = value;
				RaisePropertyChanged("TopTipsType");
			}
		}
	}

	public object TopTipsObject
	{
		get
		{
			return _topTipsObject;
		}
		set
		{
			if (_topTipsObject != value)
			{
				_topTipsObject = value;
				RaisePropertyChanged("TopTipsObject");
			}
		}
	}

	public HelpTopic TipsType
	{
		get
		{
			return _tipsType;
		}
		set
		{
			if (_tipsType != value)
			{
				_tipsType = value;
				RaisePropertyChanged("TipsType");
			}
		}
	}

	public object TipObject
	{
		get
		{
			return _tipObject;
		}
		set
		{
			if (_tipObject != value)
			{
				_tipObject = value;
				RaisePropertyChanged("TipObject");
			}
		}
	}

	public ProgressKind SecondTipsType
	{
		get
		{
			return _secondTipsType;
		}
		set
		{
			if (_secondTipsType != value)
			{
				_secondTipsType = value;
				RaisePropertyChanged("SecondTipsType");
			}
		}
	}

	public object SecondTipsObject
	{
		get
		{
			return _secondTipsObject;
		}
		set
		{
			if (_secondTipsObject != value)
			{
				_secondTipsObject = value;
				RaisePropertyChanged("SecondTipsObject");
			}
		}
	}

	public ScanGuideKind GuideTipsType
	{
		get
		{
			return _guideTipsType;
		}
		set
		{
			if (_guideTipsType != value)
			{
				_guideTipsType = value;
				RaisePropertyChanged("GuideTipsType");
			}
		}
	}

	public object GuideTipsObject
	{
		get
		{
			return _guideTipsObject;
		}
		set
		{
			if (_guideTipsObject != value)
			{
				_guideTipsObject = value;
				RaisePropertyChanged("GuideTipsObject");
			}
		}
	}

	public ViewMode ScanGuideStep
	{
		get
		{
			return _scanGuideStep;
		}
		set
		{
			if (_scanGuideStep != value)
			{
				_scanGuideStep = value;
				RaisePropertyChanged("ScanGuideStep");
			}
		}
	}

	public double HotProgress
	{
		get
		{
			return _hotProgress;
		}
		set
		{
			if (_hotProgress != value)
			{
				_hotProgress = value;
				RaisePropertyChanged("HotProgress");
			}
		}
	}

	public bool IsDisplayGuide
	{
		get
		{
			return _isDisplayGuide;
		}
		set
		{
			if (_isDisplayGuide != value)
			{
				_isDisplayGuide = value;
				RaisePropertyChanged("IsDisplayGuide");
			}
		}
	}

	public bool IsDisplayRaidGuide
	{
		get
		{
			return _isDisplayRaidGuide;
		}
		set
		{
			if (_isDisplayRaidGuide != value)
			{
				_isDisplayRaidGuide = value;
				RaisePropertyChanged("IsDisplayRaidGuide");
			}
		}
	}

	public bool IsDisconnected
	{
		get
		{
			// The getter treats only the stored value 1 as true. The private setter raises
			// PropertyChanged on every assignment, even when the value is unchanged, because it
			// has no equality check.
			return Interlocked.Read(ref _isDisconnected) == 1;
		}
		private set
		{
			Interlocked.Exchange(ref _isDisconnected, value ? 1 : 0);
			RaisePropertyChanged("IsDisconnected");
		}
	}

	public bool IsDeviceDisconnected
	{
		get
		{
			return Interlocked.Read(ref _isDeviceDisconnected) == 1;
		}
		set
		{
			Interlocked.Exchange(ref _isDeviceDisconnected, value ? 1 : 0);
			RaisePropertyChanged("IsDeviceDisconnected");
		}
	}

	public bool IsOpenFreeSharing
	{
		get
		{
			// Unlike the other flags, this one raises no change notification. It is only an
			// internal gate that OpenFreeShareLink uses while its polling task runs.
			return Interlocked.Read(ref _isOpenFreeSharing) == 1;
		}
		set
		{
			Interlocked.Exchange(ref _isOpenFreeSharing, value ? 1 : 0);
		}
	}

	public bool IsShareRu
	{
		get
		{
			return _isShareRu;
		}
		set
		{
			if (_isShareRu != value)
			{
				_isShareRu = value;
				RaisePropertyChanged("IsShareRu");
			}
		}
	}

	public bool IsOpenHistory
	{
		get
		{
			return _isOpenHistory;
		}
		set
		{
			if (_isOpenHistory != value)
			{
				_isOpenHistory = value;
				RaisePropertyChanged("IsOpenHistory");
			}
		}
	}

	public ObservableCollection<ScanHistory> ScanHistorys
	{
		get
		{
			return _scanHistorys;
		}
		set
		{
			if (_scanHistorys != value)
			{
				_scanHistorys = value;
				RaisePropertyChanged("ScanHistorys");
			}
		}
	}

	public SourceKind MenuType
	{
		get
		{
			return _menuType;
		}
		set
		{
			if (_menuType != value)
			{
				_menuType = value;
				RaisePropertyChanged("MenuType");
				// Each real change of the selected menu source is also reported as a function
				// click.
				AnalyticsReporter2.ReportFunctionClick(value);
			}
		}
	}

	public List<TypeTreeNode> HomeGuideInfos
	{
		get
		{
			return _homeGuideInfos;
		}
		set
		{
			if (_homeGuideInfos != value)
			{
				_homeGuideInfos = value;
				RaisePropertyChanged("HomeGuideInfos");
			}
		}
	}

	public List<TypeTreeNode> ScanGuideInfos
	{
		get
		{
			return _scanGuideInfos;
		}
		set
		{
			if (_scanGuideInfos != value)
			{
				_scanGuideInfos = value;
				RaisePropertyChanged("ScanGuideInfos");
			}
		}
	}

	public bool ShowPCUpgrade
	{
		get
		{
			return _showPCUpgrade;
		}
		set
		{
			if (_showPCUpgrade != value)
			{
				_showPCUpgrade = value;
				RaisePropertyChanged("ShowPCUpgrade");
			}
		}
	}

	public bool ShowPCUpgradeIcon
	{
		get
		{
			return _showPCUpgradeIcon;
		}
		set
		{
			if (_showPCUpgradeIcon != value)
			{
				_showPCUpgradeIcon = value;
				RaisePropertyChanged("ShowPCUpgradeIcon");
			}
		}
	}

	public RegisterResultCode RegisterResult
	{
		get
		{
			// The enum is round-tripped through a long. Any numeric value can be stored, including
			// the initial 99.
			return (RegisterResultCode)Interlocked.Read(ref _registerResult);
		}
		private set
		{
			Interlocked.Exchange(ref _registerResult, (long)value);
		}
	}

	public GoodsAuth UserEamilAuth
	{
		get
		{
			return (GoodsAuth)Interlocked.Read(ref _userEmailAuth);
		}
		private set
		{
			Interlocked.Exchange(ref _userEmailAuth, (long)value);
		}
	}

	private void OnWindowLoaded()
	{
		// The registration order matters: history handlers and the Closing handler are each
		// removed before being added, so loading the window again leaves exactly one subscription
		// of each.
		ProcessHelper.LogInfo("UI before InitTSLanguage Thread.");
		TaskbarProgress.StartLongRunning();
		ProcessHelper.LogInfo("UI after InitTSLanguage Thread.");
		RefreshGuideInfos();
		ProcessHelper.LogInfo("UI after AddGuideInfos Thread.");
		InitLanguages();
		// InitRegister is queued on the dispatcher instead of being called directly, so it runs
		// after this load handler has returned.
		Application.Current.Dispatcher.InvokeAsync(InitRegister);
		MainViewModel.Instance.StartBackgroundCheck();
		// StartupCheck is async void. It returns at its first await, so this method finishes
		// before the disks are loaded and before messenger handlers exist.
		StartupCheck();
		ScanHistoryStore.GetInstance().RemoveLoadStartedHandler(OnHistoryLoadStarted);
		ScanHistoryStore.GetInstance().RemoveLoadProgressHandler(new Action<double>(OnHistoryLoadProgress));
		ScanHistoryStore.GetInstance().RemoveLoadCompletedHandler(OnHistoryLoadCompleted);
		ScanHistoryStore.GetInstance().AddLoadStartedHandler(OnHistoryLoadStarted);
		ScanHistoryStore.GetInstance().AddLoadProgressHandler(new Action<double>(OnHistoryLoadProgress));
		ScanHistoryStore.GetInstance().AddLoadCompletedHandler(OnHistoryLoadCompleted);
		Application.Current.MainWindow.Closing -= OnMainWindowClosing;
		Application.Current.MainWindow.Closing += OnMainWindowClosing;
	}

	private void InitLanguages()
	{
		try
		{
			// Removing the handler before adding it keeps a single subscription when InitLanguages
			// runs more than once.
			LanguageSettings.Instance.RemoveLanguageChangedHandler(OnLanguageChanged);
			LanguageSettings.Instance.AddLanguageChangedHandler(OnLanguageChanged);
			List<LanguageItemInfo> languages = LanguageService.Instance.Languages;
			// Languages are sorted by Name and wrapped in SelectedLanguageItem. When the service's
			// list is null, LanguageItems stays null and ExecuteWindowLoaded remains executable.
			LanguageItems = languages?.OrderBy((LanguageItemInfo x) => x.Name).Select((LanguageItemInfo x) => new SelectedLanguageItem
			{
				Name = x.Name,
				Info = x
			}).ToList();
			// Looks up the item already marked as selected. Any exception in this method is
			// swallowed, so a failed build leaves the menu empty rather than stopping the window
			// load.
			SelectedLanguageItem langItem = LanguageItems?.FirstOrDefault((SelectedLanguageItem x) => x.IsSelected);
			if (langItem != null)
			{
				langItem.IsSelected = true;
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Only InitRegister calls this, and only when IsNXZ is set. The two try blocks are
	/// independent, so a failure while building the banner is logged and the callback wiring below
	/// still runs.
	/// </summary>
	[SecurityCritical]
	[HandleProcessCorruptedStateExceptions]
	[SuppressUnmanagedCodeSecurity]
	private void InitAccountCenter()
	{
		try
		{
			ProcessHelper.LogInfo("UI InitTSResources log.");
			PurchaseFlow.InitializePayment();
			ResourceDictionaryHelper.SetSuccessImagePath(RuntimeGuard.dpy(2051048677));
			ResourceDictionaryHelper.SetErrorImagePath(RuntimeGuard.dpy(2051048658));
			GradientStopCollection bannerStops = new GradientStopCollection();
			// The gradient runs from the first colour at offset 0 to the second at 0.462. The
			// final stop repeats the second colour at 1.0, so the right part of the background is
			// flat.
			bannerStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#F1F2F3"), 0.0));
			bannerStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FEFBF9"), 0.462));
			bannerStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FEFBF9"), 1.0));
			string bannerUrl = string.Empty;
			// The banner image address is chosen by app flavour: one for IsNXZ, one for the
			// IsUltFone flag and a default for every other build.
			if (AppInfo.Instance.IsNXZ)
			{
				bannerUrl = "https://resources.peldabex.com/tsvideo/ultdatavideo/ult-built-in/ultdata_pc_xunzhang.png";
			}
			else if (AppInfo.Instance.IsUltFone)
			{
				bannerUrl = "https://resources.peldabex.com/tsvideo/ultdatavideo/ult-built-in/galtanix_pc_en.png";
			}
			else
			{
				bannerUrl = "https://resources.peldabex.com/tsvideo/ultdatavideo/ult-built-in/ultdata_pc_en.png";
			}
			ResourceDictionaryHelper.SetLogonBanner(new Grid
			{
				Background = new LinearGradientBrush(bannerStops),
				SnapsToDevicePixels = true,
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
				Children = 
				{
					new Image
					{
						// The image is fixed at 352 units high and centred. Uniform stretch keeps
						// its aspect ratio inside that height.
						Stretch = Stretch.Uniform,
						Height = 352.0,
						HorizontalAlignment = HorizontalAlignment.Center,
						VerticalAlignment = VerticalAlignment.Center,
						Source = new BitmapImage(new Uri(bannerUrl, UriKind.RelativeOrAbsolute))
					}
				}
			});
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex);
		}
		try
		{
			// Each callback is detached before it is attached, so repeated initialisation never
			// subscribes the same handler twice.
			CommonUrlAction.BuyProductAction -= OnBuyProduct;
			CommonUrlAction.CustomerCenterAction -= OpenCustomerCenter;
			CommonUrlAction.SupportAction -= OpenSupport;
			CommonUrlAction.OrderFAQAction -= OpenOrderFAQ;
			CommonUrlAction.RegisterQueryAction -= OpenRegisterQuery;
			CommonUrlAction.ThanksRegisterAction -= OpenThanksRegister;
			CommonUrlAction.UnRegisterSuccessAction -= OnUnRegisterSuccess;
			CommonUrlAction.RegisterStateChangedAction -= OnRegisterStateChanged;
			CommonUrlAction.GACollectAction -= OnGACollect;
			CommonUrlAction.BuyProductAction += OnBuyProduct;
			CommonUrlAction.CustomerCenterAction += OpenCustomerCenter;
			CommonUrlAction.SupportAction += OpenSupport;
			CommonUrlAction.OrderFAQAction += OpenOrderFAQ;
			CommonUrlAction.RegisterQueryAction += OpenRegisterQuery;
			CommonUrlAction.ThanksRegisterAction += OpenThanksRegister;
			CommonUrlAction.UnRegisterSuccessAction += OnUnRegisterSuccess;
			CommonUrlAction.RegisterStateChangedAction += OnRegisterStateChanged;
			CommonUrlAction.GACollectAction += OnGACollect;
			// This is a plain assignment, not a subscription, so it replaces any browser opener
			// set earlier.
			CommonUrlAction.OpenBrowserAction = delegate(string z)
			{
				Process.Start(z);
			};
			CommonUrlAction.InitHttpRequest(new HttpRequestAdapter());
			ResourceDictionaryHelper.InitLogger(new LogBridge(), false);
			// The account domain follows the same IsNXZ split as the banner.
			NewRegisterBuyHelper.AccountDomain = (AppInfo.Instance.IsNXZ ? NewRegisterBuyHelper.CnDomain : NewRegisterBuyHelper.OutsideDomain);
			// Product info is deserialised from ProductInfo.json in the directory of the entry
			// assembly. A missing or malformed file throws, which is caught and logged below, and
			// AutoLogon is then skipped.
			ResourceDictionaryHelper.InitProductInfo(SerializableHelper.JsonFileDerialize<CommonRegister.Models.ProductInfo>(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "ProductInfo.json")));
			ResourceDictionaryHelper.SetLogonSuccess(false, jxs);
			// Auto-logon comes last, after every callback, the HTTP adapter, the logger and the
			// product info are in place.
			NewRegisterBuyHelper.AutoLogon();
		}
		catch (Exception ex2)
		{
			ProcessHelper.LogError(ex2);
		}
	}

	/// <summary>
	/// A successful login that has no entitlement leaves RegisterResult as it was. It is
	/// overwritten only when an entitlement exists or the login failed. For example, Success with
	/// no entitlement keeps the old code and ApplyRegisterState(false, email) hides the registered
	/// state.
	/// </summary>
	private void OnLoginStateChanged(object sender, LoginStateChangedEventArgs e)
	{
		LoginEventContext context = new LoginEventContext();
		context.owner = this;
		context.eventArgs = e;
		try
		{
			ProcessHelper.LogInfo($"[Register] LoginStateChanged ResultCode:{e.ResultCode},Email:{e?.UserInfo?.Email}");
			MainViewModel.Instance.IsLogined = e.ResultCode == RegisterResultCode.Success;
			// The logged-in flag on the shared MainViewModel is set at once. The UI-side update is
			// queued asynchronously through the context object.
			DispatcherHelper.AsyncRunOnUI(context.UpdateLogined);
			bool flag = PurchaseFlow.HasEntitlement();
			if (flag || e.ResultCode != RegisterResultCode.Success)
			{
				RegisterResult = e.ResultCode;
			}
			ApplyRegisterState(flag, e?.UserInfo?.Email);
			// When an entitlement exists, the account session is logged out and its stored info
			// cleared after the registered state has been applied.
			if (flag)
			{
				NewRegisterBuyHelper.LogoutAndClearAccountInfo();
			}
			// Purchase polling stops whenever the user is not logged in, whatever the entitlement
			// result.
			if (!MainViewModel.Instance.IsLogined)
			{
				PurchaseFlow.StopPolling();
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Maps entitlement directly to a result code: present gives Success, absent gives
	/// EmailNoPurchase. The email found by the entitlement check is passed on, not the one in the
	/// event args.
	/// </summary>
	private void OnEntitlementsChanged(object sender, UserEntitlementsChangedEventArgs e)
	{
		ProcessHelper.LogInfo($"[Register] EntitlementStateChanged Email:{e?.UserInfo?.Email},Permissions.Length:{e?.UserPermissions?.Length}");
		string email;
		bool hasEntitlement = PurchaseFlow.HasEntitlementWithEmail(out email);
		if (hasEntitlement)
		{
			RegisterResult = RegisterResultCode.Success;
		}
		else
		{
			RegisterResult = RegisterResultCode.EmailNoPurchase;
		}
		ApplyRegisterState(hasEntitlement, email);
	}

	private void OnExternalLinkRequested(object sender, ExternalLinkRequestEventArgs e)
	{
		try
		{
			// The CustomerCenter key opens the feedback window and skips the URL logic entirely.
			// The key comparison ignores case.
			if (e.DccKey.Equals("CustomerCenter", StringComparison.OrdinalIgnoreCase))
			{
				PurchaseFlow.ShowFeedback();
				return;
			}
			string url = string.Empty;
			string appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
			// Only the PC_Upgrade key together with the Upgrade-PC source uses the event's own
			// default URL and starts entitlement polling. Any other key opens the buy page built
			// from the product PID.
			if (e.DccKey.Equals("PC_Upgrade", StringComparison.OrdinalIgnoreCase) && e.Source.Equals("Upgrade-PC", StringComparison.OrdinalIgnoreCase))
			{
				PurchaseFlow.UpdateEntitlementsPolling();
				AnalyticsReporter2.ReportBuyClick(PromoCategory.Register, PromoPlacement.Register);
				url = AppendTracking(e.DefaultUrl, e.TrackingCode, appVersion);
			}
			else
			{
				url = AppendTracking("https://ultdata.peldabex.net/buy.htm?product-key=" + PidProvider.Instance().GetPID(), e.TrackingCode, appVersion);
			}
			WebSiteHelper.OpenWebSite(url);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Appends tracking parameters unless the URL is blank, the tracking code is blank, or
	/// utm_term= is already present; in those cases it returns the URL unchanged. For example,
	/// "a/buy?id=1" with code "x7" and version "5.2.1" becomes
	/// "a/buy?id=1&amp;utm_term=x7&amp;utm_content=v5.2.1". Without a "?" the joiner is "?" instead
	/// of "&amp;".
	/// </summary>
	private static string AppendTracking(string defaultUrl, string trackingCode, string appVersion)
	{
		if (string.IsNullOrWhiteSpace(defaultUrl))
		{
			return defaultUrl;
		}
		if (string.IsNullOrWhiteSpace(trackingCode) || defaultUrl.Contains("utm_term="))
		{
			return defaultUrl;
		}
		return defaultUrl + (defaultUrl.Contains("?") ? "&" : "?") + "utm_term=" + trackingCode + (string.IsNullOrWhiteSpace(appVersion) ? string.Empty : ("&utm_content=v" + appVersion));
	}

	private void OnGaNotify(object sender, GaNotifyEventArgs e)
	{
		AnalyticsReporter.ReportPageEvent(e.Category, e.Action, e.Labels);
	}

	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	private void CheckStartupUrl()
	{
		try
		{
			// RunStartupCheck runs this on a long-running background task. Only the Buy and
			// Upgrade results act; every other result does nothing.
			StartupUrl startupUrl = StartupUrlHelper.CheckOnStart(PidProvider.Instance().GetMainPID(), string.Empty, string.Empty, string.Empty);
			if (startupUrl == StartupUrl.Buy)
			{
				PidProvider.Instance().JumpLink(ProductLinkType.Buy, string.Empty);
				// Only the Buy path records the install time and reports the default event.
				AnalyticsReporter2.ReportDefaultEvent();
				ReInfo.Instance.SetInstallTime();
			}
			else if (startupUrl == StartupUrl.Upgrade)
			{
				PidProvider.Instance().JumpLink(ProductLinkType.Upgrade_PE, string.Empty);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Runs on the UI thread from OnWindowLoaded. The await resumes on the captured UI context, so
	/// the code after it and RegisterMessages run on the UI thread.
	/// </summary>
	private async void StartupCheck()
	{
		try
		{
			ProcessHelper.EnsureHelperRunning();
		}
		catch
		{
		}
		// Disk loading and its progress animation run on a dedicated long-running thread. The bool
		// result tells whether startup disks loaded.
		bool isLoaded = await Task.Factory.StartNew<bool>(ShowStartupProgress, TaskCreationOptions.LongRunning);
		try
		{
			AnalyticsReporter.ReportActionWithExit(EventCategory.PC, AnalyticsEvent.PC_LibraryVer, AppInfo.GetFileVersion(), false);
			DiskScanner diskScanner = DiskScanner.Instance;
			// File-system tooling is disabled when any local partition is the system partition.
			if (diskScanner != null && diskScanner.LocalPartitons != null && diskScanner.LocalPartitons.Exists(IsSystemPartition))
			{
				FileSystemTools.SetEnabled(false);
			}
		}
		finally
		{
			RegisterMessages(isLoaded);
		}
	}

	private void RegisterMessages(bool isEnabled)
	{
		// The handlers are bound to a context object that carries isEnabled, so each handler can
		// see whether startup disk loading succeeded.
		MessageHandlerContext context = new MessageHandlerContext();
		context.owner = this;
		context.isEnabled = isEnabled;
		// Every earlier registration for this instance is removed first, so a second call replaces
		// the handlers instead of doubling them.
		Messenger.Default.Unregister(this);
		Messenger.Default.Register<TaskEvent>(this, context.ShowTopTips, true);
		Messenger.Default.Register<HelpTopic>(this, context.SetTipsType, true);
		Messenger.Default.Register<ProgressKind>(this, context.SetSecondTipsType, true);
		Messenger.Default.Register<ScanGuideKind>(this, context.SetGuideTipsType, true);
		// Registrations that pass a ViewAction token receive only messages sent with that same
		// token. This lets several bool or object channels share one message type.
		Messenger.Default.Register<bool>(this, ViewAction.EnableMain, context.SetEnableMain, true);
		Messenger.Default.Register<bool>(this, ViewAction.EnableHistory, context.SetEnableHistory, true);
		Messenger.Default.Register<bool>(this, ViewAction.CoverMenu, context.SetCoverMenu, true);
		Messenger.Default.Register<ViewAction>(this, ViewAction.CancelTipsType, context.CancelTips, true);
		Messenger.Default.Register<ViewAction>(this, ViewAction.CancelSecondTipsType, context.CancelSecondTips, true);
		Messenger.Default.Register<ViewAction>(this, ViewAction.CancelTopTipsType, context.CancelTopTips, true);
		Messenger.Default.Register<ViewAction>(this, ViewAction.CancelGuideTipsType, context.CancelGuideTips, true);
		Messenger.Default.Register<ViewAction>(this, ViewAction.RefreshPart, context.RefreshPartGuide, true);
		Messenger.Default.Register<bool>(this, ViewAction.RefreshNAS, context.DisplayRaidGuide, true);
		Messenger.Default.Register<ViewAction>(this, ViewAction.RefreshRaid, context.DisplayRaidGuide, true);
		Messenger.Default.Register<object>(this, ViewAction.ScanFileType, context.ShowScanFileTypeTip, true);
		Messenger.Default.Register<object>(this, ViewAction.ScanBackup, context.ShowScanBackupTip, true);
		Messenger.Default.Register<object>(this, ViewAction.SelectMirror, context.ShowSelectMirrorTip, true);
		Messenger.Default.Register<object>(this, ViewAction.OpenBitLock, context.ShowOpenBitLockTip, true);
		Messenger.Default.Register<object>(this, ViewAction.OpenLastScan, context.ShowOpenLastScanTip, true);
		Messenger.Default.Register<object>(this, ViewAction.PreviewRepairFile, context.ShowPreviewRepairFileTip, true);
		Messenger.Default.Register<object>(this, ViewAction.AdvancedRepair, context.ShowAdvancedRepairTip, true);
		Messenger.Default.Register<object>(this, ViewAction.CloudLogin, context.ShowCloudLoginTip, true);
		Messenger.Default.Register<object>(this, ViewAction.ICloudCode, context.ShowICloudCodeTip, true);
		Messenger.Default.Register<object>(this, ViewAction.RepairProgress, context.ShowRepairProgress, true);
		Messenger.Default.Register<object>(this, ViewAction.HistoryProgress, context.ShowHistoryProgress, true);
		Messenger.Default.Register<object>(this, ViewAction.DiscountCodeExit, context.ShowDiscountCodeExitTip, true);
		Messenger.Default.Register<object>(this, ViewAction.FreeBuy, context.ShowFreeBuyTip, true);
		Messenger.Default.Register<object>(this, ViewAction.ScanComplete, context.ShowScanCompleteTip, true);
		Messenger.Default.Register<bool>(this, ViewAction.iCloudExpired, context.ResetICloud, true);
		Messenger.Default.Register<DeviceEvent>(this, ViewAction.DeviceChanged, context.OnDeviceChanged, true);
		// IsFreeShared is refreshed here from AppInfo, because the share state may have changed
		// during startup.
		IsFreeShared = AppInfo.Instance.IsFreeShared;
		ProcessHelper.LogInfo(string.Format(RuntimeGuard.dpy(2051050042), context.isEnabled));
		try
		{
			LoginContext loginContext = new LoginContext();
			loginContext.owner = context;
			AnalyticsReporter2.StartBackgroundScan(loginContext.owner.isEnabled);
			// Shows the partition-failure tip when startup disk loading failed, and clears the top
			// tip otherwise.
			TopTipsType = loginContext.owner.isEnabled ? TaskEvent.None : TaskEvent.PartFail;
			// A background task is started through the context, and a completion callback is
			// attached with ConfigureAwait(true), so the callback resumes on the captured context.
			loginContext.resultTask = Task.Factory.StartNew<bool>(new Func<bool>(loginContext.owner.dma), TaskCreationOptions.PreferFairness);
			loginContext.resultTask.ConfigureAwait(continueOnCapturedContext: true).GetAwaiter().OnCompleted(loginContext.dnl);
			// Updater handlers are detached and reattached, keeping one subscription each across
			// repeated calls.
			TSCommon.UpdaterNotifier.Instance().DownloadBeginHandler -= OnDownloadBegin;
			TSCommon.UpdaterNotifier.Instance().UpdaterInstallWillRelanchHandler -= OnUpdaterWillRelaunch;
			TSCommon.UpdaterNotifier.Instance().UpdaterInstallWillRelanchHandler += OnUpdaterWillRelaunch;
			TSCommon.UpdaterNotifier.Instance().DownloadBeginHandler += OnDownloadBegin;
			UpdateChecker.CheckForAutoUpdate();
			List<Disk> allDisks = DiskScanner.Instance.AllDisks;
			// The history load is not awaited here. Its progress and completion reach the UI
			// through the handlers that OnWindowLoaded added. The disk list is copied with ToList,
			// and null is passed when there are no disks.
			ScanHistoryStore.LoadHistoriesAsync((allDisks != null) ? allDisks.ToList() : null);
		}
		catch
		{
		}
	}

	private void ShowTopTips(TaskEvent eventKind)
	{
		TopTipsContext context = new TopTipsContext();
		context.owner = this;
		context.eventKind = eventKind;
		// A disconnect tip is dropped while the reconnect tip is showing, so a retry started by
		// RetryDevice is not replaced by the disconnect it is checking.
		if (context.eventKind == TaskEvent.DeviceDisconnect && TopTipsType == TaskEvent.DeviceReconnect)
		{
			return;
		}
		DispatcherHelper.AsyncRunOnUI(context.ShowTopTips);
	}

	private void OnDeviceChanged(DeviceEvent eventKind)
	{
		try
		{
			// Device events are acted on only on the home page (None) or during a scan (Scan). Any
			// other navigation state ignores them, and errors are logged, not thrown.
			ScanTask navigateToken = MainViewModel.Instance.NavigateToken;
			if (navigateToken == ScanTask.None)
			{
				HandleHomeDeviceChange(eventKind);
			}
			else if (navigateToken == ScanTask.Scan)
			{
				HandleScanDeviceChange(eventKind);
			}
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex);
		}
	}

	private void HandleHomeDeviceChange(DeviceEvent eventKind)
	{
		switch (eventKind)
		{
		case DeviceEvent.ExtDiskInsert:
		case DeviceEvent.DBT_DEVICEARRIVAL:
			ShowGuide(isArrival: true, reportDisk: true);
			break;
		case DeviceEvent.DBT_DEVICEREMOVECOMPLETE:
			ShowGuide(isArrival: false, reportDisk: true);
			break;
		}
	}

	private void HandleScanDeviceChange(DeviceEvent eventKind)
	{
		DiskPartition currentScanPartition = DiskScanner.Instance.CurrentScanPartition;
		// During a scan, device changes matter only when the partition being scanned is external.
		// Internal partitions ignore insert and remove events.
		if (currentScanPartition == null || !currentScanPartition.IsExternal)
		{
			return;
		}
		switch (eventKind)
		{
		case DeviceEvent.ExtDiskInsert:
		case DeviceEvent.DBT_DEVICEARRIVAL:
			// The isConnected argument is the inverse of the event kind: an arrival passes false
			// and a removal passes true. Keep this mapping in step with the tracker's CheckDeviceConnected and ShowConnectionTips
			// handlers.
			CheckConnection(isConnected: false);
			break;
		case DeviceEvent.DBT_DEVICEREMOVECOMPLETE:
			CheckConnection(isConnected: true);
			break;
		}
	}

	private void CheckConnection(bool isConnected)
	{
		ConnectionStateTracker tracker = new ConnectionStateTracker();
		tracker.isConnected = isConnected;
		tracker.owner = this;
		// IsDisconnected works as a single-flight gate. While it is set, further device events
		// start no new check, and the flag is raised before the background task starts.
		if (IsDisconnected)
		{
			return;
		}
		IsDisconnected = true;
		// The connection check runs on the thread pool. TaskAwaiter.OnCompleted resumes on the
		// calling synchronization context when there is one, so the tips callback runs back on the
		// UI thread.
		Task.Factory.StartNew(tracker.CheckDeviceConnected).GetAwaiter().OnCompleted(tracker.ShowConnectionTips);
	}

	private void DisplayFailGuide()
	{
		TopTipsType = TaskEvent.PartFail;
	}

	private void ShowRaidFailTips()
	{
		TopTipsType = TaskEvent.RaidFail;
		AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.RAID, AnalyticsEvent.RAID_Click_DetectFailed, null);
	}

	private void ShowGuide(bool isArrival, bool reportDisk)
	{
		// A reload is skipped when one is already in progress or a scan is running. IsDisplayGuide
		// is raised before the task starts so that overlapping device events are ignored.
		if (IsDisplayGuide || MainViewModel.Instance.NavigateToken == ScanTask.Scan)
		{
			return;
		}
		IsDisplayGuide = true;
		Task<bool> guideTask = Task.Factory.StartNew<bool>(ReloadDisks, TaskCreationOptions.LongRunning);
		guideTask.GetAwaiter().OnCompleted(delegate
		{
			NativeMethods2.SetKeepAwake(true, false);
			bool isFound = false;
			try
			{
				// A failed reload is treated as not found. Reading Result rethrows the task's
				// exception, and the catch leaves isFound false, so the partition-failure tip is
				// shown.
				isFound = guideTask.Result;
			}
			catch
			{
			}
			DispatcherHelper.AsyncRunOnUI(delegate
			{
				IsDisplayGuide = false;
				// The guide flag and the tip are updated on the UI thread. Success clears the top
				// tip and failure shows PartFail.
				TopTipsType = (isFound ? TaskEvent.None : TaskEvent.PartFail);
			});
			// Disk analytics are sent only after a successful reload. External disks are logged
			// only for arrivals.
			if (isFound)
			{
				if (isArrival)
				{
					AnalyticsReporter2.LogExternalDisks();
				}
				AnalyticsReporter2.LogDiskSizes(reportDisk ? RuntimeGuard.dpy(2051047641) : RuntimeGuard.dpy(2051047627));
			}
		});
	}

	/// <summary>
	/// Async void. The flag stays set while the reload runs on the thread pool, and the await
	/// returns to the captured context before it is cleared.
	/// </summary>
	private async void DisplayRaidGuide()
	{
		IsDisplayRaidGuide = true;
		await Task.Factory.StartNew(ReloadDisksOrShowRaidFail);
		IsDisplayRaidGuide = false;
	}

	private void CancelTopTips()
	{
		TopTipsType = TaskEvent.None;
		TopTipsObject = null;
	}

	private void CancelTips()
	{
		TipsType = HelpTopic.None;
		TipObject = null;
	}

	private void CancelSecondTips()
	{
		SecondTipsType = ProgressKind.None;
		SecondTipsObject = null;
	}

	private void CancelGuideTips()
	{
		GuideTipsType = ScanGuideKind.None;
		GuideTipsObject = null;
	}

	/// <summary>
	/// The type is reset to None before the object is stored and the type is set again. Because the
	/// setters skip equal values, this forces a fresh change notification even when the same tip
	/// type is shown twice with a new object. SetTips and SetSecondTips follow the same order.
	/// </summary>
	private void SetTopTips(object tipsObject, TaskEvent tipsType)
	{
		TopTipsType = TaskEvent.None;
		TopTipsObject = tipsObject;
		TopTipsType = tipsType;
	}

	private void SetTips(object tipsObject, HelpTopic tipsType)
	{
		try
		{
			TipsType = HelpTopic.None;
			TipObject = tipsObject;
			TipsType = tipsType;
		}
		catch
		{
		}
	}

	private void ResetICloud(bool isExpired)
	{
		try
		{
			// Each step of the chain is checked for null, because the shell context or its last
			// cloud drive may not exist yet.
			if (MainViewModel.GetShellContext() != null && MainViewModel.GetShellContext().LastCloudDrive != null)
			{
				MainViewModel.GetShellContext().LastCloudDrive.ResetICloudState(isExpired);
			}
		}
		catch
		{
		}
	}

	private void SetSecondTips(object tipsObject, ProgressKind tipsType)
	{
		CancelSecondTips();
		SecondTipsObject = tipsObject;
		SecondTipsType = tipsType;
	}

	private void OnDownloadBegin(object sender, EventArgs e)
	{
		AnalyticsReporter2.ReportScanModeEvent();
	}

	/// <summary>
	/// Blocks the calling thread for 2000 ms, then deletes temp files, disposes the core and device
	/// services and ends a named process. Any failure is swallowed, so the relaunch is never held
	/// up by an exception here.
	/// </summary>
	private void OnUpdaterWillRelaunch(object sender, EventArgs e)
	{
		try
		{
			AnalyticsReporter2.ReportCorePublicModule(false);
			Thread.Sleep(2000);
			ProcessHelper.DeleteTempFiles();
			MainViewModel.DisposeCoreServices();
			MainViewModel.DisposeDeviceServices(false);
			NativeMethods2.KillProcess(RuntimeGuard.dpy(2051050471));
		}
		catch
		{
		}
	}

	/// <summary>
	/// The buy type argument is ignored. Every buy request is reported with the Register placement,
	/// and the follow-up runs synchronously on the UI thread.
	/// </summary>
	private void OnBuyProduct(EnumBuyType buyType)
	{
		AnalyticsReporter2.ReportBuyClick(PromoCategory.Register, PromoPlacement.Register);
		DispatcherHelper.SyncRunOnUI(dos);
	}

	private void OpenCustomerCenter()
	{
		IsOpenAiGuide = false;
		PurchaseFlow.OpenProductLink(ProductLinkType.CustomerCenter, string.Empty);
	}

	private void OpenAICustomer()
	{
		IsOpenAiGuide = false;
		// The AI customer window opens only when the build is neither IsNXZ nor a Microsoft Store
		// build and the language settings allow it. Otherwise the plain feedback window is shown.
		if (AppInfo.Instance.IsNXZ || AppInfo.Instance.IsMicroStore || !LanguageSettings.Instance.EnableAICustomer)
		{
			PurchaseFlow.ShowFeedback();
			return;
		}
		WindowDocker.ShowWindow();
	}

	private void OpenSupport()
	{
		PurchaseFlow.OpenProductLink(ProductLinkType.Support, string.Empty);
	}

	private void OpenOrderFAQ()
	{
		PurchaseFlow.OpenProductLink(ProductLinkType.OrderFAQ, string.Empty);
	}

	private void OpenRegisterQuery()
	{
		PurchaseFlow.OpenProductLink(ProductLinkType.Support_NXZ, string.Empty);
	}

	private void OpenThanksRegister()
	{
		PurchaseFlow.OpenProductLink(ProductLinkType.ThanksRegister, string.Empty);
	}

	private void OnUnRegisterSuccess()
	{
		IsRegsitered = false;
	}

	private void OnGACollect(string category, string action, string label)
	{
		AnalyticsReporter.ReportActionEvent(category, action, label);
	}

	private void OnRegisterStateChanged(DllWrapper.Register.RegisterResult result, RegisterInfoModel registerInfo)
	{
		try
		{
			ProcessHelper.LogInfo(string.Format(RuntimeGuard.dpy(2051050485), result));
			// The DLL result is cast straight to RegisterResultCode, so the two enums must share
			// numeric values for this mapping to hold.
			RegisterResult = (RegisterResultCode)result;
			ApplyRegisterState(result == DllWrapper.Register.RegisterResult.Success, registerInfo?.RegisterEmail);
		}
		catch
		{
		}
	}

	/// <summary>
	/// This is the single point where a registration outcome reaches the UI. It resets the email
	/// auth, then queues an update that sets IsRegsitered and hides both upgrade indicators.
	/// UpdatePCUpgradeInfo at the end may show them again from its background work.
	/// </summary>
	private void ApplyRegisterState(bool isRegistered, string email)
	{
		try
		{
			UserEamilAuth = GoodsAuth.None;
			DispatcherHelper.AsyncRunOnUI(delegate
			{
				IsRegsitered = isRegistered;
				ShowPCUpgrade = false;
				ShowPCUpgradeIcon = false;
			});
			ReInfo.Instance.IsRegister = isRegistered;
			// Only a positive result runs the registration side effects. These stop purchase
			// polling, refresh the analytics account, end promotions, report the login and save
			// ReInfo. The inner try keeps a failure here from skipping UpdatePCUpgradeInfo.
			if (isRegistered)
			{
				try
				{
					PurchaseFlow.StopPolling();
					AnalyticsReporter.RefreshAccount();
					ProcessHelper.LogInfo(RuntimeGuard.dpy(2051050444) + AnalyticsReporter.Account);
					ActivityManager.Instance.StopActivity();
					AnalyticsReporter.ReportLoginState(true);
					ReInfo.Instance.Save();
					// The first registration is detected by a missing RegisterTime, so the
					// registration-success event is reported once. Later calls find the time set
					// and skip it.
					if (!ReInfo.Instance.RegisterTime.HasValue)
					{
						ReInfo.Instance.SetRegisterTime();
						Dictionary<string, string> labels = new Dictionary<string, string>();
						// Each label holds the whole seconds between registration and an earlier
						// moment, truncated by the int cast. For example, installed at 10:00:00
						// and registered at 10:05:30 gives 330. A missing install, first-buy or
						// last-buy time is replaced by a fixed placeholder label.
						labels.Add(RuntimeGuard.dpy(2051041992), ReInfo.Instance.InstallTime.HasValue ? string.Format(RuntimeGuard.dpy(2051039829), (int)(ReInfo.Instance.RegisterTime.Value - ReInfo.Instance.InstallTime.Value).TotalSeconds) : RuntimeGuard.dpy(2051041784));
						labels.Add(RuntimeGuard.dpy(2051020861), string.Format(RuntimeGuard.dpy(2051039829), (int)(ReInfo.Instance.RegisterTime.Value - ScanState.StartTime).TotalSeconds));
						labels.Add(RuntimeGuard.dpy(2051020800), ReInfo.Instance.FirstBuyTime.HasValue ? string.Format(RuntimeGuard.dpy(2051039829), (int)(ReInfo.Instance.RegisterTime.Value - ReInfo.Instance.FirstBuyTime.Value).TotalSeconds) : RuntimeGuard.dpy(2051041784));
						labels.Add(RuntimeGuard.dpy(2051023494), ReInfo.Instance.LastBuyTime.HasValue ? string.Format(RuntimeGuard.dpy(2051039829), (int)(ReInfo.Instance.RegisterTime.Value - ReInfo.Instance.LastBuyTime.Value).TotalSeconds) : RuntimeGuard.dpy(2051041784));
						AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Register, AnalyticsEvent.Register_Trigger_RegisterSuccess, labels);
					}
				}
				catch
				{
				}
			}
			UpdatePCUpgradeInfo(email);
		}
		catch
		{
		}
	}

	private void OpenProgram()
	{
		try
		{
			// A minimised window is restored before Activate, so the window actually reappears.
			if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
			{
				SystemCommands.RestoreWindow(Application.Current.MainWindow);
			}
			Application.Current.MainWindow.Activate();
			AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Tray, AnalyticsEvent.Tray_Click_Main, null);
		}
		catch
		{
		}
	}

	private void ExitProgram()
	{
		try
		{
			if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
			{
				SystemCommands.RestoreWindow(Application.Current.MainWindow);
			}
			Application.Current.MainWindow.Activate();
			// Closing goes through SystemCommands, so OnMainWindowClosing runs and may still
			// cancel the exit.
			SystemCommands.CloseWindow(Application.Current.MainWindow);
			AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Tray, AnalyticsEvent.Tray_ClickExit, null);
		}
		catch
		{
		}
	}

	private void ChangeLanguage(object param)
	{
		if (param is SelectedLanguageItem lang)
		{
			LanguageSettings.Instance.SwitchLanguage(lang.Info);
		}
	}

	private void Buy(object param)
	{
		IsBuyHover = false;
		try
		{
			if (_isClickBuy)
			{
				return;
			}
			_isClickBuy = true;
			// A null parameter means the title bar: the click is reported and the purchase link
			// opened with that placement.
			if (param == null)
			{
				AnalyticsReporter2.ReportBuyClick(PromoCategory.Direct, PromoPlacement.Direct_Titlebar);
				PurchaseFlow.OpenPurchaseLink(PromoPlacement.Direct_Titlebar, NavigationAction.None);
				return;
			}
			string text = param.ToString();
			PromoPlacement placement = PromoPlacement.Direct_Titlebar;
			// Each known source string selects its placement and reports the click. An unknown
			// string keeps the title-bar placement and reports nothing, but the purchase link
			// still opens.
			if (text == "TopBarMenu")
			{
				AnalyticsReporter2.ReportBuyClick(PromoCategory.Direct, placement);
			}
			else if (text == RuntimeGuard.dpy(2051050459))
			{
				placement = PromoPlacement.Direct_BenefitCard;
				AnalyticsReporter2.ReportBuyClick(PromoCategory.Direct, placement);
			}
			else if (text == "Menu")
			{
				placement = PromoPlacement.Direct_Menu;
				AnalyticsReporter2.ReportBuyClick(PromoCategory.Direct, PromoPlacement.Direct_Menu);
			}
			else if (text == "Tray")
			{
				placement = PromoPlacement.Direct_Tray;
				AnalyticsReporter2.ReportBuyClick(PromoCategory.Direct, PromoPlacement.Direct_Tray);
			}
			else if (text == "PC")
			{
				placement = PromoPlacement.Upgrade_PE;
				AnalyticsReporter2.ReportBuyClick(PromoCategory.Direct, PromoPlacement.Upgrade_PE);
			}
			PurchaseFlow.OpenPurchaseLink(placement, NavigationAction.None);
		}
		finally
		{
			_isClickBuy = false;
		}
	}

	private void OpenDiscountCode()
	{
		DialogHelper.ShowActivity(PopupAction.Click_Countdown, PromoPlacement.Coupon_Titlebar, OperationKind.Titlebar, true);
		AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Titlebar, AnalyticsEvent.Titlebar_Click_Coupon, null);
	}

	/// <summary>
	/// Only the known sources TopBarMenu, Menu and Tray are reported. The register-or-login window
	/// opens for any parameter, including null.
	/// </summary>
	private void Register(object param)
	{
		if (param != null)
		{
			string text = param.ToString();
			if (text == "TopBarMenu")
			{
				AnalyticsReporter2.ReportBuyShow(PromoCategory.Register, PromoPlacement.Register_Titlebar);
				AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Titlebar, AnalyticsEvent.Titlebar_Click_Activate, null);
			}
			else if (text == "Menu")
			{
				AnalyticsReporter2.ReportBuyShow(PromoCategory.Register, PromoPlacement.Register_Menu);
				AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Menu, AnalyticsEvent.Menu_Click_Activate, null);
			}
			else if (text == "Tray")
			{
				AnalyticsReporter2.ReportBuyShow(PromoCategory.Register, PromoPlacement.Register_Tray);
				AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Tray, AnalyticsEvent.Tray_Click_Activate, null);
			}
		}
		PurchaseFlow.ShowRegisterOrLogin();
	}

	private void OpenHelp()
	{
		AnalyticsReporter2.ReportScanStatus();
		PurchaseFlow.OpenProductLink(ProductLinkType.Help, string.Empty);
	}

	private void OpenHelpCenter()
	{
		PurchaseFlow.OpenProductLink(AppInfo.Instance.IsNXZ ? ProductLinkType.Support_NXZ : ProductLinkType.Support, string.Empty);
	}

	private void Feedback(object param)
	{
		if (param != null)
		{
			switch (param.ToString())
			{
			case "Menu":
				AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Menu, AnalyticsEvent.Menu_Click_Feedback, null);
				break;
			case "Tray":
				AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Tray, AnalyticsEvent.Tray_Click_Feedback, null);
				break;
			}
		}
		PurchaseFlow.ShowFeedback();
	}

	private void LookLog()
	{
		try
		{
			// Opens TSlog.txt from the entry assembly's directory by starting a process. The path
			// is wrapped on both sides by the same string, and a failure to start is swallowed.
			Process.Start(RuntimeGuard.dpy(2051021367), RuntimeGuard.dpy(2051021312) + Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "TSlog.txt") + RuntimeGuard.dpy(2051021312));
		}
		catch
		{
		}
	}

	private void CheckUpdate(object param)
	{
		if (param != null)
		{
			switch (param.ToString())
			{
			case "Menu":
				AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Menu, AnalyticsEvent.Menu_Click_Update, null);
				break;
			case "Tray":
				AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Tray, AnalyticsEvent.Tray_Click_Update, null);
				break;
			}
		}
		UpdateChecker.CheckForMenuUpdate();
	}

	private void ShowAbout()
	{
		DialogHelper.RefreshState();
	}

	private void ChangeTheme(object param)
	{
		// The parameter must parse as an int, which is then cast to the theme mode. Null or
		// non-numeric input leaves the theme unchanged.
		if (param != null && int.TryParse(param.ToString(), out int mode))
		{
			ThemeManager.Instance.ApplyMode((App.ThemeMode)mode);
		}
	}

	/// <summary>
	/// There are two overloads because parameterless commands and object-parameter commands need
	/// different can-execute signatures. Both close the menu and always allow the command.
	/// </summary>
	private bool CloseMenuAndAllow()
	{
		IsMenuChecked = false;
		return true;
	}

	private bool CloseMenuAndAllow(object param)
	{
		IsMenuChecked = false;
		return true;
	}

	private void OpenDiskManagement()
	{
		try
		{
			string path = "https://ultdatavideo.peldabex.com/?ut_source=ultdata&ut_medium=app&ut_campaign=AppVideo_ResolveIssue";
			WebSiteHelper.OpenWebSite(path);
		}
		catch
		{
		}
	}

	private void OpenDiskConnection()
	{
		IsCheckConnection = true;
	}

	private void OpenDiskSolution()
	{
		try
		{
			// The video page path includes the current language's IETF tag, for example en-US. If
			// there is no current language the exception is swallowed and nothing opens.
			string path = "https://ultdatavideo.peldabex.com/" + LanguageService.Instance.CurrentLanguage.Culture.IetfLanguageTag + "/?ut_source=ultdata&ut_medium=app&ut_campaign=AppVideo_SolveDMIssue";
			WebSiteHelper.OpenWebSite(path);
		}
		catch
		{
		}
	}

	private void OpenUltDataLink()
	{
		AnalyticsReporter.ReportActionWithExit(EventCategory.UserOperation, AnalyticsEvent.UserOperation_RefreshLink, "False", false);
		PurchaseFlow.OpenProductLink(ProductLinkType.UserOpRefresh, "False");
	}

	private void LastResultScan(object param)
	{
		// The popup's TipObject is expected to hold the last ScanHistory. A null parameter clears
		// its Partition before the history is sent for scanning, and the analytics label records
		// which choice was made.
		ScanHistory scanHistory = TipObject as ScanHistory;
		if (param == null)
		{
			scanHistory.Partition = null;
		}
		CancelTips();
		Messenger.Default.Send<object>(scanHistory, ViewAction.ScanHistory);
		AnalyticsReporter.ReportActionWithExit(EventCategory.ChurnRate, AnalyticsEvent.ChurnRate_ScanHistoryPopResult, (param != null) ? RuntimeGuard.dpy(2051023858) : RuntimeGuard.dpy(2051050266), false);
	}

	private void CloseLastScan()
	{
		CancelTips();
		AnalyticsReporter.ReportActionWithExit(EventCategory.ChurnRate, AnalyticsEvent.ChurnRate_ScanHistoryPopResult, "\"False\"", false);
	}

	/// <summary>
	/// History loading shows the progress tip from 0. OnHistoryLoadProgress then feeds HotProgress
	/// directly.
	/// </summary>
	private void OnHistoryLoadStarted()
	{
		HotProgress = 0.0;
		TipsType = HelpTopic.LastScanProgress;
	}

	private void OnHistoryLoadProgress(double speed)
	{
		HotProgress = speed;
	}

	private void OnHistoryLoadCompleted()
	{
		TipsType = HelpTopic.None;
		HotProgress = 0.0;
		// When caching was enabled for this load, it is switched off and a ScanComplete message
		// with the value 1 is sent. This runs at most once per enabled cache.
		if (ScanHistoryStore.GetCacheEnabled())
		{
			ScanHistoryStore.SetCacheEnabled(false);
			Messenger.Default.Send<object>(1, ViewAction.ScanComplete);
			AnalyticsReporter.ReportActionWithExit(EventCategory.ChurnRate, AnalyticsEvent.ChurnRate_ScanHistoryFinish, "\"False\"", false);
		}
		NativeMethods2.SetKeepAwake(false, false);
	}

	private void RetryDevice()
	{
		// The reconnect tip is set first so that ShowTopTips drops disconnect events while this
		// retry is checking. The retry then uses the same argument as a device arrival.
		TopTipsType = TaskEvent.DeviceReconnect;
		CheckConnection(isConnected: false);
	}

	private void StopDevice()
	{
		TopTipsType = TaskEvent.None;
		// Clears the top tip and tells the scanner that scanning stopped. Nothing is sent when no
		// scanner instance exists.
		DiskScanner.Instance?.SendScanStateMessage(false);
	}

	private void AdvancedRepair()
	{
		CancelTips();
		PurchaseFlow.OpenProductLink(ProductLinkType.UserOpRefresh, "AdvancedRepair");
	}

	private void UseGuide(object param)
	{
		// A parameter that is not a ViewMode hides the guide and sends no step message.
		if (!(param is ViewMode))
		{
			GuideTipsType = ScanGuideKind.None;
			return;
		}
		ViewMode step = (ViewMode)param;
		// Reaching or already being at Progress ends the guide and resets the step to TreeView.
		// Otherwise the step first jumps forward to the requested one if it is behind, then
		// advances by one. For example, current step 1 with request 3 gives 4, and current step 3
		// with request 2 gives 4.
		if (step == ViewMode.Progress || ScanGuideStep == ViewMode.Progress)
		{
			GuideTipsType = ScanGuideKind.None;
			ScanGuideStep = ViewMode.TreeView;
		}
		else
		{
			if (ScanGuideStep < step)
			{
				ScanGuideStep = step;
			}
			ScanGuideStep++;
		}
		Messenger.Default.Send<ViewMode>(ScanGuideStep);
	}

	private async void OpenHistory()
	{
		AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.History, AnalyticsEvent.History_Click_Import, null);
		// Work happens only while the history panel is flagged open. The collection is replaced
		// with a new ObservableCollection, which is empty when loading returns null.
		if (IsOpenHistory)
		{
			List<Disk> allDisks = DiskScanner.Instance.AllDisks;
			List<ScanHistory> histories = await ScanHistoryStore.LoadHistoriesAsync((allDisks != null) ? allDisks.ToList() : null);
			ScanHistorys = ((histories != null) ? new ObservableCollection<ScanHistory>(histories) : new ObservableCollection<ScanHistory>());
			Dictionary<string, string> labels = new Dictionary<string, string>
			{
				{
					RuntimeGuard.dpy(2051041992),
					RuntimeGuard.dpy(2051047923)
				}
			};
			// The second label is the number of histories, or a fixed placeholder when loading
			// returned null.
			labels.Add(RuntimeGuard.dpy(2051020861), (histories == null) ? RuntimeGuard.dpy(2051036260) : (SizeFormatter.FormatInt(histories.Count) ?? string.Empty));
			AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.HistoryDetail, AnalyticsEvent.HistoryDetail_Show, labels);
		}
	}

	private void SelectHistory(object param)
	{
		ScanHistory scanHistory = param as ScanHistory;
		if (scanHistory == null)
		{
			return;
		}
		try
		{
			IsOpenHistory = false;
			List<DiskPartition> partitions = new List<DiskPartition>();
			// Whole-disk history types (Raid, Disk, NAS and Mirror) rescan every child partition
			// of the disk found by index. Any other type rescans only its recorded partition.
			// Every chosen partition is then stamped with the history's scan type.
			if (scanHistory.ScanPartitionType == DiskPartitionType.Raid || scanHistory.ScanPartitionType == DiskPartitionType.Disk || scanHistory.ScanPartitionType == DiskPartitionType.NAS || scanHistory.ScanPartitionType == DiskPartitionType.Mirror)
			{
				partitions.AddRange(DiskScanner.Instance.FindDiskByIndex(scanHistory.Partition.DiskIndex).Children);
			}
			else
			{
				partitions.Add(scanHistory.Partition);
			}
			foreach (DiskPartition item in partitions)
			{
				item.ScanPartitionType = scanHistory.ScanPartitionType;
			}
			if (scanHistory.Bitlockers != null)
			{
				// With BitLocker data stored, only partitions whose lock status differs from the
				// recorded one are kept. For example, a partition recorded as locked that is now
				// unlocked stays in the list, while an unchanged one is dropped.
				List<DiskPartition> changedPartitions = partitions.Where((DiskPartition x) => scanHistory.Bitlockers.ContainsKey(x.HisUuid) && scanHistory.Bitlockers[x.HisUuid] != x.BitLockerStatus).ToList();
				// No changes means the history opens directly without an unlock step.
				if (changedPartitions.Count == 0)
				{
					Messenger.Default.Send<object>(scanHistory, ViewAction.ScanHistory);
					return;
				}
				// If a changed partition is now limited-access or hardware-encrypted, the user
				// gets a warning and the history is not opened.
				if (changedPartitions.Exists((DiskPartition p) => p.BitLockerStatus == BitLockerStatus.BITLOCKER_STATUS_LIMITEDACCESS || p.BitLockerStatus == BitLockerStatus.BITLOCKER_STATUS_HWENCRYPTED))
				{
					DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString("LiteracyPowerAll5"), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051032720)), null, NoticeType.Warn);
					return;
				}
				partitions = changedPartitions;
			}
			else
			{
				partitions = partitions.Where((DiskPartition x) => x.IsValid).ToList();
			}
			// The first partition sets the global enhanced-video and partition-type scan state.
			// The unlock view then receives all the partitions. When no partition is left, the
			// history opens directly.
			if (partitions.Count > 0)
			{
				ScanState.IsEnhancedVideoScan = partitions[0].IsEnhancedVideoScan;
				ScanState.SetPartitionType(partitions[0].ScanPartitionType);
				Messenger.Default.Send<object>(new BitLockerUnlockViewModel(partitions, false, scanHistory), ViewAction.OpenBitLock);
			}
			else
			{
				Messenger.Default.Send<object>(scanHistory, ViewAction.ScanHistory);
			}
		}
		catch
		{
		}
	}

	private void DeleteHistory(object param)
	{
		ScanHistory scanHistory = param as ScanHistory;
		// Continues only for a ScanHistory parameter and when the confirmation dialog returns
		// false.
		if (scanHistory == null || DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString("DeleteRecord"), LanguageSettings.GetLocalizedString("Iib_Delete"), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051032720)), NoticeType.Question))
		{
			return;
		}
		ScanHistory scanHistory2 = ScanHistoryStore.FindLatestHistory(scanHistory);
		// If no history for the same target is newer than this one, the record is kept and only
		// marked as deleted and saved. When a newer history exists, this one's files are deleted.
		// In both cases it is removed from the visible list.
		if (scanHistory2 == null || scanHistory2.ScanTime <= scanHistory.ScanTime)
		{
			scanHistory.IsDeleted = true;
			ScanHistoryStore.PersistHistory(scanHistory);
		}
		else
		{
			ScanHistoryStore.DeleteHistoryFiles(scanHistory);
		}
		ScanHistorys.Remove(scanHistory);
		AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.History, AnalyticsEvent.History_Click_Delete, new Dictionary<string, string>
		{
			{
				RuntimeGuard.dpy(2051041992),
				SizeFormatter.FormatSize(scanHistory.FileSize, 2, SizeUnit.AUTO, true) ?? string.Empty
			},
			{
				RuntimeGuard.dpy(2051020861),
				SizeFormatter.FormatLong(scanHistory.FileCount) ?? string.Empty
			}
		});
	}

	[HandleProcessCorruptedStateExceptions]
	[SecurityCritical]
	private void ImportExportHistory()
	{
		string filePath = string.Empty;
		// During a scan the command exports the current results. On every other page it imports a
		// history file.
		TransferStatus status = ((MainViewModel.Instance.NavigateToken == ScanTask.Scan) ? TransferStatus.Exporting : TransferStatus.Importing);
		try
		{
			AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.History, (status == TransferStatus.Exporting) ? AnalyticsEvent.History_Click_Export : AnalyticsEvent.History_Click_Import, null);
			if (status == TransferStatus.Exporting)
			{
				Dictionary<string, string> labels = new Dictionary<string, string>();
				labels.Add(RuntimeGuard.dpy(2051041992), RuntimeGuard.dpy(2051049648));
				labels.Add(RuntimeGuard.dpy(2051020861), RuntimeGuard.dpy(2051041784));
				AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.HistoryDetail, AnalyticsEvent.HistoryDetail_Show, labels);
			}
			// Export uses a save dialog with a file name built by the scanner, and import uses an
			// open dialog. A cancelled dialog gives a blank path and the method returns before any
			// progress view is sent.
			filePath = ((status == TransferStatus.Exporting) ? FileDialogs.PickSaveFile(new Dictionary<string, string>
			{
				{
					RuntimeGuard.dpy(2051049591),
					RuntimeGuard.dpy(2051049593)
				}
			}, RuntimeGuard.dpy(2051049591), DiskScanner.Instance.BuildReportFileName(), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051049549)), null) : FileDialogs.PickFile(RuntimeGuard.dpy(2051049607), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051049617))));
			if (string.IsNullOrWhiteSpace(filePath))
			{
				return;
			}
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex, "ImportExportHistoryBug");
		}
		ImportViewModel importViewModel = new ImportViewModel
		{
			FilePath = filePath,
			HistoryStatus = status
		};
		// When the import finishes, OnImportCompleted closes the progress tip and opens the
		// imported history through SelectHistory.
		importViewModel.ImportCompleted = OnImportCompleted;
		Messenger.Default.Send<object>(importViewModel, ViewAction.HistoryProgress);
	}

	private void ClickMenu()
	{
		AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Titlebar, AnalyticsEvent.Titlebar_Click_Menu, null);
	}

	private void OpenFreeShare()
	{
		// The share flow counts as the RU variant only when the registration language is RU,
		// compared without case.
		IsShareRu = LanguageService.Instance.RegLanName != null && LanguageService.Instance.RegLanName.Equals("RU", StringComparison.OrdinalIgnoreCase);
		AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Titlebar, AnalyticsEvent.Titlebar_Click_Share, null);
		// The free-share size is read again from the config before the share flag is refreshed, so
		// IsFreeShared reflects the current size.
		AppInfo.Instance.FreeShareSize = ConfigManager.GetInstance().GetFreeShareSize();
		IsFreeShared = AppInfo.Instance.IsFreeShared;
		Messenger.Default.Send<ScanGuideKind>(ScanGuideKind.FreeShareGuide);
	}

	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	private void OpenFreeShareLink(object param)
	{
		if (param == null)
		{
			return;
		}
		// The link opens and the click is reported every time. The later checks only decide
		// whether the return watch starts.
		PurchaseFlow.OpenProductLink(ProductLinkType.UserOpRefresh, param.ToString());
		bool isShareRu = param.ToString().StartsWith(RuntimeGuard.dpy(2051049479), StringComparison.OrdinalIgnoreCase);
		Dictionary<string, string> labels = new Dictionary<string, string>();
		labels.Add(RuntimeGuard.dpy(2051041992), isShareRu ? RuntimeGuard.dpy(2051049967) : (IsShareRu ? RuntimeGuard.dpy(2051049502) : RuntimeGuard.dpy(2051049480)));
		AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Share, AnalyticsEvent.Share_Click_Share, labels);
		// One watch at a time: a running watch, or a share already granted, stops here. The
		// already-shared case reports its result before returning.
		if (IsOpenFreeSharing)
		{
			return;
		}
		string action = (isShareRu ? RuntimeGuard.dpy(2051036268) : RuntimeGuard.dpy(2051016815));
		if (IsFreeShared)
		{
			AnalyticsReporter.ReportActionWithExit(EventCategory.UserOperation, AnalyticsEvent.UserOperation_SocialShareResult, action + RuntimeGuard.dpy(2051049980), false);
			return;
		}
		IsOpenFreeSharing = true;
		Task.Factory.StartNew(delegate
		{
			bool isActive = false;
			DateTime startTime = DateTime.UtcNow;
			// Polls the main window every second through a synchronous UI call until it is active
			// again, meaning the user has come back from the share page. The loop has no other
			// exit.
			while (!isActive)
			{
				Thread.Sleep(1000);
				try
				{
					DispatcherHelper.SyncRunOnUI(delegate
					{
						isActive = Application.Current.MainWindow.IsActive;
					});
				}
				catch
				{
				}
				if (isActive)
				{
					break;
				}
			}
			try
			{
				double seconds = (DateTime.UtcNow - startTime).TotalSeconds;
				ProcessHelper.LogInfo(string.Format(RuntimeGuard.dpy(2051047596), isActive, seconds));
				AnalyticsReporter.ReportActionWithExit(EventCategory.UserOperation, AnalyticsEvent.UserOperation_SocialShareResult, action + RuntimeGuard.dpy(2051021783) + SizeFormatter.FormatPlain(seconds, 0), false);
				// The share is credited only when the user was away for more than 5 seconds. For
				// example, 3.2 s reports a result and grants nothing, while 12 s saves the used
				// size and, after the deferred work, refreshes IsFreeShared on the UI thread.
				if (seconds > 5.0 && isActive)
				{
					RegistryStore.SaveStoredState(AppInfo.Instance.FreeUsedSize, true);
					AppInfo.Instance.StartDeferredWork(false, delegate
					{
						DispatcherHelper.AsyncRunOnUI(delegate
						{
							IsFreeShared = AppInfo.Instance.IsFreeShared;
						});
					});
				}
			}
			catch
			{
			}
		}, TaskCreationOptions.PreferFairness).ConfigureAwait(continueOnCapturedContext: true).GetAwaiter().OnCompleted(delegate
		{
			// The completion callback clears the gate, so a later click can start a new watch.
			IsOpenFreeSharing = false;
		});
	}

	private void RefreshGuideInfos()
	{
		try
		{
			// The first call builds one home node and two scan nodes. Later calls keep the same
			// lists and only collapse every node.
			if (HomeGuideInfos == null || ScanGuideInfos == null)
			{
				HomeGuideInfos = new List<TypeTreeNode>
				{
					new TypeTreeNode
					{
						Type = PreviewState.CanRecovery
					}
				};
				ScanGuideInfos = new List<TypeTreeNode>
				{
					new TypeTreeNode
					{
						Type = PreviewState.NotOpen
					},
					new TypeTreeNode
					{
						Type = PreviewState.UnablePreview
					}
				};
			}
			else
			{
				foreach (TypeTreeNode homeGuideInfo in HomeGuideInfos)
				{
					homeGuideInfo.IsExpanded = false;
				}
				foreach (TypeTreeNode scanGuideInfo in ScanGuideInfos)
				{
					scanGuideInfo.IsExpanded = false;
				}
			}
			if (IsOpenAiGuide)
			{
				AnalyticsReporter2.ScanBtnEventOnHome();
			}
		}
		catch (Exception)
		{
		}
	}

	private void AIGuideExpanded(object param)
	{
		try
		{
			// Only an expansion is reported. Collapsing a node sends nothing.
			if (param is TypeTreeNode guideInfo && guideInfo.IsExpanded)
			{
				AnalyticsReporter2.ClickBackgroundOnScanningQuestion(guideInfo.Type);
			}
		}
		catch (Exception)
		{
		}
	}

	private void ShowPCUpgradeDialog(object param)
	{
		try
		{
			// Opening the dialog swaps the menu entry for the title-bar icon and stores 1 in
			// ShowPCUpgraded. Any non-null parameter selects the Upgrade_PC placement, and null
			// selects Upgrade_PCMenu.
			ShowPCUpgrade = false;
			ShowPCUpgradeIcon = true;
			PromoPlacement placement = ((param != null) ? PromoPlacement.Upgrade_PC : PromoPlacement.Upgrade_PCMenu);
			AppConfig.Instance.ShowPCUpgraded = 1;
			AnalyticsReporter2.ReportBuyShow(PromoCategory.Coupon, placement);
			DialogHelper.ShowGoodsDialog(_goodsInfo, placement);
			Task<int> upgradeTask = Task.Factory.StartNew<int>(jxu, TaskCreationOptions.PreferFairness);
			upgradeTask.ConfigureAwait(continueOnCapturedContext: true).GetAwaiter().OnCompleted(delegate
			{
				try
				{
					// Any background result other than 1 hides both upgrade indicators and reports
					// a failure. The check runs on the captured context because of
					// ConfigureAwait(true).
					if (upgradeTask.Result != 1)
					{
						ShowPCUpgrade = false;
						ShowPCUpgradeIcon = false;
						AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.PCUpgrade, AnalyticsEvent.PCUpgrade_Trigger_Fail, null);
					}
				}
				catch
				{
				}
			});
		}
		catch
		{
		}
	}

	private void ShowUpgradeIcon()
	{
		try
		{
			ShowPCUpgrade = false;
			ShowPCUpgradeIcon = true;
			AppConfig.Instance.ShowPCUpgraded = 1;
		}
		catch
		{
		}
	}

	private void OnLanguageChanged(object sender, EventArgs e)
	{
		// A language change repeats the upgrade check with no email.
		UpdatePCUpgradeInfo(null);
	}

	private void UpdatePCUpgradeInfo(string email)
	{
		UpgradeIconRestorer restorer = new UpgradeIconRestorer();
		restorer.owner = this;
		restorer.userEmail = email;
		try
		{
			// No upgrade check runs for the IsNXZ or IsUltFone builds, or unless the last
			// registration result is Success or Banned. The check itself runs on the thread pool
			// through the restorer, which keeps this instance and the email.
			if (AppInfo.Instance.IsNXZ || AppInfo.Instance.IsUltFone)
			{
				return;
			}
			if (RegisterResult != RegisterResultCode.Success && RegisterResult != RegisterResultCode.Banned)
			{
				return;
			}
			Task.Factory.StartNew(new Action(restorer.dow), TaskCreationOptions.PreferFairness);
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex);
		}
	}

	private static Tuple<int, int> GetGoodsItemIds(GoodsAuth auth)
	{
		// A new lookup table is built on every call. Each known trademark maps Pro, Business and
		// Demo to a pair of item ids.
		Dictionary<GoodsAuth, Tuple<int, int>> dictionary = new Dictionary<GoodsAuth, Tuple<int, int>>();
		string trademark;
		switch (trademark = AppInfo.Instance.Trademark)
		{
		case "RS5932":
			dictionary.Add(GoodsAuth.Pro, Tuple.Create(106505, 4109));
			dictionary.Add(GoodsAuth.Business, Tuple.Create(106506, 4110));
			dictionary.Add(GoodsAuth.Demo, Tuple.Create(106507, 4111));
			break;
		case "RS6402":
			dictionary.Add(GoodsAuth.Pro, Tuple.Create(106511, 4112));
			dictionary.Add(GoodsAuth.Business, Tuple.Create(106512, 4113));
			dictionary.Add(GoodsAuth.Demo, Tuple.Create(106513, 4114));
			break;
		case "RSPFNONE":
			dictionary.Add(GoodsAuth.Pro, Tuple.Create(107534, 4115));
			dictionary.Add(GoodsAuth.Business, Tuple.Create(107535, 4116));
			dictionary.Add(GoodsAuth.Demo, Tuple.Create(107536, 4117));
			break;
		case "RSPFCOMM":
			dictionary.Add(GoodsAuth.Pro, Tuple.Create(107537, 4118));
			dictionary.Add(GoodsAuth.Business, Tuple.Create(107538, 4119));
			dictionary.Add(GoodsAuth.Demo, Tuple.Create(107539, 4120));
			break;
		case "RS5933":
			dictionary.Add(GoodsAuth.Pro, Tuple.Create(107540, 4146));
			dictionary.Add(GoodsAuth.Business, Tuple.Create(107541, 4147));
			dictionary.Add(GoodsAuth.Demo, Tuple.Create(107542, 4148));
			break;
		case "RUS6403":
			dictionary.Add(GoodsAuth.Pro, Tuple.Create(107543, 4149));
			dictionary.Add(GoodsAuth.Business, Tuple.Create(107544, 4150));
			dictionary.Add(GoodsAuth.Demo, Tuple.Create(107545, 4151));
			break;
		case "RSSPVIOLATET":
			dictionary.Add(GoodsAuth.Pro, Tuple.Create(107549, 4158));
			dictionary.Add(GoodsAuth.Business, Tuple.Create(107550, 4159));
			dictionary.Add(GoodsAuth.Demo, Tuple.Create(107551, 4160));
			break;
		case "RS6404":
			dictionary.Add(GoodsAuth.Pro, Tuple.Create(107546, 4152));
			dictionary.Add(GoodsAuth.Business, Tuple.Create(107547, 4153));
			dictionary.Add(GoodsAuth.Demo, Tuple.Create(107548, 4154));
			break;
		}
		// An unknown trademark leaves the table empty, and so does an auth other than the three
		// listed. Both cases log the trademark and auth and return null.
		if (!dictionary.ContainsKey(auth))
		{
			ProcessHelper.LogInfo(string.Format("当前版本的适用码({0})不支持权限({1})的商品项展示，请检查适用码文件是否常规", AppInfo.Instance.Trademark, auth));
			return null;
		}
		return dictionary[auth];
	}

	private void CreateCrash()
	{
		IsOpenAiGuide = false;
		// Switching to the crashed-PC source also reports the function click through the MenuType
		// setter.
		MenuType = SourceKind.CrashedPC;
	}

	private void RecoveryLearnMore()
	{
		IsOpenAiGuide = false;
		PurchaseFlow.OpenProductLink(ProductLinkType.UserOpRefresh, "CrashLearnMore");
	}

	private void FreeBuy(object param)
	{
		try
		{
			if (!(param is ToolType))
			{
				return;
			}
			ToolType toolType = (ToolType)param;
			// Only the four listed tools get their own package placement. Every other tool is
			// reported as Package_Default. The link key is the enum name.
			PromoPlacement buy_kind = PromoPlacement.Package_Default;
			switch (toolType)
			{
			case ToolType.UltDataiOS:
				buy_kind = PromoPlacement.Package_UltDataiOS;
				break;
			case ToolType.UltDataAndroid:
				buy_kind = PromoPlacement.Package_UltDataAndroid;
				break;
			case ToolType.UltDataWhatsApp:
				buy_kind = PromoPlacement.Package_UltDataWhatsApp;
				break;
			case ToolType.UltDataLine:
				buy_kind = PromoPlacement.Package_UltDataLine;
				break;
			}
			AnalyticsReporter2.ReportBuyClick(PromoCategory.Package, buy_kind);
			PurchaseFlow.OpenProductLink(ProductLinkType.UserOpRefresh, toolType.ToString());
		}
		catch
		{
		}
	}

	private void ShowUltdataDetail(object param)
	{
		try
		{
			if (!(param is ToolType))
			{
				return;
			}
			ToolType toolType = (ToolType)param;
			AnalyticsEvent clickEvent = AnalyticsEvent.Discover_Click_Unknown;
			string linkKey = string.Empty;
			// A tool not listed here opens with an empty link key and is reported as
			// Discover_Click_Unknown.
			switch (toolType)
			{
			case ToolType.WorMac:
				linkKey = RuntimeGuard.dpy(2051049863);
				clickEvent = AnalyticsEvent.Discover_Click_Mac;
				break;
			case ToolType.WorPartition:
				linkKey = RuntimeGuard.dpy(2051049873);
				clickEvent = AnalyticsEvent.Discover_Click_Partition;
				break;
			case ToolType.UltDataiOS:
				linkKey = RuntimeGuard.dpy(2051049826);
				clickEvent = AnalyticsEvent.Discover_Click_UltDataiOS;
				break;
			case ToolType.UltDataAndroid:
				linkKey = RuntimeGuard.dpy(2051049853);
				clickEvent = AnalyticsEvent.Discover_Click_UltDataAndriod;
				break;
			case ToolType.UltDataWhatsApp:
				linkKey = RuntimeGuard.dpy(2051049800);
				clickEvent = AnalyticsEvent.Discover_Click_WhatsApp;
				break;
			case ToolType.UltDataLine:
				linkKey = RuntimeGuard.dpy(2051049766);
				clickEvent = AnalyticsEvent.Discover_Click_Line;
				break;
			case ToolType.Duplicate:
				linkKey = RuntimeGuard.dpy(2051049776);
				clickEvent = AnalyticsEvent.Discover_Click_Duplicate;
				break;
			case ToolType.VideoEnhancer:
				linkKey = RuntimeGuard.dpy(2051049730);
				clickEvent = AnalyticsEvent.Discover_Click_VideoEnhancer;
				break;
			case ToolType.PhotoEnhancer:
				linkKey = RuntimeGuard.dpy(2051049744);
				clickEvent = AnalyticsEvent.Discover_Click_PhotoEnhancer;
				break;
			}
			PurchaseFlow.OpenProductLink(ProductLinkType.UserOpRefresh, linkKey);
			AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Discover, clickEvent, null);
		}
		catch
		{
		}
	}

	private void ToggleMaximize()
	{
		try
		{
			Window mainWindow = Application.Current.MainWindow;
			if (mainWindow == null)
			{
				return;
			}
			// Toggles between maximised and restored. A missing main window or any failure leaves
			// the state unchanged.
			if (mainWindow.WindowState == WindowState.Maximized)
			{
				SystemCommands.RestoreWindow(mainWindow);
			}
			else
			{
				SystemCommands.MaximizeWindow(mainWindow);
			}
		}
		catch
		{
		}
	}

	private void OnMainWindowClosing(object sender, CancelEventArgs eventArgs)
	{
		try
		{
			ScanTask navigateToken = MainViewModel.Instance.NavigateToken;
			// While a scan or a file repair is running, this handler returns without cancelling or
			// shutting down, and the window close continues.
			if (navigateToken == ScanTask.Scan || navigateToken == ScanTask.RepairFile)
			{
				return;
			}
			// When a promotion is active, the close is cancelled and the discount exit view is
			// shown. That view is given ExitApplication to call if the user still leaves.
			if (ActivityManager.Instance.IsSupport && ActivityManager.Instance.HasActivity)
			{
				eventArgs.Cancel = true;
				Messenger.Default.Send<object>(new MainMenuViewModel(ExitApplication), ViewAction.DiscountCodeExit);
				return;
			}
			// On the crashed-PC page that page's own confirmation decides. Everywhere else a
			// generic prompt runs, and a false answer cancels the close.
			if (MenuType == SourceKind.CrashedPC && MainViewModel.GetShellContext() != null && MainViewModel.GetShellContext().LastCrashedPC != null)
			{
				if (!MainViewModel.GetShellContext().LastCrashedPC.ConfirmExit())
				{
					eventArgs.Cancel = true;
					return;
				}
			}
			else if (!DialogHelper.ShowRepairPrompt(LanguageSettings.GetLocalizedString("AI_ActCrashed"), LanguageSettings.GetLocalizedString("AI_ActCrashedAIPC"), LanguageSettings.GetLocalizedString("AI_DevCrashed"), LanguageSettings.GetLocalizedString("Iib_Delete"), NoticeType.Question))
			{
				eventArgs.Cancel = true;
				return;
			}
			ExitApplication();
		}
		catch
		{
			// Any exception during the checks ends in a full shutdown, so an error never leaves
			// the app stuck half-closed.
			ExitApplication();
		}
	}

	private void ExitApplication()
	{
		try
		{
			// The Closing handler is detached before Shutdown so that the shutdown's own window
			// close does not prompt again. Shutdown sits outside the try and runs even if this
			// cleanup fails.
			Application.Current.MainWindow.Closing -= OnMainWindowClosing;
			DialogHelper.MarkUserResearch();
		}
		catch
		{
		}
		Application.Current.Shutdown(0);
	}

	private bool CanLoadWindow()
	{
		// Gates the window-loaded command until the language list exists, so OnWindowLoaded runs
		// through this command only while the list is unbuilt.
		return LanguageItems == null;
	}

	private void InitRegister()
	{
		try
		{
			// The feedback library callbacks are detached and reattached, so repeated calls keep
			// one subscription each.
			FeedbackCommon.Helpers.CommonAction.CustomerCenterAction -= OpenCustomerCenter;
			FeedbackCommon.Helpers.CommonAction.SupportAction -= OpenSupport;
			FeedbackCommon.Helpers.CommonAction.OrderFAQAction -= OpenOrderFAQ;
			FeedbackCommon.Helpers.CommonAction.CustomerCenterAction += OpenCustomerCenter;
			FeedbackCommon.Helpers.CommonAction.SupportAction += OpenSupport;
			FeedbackCommon.Helpers.CommonAction.OrderFAQAction += OpenOrderFAQ;
			FeedbackCommon.Helpers.CommonAction.CompressLog = Log.GzipLog;
			FeedbackCommon.Helpers.CommonAction.SendMailFunc = FeedbackMail.SendFeedbackMail;
			// IsNXZ builds use the account-centre setup. Every other build takes a different
			// initialisation path.
			if (AppInfo.Instance.IsNXZ)
			{
				InitAccountCenter();
			}
			else
			{
				djx();
			}
			ActivityManager.Instance.SyncActivityTime();
			// The registered state comes from the purchase flow's entitlement check after
			// initialisation. The startup URL check is then started on a long-running thread.
			IsRegsitered = PurchaseFlow.HasEntitlement();
			ReInfo.Instance.IsRegister = IsRegsitered;
			ProcessHelper.LogInfo($"[Register] Sys Register Status: ({IsRegsitered}).");
			Task.Factory.StartNew(RunStartupCheck, TaskCreationOptions.LongRunning);
		}
		catch
		{
		}
	}

	private void RunStartupCheck()
	{
		CheckStartupUrl();
	}

	/// <summary>
	/// Runs on a background thread from StartupCheck. It starts the disk load and a separate
	/// progress advancer, and blocks until the disk load finishes.
	/// </summary>
	private bool ShowStartupProgress()
	{
		try
		{
			StartupProgressContext starter = new StartupProgressContext();
			starter.owner = this;
			starter.startTask = Task.Factory.StartNew<bool>(LoadStartupDisks, TaskCreationOptions.LongRunning);
			Task.Factory.StartNew(starter.AdvanceStartupProgress, TaskCreationOptions.LongRunning);
			starter.startTask.Wait();
			// After loading, the progress is filled from its current whole value up to 99, one
			// step about every millisecond. For example, 63.7 starts at 63 and the last value set
			// is 99. Any exception returns false, which marks the startup load as failed.
			for (int i = (int)HotProgress; i < 100; i++)
			{
				HotProgress = i;
				Task.Delay(1).Wait();
			}
			return starter.startTask.Result;
		}
		catch
		{
		}
		return false;
	}

	private void OnImportCompleted(ScanHistory history)
	{
		// The progress tip is closed by a message sent with its own token, because the import view
		// may be on another page.
		Messenger.Default.Send<ViewAction>(ViewAction.CancelSecondTipsType, ViewAction.CancelSecondTipsType);
		SelectHistory(history);
	}

	private sealed partial class ConnectionStateTracker
	{
		/// <summary>
		/// Set by CheckConnection from the device event and read by the background check and its
		/// completion callback.
		/// </summary>
		public bool isConnected;

		public MainViewModel2 owner;
	}

	private sealed partial class MessageHandlerContext
	{
		public MainViewModel2 owner;

		public bool isEnabled;
	}

	private sealed partial class TopTipsContext
	{
		public MainViewModel2 owner;

		public TaskEvent eventKind;
	}

	private sealed partial class StartupProgressContext
	{
		/// <summary>
		/// The startup disk-load task. ShowStartupProgress waits on it and returns its result.
		/// </summary>
		public Task<bool> startTask;

		public MainViewModel2 owner;
	}

	private sealed partial class LoginContext
	{
		public Task<bool> resultTask;

		public MessageHandlerContext owner;
	}

	private sealed partial class LoginEventContext
	{
		public MainViewModel2 owner;

		public LoginStateChangedEventArgs eventArgs;
	}

	private sealed partial class UpgradeIconRestorer
	{
		public MainViewModel2 owner;

		public string userEmail;

		public Action pendingAction;

		/// <summary>
		/// Hides both the upgrade icon and the menu entry on the owning view model.
		/// </summary>
		internal void RestoreUpgradeState()
		{
			owner.ShowPCUpgradeIcon = false;
			owner.ShowPCUpgrade = false;
		}
	}

	private sealed class UpgradeIconShower
	{
		public bool showIcon;

		public UpgradeIconRestorer restorer;

		/// <summary>
		/// Shows exactly one indicator: the icon when showIcon is set, otherwise the menu entry.
		/// The other indicator is left as it was.
		/// </summary>
		internal void ShowUpgradeIconOrMenu()
		{
			if (showIcon)
			{
				restorer.owner.ShowPCUpgradeIcon = true;
				return;
			}
			restorer.owner.ShowPCUpgrade = true;
		}
	}
}
