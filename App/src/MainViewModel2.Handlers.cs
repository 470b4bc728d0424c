using System;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using App;
using SytaRel.Models;
using TS.MvvmLight.Threading;

/// <summary>
/// The message handlers and background steps of the main window's view model.
/// </summary>
public sealed partial class MainViewModel2
{
	/// <summary>
	/// The system partition holds the program's temporary files: they are deleted without being
	/// overwritten there, so freed space the user may still recover stays as it is.
	/// </summary>
	private static bool IsSystemPartition(DiskPartition partition)
	{
		return partition.IsSystemPartition;
	}

	/// <summary>
	/// Reads the disks again after a device change; false when they can't be read.
	/// </summary>
	private bool ReloadDisks()
	{
		return DiskScanner.Instance.LoadDisks();
	}

	private void ReloadDisksOrShowRaidFail()
	{
		if (!DiskScanner.Instance.LoadDisks())
		{
			DispatcherHelper.AsyncRunOnUI(ShowRaidFailTips);
		}
	}

	/// <summary>
	/// The start-up load: the disk list.
	/// </summary>
	private bool LoadStartupDisks()
	{
		return DiskScanner.Instance.LoadDisks();
	}

	private void dos()
	{
		Buy(null);
	}

	private sealed partial class MessageHandlerContext
	{
		internal void ShowTopTips(TaskEvent eventKind) => owner.ShowTopTips(eventKind);
		internal void SetTipsType(HelpTopic topic) => owner.SetTips(null, topic);
		internal void SetSecondTipsType(ProgressKind kind) => owner.SetSecondTips(null, kind);
		internal void OnDeviceChanged(DeviceEvent eventKind) => owner.OnDeviceChanged(eventKind);

		internal void SetGuideTipsType(ScanGuideKind kind)
		{
			owner.GuideTipsObject = null;
			owner.GuideTipsType = kind;
		}

		internal void SetEnableMain(bool enable) => owner.EnableMain = enable;
		internal void SetEnableHistory(bool enable) => owner.EnableHistory = enable;
		internal void SetCoverMenu(bool cover) => owner.IsCoverMenu = cover;
		internal void DisplayRaidGuide(bool refresh) => owner.DisplayRaidGuide();
		internal void ResetICloud(bool isExpired) => owner.ResetICloud(isExpired);

		internal void CancelTips(ViewAction action) => owner.CancelTips();
		internal void CancelSecondTips(ViewAction action) => owner.CancelSecondTips();
		internal void CancelTopTips(ViewAction action) => owner.CancelTopTips();
		internal void CancelGuideTips(ViewAction action) => owner.CancelGuideTips();
		internal void RefreshPartGuide(ViewAction action) => owner.ShowGuide(isArrival: false, reportDisk: false);
		internal void DisplayRaidGuide(ViewAction action) => owner.DisplayRaidGuide();

		internal void ShowScanFileTypeTip(object tip) => owner.SetTips(tip, HelpTopic.ScanFileType);
		internal void ShowScanBackupTip(object tip) => owner.SetTips(tip, HelpTopic.ScanBackup);
		internal void ShowSelectMirrorTip(object tip) => owner.SetTips(tip, HelpTopic.SelectMirror);
		internal void ShowOpenBitLockTip(object tip) => owner.SetTips(tip, HelpTopic.OpenBitLock);
		internal void ShowOpenLastScanTip(object tip) => owner.SetTips(tip, HelpTopic.OpenLastScan);
		internal void ShowPreviewRepairFileTip(object tip) => owner.SetTips(tip, HelpTopic.PreviewRepairFile);
		internal void ShowAdvancedRepairTip(object tip) => owner.SetTips(tip, HelpTopic.AdvancedRepair);
		internal void ShowCloudLoginTip(object tip) => owner.SetTips(tip, HelpTopic.CloudLogin);
		internal void ShowICloudCodeTip(object tip) => owner.SetTips(tip, HelpTopic.ICloudCode);
		internal void ShowRepairProgress(object tip) => owner.SetSecondTips(tip, ProgressKind.RepairProgress);
		internal void ShowHistoryProgress(object tip) => owner.SetSecondTips(tip, ProgressKind.HistoryProgress);
		internal void ShowDiscountCodeExitTip(object tip) => owner.SetSecondTips(tip, ProgressKind.DiscountCodeExit);
		internal void ShowFreeBuyTip(object tip) => owner.SetSecondTips(tip, ProgressKind.FreeBuy);
		internal void ShowScanCompleteTip(object tip) => owner.SetTopTips(tip, TaskEvent.ScanComplete);

		/// <summary>
		/// Whether the licence is in place, read off the UI thread after start-up.
		/// </summary>
		internal bool dma() => PurchaseFlow.HasEntitlement();
	}

	private sealed partial class LoginContext
	{
		internal void dnl()
		{
			try
			{
				owner.owner.IsRegsitered = resultTask.Result;
			}
			catch
			{
			}
		}
	}

	private sealed partial class TopTipsContext
	{
		internal void ShowTopTips() => owner.SetTopTips(null, eventKind);
	}

	private sealed partial class ConnectionStateTracker
	{
		/// <summary>
		/// After a removal (isConnected) or an arrival the disks are read again: the scanned
		/// partition's disk being there or not tells whether the device is connected.
		/// </summary>
		internal void CheckDeviceConnected()
		{
			Thread.Sleep(1000);
			DiskScanner.Instance.LoadDisks();
			DiskPartition partition = DiskScanner.Instance.CurrentScanPartition;
			owner.IsDeviceDisconnected = partition == null || DiskScanner.Instance.FindDiskByIndex(partition.DiskIndex) == null;
		}

		internal void ShowConnectionTips()
		{
			owner.IsDisconnected = false;
			owner.ShowTopTips(owner.IsDeviceDisconnected ? TaskEvent.DeviceDisconnect : TaskEvent.DeviceReconnect);
		}
	}

	private sealed partial class LoginEventContext
	{
		internal void UpdateLogined() => owner.Logined = MainViewModel.Instance.IsLogined;
	}

	private sealed partial class StartupProgressContext
	{
		/// <summary>
		/// Moves the start-up progress to 40 while the disks load.
		/// </summary>
		internal void AdvanceStartupProgress()
		{
			while (!startTask.IsCompleted && owner.HotProgress < 40)
			{
				owner.HotProgress += 1;
				Thread.Sleep(50);
			}
		}
	}
}

public sealed partial class MainViewModel2
{
	/// <summary>
	/// The account center's sign-in succeeded: the licence is read again.
	/// </summary>
	private void jxs()
	{
		ApplyRegisterState(PurchaseFlow.HasEntitlement(), null);
	}

	/// <summary>
	/// 1 while this user's PC upgrade offer still stands.
	/// </summary>
	private int jxu()
	{
		return TS.Common.Helper.PCUpgradeHelper.Instance.GetGoodsAuth(TSCommon.PidProvider.Instance().GetAllPIDs().ToArray(), null) != null ? 1 : 0;
	}

	/// <summary>
	/// The editions outside NXZ sign in through the account center: its payment set-up and its
	/// events.
	/// </summary>
	private void djx()
	{
		PurchaseFlow.InitializePayment();
		AccountCenterV3.Services.AccountCenterManager manager = AccountCenterV3.Services.AccountCenterManager.Instance;
		manager.LoginStateChanged -= OnLoginStateChanged;
		manager.LoginStateChanged += OnLoginStateChanged;
		manager.UserEntitlementsChanged -= OnEntitlementsChanged;
		manager.UserEntitlementsChanged += OnEntitlementsChanged;
		manager.ExternalLinkRequested -= OnExternalLinkRequested;
		manager.ExternalLinkRequested += OnExternalLinkRequested;
		manager.GaNotify -= OnGaNotify;
		manager.GaNotify += OnGaNotify;
	}

	private sealed partial class UpgradeIconRestorer
	{
		/// <summary>
		/// Looks up what the signed-in user owns: with an upgrade offer for it the upgrade icon
		/// (or, not yet seen, the banner) shows; without one both go.
		/// </summary>
		internal void dow()
		{
			try
			{
				TS.Common.Helper.GoodsListItem goods = TS.Common.Helper.PCUpgradeHelper.Instance.GetGoodsAuth(TSCommon.PidProvider.Instance().GetAllPIDs().ToArray(), userEmail);
				Tuple<int, int> ids = goods == null ? null : GetGoodsItemIds(goods.Auth_unit);
				if (ids == null)
				{
					DispatcherHelper.AsyncRunOnUI(RestoreUpgradeState);
					return;
				}
				owner.UserEamilAuth = goods.Auth_unit;
				owner._goodsInfo = new TS.Common.Helper.GoodsInfo();
				UpgradeIconShower shower = new UpgradeIconShower
				{
					showIcon = AppConfig.Instance.ShowPCUpgraded == 1,
					restorer = this
				};
				DispatcherHelper.AsyncRunOnUI(shower.ShowUpgradeIconOrMenu);
				pendingAction?.Invoke();
			}
			catch (Exception ex)
			{
				ProcessHelper.LogError(ex);
				DispatcherHelper.AsyncRunOnUI(RestoreUpgradeState);
			}
		}
	}
}

/// <summary>
/// The exit offer shown when the user leaves during a promotion: leaving runs the exit action,
/// staying closes the offer.
/// </summary>
public sealed class MainMenuViewModel : TS.MvvmLight.ViewModelBase
{
	private readonly Action exitAction;

	public MainMenuViewModel(Action exitAction)
	{
		this.exitAction = exitAction;
	}

	public TS.MvvmLight.Command.DelegateCommand ExecuteExit => new TS.MvvmLight.Command.DelegateCommand(() => exitAction?.Invoke());

	public TS.MvvmLight.Command.DelegateCommand ExecuteStay => new TS.MvvmLight.Command.DelegateCommand(() =>
		TS.MvvmLight.Messaging.Messenger.Default.Send<ViewAction>(ViewAction.CancelSecondTipsType, ViewAction.CancelSecondTipsType));
}
