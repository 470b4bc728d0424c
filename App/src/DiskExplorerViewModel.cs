using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;
using TS.MvvmLight.Threading;
using SytaRel.Helper;
using SytaRel.Models;
using SytaRel.Models.Filter;

public sealed partial class DiskExplorerViewModel : ScanViewModelBase {
	private ScanProgress2 progressStatus;
	private bool isRegistered;
	private ContextMenuKind contextMenuMode;
	private List<int> folderIndexs;
	private List<int> typeFolderIndexs;
	private long showNetError;
	private Task filterTask;
	private ConcurrentQueue<FilterCondition> filterQueue;
	private AutoResetEvent filterEvent;
	private CancellationTokenSource filterCancellation;
	private ConcurrentQueue<DiskFolder> pendingFolders = new ConcurrentQueue<DiskFolder>();
	private CancellationTokenSource folderCancellation = new CancellationTokenSource();
	private AutoResetEvent folderEvent = new AutoResetEvent(false);
	public ScanProgress2 ProgressStatus {
		get {
			return progressStatus;
		}
		set {
			if ((this.progressStatus != value)) {
				this.progressStatus = value;
				base.RaisePropertyChanged(RuntimeGuard.GetText(2051063142));
			}
		}
	}
	public bool IsRegsitered {
		get {
			return isRegistered;
		}
		set {
			if ((isRegistered != value)) {
				isRegistered = value;
				base.RaisePropertyChanged(RuntimeGuard.GetText(2051047760));
			}
		}
	}
	/// <summary>
	/// Always true, so the advanced menu is never switched off from here.
	/// </summary>
	public bool EnableAdvancedContextMenu {
		get {
			return true;
		}
	}
	public List<int> FolderIndexs {
		get {
			return folderIndexs;
		}
		set {
			// Compares references, so setting the same list again after changing its contents
			// raises no notification.
			if ((this.folderIndexs != value)) {
				this.folderIndexs = value;
				base.RaisePropertyChanged(RuntimeGuard.GetText(2051056243));
			}
		}
	}
	public List<int> TypeFolderIndexs {
		get {
			return typeFolderIndexs;
		}
		set {
			if ((this.typeFolderIndexs != value)) {
				this.typeFolderIndexs = value;
				base.RaisePropertyChanged(RuntimeGuard.GetText(2051056204));
			}
		}
	}
	public DiskExplorerViewModel() {
		Initialize();
	}
	/// <summary>
	/// Starts the NAS scan of the volumes chosen on the NAS page: their results go into a fresh
	/// tree, and the NAS client's progress, status and end reach this page.
	/// </summary>
	private void Initialize() {
		try {
			this.IsRegsitered = PurchaseFlow.HasEntitlement();
			this.CurrTreeType = NodeKind.TypeFolder;
			ScanState.SetScanTarget(CurrTreeType);
			NasScanClient client = NasScanClient.GetInstance();
			List<NASVoume> volumes = client.GetVolumes()?.Where(v => v.IsSelected).ToList();
			if (volumes == null || volumes.Count == 0) {
				return;
			}
			// Each listener is removed before it is added, so a page built again keeps one each.
			client.RemoveProgressListener(OnNasProgress);
			client.RemoveStatusListener(OnNasStatus);
			client.RemoveScanEndListener(OnNasScanEnd);
			client.AddProgressListener(OnNasProgress);
			client.AddStatusListener(OnNasStatus);
			client.AddScanEndListener(OnNasScanEnd);
			List<DiskPartition> partitions = volumes.Select(v => new DiskPartition {
				Uuid = v.Uuid,
				Name = v.Name,
				MountPoint = v.Uuid,
				PartitionFileType = v.PartitionFileType,
				TotalSize = v.TotalSize,
				PartitionType = DiskPartitionType.NAS,
				ScanPartitionType = DiskPartitionType.NAS
			}).ToList();
			// Recovery and preview find a found file's volume through these partitions.
			DiskScanner.Instance.SetScanPartitions(partitions);
			DataParseHelper.RemoveAllEvent();
			this.RootTypeFolder = DataParseHelper.InitRootFolder(partitions, null, null).Item2;
			DataParseHelper.InitThread();
			DataParseHelper.ScanFileAction = OnScanFilesParsed;
			Task.Factory.StartNew(() => RunFolderWorker(pendingFolders, folderEvent, folderCancellation), TaskCreationOptions.LongRunning);
			this.DiskTypeFolders = new List<DiskFolder>(this.RootTypeFolder.Children);
			// The type tree grows with the parsed files: the list starts at its root.
			this.SelectTypeFolder(this.RootTypeFolder);
			this.QueueFolderLoad(this.shownFolder);
			this.ScanStatus = TaskState.Start;
			this.ProgressStatus = ScanProgress2.QuickScaning;
			List<string> uuids = volumes.Select(v => v.Uuid).ToList();
			Task.Factory.StartNew(() => client.StartScan(uuids), TaskCreationOptions.LongRunning);
		}
		catch (Exception ex) {
			ProcessHelper.LogError(ex);
		}
	}

	/// <summary>
	/// Back: once confirmed, no refresh runs any more, the NAS scan stops, this page's listeners
	/// and folder worker end and the session returns home.
	/// </summary>
	protected override void OnScanPromptRequested() {
		if (!ConfirmLeaveScan()) {
			return;
		}
		DataParseHelper.IsCancelUpdated = true;
		this.OnStopScanRequested();
		NasScanClient client = NasScanClient.GetInstance();
		client.RemoveProgressListener(OnNasProgress);
		client.RemoveStatusListener(OnNasStatus);
		client.RemoveScanEndListener(OnNasScanEnd);
		folderCancellation.Cancel();
		folderEvent.Set();
		LeaveForHome();
	}

	protected override void OnStopScanRequested() {
		if (this.ScanStatus == TaskState.Start || this.ScanStatus == TaskState.Pause) {
			NasScanClient.GetInstance().StopScan();
		}
	}

	protected override void OnPauseScanRequested() {
		NasScanClient.GetInstance().PauseScan();
	}

	protected override void OnResumeScanRequested() {
		NasScanClient.GetInstance().ResumeScan();
	}

	/// <summary>
	/// A folder of the list was chosen: its list loads.
	/// </summary>
	public override void OnFolderSelected(DiskFolder folder) {
		this.shownFolder = folder;
		this.QueueFolderLoad(folder);
	}

	protected override void OnTypeFolderSelected(object typeSelectedItem) {
		if (typeSelectedItem is DiskFolder typeFolder && typeFolder != this.shownFolder) {
			this.SelectTypeFolder(typeFolder);
			this.QueueFolderLoad(this.shownFolder);
		}
	}

	private void QueueFolderLoad(DiskFolder folder) {
		pendingFolders.Enqueue(folder);
		folderEvent.Set();
	}

	/// <summary>
	/// Each batch the engine sends reloads the folder shown.
	/// </summary>
	private void OnScanFilesParsed(bool isLoadXml) {
		if (this.shownFolder != null) {
			this.QueueFolderLoad(this.shownFolder);
		}
	}

	private void OnNasProgress(double progress) {
		DispatcherHelper.AsyncRunOnUI(() => this.ScanProgress = progress);
	}

	/// <summary>
	/// The first pass (ScanType 0) reports Complete before the second pass runs; only a Stop or the
	/// second pass's Complete ends the page's scan.
	/// </summary>
	private void OnNasStatus(TaskState state, int code) {
		bool ended = state == TaskState.Stop || state == TaskState.Complete && NasScanClient.GetInstance().ScanType != 0;
		if (!ended) {
			return;
		}
		DispatcherHelper.AsyncRunOnUI(() => {
			this.ScanStatus = state;
			this.ProgressStatus = state == TaskState.Complete ? ScanProgress2.QuickCompleted : ScanProgress2.QuickStop;
			Messenger.Default.Send<object>(code == (int)ErrorCode.ERROR_SERVER_LOGOFF ? code : (int)state, ViewAction.ScanComplete);
		});
	}

	private void OnNasScanEnd() {
		DispatcherHelper.AsyncRunOnUI(() => this.IsShowNetError = this.ScanStatus != TaskState.Complete);
	}

	public bool IsSingleFileMenu {
		get {
			return ContextMenuMode == ContextMenuKind.SingleFile;
		}
	}
	public bool IsSingleFolderMenu {
		get {
			return ContextMenuMode == ContextMenuKind.SingleFolder;
		}
	}
	public bool IsMultiMenu {
		get {
			return ContextMenuMode == ContextMenuKind.MultiMenu;
		}
	}
	public bool IsBlankMenu {
		get {
			return ContextMenuMode == ContextMenuKind.BlankMenu;
		}
	}
	/// <summary>
	/// Stored as a long of 0 or 1 and accessed through Interlocked, so the flag can be read and
	/// written from several threads without a lock.
	/// </summary>
	public bool IsShowNetError {
		get {
			return Interlocked.Read(ref showNetError) == 1;
		}
		private set {
			Interlocked.Exchange(ref showNetError, value ? 1 : 0);
		}
	}
	public ContextMenuKind ContextMenuMode {
		get {
			return contextMenuMode;
		}
		// One change of the menu kind raises five notifications, one for the kind itself and one
		// for each derived menu flag, so bindings on those flags refresh together.
		set {
			if ((contextMenuMode != value)) {
				contextMenuMode = value;
				base.RaisePropertyChanged(RuntimeGuard.GetText(2051063165));
				base.RaisePropertyChanged(RuntimeGuard.GetText(2051063115));
				base.RaisePropertyChanged(RuntimeGuard.GetText(2051063072));
				base.RaisePropertyChanged(RuntimeGuard.GetText(2051063099));
				base.RaisePropertyChanged(RuntimeGuard.GetText(2051063061));
			}
		}
	}
}
