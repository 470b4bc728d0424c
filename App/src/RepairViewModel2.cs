/*
 * Runs a WPF file-repair page: the user adds photo, video, audio or archive files by drag-and-drop
 * or a file picker, a background task reads each file's header into a FileRepair entry, and a
 * continuation on the captured context merges the entries into the bound FileRepairs list.
 * StartRepair marks every entry Wait and runs RepairFiles on a long-running task, which calls the
 * repair engine for the current kind on each file in turn and pushes status changes through the
 * dispatcher. FinishRepair then tallies the success and failure counts. The static busyFlag is a
 * stop signal shared by CancelRepair and the repair loop, and the static type and state fields
 * carry the repair kind and page stage across instances. Export and ProcessRepairs check
 * entitlement, a destination folder and disk space, then pass the successful entries to the
 * progress view through Messenger, while Cleanup, reached from GoBackHome, unregisters messages,
 * clears both collections and disposes the shared singletons.
 */
using App;
using ValbeRia.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using TS.Common.WPFFileDrag;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;
using TS.MvvmLight.Threading;
using SytaRel.Helper;
using SytaRel.Models;

public sealed class RepairViewModel2 : ViewModelBase2 {
	#region Fields

	/// <summary>
	/// Backs EnableRepair; AddFiles' continuation and UpdateFileState set it true while the list
	/// has entries and false once it is empty.
	/// </summary>
	private bool enableRepair;

	/// <summary>
	/// Page stage: None with an empty list, Added after files are listed, Export once StartRepair
	/// has run. OnFilesDropped accepts drops only in None or Added, and GoBackHome picks its prompt
	/// from this value.
	/// </summary>
	private ItemAction repairAction;

	private int fileTotalCount;

	private int repairSuccessCount;

	private int repairFailedCount;

	private bool enableCheckedAll;

	private bool hasCheckedItem;

	private bool isCompleted;

	/// <summary>
	/// Holds 0 or 1 and is accessed only through Interlocked because RepairFiles reads it on a
	/// worker thread. A value of 1 makes the loop stop before the next file; StartRepair resets it
	/// to 0 and CancelRepair sets it to 1.
	/// </summary>
	private static long busyFlag;

	/// <summary>
	/// The Id given to the last file added; the next one is at least one more.
	/// </summary>
	private static long lastRepairId;

	private string currentRepairName;

	/// <summary>
	/// Static and shared by every instance; OnPageLoaded copies it into the instance RepairType,
	/// which every later branch reads.
	/// </summary>
	private static RepairType type;

	/// <summary>
	/// Static stage marker exposed through GetState and SetState: AddFiles sets Home, StartRepair
	/// sets Repair and Export sets Retrieving.
	/// </summary>
	private static RepairOptionKind state;

	private RepairType repairType;

	/// <summary>
	/// Created by AttachFileDragger and bound to the main window's native handle; DetachFileDragger
	/// unhooks it and clears the handle.
	/// </summary>
	private WpfFileDragger fileDragger;

	/// <summary>
	/// Wraps an ObservableCollection; status loops iterate its Source, while the worker loop and
	/// FinishRepair iterate a ToList snapshot.
	/// </summary>
	private ConcurrentCollection<FileRepair> fileRepairs = new ConcurrentCollection<FileRepair>(new System.Collections.ObjectModel.ObservableCollection<FileRepair>());

	/// <summary>
	/// Case-insensitive set of listed source paths, kept in step with FileRepairs on add, remove
	/// and clear. Only the keys are read or removed here; the value added is always 0.
	/// </summary>
	protected readonly SafeDictionary<string, byte> filePaths = new SafeDictionary<string, byte>((IEqualityComparer<string>)StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Three states for the select-all box: false when no successful entry is checked, true when
	/// all are checked, null when only some are (see OnCheckChanged).
	/// </summary>
	private bool? isCheckedAll = false;

	#endregion

	#region Properties

	/// <summary>
	/// Each read of a command property builds a new DelegateCommand, so a binding gets a fresh
	/// instance every time it reads the property.
	/// </summary>
	public DelegateCommand ExecuteBackHome => new DelegateCommand(GoBackHome);

	public DelegateCommand<object> ExecuteAddFiles => new DelegateCommand<object>(OnAddFiles);

	public DelegateCommand ExecuteRemoveAllFiles => new DelegateCommand(RemoveAllFiles);

	public DelegateCommand<object> ExecuteRemoveFile => new DelegateCommand<object>(RemoveFile);

	public DelegateCommand<object> ExecuteSingleClickFile => new DelegateCommand<object>(SelectFile);

	public DelegateCommand<object> ExecuteDoubleClickFile => new DelegateCommand<object>(OpenFile);

	public DelegateCommand ExecuteRepair => new DelegateCommand(StartRepair);

	public DelegateCommand ExecuteStopRepair => new DelegateCommand(StopRepair);

	public DelegateCommand ExecuteCheckChanged => new DelegateCommand(OnCheckChanged);

	public DelegateCommand ExecuteCheckedAll => new DelegateCommand(OnCheckedAll);

	public DelegateCommand ExecuteReselect => new DelegateCommand(Reselect);

	public DelegateCommand<object> ExecuteExport => new DelegateCommand<object>(Export);

	public DelegateCommand<object> ExecuteAdnvancedRepair => new DelegateCommand<object>(OpenAdvancedRepair);

	public bool EnableRepair
	{
		get
		{
			return enableRepair;
		}
		set
		{
			// Notification fires only on an actual change, so repeated equal assignments from
			// UpdateFileState raise nothing; every setter below follows the same pattern.
			if (enableRepair != value)
			{
				enableRepair = value;
				this.RaisePropertyChanged(RuntimeGuard.dpy(2051051105));
			}
		}
	}

	public ItemAction RepairAction
	{
		get
		{
			return repairAction;
		}
		set
		{
			if (repairAction != value)
			{
				repairAction = value;
				this.RaisePropertyChanged(RuntimeGuard.dpy(2051051122));
			}
		}
	}

	public ConcurrentCollection<FileRepair> FileRepairs
	{
		get
		{
			return fileRepairs;
		}
		set
		{
			if (fileRepairs != value)
			{
				fileRepairs = value;
				this.RaisePropertyChanged(RuntimeGuard.dpy(2051051087));
			}
		}
	}

	public int FileTotalCount
	{
		get
		{
			return fileTotalCount;
		}
		set
		{
			if (fileTotalCount != value)
			{
				fileTotalCount = value;
				this.RaisePropertyChanged(RuntimeGuard.dpy(2051051097));
			}
		}
	}

	public int RepairSuccessCount
	{
		get
		{
			return repairSuccessCount;
		}
		set
		{
			if (repairSuccessCount != value)
			{
				repairSuccessCount = value;
				this.RaisePropertyChanged(RuntimeGuard.dpy(2051051060));
			}
		}
	}

	public int RepairFailedCount
	{
		get
		{
			return repairFailedCount;
		}
		set
		{
			if (repairFailedCount != value)
			{
				repairFailedCount = value;
				this.RaisePropertyChanged(RuntimeGuard.dpy(2051051023));
			}
		}
	}

	public bool EnableCheckedAll
	{
		get
		{
			return enableCheckedAll;
		}
		set
		{
			if (enableCheckedAll != value)
			{
				enableCheckedAll = value;
				this.RaisePropertyChanged(RuntimeGuard.dpy(2051051495));
			}
		}
	}

	public bool? IsCheckedAll
	{
		get
		{
			return isCheckedAll;
		}
		set
		{
			if (isCheckedAll != value)
			{
				isCheckedAll = value;
				this.RaisePropertyChanged(RuntimeGuard.dpy(2051051516));
			}
		}
	}

	public bool HasCheckedItem
	{
		get
		{
			return hasCheckedItem;
		}
		set
		{
			if (hasCheckedItem != value)
			{
				hasCheckedItem = value;
				this.RaisePropertyChanged(RuntimeGuard.dpy(2051051465));
			}
		}
	}

	public bool IsCompleted
	{
		get
		{
			return isCompleted;
		}
		set
		{
			if (isCompleted != value)
			{
				isCompleted = value;
				this.RaisePropertyChanged(RuntimeGuard.dpy(2051051428));
			}
		}
	}

	/// <summary>
	/// True from CancelRepair until the next StartRepair; RepairFiles checks it before each file.
	/// </summary>
	public static bool IsBusy()
	{
		return Interlocked.Read(ref busyFlag) == 1;
	}

	private static void SetBusy(bool value)
	{
		Interlocked.Exchange(ref busyFlag, value ? 1L : 0L);
	}

	public string CurrentRepairName
	{
		get
		{
			return currentRepairName;
		}
		set
		{
			if (currentRepairName != value)
			{
				currentRepairName = value;
				this.RaisePropertyChanged(RuntimeGuard.dpy(2051051446));
			}
		}
	}

	/// <summary>
	/// Static and raises no change notification; it only seeds RepairType when the page loads.
	/// </summary>
	public static RepairType Type
	{
		get
		{
			return type;
		}
		set
		{
			type = value;
		}
	}

	public static RepairOptionKind GetState()
	{
		return state;
	}

	public static void SetState(RepairOptionKind value)
	{
		state = value;
	}

	public RepairType RepairType
	{
		get
		{
			return repairType;
		}
		set
		{
			if (repairType != value)
			{
				repairType = value;
				this.RaisePropertyChanged(RuntimeGuard.dpy(2051051406));
			}
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// The handler is removed before it is added, so loading the page again still leaves a single
	/// Closing subscription.
	/// </summary>
	protected override void OnPageLoaded()
	{
		Application.Current.MainWindow.Closing -= OnMainWindowClosing;
		Application.Current.MainWindow.Closing += OnMainWindowClosing;
		RepairType = Type;
		ProcessHelper.LogInfo(string.Format(RuntimeGuard.dpy(2051051417), RepairType));
		AttachFileDragger();
	}

	/// <summary>
	/// All steps share one try, so an exception stops the remaining steps silently. The inner try
	/// keeps a failing Clear from skipping them. CancelRepair sets the stop flag, so a loop that is
	/// still running ends before its next file.
	/// </summary>
	private void Cleanup()
	{
		try
		{
			Messenger.Default.Unregister((object)this);
			try
			{
				FileRepairs.Clear();
			}
			catch
			{
			}
			filePaths?.Clear();
			AnalyticsReporter2.ClearQueues();
			RepairThumbnailConverter.ClearPendingPreviews();
			CancelRepair();
			MediaTypeHandler.GetInstance().Dispose();
			LocalSharedMemoryChannel.GetInstance().Dispose();
			ConversionHost.GetInstance().Dispose();
			Application.Current.MainWindow.Closing -= OnMainWindowClosing;
			DetachFileDragger();
			ProcessHelper.LogInfo(string.Format(RuntimeGuard.dpy(2051051381), RepairType));
		}
		catch
		{
		}
	}

	/// <summary>
	/// The leave report is sent before any prompt, even if the user then stays. Confirmation is
	/// asked only when the list has entries, with one message for the Added stage and a
	/// kind-specific one for the Export stage; declining returns without leaving.
	/// </summary>
	private void GoBackHome()
	{
		AnalyticsReporter2.ReportFileRepairLeave(true);
		if (FileRepairs != null && FileRepairs.Count > 0)
		{
			if (RepairAction == ItemAction.Added)
			{
				if (!DialogHelper.ShowRepairPrompt(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051051334)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051051358)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051051314)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051042342)), NoticeType.Question))
				{
					return;
				}
			}
			else if (RepairAction == ItemAction.Export)
			{
				string message = string.Empty;
				// For a kind outside the four cases the message stays empty and is still localized
				// and shown.
				switch (RepairType)
				{
				case RepairType.Photo:
					message = RuntimeGuard.dpy(2051051276);
					break;
				case RepairType.Video:
					message = RuntimeGuard.dpy(2051050723);
					break;
				case RepairType.Audio:
					message = RuntimeGuard.dpy(2051050694);
					break;
				case RepairType.Document:
					message = RuntimeGuard.dpy(2051050661);
					break;
				}
				if (!DialogHelper.ShowRepairPrompt(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051051334)), LanguageSettings.GetLocalizedString(message), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051051314)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051042342)), NoticeType.Question))
				{
					return;
				}
			}
		}
		// The session is reset before Cleanup, so disposal happens after the main view model has
		// switched away.
		MainViewModel.Instance.ResetSession(false);
		Cleanup();
	}

	/// <summary>
	/// Cancel is always set first, so the window closes only through ExitApplication. When activity
	/// support and an activity are present, a menu view model carrying ExitApplication as its
	/// callback is sent instead of prompting. Photo uses one message and the other three kinds
	/// share another. Any exception exits directly.
	/// </summary>
	private void OnMainWindowClosing(object sender, CancelEventArgs e)
	{
		try
		{
			e.Cancel = true;
			if (ActivityManager.Instance.IsSupport && ActivityManager.Instance.HasActivity)
			{
				Messenger.Default.Send<object>(new MainMenuViewModel(ExitApplication), ViewAction.DiscountCodeExit);
			}
			else if (DialogHelper.ShowRepairPrompt(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051053857)), LanguageSettings.GetLocalizedString((RepairType != RepairType.Photo) ? ((RepairType == RepairType.Video) ? RuntimeGuard.dpy(2051050641) : ((RepairType == RepairType.Audio) ? RuntimeGuard.dpy(2051050641) : ((RepairType != RepairType.Document) ? string.Empty : RuntimeGuard.dpy(2051050641)))) : RuntimeGuard.dpy(2051050686)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051053840)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051042342)), NoticeType.Question))
			{
				ExitApplication();
			}
		}
		catch (Exception)
		{
			ExitApplication();
		}
	}

	/// <summary>
	/// The handler is detached first so OnMainWindowClosing no longer intercepts the window
	/// closing; a failure in either step is swallowed, so Shutdown(0) always runs.
	/// </summary>
	private void ExitApplication()
	{
		try
		{
			Application.Current.MainWindow.Closing -= OnMainWindowClosing;
			DialogHelper.MarkUserResearch();
		}
		catch
		{
		}
		Application.Current.Shutdown(0);
	}

	/// <summary>
	/// A new dragger is created on each attach and bound to the main window's handle. The -= before
	/// += keeps one DragDrop subscription. HandleProcessCorruptedStateExceptions lets the catch see
	/// corrupted-state exceptions on .NET Framework, so they are logged rather than ending the
	/// process.
	/// </summary>
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	private void AttachFileDragger()
	{
		try
		{
			fileDragger = new WpfFileDragger();
			fileDragger.Hwnd = new WindowInteropHelper(Application.Current.MainWindow).Handle;
			fileDragger.DragDrop -= OnFilesDropped;
			fileDragger.DragDrop += OnFilesDropped;
			fileDragger.AddHook();
		}
		catch (Exception ex)
		{
			string arg = RuntimeGuard.dpy(2051050600);
			ProcessHelper.LogError(ex, arg);
		}
	}

	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	private void DetachFileDragger()
	{
		try
		{
			if (fileDragger != null)
			{
				fileDragger.DragDrop -= OnFilesDropped;
				fileDragger.RemoveHook();
				fileDragger.Hwnd = IntPtr.Zero;
			}
		}
		catch (Exception ex)
		{
			string arg = RuntimeGuard.dpy(2051050566);
			ProcessHelper.LogError(ex, arg);
		}
	}

	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	private void OnFilesDropped(object sender, EventArgs e)
	{
		try
		{
			if (RepairAction != ItemAction.None && RepairAction != ItemAction.Added)
			{
				return;
			}
			if (!(sender is WpfFileDragger) || fileDragger == null || fileDragger.DropFilePaths == null || fileDragger.DropFilePaths.Count == 0)
			{
				return;
			}
			int limit = 0;
			string[] paths = null;
			// For any other kind, paths stays null and the drop is ignored.
			switch (RepairType)
			{
			case RepairType.Photo:
				limit = 3000;
				paths = fileDragger.DropFilePaths.Where((string p) => p.IsImageFile()).ToArray();
				break;
			case RepairType.Video:
				limit = 100;
				paths = fileDragger.DropFilePaths.Where((string p) => p.IsVideoFile()).ToArray();
				break;
			case RepairType.Document:
				limit = 3000;
				paths = fileDragger.DropFilePaths.Where((string p) => p.IsArchiveFile()).ToArray();
				break;
			case RepairType.Audio:
				limit = 100;
				paths = fileDragger.DropFilePaths.Where((string p) => p.IsAudioFile()).ToArray();
				break;
			}
			if (paths != null && paths.Length != 0)
			{
				if (paths.Length + FileRepairs.Count > limit)
				{
					DialogHelper.ConfirmRepairWithOptions(RepairType, string.Format(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051050590)), limit), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051032720)), null, NoticeType.Warn);
				}
				else
					AddFiles(paths, RuntimeGuard.dpy(2051050551));
			}
		}
		catch (Exception e2)
		{
			ProcessHelper.LogError(e2, RuntimeGuard.dpy(2051050552));
		}
	}

	/// <summary>
	/// Matches OnFilesDropped but uses a picker filtered by kind, and forwards the command
	/// parameter's text as AddFiles' extra tag, where drops pass a fixed tag.
	/// </summary>
	private void OnAddFiles(object param)
	{
		try
		{
			int limit = 0;
			string filter = string.Empty;
			string title = string.Empty;
			switch (RepairType)
			{
			case RepairType.Photo:
				limit = 3000;
				filter = FileTypeRegistry.ImageExtensionFilter();
				title = LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051050524));
				break;
			case RepairType.Video:
				limit = 100;
				filter = FileTypeRegistry.VideoExtensionFilter();
				title = LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051050992));
				break;
			case RepairType.Audio:
				limit = 100;
				filter = FileTypeRegistry.AudioExtensionFilter();
				title = LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051050964));
				break;
			case RepairType.Document:
				limit = 3000;
				filter = FileTypeRegistry.ArchiveExtensionFilter();
				title = LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051050920));
				break;
			}
			string[] paths = FileDialogs.PickFiles(filter, title);
			// A null result means the picker was dismissed; an empty array passes the limit check
			// and AddFiles then does nothing.
			if (paths != null)
			{
				if (paths.Length + FileRepairs.Count > limit)
				{
					DialogHelper.ConfirmRepairWithOptions(RepairType, string.Format(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051050590)), limit), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051032720)), null, NoticeType.Warn);
				}
				else
					AddFiles(paths, param?.ToString());
			}
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex);
		}
	}

	/// <summary>
	/// Two phases: a worker task builds FileRepair entries and reads each header, then a
	/// continuation on the caller's context merges them into FileRepairs. RepairAction and the
	/// state are set at once, before loading finishes. Does nothing for a null or empty array.
	/// </summary>
	private void AddFiles(string[] files, string extra)
	{
		if (files != null && files.Length != 0)
		{
			ProcessHelper.LogInfo(string.Format(RuntimeGuard.dpy(2051050882), files.Length));
			RepairAction = ItemAction.Added;
			SetState(RepairOptionKind.Home);
			Task<List<FileRepair>> loadTask = Task.Factory.StartNew<List<FileRepair>>(() =>
			{
				List<FileRepair> list = new List<FileRepair>();
				// The shared work root must exist before the per-file folders are created under
				// it.
				if (!Directory.Exists(Path.Combine(StoragePaths.GetRootFolder(), RuntimeGuard.dpy(2051050931))))
				{
					Directory.CreateDirectory(Path.Combine(StoragePaths.GetRootFolder(), RuntimeGuard.dpy(2051050931)));
				}
				foreach (string filePath in files)
				{
					if (filePath == null)
					{
						continue;
					}
					FileRepair newRepair = new FileRepair(filePath, RepairType);
					// The Id is the UTC creation time of a freshly created per-file work folder,
					// formatted and parsed as a long; one past the last Id when that time repeats,
					// so each file keeps its own work folder.
					newRepair.Id = lastRepairId = Math.Max(lastRepairId + 1, long.Parse(Directory.CreateDirectory(Path.Combine(StoragePaths.GetRootFolder(), RuntimeGuard.dpy(2051050931), Guid.NewGuid().ToString())).CreationTimeUtc.ToString(RuntimeGuard.dpy(2051050930))));
					switch (RepairType)
					{
					case RepairType.Photo:
					{
						// The stream is opened with FileShare.ReadWrite so files held open by
						// other programs can still be read. A file that can't be opened is listed
						// without its header, as DataCache does for the other kinds.
						FileImage fileImage = null;
						try
						{
							// Result rethrows any failure of the inner task as an
							// AggregateException, so this catch covers both a failed open and a
							// failing FileImage constructor.
							fileImage = Task.Factory.StartNew<FileImage>(() => new FileImage(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))).Result;
						}
						catch (AggregateException)
						{
						}
						if (fileImage != null)
						{
							newRepair.extraParams = fileImage.extraParams;
							newRepair.ImageHeight = fileImage.ImageHeight;
							newRepair.ImageWidth = fileImage.ImageWidth;
							newRepair.Revision = fileImage.Revision;
							newRepair.IsRepaired = fileImage.IsRepaired;
							fileImage.Dispose();
							// When extraParams matches the marker (case-insensitive), the file is
							// left out of the list unless extra equals the given tag, in which
							// case it is listed as Failed.
							if (string.Compare(newRepair.extraParams, RuntimeGuard.dpy(2051050891), StringComparison.OrdinalIgnoreCase) == 0)
							{
								if (!string.Equals(extra, RuntimeGuard.dpy(2051050904)))
								{
									continue;
								}
								newRepair.Status = RepairStatus.Failed;
							}
						}
						break;
					}
					case RepairType.Video:
					{
						// Video entries also take codecs and dimensions from the header; audio and
						// archive entries below take only extraParams and IsRepaired.
						DataCache dataCache = Task.Factory.StartNew<DataCache>(() => new DataCache(filePath)).Result;
						if (dataCache != null)
						{
							newRepair.extraParams = dataCache.extraParams;
							newRepair.VideoCodec = dataCache.VideoCodec;
							newRepair.AudioCodec = dataCache.AudioCodec;
							newRepair.ImageHeight = dataCache.ImageHeight;
							newRepair.ImageWidth = dataCache.ImageWidth;
							newRepair.Revision = dataCache.Revision;
							newRepair.IsRepaired = dataCache.IsRepaired;
							if (!newRepair.IsRepaired)
							{
								ProcessHelper.LogInfo(RuntimeGuard.dpy(2051050585));
							}
						}
						break;
					}
					case RepairType.Audio:
					{
						DataCache dataCache = Task.Factory.StartNew<DataCache>(() => new DataCache(filePath)).Result;
						if (dataCache != null)
						{
							newRepair.extraParams = dataCache.extraParams;
							newRepair.IsRepaired = dataCache.IsRepaired;
							if (!newRepair.IsRepaired)
							{
								ProcessHelper.LogInfo(RuntimeGuard.dpy(2051050589));
							}
						}
						break;
					}
					case RepairType.Document:
					{
						DataCache dataCache = Task.Factory.StartNew<DataCache>(() => new DataCache(filePath)).Result;
						if (dataCache != null)
						{
							newRepair.extraParams = dataCache.extraParams;
							newRepair.IsRepaired = dataCache.IsRepaired;
						}
						break;
					}
					}
					list.Add(newRepair);
				}
				return list;
			}, TaskCreationOptions.PreferFairness);
			// ConfigureAwait(true) runs this continuation on the captured context, which is the UI
			// thread when AddFiles is called from a command or drop, so the bound list and
			// properties are changed there.
			loadTask.ConfigureAwait(true).GetAwaiter().OnCompleted(() =>
			{
				// The count before merging shows whether this batch added anything.
				int count = FileRepairs.Count;
				char[] invalidChars = new char[6] { '.', '\\', '/', ':', '*', '"' };
				List<FileRepair> list = ((loadTask.Result != null) ? loadTask.Result.ToList() : new List<FileRepair>());
				if (list != null && list.Count != 0)
				{
					foreach (FileRepair fileRepair in list)
					{
						// Entries without a FileId get a random one. A name that contains any of
						// the six listed characters is passed through the regex replace and
						// trimmed, then RemoveSpacePath runs on every such name.
						if (fileRepair.FileId == 0L)
						{
							fileRepair.RandomId();
							if (fileRepair.FileName.IndexOfAny(invalidChars) >= 0)
							{
								fileRepair.FileName = Regex.Replace(fileRepair.FileName, RuntimeGuard.dpy(2051050855), string.Empty).Trim();
							}
							fileRepair.FileName = PathHelper.RemoveSpacePath(fileRepair.FileName);
						}
						// Entries already in the list, or whose source file has vanished since its
						// header was read, are skipped. Status becomes Success when an existing
						// repaired file is on disk and Unrepaired otherwise, and messages and
						// progress are reset.
						if (!FileRepairs.Contains(fileRepair) && !string.IsNullOrWhiteSpace(fileRepair.FilePath) && File.Exists(fileRepair.FilePath))
						{
							if (!string.IsNullOrWhiteSpace(fileRepair.RepairPath) && File.Exists(fileRepair.RepairPath))
							{
								fileRepair.Status = RepairStatus.Success;
							}
							else
							{
								fileRepair.Status = RepairStatus.Unrepaired;
							}
							fileRepair.Msg = null;
							fileRepair.CheckMsg = null;
							fileRepair.Progress = 0;
							// 268435456 bytes is 256 × 1024 × 1024, so files of 256 MiB or more
							// get extraParams replaced by DialogHelper.Release unless extra equals
							// the tag.
							if (string.Compare(extra, RuntimeGuard.dpy(2051050904)) != 0 && fileRepair.FileSize >= 268435456)
							{
								fileRepair.extraParams = DialogHelper.Release;
							}
							// A path that is already present leaves the set unchanged, while the
							// entry is still added.
							filePaths.TryAdd(fileRepair.FilePath, 0);
							FileRepairs.Add(fileRepair);
						}
					}
				}
				// If nothing new was added and the list is empty, the page resets to its empty
				// state and core services are disposed; files already listed stay as they were.
				if (FileRepairs.Count > count)
				{
					RepairAction = ItemAction.Added;
					EnableRepair = true;
					FileTotalCount = FileRepairs.Count;
				}
				else if (FileRepairs.Count == 0)
				{
					RepairAction = ItemAction.None;
					EnableRepair = false;
					RepairFailedCount = 0;
					RepairSuccessCount = 0;
					FileTotalCount = 0;
					IsCheckedAll = false;
					HasCheckedItem = false;
					MainViewModel.DisposeCoreServices();
				}
			});
		}
	}

	/// <summary>
	/// The prompt text is chosen per kind, plural when FileTotalCount &gt; 1, and formatted with
	/// that count. On confirm, or on any exception including one raised by the dialog, the removal
	/// is reported and both collections are cleared.
	/// </summary>
	private void RemoveAllFiles()
	{
		if (FileRepairs == null || FileRepairs.Count == 0)
		{
			return;
		}
		try
		{
			string message = string.Empty;
			switch (RepairType)
			{
			case RepairType.Photo:
				message = FileTotalCount > 1 ? RuntimeGuard.dpy(2051050879) : RuntimeGuard.dpy(2051050907);
				break;
			case RepairType.Video:
				message = FileTotalCount > 1 ? RuntimeGuard.dpy(2051050806) : RuntimeGuard.dpy(2051050834);
				break;
			case RepairType.Audio:
				message = FileTotalCount > 1 ? RuntimeGuard.dpy(2051060457) : RuntimeGuard.dpy(2051050773);
				break;
			case RepairType.Document:
				message = FileTotalCount > 1 ? RuntimeGuard.dpy(2051060390) : RuntimeGuard.dpy(2051060428);
				break;
			}
			if (DialogHelper.ConfirmRepairWithPath(RepairType, LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051060411)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051060382)) + string.Format(LanguageSettings.GetLocalizedString(message), FileTotalCount), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051031181)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051042697)), NoticeType.Warn))
			{
				AnalyticsReporter2.ReportFileRepairAdd(FileTotalCount, RuntimeGuard.dpy(2051023699));
				FileRepairs.Clear();
				filePaths.Clear();
				UpdateFileState();
			}
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex);
			AnalyticsReporter2.ReportFileRepairAdd(FileTotalCount, RuntimeGuard.dpy(2051023699));
			FileRepairs.Clear();
			filePaths.Clear();
			UpdateFileState();
		}
	}

	/// <summary>
	/// A parameter that is not a FileRepair is ignored and errors are swallowed. The path set is
	/// updated alongside the list so a later add of the same path is not blocked.
	/// </summary>
	private void RemoveFile(object param)
	{
		try
		{
			if (!(param is FileRepair fileRepair))
			{
				return;
			}
			FileRepairs.Remove(fileRepair);
			byte value;
			filePaths.TryRemove(fileRepair.FilePath, out value);
			UpdateFileState();
			AnalyticsReporter2.ReportFileRepairAdd(1, RuntimeGuard.dpy(2051060349));
		}
		catch
		{
		}
	}

	/// <summary>
	/// With entries left, the page stays in Added with counts refreshed; with none, counts and
	/// check state reset and the core services are disposed, as at the end of AddFiles.
	/// </summary>
	private void UpdateFileState()
	{
		if (FileRepairs != null && FileRepairs.Count > 0)
		{
			RepairAction = ItemAction.Added;
			EnableRepair = true;
			FileTotalCount = FileRepairs.Count;
			return;
		}
		RepairAction = ItemAction.None;
		EnableRepair = false;
		RepairFailedCount = 0;
		RepairSuccessCount = 0;
		FileTotalCount = 0;
		IsCheckedAll = false;
		HasCheckedItem = false;
		MainViewModel.DisposeCoreServices();
	}

	/// <summary>
	/// OpenFile and SelectFile differ only in the origin tag passed on to the preview.
	/// </summary>
	private void OpenFile(object param)
	{
		PreviewFile(param, RuntimeGuard.dpy(2051060288));
	}

	private void SelectFile(object param)
	{
		PreviewFile(param, RuntimeGuard.dpy(2051060306));
	}

	/// <summary>
	/// Files that are waiting or being repaired are not previewed. Once an export step exists, the
	/// handler is registered again so the preview's export request (its list of files) routes to
	/// Export.
	/// </summary>
	private void PreviewFile(object param, string from)
	{
		// A parameter that is not a FileRepair is ignored. For Success entries the one-item list
		// is built on a task and the preview is sent from its continuation on the captured
		// context; Failed and Unrepaired entries are sent immediately. isSuccess tells the preview
		// whether repaired output exists.
		FileRepair fileRepair = param as FileRepair;
		if (fileRepair == null)
		{
			return;
		}
		try
		{
			if (fileRepair.Status != RepairStatus.Wait && fileRepair.Status != RepairStatus.Repairing)
			{
				bool isSuccess = fileRepair.Status == RepairStatus.Success;
				if (isSuccess)
				{
					Task<List<FileRepair>> previewTask = Task.Factory.StartNew<List<FileRepair>>(() => new List<FileRepair> { fileRepair }, TaskCreationOptions.PreferFairness);
					previewTask.ConfigureAwait(true).GetAwaiter().OnCompleted(() =>
					{
						if (previewTask.Result != null)
						{
							Messenger.Default.Send<object>(new FileRepairViewModel(previewTask.Result, RepairAction, isSuccess, from), ViewAction.PreviewRepairFile);
							if (RepairAction == ItemAction.Export)
							{
								// This object's registrations are dropped before registering, so
								// repeated previews leave one export handler.
								Messenger.Default.Unregister((object)this);
								Messenger.Default.Register<object>((object)this, ViewAction.PreviewRepairExport, (Action<object>)Export, true);
							}
						}
					});
				}
				else
				{
					Messenger.Default.Send<object>(new FileRepairViewModel(new List<FileRepair>
					{
						fileRepair
					}, RepairAction, isSuccess, from), ViewAction.PreviewRepairFile);
					if (RepairAction == ItemAction.Export)
					{
						Messenger.Default.Unregister((object)this);
						Messenger.Default.Register<object>((object)this, ViewAction.PreviewRepairExport, (Action<object>)Export, true);
					}
				}
			}
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex);
		}
	}

	/// <summary>
	/// Does nothing with an empty list. The stop flag is cleared before the loop starts, or
	/// RepairFiles would exit at its first file. Export blocks further drops, and every entry is
	/// reset to Wait. FinishRepair runs on the captured context once RepairFiles returns, including
	/// after a stop.
	/// </summary>
	private void StartRepair()
	{
		if (FileRepairs != null && FileRepairs.Count != 0)
		{
			SetBusy(false);
			IsCompleted = false;
			EnableCheckedAll = false;
			RepairFailedCount = 0;
			RepairSuccessCount = 0;
			RepairAction = ItemAction.Export;
			SetState(RepairOptionKind.Repair);
			foreach (FileRepair fileRepair in FileRepairs.Source)
			{
				fileRepair.Status = RepairStatus.Wait;
			}
			Task.Factory.StartNew(RepairFiles, TaskCreationOptions.LongRunning).ConfigureAwait(true).GetAwaiter()
				.OnCompleted(FinishRepair);
		}
	}

	private void StopRepair()
	{
		try
		{
			string message = string.Empty;
			switch (RepairType)
			{
			case RepairType.Photo:
				message = RuntimeGuard.dpy(2051060268);
				break;
			case RepairType.Video:
				message = RuntimeGuard.dpy(2051060226);
				break;
			case RepairType.Audio:
				message = RuntimeGuard.dpy(2051060704);
				break;
			case RepairType.Document:
				message = RuntimeGuard.dpy(2051060678);
				break;
			}
			// The count in the prompt is the number of entries already finished (not Wait or
			// Repairing). Declining returns; an exception while building or showing the prompt
			// falls through to cancelling.
			if (!DialogHelper.ConfirmRepair(RepairType, LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051060698)), string.Format(LanguageSettings.GetLocalizedString(message), FileRepairs.Source.Where((FileRepair p) => p.Status != RepairStatus.Wait && p.Status != RepairStatus.Repairing).Count()), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051060665)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051060619))))
			{
				return;
			}
		}
		catch
		{
		}
		CancelRepair();
	}

	/// <summary>
	/// Sets the stop flag so RepairFiles exits before its next file, and disposes the engine
	/// singleton for the current kind; for documents it also trims the working set. Cleanup calls
	/// this as well.
	/// </summary>
	private void CancelRepair()
	{
		SetBusy(true);
		switch (RepairType)
		{
		case RepairType.Photo:
			NasModule.GetInstance().Dispose();
			break;
		case RepairType.Video:
			ScanStrategyLong.GetInstance().Dispose();
			break;
		case RepairType.Audio:
			ScanStrategyMedium.GetInstance().Dispose();
			break;
		case RepairType.Document:
			ScanStrategyShort.GetInstance().Dispose();
			NativeMethods2.TrimWorkingSet();
			break;
		}
	}

	/// <summary>
	/// Only Success entries count. With 5 successful entries: 2 checked gives null (partial), 5
	/// checked gives true, and 0 gives false with HasCheckedItem false.
	/// </summary>
	private void OnCheckChanged()
	{
		if (FileRepairs != null)
		{
			int successCount = 0;
			int checkedCount = 0;
			foreach (FileRepair item in FileRepairs.Source.Where((FileRepair p) => p.Status == RepairStatus.Success))
			{
				if (item.IsChecked)
				{
					checkedCount++;
				}
				successCount++;
			}
			if (checkedCount > 0)
			{
				IsCheckedAll = successCount != checkedCount ? new bool?() : new bool?(true);
				HasCheckedItem = true;
			}
			else
			{
				IsCheckedAll = false;
				HasCheckedItem = false;
			}
		}
	}

	private void OnCheckedAll()
	{
		if (FileRepairs != null)
		{
			// The checkbox has already toggled IsCheckedAll; a null value is treated as false, and
			// only Success entries are changed.
			bool value = IsCheckedAll ?? false;
			HasCheckedItem = value;
			foreach (FileRepair item in FileRepairs.Source)
			{
				if (item.Status == RepairStatus.Success)
				{
					item.IsChecked = value;
				}
			}
		}
	}

	private void Reselect()
	{
		if (FileRepairs == null)
		{
			return;
		}
		string title = string.Empty;
		switch (RepairType)
		{
		case RepairType.Photo:
			title = RuntimeGuard.dpy(2051060585);
			break;
		case RepairType.Video:
			title = RuntimeGuard.dpy(2051060559);
			break;
		case RepairType.Audio:
			title = RuntimeGuard.dpy(2051060525);
			break;
		case RepairType.Document:
			title = RuntimeGuard.dpy(2051060483);
			break;
		}
		AnalyticsReporter2.ReportFileRepairLeave(false);
		// The list, the path set and all storage folders are cleared only when the dialog returns
		// false; a true result keeps everything.
		if (!DialogHelper.ConfirmRepairWithPath(RepairType, LanguageSettings.GetLocalizedString(title), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051059943)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051042342)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051059962)), NoticeType.Question))
		{
			FileRepairs.Clear();
			filePaths.Clear();
			UpdateFileState();
			StoragePaths.ClearAllFolders();
		}
	}

	private void Export(object param)
	{
		if (FileRepairs == null)
		{
			return;
		}
		// A List<FileRepair> parameter comes from the preview's export message and keeps the
		// preview placement. Any other parameter exports all Success entries with the
		// bottom-button placement and source tag.
		SetState(RepairOptionKind.Retrieving);
		PromoPlacement placement = PromoPlacement.Upgrade_Repair_Preview;
		string source = RuntimeGuard.dpy(2051030225);
		List<FileRepair> list = param as List<FileRepair>;
		if (list == null)
		{
			list = FileRepairs.Source.Where((FileRepair p) => p.Status == RepairStatus.Success).ToList();
			source = RuntimeGuard.dpy(2051059935);
			placement = PromoPlacement.Upgrade_Repair_BottomButton;
		}
		AnalyticsReporter2.ReportFileRepairSave(list, source);
		ProcessRepairs(list, placement);
	}

	private void OpenAdvancedRepair(object param)
	{
		if (param is FileRepair fileRepair)
		{
			AnalyticsReporter2.ReportFileRepairUpgrade(RuntimeGuard.dpy(2051059880));
			Messenger.Default.Send<object>((object)fileRepair.RepairType, ViewAction.AdvancedRepair);
		}
	}

	/// <summary>
	/// Steps in order: entitlement, with the coupon dialog and a second check after it; a
	/// destination folder, where a blank choice returns; a free-space check on that folder's root
	/// for the sum of FileSize; then a new subfolder named from the product name and the local
	/// time, which is sent with the entries and kind to the progress view. An empty list does
	/// nothing.
	/// </summary>
	protected void ProcessRepairs(List<FileRepair> fileRepairs, PromoPlacement action)
	{
		if (fileRepairs == null || fileRepairs.Count == 0)
		{
			return;
		}
		try
		{
			if (!PurchaseFlow.HasEntitlement())
			{
				DialogHelper.ShowCoupon(PromoCategory.Upgrade, action, 0uL, 0uL, null);
				if (!PurchaseFlow.HasEntitlement())
				{
					return;
				}
			}
			string path = FileDialogs.PickFolder();
			if (string.IsNullOrWhiteSpace(path))
			{
				return;
			}
			string pathRoot = Path.GetPathRoot(path);
			if (!DiskFileOperations.CheckDiskSpace(pathRoot, (ulong)fileRepairs.Sum((FileRepair p) => p.FileSize)))
			{
				return;
			}
			path = Path.Combine(path, PathManager.GetProductName() + RuntimeGuard.dpy(2051021783) + DateTime.Now.ToString(RuntimeGuard.dpy(2051027214)));
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			RepairViewModel arg = new RepairViewModel
			{
				TotalFiles = fileRepairs,
				RepairType = RepairType,
				ExportDir = path
			};
			Messenger.Default.Send<object>((object)arg, ViewAction.RepairProgress);
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex);
		}
	}

	/// <summary>
	/// Runs on a worker task over a snapshot of the list, so UI-side changes don't break
	/// enumeration. Files deleted since they were added are skipped before the stop check and stay
	/// Wait. Status changes go through DispatcherHelper.SyncRunOnUI because bound entries are
	/// changed on the UI thread.
	/// </summary>
	private void RepairFiles()
	{
		try
		{
			int fileTotalCount = FileTotalCount;
			AnalyticsReporter2.ReportFileRepairClick(fileTotalCount);
			string rootFolder = StoragePaths.GetRootFolder();
			foreach (FileRepair itemRepair in FileRepairs.ToList())
			{
				if (!File.Exists(itemRepair.FilePath))
				{
					continue;
				}
				if (IsBusy())
				{
					break;
				}
				// status is captured by both dispatcher delegates; the finally writes its last
				// value, so a file with no repaired output stays Repairing and FinishRepair turns
				// it into Failed.
				RepairStatus status = RepairStatus.Repairing;
				int count = 0;
				// Stays -1 when the engine call throws before returning, and that value is what
				// gets reported.
				int result = -1;
				DateTime dateTime = DateTime.Now;
				DispatcherHelper.SyncRunOnUI(delegate
				{
					itemRepair.Status = status;
				});
				try
				{
					AnalyticsReporter2.ReportFileRepairPreview(itemRepair);
					// The work folder is derived from the entry's Id and created if absent; the
					// output name uses the lowercased source extension.
					string workFolder = StoragePaths.EnsureDirectory(Path.Combine(rootFolder, string.Format(RuntimeGuard.dpy(2051039829), itemRepair.Id)));
					string extension = itemRepair.Extension.ToLowerInvariant();
					string outputPath = Path.Combine(workFolder, RuntimeGuard.dpy(2051059903) + extension);
					switch (RepairType)
					{
					case RepairType.Photo:
					{
						result = NasModule.GetInstance().RunWithTimeout(itemRepair.FilePath, outputPath);
						// On success RenameFiles reports the repaired file and a count of files,
						// which is recorded with the result.
						if (ComponentBase.RenameFiles(workFolder, out string repairedFile, out count))
						{
							itemRepair.RepairPath = repairedFile;
							status = RepairStatus.Success;
						}
						break;
					}
					case RepairType.Video:
					{
						result = ScanStrategyLong.GetInstance().RunWithTimeout(itemRepair.FilePath, outputPath);
						if (ComponentBase.RenameFiles(workFolder, out string repairedFile, out count))
						{
							itemRepair.RepairPath = repairedFile;
							status = RepairStatus.Success;
						}
						break;
					}
					case RepairType.Audio:
					{
						result = ScanStrategyMedium.GetInstance().RunWithTimeout(itemRepair.FilePath, outputPath);
						if (ComponentBase.RenameFiles(workFolder, out string repairedFile, out count))
						{
							itemRepair.RepairPath = repairedFile;
							status = RepairStatus.Success;
						}
						break;
					}
					case RepairType.Document:
					{
						result = ScanStrategyShort.GetInstance().RunWithTimeout(itemRepair.FilePath, outputPath);
						// Documents take one of three paths: the listed extension is checked with
						// TryFindSubdirectory; otherwise RenameFiles, with files from a named
						// subfolder added to the count; failing that, if that subfolder exists,
						// the original is copied in as the result. With 3 files in the subfolder,
						// the copy path gives a count of 4.
						if (extension.Equals(RuntimeGuard.dpy(2051039854), StringComparison.OrdinalIgnoreCase))
						{
							if (ScanStrategyShort.GetInstance().TryFindSubdirectory(workFolder, outputPath, out count))
							{
								itemRepair.RepairPath = outputPath;
								status = RepairStatus.Success;
							}
						}
						else if (ComponentBase.RenameFiles(workFolder, out string repairedFile, out count))
						{
							itemRepair.RepairPath = repairedFile;
							status = RepairStatus.Success;
							string path = Path.Combine(workFolder, RuntimeGuard.dpy(2051021764));
							if (Directory.Exists(path))
							{
								count += Directory.GetFiles(path).Length;
							}
						}
						else
						{
							string path2 = Path.Combine(workFolder, RuntimeGuard.dpy(2051021764));
							if (Directory.Exists(path2))
							{
								string copyPath = Path.Combine(workFolder, RuntimeGuard.dpy(2051059852) + extension);
								File.Copy(itemRepair.FilePath, copyPath, overwrite: true);
								itemRepair.RepairPath = copyPath;
								count = Directory.GetFiles(path2).Length + 1;
								status = RepairStatus.Success;
							}
						}
						break;
					}
					}
					// Reported per file with the elapsed seconds and the engine result.
					AnalyticsReporter2.ReportFileRepairResult(itemRepair, count, status, (DateTime.Now - dateTime).TotalSeconds, result);
				}
				catch (Exception ex)
				{
					// A failure is logged and the loop moves on; the entry keeps Repairing and
					// later counts as failed.
					ProcessHelper.LogError(ex);
				}
				finally
				{
					DispatcherHelper.SyncRunOnUI(delegate
					{
						itemRepair.Status = status;
					});
				}
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Runs on the captured context after the loop, whether it finished, stopped or threw. Entries
	/// left in Wait or Repairing become Failed, and every status other than Success counts as
	/// failed. With 10 files stopped after 4, 3 of them repaired, the counts are 3 and 7.
	/// </summary>
	private void FinishRepair()
	{
		IsCompleted = true;
		int successCount = 0;
		foreach (FileRepair item in FileRepairs.ToList())
		{
			switch (item.Status)
			{
			case RepairStatus.Wait:
			case RepairStatus.Repairing:
				item.Status = RepairStatus.Failed;
				break;
			case RepairStatus.Success:
				successCount++;
				break;
			}
		}
		RepairSuccessCount = successCount;
		RepairFailedCount = FileRepairs.Count - successCount;
	}

	#endregion
}
