/*
 * Drives a file-recovery screen. When the window loads, it subscribes to per-file progress and
 * status events from DiskFileRecovery and starts recovery on a long-running task; when the task
 * ends, it fills in the counts, size and final stage. A static flag, fixed at load, marks a free
 * run without entitlement. Such runs pass CheckFreeLimit and ConsumeFreeSize as callbacks, so each
 * file is checked against a size quota and then charged to it, with the used total kept in AppInfo
 * and RegistryStore. View commands pause, resume or end the run, open purchase offers, open the
 * results and raise Closed. Small nested context classes carry the values each deferred call
 * needs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;

using TS.Common;
using TS.Common.Helper;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using TS.MvvmLight.Threading;
using SytaRel.Models;

namespace App
{
	public sealed partial class RecoveryViewModel : ViewModelBase
	{
		/// <summary>
		/// Each command getter builds a new DelegateCommand on every read; the commands hold no
		/// state of their own.
		/// </summary>
		public DelegateCommand ExecuteWindowLoaded
		{
			get
			{
				return new DelegateCommand(OnWindowLoaded);
			}
		}

		public DelegateCommand ExecuteCancelRecovery
		{
			get
			{
				return new DelegateCommand(CancelRecovery);
			}
		}

		public DelegateCommand ExecuteBuyRecovery
		{
			get
			{
				return new DelegateCommand(BuyRecovery);
			}
		}

		public DelegateCommand ExecuteStop
		{
			get
			{
				return new DelegateCommand(Stop);
			}
		}

		public DelegateCommand ExecuteViewResult
		{
			get
			{
				return new DelegateCommand(ViewResult);
			}
		}

		public DelegateCommand ExecuteWindowClosed
		{
			get
			{
				return new DelegateCommand(WindowClosed);
			}
		}

		public DelegateCommand ExecuteFreeContinueClosed
		{
			get
			{
				return new DelegateCommand(FreeContinueClosed);
			}
		}

		public DelegateCommand ExecuteFreeCompletedClosed
		{
			get
			{
				return new DelegateCommand(FreeCompletedClosed);
			}
		}

		/// <summary>
		/// Raises a change notification only when the value differs. ProgressUpdateContext writes
		/// it per file, and OnFinished sets it to 100 at the end.
		/// </summary>
		private double mProgress;
		public double Progress
		{
			get
			{
				return mProgress;
			}
			set
			{
				if(mProgress != value)
				{
					mProgress = value;
					RaisePropertyChanged("Progress");
				}
			}
		}

		private string mFileName;
		/// <summary>
		/// 文件名称
		/// </summary>
		public string FileName
		{
			get
			{
				return mFileName;
			}
			set
			{
				if(mFileName != value)
				{
					mFileName = value;
					RaisePropertyChanged("FileName");
				}
			}
		}

		private bool mHasRepaired;
		public bool HasRepaired
		{
			get
			{
				return mHasRepaired;
			}
			set
			{
				if(mHasRepaired != value)
				{
					mHasRepaired = value;
					RaisePropertyChanged("HasRepaired");
				}
			}
		}

		/// <summary>
		/// Run reads the file list from this at its start, so it must be set before the
		/// window-loaded command fires. The setter raises no notification.
		/// </summary>
		private DiskScanResult mInfo;
		public DiskScanResult Info
		{
			get
			{
				return mInfo;
			}
			set
			{
				mInfo = value;
			}
		}

		private string mCompleteText;
		public string CompleteText
		{
			get
			{
				return mCompleteText;
			}
			set
			{
				if(mCompleteText != value)
				{
					mCompleteText = value;
					RaisePropertyChanged("CompleteText");
				}
			}
		}

		private RecoveryStage mRecoveryStatus;
		/// <summary>
		/// 恢复状态
		/// </summary>
		public RecoveryStage RecoveryStatus
		{
			get
			{
				return mRecoveryStatus;
			}
			set
			{
				if(mRecoveryStatus != value)
				{
					mRecoveryStatus = value;
					RaisePropertyChanged("RecoveryStatus");
				}
			}
		}

		private int mRecoveryedCount;
		/// <summary>
		/// 已恢复数量
		/// </summary>
		public int RecoveryedCount
		{
			get
			{
				return mRecoveryedCount;
			}
			set
			{
				if(mRecoveryedCount != value)
				{
					mRecoveryedCount = value;
					RaisePropertyChanged("RecoveryedCount");
				}
			}
		}

		private int mUnRecoveryedCount;
		/// <summary>
		/// 未恢复数量
		/// </summary>
		public int UnRecoveryedCount
		{
			get
			{
				return mUnRecoveryedCount;
			}
			set
			{
				if(mUnRecoveryedCount != value)
				{
					mUnRecoveryedCount = value;
					RaisePropertyChanged("UnRecoveryedCount");
				}
			}
		}

		private ulong mRecoveryedTotalSize;
		/// <summary>
		/// 已恢复文件总大小
		/// </summary>
		public ulong RecoveryedTotalSize
		{
			get
			{
				return mRecoveryedTotalSize;
			}
			set
			{
				if(mRecoveryedTotalSize != value)
				{
					mRecoveryedTotalSize = value;
					RaisePropertyChanged("RecoveryedTotalSize");
				}
			}
		}

		/// <summary>
		/// Remaining free quota for this window. It is set at load, reduced by ConsumeFreeSize and
		/// tested by CheckFreeLimit; it raises no notification.
		/// </summary>
		private long mFreeUnUseSize;
		public long FreeUnUseSize
		{
			get
			{
				return mFreeUnUseSize;
			}
			set
			{
				mFreeUnUseSize = value;
			}
		}

		private bool mIsHasRename;
		public bool IsHasRename
		{
			get
			{
				return mIsHasRename;
			}
			set
			{
				if(mIsHasRename != value)
				{
					mIsHasRename = value;
					RaisePropertyChanged("IsHasRename");
				}
			}
		}

		private ExportMode mRecoveryType;
		public ExportMode SaveType
		{
			get
			{
				return mRecoveryType;
			}
			set
			{
				mRecoveryType = value;
			}
		}

		/// <summary>
		/// When false, OnFileStatus returns at once and no repair is attempted; the value is also
		/// passed to the recovery calls in Run.
		/// </summary>
		private bool mEnableRepaired;
		public bool EnableRepair
		{
			get
			{
				return mEnableRepaired;
			}
			set
			{
				mEnableRepaired = value;
			}
		}

		private string mSaveFolderPath;
		public string SaveFolderPath
		{
			get
			{
				return mSaveFolderPath;
			}
			set
			{
				mSaveFolderPath = value;
			}
		}


		/// <summary>
		/// -1 means no cloud target, so ViewResult opens the local save folder; the values 0, 1 and
		/// 2 each open a web page from the string table.
		/// </summary>
		private int mCloudType = -1;

		public int CloudType
		{
			get { return mCloudType; }
			set { mCloudType = value; }
		}


		/// <summary>
		/// Shared by all instances and accessed through Interlocked, so the recovery task and the
		/// UI see the same value: 1 marks a free run with quota checks, 0 any other run.
		/// </summary>
		static long mStaticIsRecoveryStatus = 0;
		public static bool IsFreeUnlocked()
		{
			return Interlocked.Read(ref mStaticIsRecoveryStatus) == 1;
		}

		static void SetIsRecoveryStatus(bool isRecorvery)
		{
			Interlocked.Exchange(ref mStaticIsRecoveryStatus, isRecorvery == true ? 1 : 0);
		}


		private int mFreeProgress;
		public int FreeProgress
		{
			get
			{
				return mFreeProgress;
			}
			set
			{
				mFreeProgress = value;
			}
		}


		private double mFreePercent;
		public double FreePercent
		{
			get
			{
				return mFreePercent;
			}
			set
			{
				mFreePercent = value;
			}
		}


		/// <summary>
		/// Written by Run on the worker task and read by OnFinished after that task completes.
		/// </summary>
		private FrameInfo mFrameInfo;
		private FrameInfo GetFrameInfo()
		{
			return mFrameInfo;
		}

		private void SetFrameInfo(FrameInfo value)
		{
			mFrameInfo = value;
		}

		private Action mClosed;
		public Action Closed
		{
			get
			{
				return mClosed;
			}
			set
			{
				mClosed = value;
			}
		}

		/// <summary>
		/// Order matters here. Handlers are removed before they are added, so a second load does
		/// not subscribe twice. The free flag is fixed before the quota fields are read. The busy
		/// flag and the state reset come before the task starts. The remaining quota is total minus
		/// used, floored at 0: a total of 500 with 650 used gives 0.
		/// </summary>
		private void OnWindowLoaded()
		{
			var context = new RecoveryRunContext();
			context.owner = this;
			ProcessHelper.LogInfo(StringTable.Get(2051021504));
			DiskFileRecovery.ClearProgressHandlers();
			DiskFileRecovery.RemoveFileProgress(new Action<ProgressType, DiskFile>(OnFileStatus));
			DiskFileRecovery.RemoveFileProgress(new Action<string, double>(OnFileProgress));
			DiskFileRecovery.AddFileProgress(new Action<ProgressType, DiskFile>(OnFileStatus));
			DiskFileRecovery.AddFileProgress(new Action<string, double>(OnFileProgress));
			context.startTime = DateTime.UtcNow;
			SetIsRecoveryStatus(AppInfo.Instance.Is4DDiGFree && !PurchaseFlow.HasEntitlement());
			if (IsFreeUnlocked())
			{
				RecoveryedTotalSize = (ulong)AppInfo.Instance.FreeRecoveryedTotalSize;
				FreeUnUseSize = Math.Max(0L, AppInfo.Instance.FreeRecoveryedTotalSize - AppInfo.Instance.FreeUsedSize);
			}
			try
			{
				// A failure in the partition check or the thumbnail shutdown is ignored, so
				// recovery still starts.
				if (DiskScanner.Instance.IsRecoveryPartition())
				{
					ThumbnailConverter2.Shutdown();
				}
			}
			catch
			{
			}
			DiskFileOperations.SetBusyFlag(true);
			DiskFileRecovery.ResetState();
			Task.Factory.StartNew(context.Run, TaskCreationOptions.LongRunning)
				.ConfigureAwait(true)
				.GetAwaiter()
				.OnCompleted(context.OnFinished);
		}

		/// <summary>
		/// Returns true when the next file does not fit the free quota, and switches the screen to
		/// the paused stage through the UI dispatcher. The context captures the counts now because
		/// the UI call runs later. Example: remaining 100 and size 100 gives 0, which counts as
		/// over the limit, so a file needs a size strictly below the remaining quota. A zero size,
		/// or a run that is not free, returns false.
		/// </summary>
		private bool CheckFreeLimit(long size, int recoveredCount, int unrecoveredCount)
		{
			var context = new FreeUnlockContext();
			context.owner = this;
			context.recoveredCount = recoveredCount;
			context.unrecoveredCount = unrecoveredCount;
			if (size == 0L || !IsFreeUnlocked())
			{
				return false;
			}
			if (FreeUnUseSize <= 0L || FreeUnUseSize - size <= 0L)
			{
				if (!AppInfo.Instance.IsShowFreeBuy)
				{
					RegistryStore.MarkFlag<LogSeverity>(LogSeverity.Warning);
				}
				DispatcherHelper.AsyncRunOnUI(context.ShowLimitReached);
				AnalyticsReporter2.ReportUpgradeEvent(null, context.recoveredCount, context.unrecoveredCount);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Charges a recovered file against both the in-memory quota and AppInfo's used total, then
		/// hands the new total and the shared flag to RegistryStore.SaveStoredState. Nothing is
		/// charged for a zero size or outside a free run.
		/// </summary>
		private void ConsumeFreeSize(long size)
		{
			if (size == 0L || !IsFreeUnlocked())
			{
				return;
			}
			FreeUnUseSize -= size;
			AppInfo.Instance.FreeUsedSize += size;
			RegistryStore.SaveStoredState(AppInfo.Instance.FreeUsedSize, AppInfo.Instance.IsFreeShared);
		}

		/// <summary>
		/// Pauses first, so no file advances while the warning is open. A confirmed dialog calls
		/// DiskFileRecovery.StartRecovery; a declined one resumes the run.
		/// </summary>
		private void Stop()
		{
			DiskFileRecovery.Pause();
			if (DialogHelper.ShowImageMessage(
				LanguageSettings.GetLocalizedString(StringTable.Get(2051021477)),
				LanguageSettings.GetLocalizedString(StringTable.Get(2051031181)),
				LanguageSettings.GetLocalizedString(StringTable.Get(2051042697)),
				NoticeType.Warn))
			{
				DiskFileRecovery.StartRecovery();
				return;
			}
			DiskFileRecovery.Resume();
		}

		/// <summary>
		/// Calls DiskFileRecovery.StartRecovery and reports the upgrade event with false and the
		/// counts on screen; BuyRecovery reports the same event with true.
		/// </summary>
		private void CancelRecovery()
		{
			DiskFileRecovery.StartRecovery();
			AnalyticsReporter2.ReportUpgradeEvent(false, RecoveryedCount, UnRecoveryedCount);
		}

		/// <summary>
		/// Refreshes entitlement polling, then takes one of two paths by stage. After a completed
		/// free run, it raises Closed, opens the unlock offer and then shows either register/login
		/// or a coupon activity. In any other stage, it opens the continue-recovery offer. If an
		/// entitlement is then present, it turns the paused run into a normal one.
		/// </summary>
		private void BuyRecovery()
		{
			PurchaseFlow.UpdateEntitlementsPolling();
			if (RecoveryStatus == RecoveryStage.FreeRecoveryCompleted)
			{
				Closed?.Invoke();
				AnalyticsReporter2.ReportBuyClick(PromoCategory.Direct, PromoPlacement.Direct_Free_Unlock);
				PurchaseFlow.OpenPurchaseLink(PromoPlacement.Direct_Free_Unlock, NavigationAction.None);
				if (DialogHelper.IsFeatureEnabled())
				{
					AnalyticsReporter2.ReportBuyShow(PromoCategory.Register, PromoPlacement.Register_Other);
					PurchaseFlow.ShowRegisterOrLogin();
					return;
				}
				DialogHelper.ShowActivity(PopupAction.Show_NoPurchase, PromoPlacement.Coupon_Free_Unlock, null, false);
				ActivityManager.Instance.StartActivity();
				return;
			}
			if (RecoveryStatus == RecoveryStage.FreeRecoveryPause)
			{
				AnalyticsReporter2.ReportUpgradeEvent(true, RecoveryedCount, UnRecoveryedCount);
			}
			AnalyticsReporter2.ReportBuyClick(PromoCategory.Direct, PromoPlacement.Direct_Free_ConRecover);
			PurchaseFlow.OpenPurchaseLink(PromoPlacement.Direct_Free_ConRecover, NavigationAction.None);
			if (DialogHelper.IsFeatureEnabled())
			{
				AnalyticsReporter2.ReportBuyShow(PromoCategory.Register, PromoPlacement.Register_Other);
				PurchaseFlow.ShowRegisterOrLogin();
			}
			else
			{
				DialogHelper.ShowActivity(PopupAction.Show_NoPurchase, PromoPlacement.Coupon_Free_ConRecover, null, false);
				ActivityManager.Instance.StartActivity();
			}
			// Once the flag is cleared, CheckFreeLimit and ConsumeFreeSize stop acting. OnFinished
			// then also shows the size from the frame rather than the quota total.
			if (PurchaseFlow.HasEntitlement())
			{
				RecoveryStatus = RecoveryStage.Recoverying;
				SetIsRecoveryStatus(false);
				DiskFileRecovery.Resume();
			}
		}

		/// <summary>
		/// A cloud type of 0, 1 or 2 opens its web page; any other non-negative value does nothing.
		/// For a local save, the code acts only when the drive root exists, recreates the folder if
		/// it is gone, and then launches a process on the quoted path. Errors are logged, not
		/// raised.
		/// </summary>
		private void ViewResult()
		{
			try
			{
				if (CloudType >= 0)
				{
					if (CloudType == 0)
					{
						WebSiteHelper.OpenWebSite(StringTable.Get(2051021447));
						return;
					}
					if (CloudType == 2)
					{
						WebSiteHelper.OpenWebSite(StringTable.Get(2051021429));
						return;
					}
					if (CloudType == 1)
					{
						WebSiteHelper.OpenWebSite(StringTable.Get(2051021393));
					}
					return;
				}
				if (Directory.Exists(Path.GetPathRoot(SaveFolderPath)))
				{
					if (!Directory.Exists(SaveFolderPath))
					{
						Directory.CreateDirectory(SaveFolderPath);
					}
					PathManager.WriteCacheFile(SaveFolderPath);
					Process.Start(StringTable.Get(2051021367), StringTable.Get(2051021312) + SaveFolderPath + StringTable.Get(2051021312));
				}
			}
			catch (Exception ex)
			{
				ProcessHelper.LogError(ex, StringTable.Get(2051021320) + ex.Message);
			}
		}

		/// <summary>
		/// In the free-pause stage, closing goes through CancelRecovery so the upgrade event is
		/// reported; in every other stage only StartRecovery is called. Topmost is cleared in both
		/// cases.
		/// </summary>
		private void WindowClosed()
		{
			if (RecoveryStatus == RecoveryStage.FreeRecoveryPause)
			{
				CancelRecovery();
			}
			else
			{
				DiskFileRecovery.StartRecovery();
			}
			WindowDocker.SetTopmost(false);
		}

		/// <summary>
		/// A coupon activity is offered only during a free run and when no activity is already
		/// running; the run is then handed to CancelRecovery.
		/// </summary>
		private void FreeContinueClosed()
		{
			if (IsFreeUnlocked() && !ActivityManager.Instance.HasActivity)
			{
				DialogHelper.ShowActivity(PopupAction.Show_NoPurchase, PromoPlacement.Coupon_Free_Close, null, false);
				ActivityManager.Instance.StartActivity();
			}
			CancelRecovery();
		}

		/// <summary>
		/// Offers the same coupon as FreeContinueClosed under the same conditions, but raises
		/// Closed instead of calling CancelRecovery.
		/// </summary>
		private void FreeCompletedClosed()
		{
			if (IsFreeUnlocked() && !ActivityManager.Instance.HasActivity)
			{
				DialogHelper.ShowActivity(PopupAction.Show_NoPurchase, PromoPlacement.Coupon_Free_Close, null, false);
				ActivityManager.Instance.StartActivity();
			}
			Closed?.Invoke();
		}

		/// <summary>
		/// Called from the recovery task; the file name and progress reach the bound properties
		/// through DispatcherHelper.SyncRunOnUI.
		/// </summary>
		private void OnFileProgress(string fileName, double progress)
		{
			var context = new ProgressUpdateContext();
			context.owner = this;
			context.fileName = fileName;
			context.progress = progress;
			DispatcherHelper.SyncRunOnUI(context.Apply);
		}

		/// <summary>
		/// Handles only Recover events, and only when repair is enabled and the file's temp copy
		/// exists. Photos that fail the readability check, and videos or documents that fail the
		/// primary check within 20000, get a per-file repair folder. The repair output goes there
		/// and is copied back beside the temp file under numbered names.
		/// </summary>
		private void OnFileStatus(ProgressType type, DiskFile file)
		{
			if (file == null || !EnableRepair)
			{
				return;
			}
			if (type != ProgressType.Recover || string.IsNullOrWhiteSpace(file.TempFullPath) || !File.Exists(file.TempFullPath))
			{
				return;
			}
			string tempPath = file.TempFullPath;
			try
			{
				if (file.FolderType == FolderType.BPhoto)
				{
					if (!FileTypeRegistry.IsReadableImageFile(tempPath))
					{
						HasRepaired = true;
						string repairFolder = StoragePaths.EnsureDirectory(Path.Combine(StoragePaths.GetRootFolder(), string.Format(StringTable.Get(2051020561), file.Id)));
						string directory = Path.GetDirectoryName(tempPath);
						string name = Path.GetFileNameWithoutExtension(file.FileName);
						string target = Path.Combine(repairFolder, name + StringTable.Get(2051021812) + Path.GetExtension(file.FileName));
						NasModule.GetInstance().RunWithTimeout(tempPath, target);
						ComponentBase.CopyFilesNumbered(repairFolder, directory, name);
					}
				}
				else if (file.FolderType == FolderType.CVideo || file.FolderType == FolderType.Document)
				{
					if (!ConversionHost.RunPrimaryCheck(tempPath, 20000u))
					{
						bool isBinary = ConversionHost.IsBinaryExtension(tempPath);
						HasRepaired = true;
						string repairFolder = StoragePaths.EnsureDirectory(Path.Combine(StoragePaths.GetRootFolder(), string.Format(StringTable.Get(2051020561), file.Id)));
						string directory = Path.GetDirectoryName(tempPath);
						string name = Path.GetFileNameWithoutExtension(file.FileName);
						string target = Path.Combine(repairFolder, name + StringTable.Get(2051021812) + Path.GetExtension(file.FileName));
						ScanStrategyShort.GetInstance().RunWithTimeout(tempPath, target);
						ComponentBase.CopyFilesNumbered(repairFolder, directory, name);
						// Any extra folder the repair step produced is copied next to the original
						// as its own folder.
						string extraFolder = Path.Combine(repairFolder, StringTable.Get(2051021764));
						if (Directory.Exists(extraFolder))
						{
							StoragePaths.CopyDirectory(extraFolder, Path.Combine(directory, name + StringTable.Get(2051021783) + LanguageSettings.GetLocalizedString(StringTable.Get(2051021791))));
						}
						if (!isBinary)
						{
							NativeMethods2.Cleanup();
						}
					}
				}
			}
			catch (Exception)
			{
			}
			// Cleared even after an error, so a later status event for this file fails the
			// empty-path check and returns early.
			file.TempFullPath = null;
		}

		private sealed partial class FreeUnlockContext
		{
			/// <summary>
			/// The counts are copied at check time because ShowLimitReached runs later on the UI
			/// thread.
			/// </summary>
			public RecoveryViewModel owner;
			public int recoveredCount;
			public int unrecoveredCount;

			/// <summary>
			/// The recovery loop is parked by the reporter's answer; the screen shows the counts
			/// and the continue-recovery offer.
			/// </summary>
			public void ShowLimitReached()
			{
				owner.RecoveryedCount = recoveredCount;
				owner.UnRecoveryedCount = unrecoveredCount;
				owner.RecoveryStatus = RecoveryStage.FreeRecoveryPause;
			}
		}

		private sealed partial class RecoveryRunContext
		{
			public RecoveryViewModel owner;
			public DateTime startTime;
			/// <summary>
			/// Kept so OnFinished can compute the unrecovered count: 40 files with a frame count of
			/// 35 shows 5.
			/// </summary>
			private List<DiskFile> files;

			/// <summary>
			/// Cloud-account results are written per data kind; the free edition walks the files
			/// smallest first against its quota; otherwise every file is saved in list order.
			/// </summary>
			public void Run()
			{
				files = owner.Info.GetFiles();
				if (ScanState.GetPartitionType() == DiskPartitionType.Cloud)
				{
					owner.SetFrameInfo(DiskFileRecovery.RecoverFilesByScanType(files));
				}
				else if (IsFreeUnlocked())
				{
					// Only this path passes the quota callbacks; each callback also checks the
					// flag itself, so clearing it mid-run disables them.
					owner.SetFrameInfo(DiskFileRecovery.RecoverFilesWithCallbacks(files, -1, owner.SaveType, owner.EnableRepair, owner.CheckFreeLimit, owner.ConsumeFreeSize));
				}
				else
				{
					owner.SetFrameInfo(DiskFileRecovery.RecoverFiles(files, -1, owner.SaveType, owner.EnableRepair));
				}
			}

			/// <summary>
			/// Runs after Run through the awaiter on the context captured at load. In a free run,
			/// RecoveryedTotalSize keeps the quota total set at load, and the stage becomes
			/// FreeRecoveryCompleted, which changes what BuyRecovery does.
			/// </summary>
			public void OnFinished()
			{
				FrameInfo frame = owner.GetFrameInfo();
				DiskFileOperations.SetBusyFlag(false);
				owner.Progress = 100.0;
				owner.RecoveryedCount = frame.Count;
				owner.UnRecoveryedCount = files.Count - frame.Count;
				if (!IsFreeUnlocked())
				{
					owner.RecoveryedTotalSize = frame.GetFlags();
				}
				owner.IsHasRename = PathManager.IsFileNameTruncated() || PathManager.IsPathTruncated();
				owner.RecoveryStatus = IsFreeUnlocked() ? RecoveryStage.FreeRecoveryCompleted : RecoveryStage.RecoveryCompleted;
				AnalyticsReporter2.SendRecoverResultReport(frame, files, (DateTime.UtcNow - startTime).TotalSeconds);
			}
		}

		private sealed partial class ProgressUpdateContext
		{
			public RecoveryViewModel owner;
			public string fileName;
			public double progress;

			/// <summary>
			/// Runs on the UI thread through SyncRunOnUI, so both setters raise their notifications
			/// there.
			/// </summary>
			public void Apply()
			{
				owner.FileName = fileName;
				owner.Progress = progress;
			}
		}
	}
}
