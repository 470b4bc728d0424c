/*
 * Backs a preview screen for a list of repaired files. It keeps each file's check flag in step
 * with a three-state header box, a checked count and a checked total size, and builds a
 * PreviewRepairFile for the selected file. OnLoaded selects and previews the first file.
 * OnFileSelectChanged resets the old preview, picks a renderer with GetPreviewFormat, and hands
 * files that exist on disk to StartPreview, which runs LoadPreview on a separate task that posts
 * its final status back through the UI dispatcher. Export and back actions send the chosen files
 * or the repair type through the default messenger, and OnClose detaches the login handler before
 * sending CancelTipsType.
 */
using App;
using ValbeRia.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;
using TS.MvvmLight.Threading;

public sealed partial class FileRepairViewModel : ViewModelBase
{
	private List<FileRepair> fileRepairs;

	private FileRepair selectedItem;

	private PreviewRepairFile previewFile;

	/// <summary>
	/// Three-state header value set by OnCheckChanged: true when every file is checked, false when
	/// none is, null when mixed.
	/// </summary>
	private bool? isAllChecked = false;

	private int checkedItemCount;

	private double checkedItemSize;

	/// <summary>
	/// One-based position of SelectedItem in FileRepairs, kept by OnFileSelectChanged; it is 1
	/// before any selection.
	/// </summary>
	private int selectItemIndex = 1;

	private int totalFileCount;

	private ItemAction repairAction;

	private bool enabledExport;

	/// <summary>
	/// LoadPreview holds this around each RunConversion call, so concurrent preview tasks run one
	/// document conversion at a time.
	/// </summary>
	private readonly object syncRoot = new object();

	/// <summary>
	/// Passed on only to the preview analytics reports.
	/// </summary>
	private string fileExtension = string.Empty;

	/// <summary>
	/// Each command getter builds a new DelegateCommand on every read.
	/// </summary>
	public DelegateCommand ExecuteLoaded => new DelegateCommand(OnLoaded);

	public DelegateCommand ExecuteClose => new DelegateCommand(OnClose);

	public DelegateCommand ExecuteFileExport => new DelegateCommand(OnFileExport);

	public DelegateCommand ExecuteBuy => new DelegateCommand(OnBuy);

	public DelegateCommand<object> ExecuteMediaOpened => new DelegateCommand<object>(OnMediaOpened);

	public DelegateCommand ExecuteDataAllCheckChanged => new DelegateCommand(OnAllCheckChanged);

	public DelegateCommand<object> ExecuteDataCheckChanged => new DelegateCommand<object>(OnCheckChanged);

	public DelegateCommand ExecuteFileSelectChanged => new DelegateCommand(OnFileSelectChanged);

	public DelegateCommand ExecuteBackRepair => new DelegateCommand(OnBackRepair);

	public List<FileRepair> FileRepairs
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
				RaisePropertyChanged(RuntimeGuard.dpy("⑓⍢⍖⍤の✖✾『あⅵ⅐Ⅰジⅱ"));
			}
		}
	}

	public FileRepair SelectedItem
	{
		get
		{
			return selectedItem;
		}
		set
		{
			if (selectedItem != value)
			{
				selectedItem = value;
				RaisePropertyChanged(RuntimeGuard.dpy("⑓⍔⍝⍜⍢⍠の✕✿"));
			}
		}
	}

	public PreviewRepairFile PreviewFile
	{
		get
		{
			return previewFile;
		}
		set
		{
			if (previewFile != value)
			{
				previewFile = value;
				RaisePropertyChanged(RuntimeGuard.dpy("⑓⍘⍤⍜⍢⍕⍤ぱ✶『"));
			}
		}
	}

	public bool? IsAllChecked
	{
		get
		{
			return isAllChecked;
		}
		set
		{
			bool? nullable = isAllChecked;
			bool? nullable2 = value;
			// Compares HasValue as well as the value, so a move between null and false counts as a
			// change and raises a notification.
			if (!(nullable.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable.HasValue == nullable2.HasValue))
			{
				isAllChecked = value;
				RaisePropertyChanged(RuntimeGuard.dpy("⑓⍔⍝⍜⍢⍠⍢⍟⎝し✞⑂⍟⍙⍙⍙か"));
			}
		}
	}

	public int CheckedItemCount
	{
		get
		{
			return checkedItemCount;
		}
		set
		{
			if (checkedItemCount != value)
			{
				checkedItemCount = value;
				RaisePropertyChanged(RuntimeGuard.dpy("⑓⍝⍙⍙⍅⍣⍙め⍅㏦ゆ⍜⍢⍤㌹寓ね⍖⍟⍕⍕匾㚳戉㝺"));
			}
		}
	}

	public double CheckedItemSize
	{
		get
		{
			return checkedItemSize;
		}
		set
		{
			if (checkedItemSize != value)
			{
				checkedItemSize = value;
				RaisePropertyChanged(RuntimeGuard.dpy("⑓⍝⍙⍙⍅⍣⍙め⍅『ЪヒМЪモ"));
			}
		}
	}

	public int SelectItemIndex
	{
		get
		{
			return selectItemIndex;
		}
		set
		{
			if (selectItemIndex != value)
			{
				selectItemIndex = value;
				RaisePropertyChanged(RuntimeGuard.dpy("⑓⍅⍤⍚⍤⍢⍕⍵⎛の予㌖⍙ゆㆪ"));
			}
		}
	}

	public int TotalFileCount
	{
		get
		{
			return totalFileCount;
		}
		set
		{
			if (totalFileCount != value)
			{
				totalFileCount = value;
				RaisePropertyChanged(RuntimeGuard.dpy("⑓⍜⍖⍘⍟⍝ぜ✼ふばラロワー"));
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
				RaisePropertyChanged(RuntimeGuard.dpy("⑓⍟⍤⍙⍔⍕むЮ⍊⍕⍔⍚ニ灊轎⍪⍖⍚⍞⍔⍜へう⍜⍝П"));
			}
		}
	}

	public bool EnabledExport
	{
		get
		{
			return enabledExport;
		}
		set
		{
			if (enabledExport != value)
			{
				enabledExport = value;
				RaisePropertyChanged(RuntimeGuard.dpy("⑓⍤⍚⍖⍤ぢ⍞⍢⍜⍔⍕⍙ひ灦幊緤犮"));
			}
		}
	}

	public FileRepairViewModel(List<FileRepair> fileList, ItemAction repairAction, bool enabledExport, string fileExt)
	{
		FileRepairs = fileList;
		RepairAction = repairAction;
		EnabledExport = enabledExport;
		fileExtension = fileExt;
	}

	private void OnLoaded()
	{
		try
		{
			AnalyticsReporter.RemoveLoginHandler(OnLoginStateChanged);
			AnalyticsReporter.AddLoginHandler(OnLoginStateChanged);
			TotalFileCount = FileRepairs.Count;
			// An empty or null list throws here or on the line before, and the catch leaves
			// nothing selected.
			FileRepair fileRepair = FileRepairs[0];
			// Recomputes the header state, count and size from the IsChecked flags the files
			// arrive with; passing the first file only satisfies the type test.
			OnCheckChanged(fileRepair);
			SelectedItem = fileRepair;
			// Sets the item's own flag too, before OnFileSelectChanged builds its preview.
			SelectedItem.IsSelected = true;
			OnFileSelectChanged();
		}
		catch
		{
		}
	}

	private void OnLoginStateChanged(bool buy)
	{
		// RefreshDisplayBuy reads the entitlement again itself, on the UI thread.
		DispatcherHelper.AsyncRunOnUI(RefreshDisplayBuy);
	}

	private void OnMediaOpened(object sender)
	{
		AnalyticsReporter2.ReportPreviewRepairFile(RepairAction, PreviewFile, fileExtension, FileRepairs.Count);
	}

	/// <summary>
	/// Pushes the header state to every file, treating null as false. Example: with sizes 10, 20
	/// and 5 and the box checked, the count is 3 and the size 35; unchecked gives 0 and 0.0.
	/// </summary>
	private void OnAllCheckChanged()
	{
		bool isChecked = IsAllChecked ?? false;
		foreach (FileRepair fileRepair in FileRepairs)
		{
			fileRepair.IsChecked = isChecked;
		}
		if (isChecked)
		{
			CheckedItemCount = FileRepairs.Count;
			CheckedItemSize = FileRepairs.Sum((FileRepair i) => i.FileSize);
		}
		else
		{
			CheckedItemCount = 0;
			CheckedItemSize = 0.0;
		}
	}

	private void OnCheckChanged(object selectedItems)
	{
		// Other parameter types leave all three totals unchanged.
		if (!(selectedItems is FileRepair))
		{
			return;
		}
		try
		{
			// An empty list satisfies this All, so it yields true. Example: flags true, false,
			// true with sizes 4, 2, 6 give null, count 2 and size 10.
			if (FileRepairs.All((FileRepair item) => item.IsChecked))
			{
				IsAllChecked = true;
			}
			else if (FileRepairs.All((FileRepair item) => !item.IsChecked))
			{
				IsAllChecked = false;
			}
			else
			{
				IsAllChecked = null;
			}
			// A deferred query, enumerated twice: once by Count and once by Sum.
			var checkedItems = FileRepairs.Where((FileRepair item) => item.IsChecked);
			CheckedItemCount = checkedItems.Count();
			CheckedItemSize = checkedItems.Sum((FileRepair i) => i.FileSize);
		}
		catch
		{
		}
	}

	private void OnFileSelectChanged()
	{
		try
		{
			FileRepair fileRepair = SelectedItem;
			// Returns when nothing is selected or the current preview already belongs to this
			// file, so a repeated selection event does not restart a load.
			if (fileRepair == null || (PreviewFile != null && PreviewFile.File == fileRepair))
			{
				return;
			}
			// IndexOf gives -1 for a file missing from the list, which makes the index 0.
			SelectItemIndex = FileRepairs.IndexOf(fileRepair) + 1;
			if (PreviewFile != null)
			{
				// Only a PDF or Office preview that is still loading calls ReleaseActiveHost
				// before the switch.
				if (PreviewFile.PreviewStatus == PreviewStatus.Previewing && (PreviewFile.PreviewFormat == PreviewFormat.Pdf || PreviewFile.PreviewFormat == PreviewFormat.Office))
				{
					ConversionHost.GetInstance().ReleaseActiveHost();
				}
				PreviewFile.PreviewStatus = PreviewStatus.None;
				PreviewFile.PreviewContent = string.Empty;
				PreviewFile.ArchiveInfo = null;
			}
			// DisplayBuy starts from the current entitlement; RefreshDisplayBuy updates it when
			// the login state changes.
			PreviewFile = new PreviewRepairFile
			{
				File = fileRepair,
				PreviewFormat = GetPreviewFormat(fileRepair),
				PreviewStatus = PreviewStatus.None,
				DisplayBuy = (!PurchaseFlow.HasEntitlement())
			};
			// Zero-size files and unsupported formats fail at once and are reported here, with no
			// worker task started.
			if (fileRepair.FileSize <= 0 || PreviewFile.PreviewFormat == PreviewFormat.None)
			{
				PreviewFile.IsSupport = false;
				PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
				AnalyticsReporter2.ReportPreviewRepairFile(RepairAction, PreviewFile, fileExtension, FileRepairs.Count);
				return;
			}
			// A successfully repaired file is previewed from its RepairPath; any other status uses
			// the original FilePath.
			string filePath = (fileRepair.Status == RepairStatus.Success) ? fileRepair.RepairPath : fileRepair.FilePath;
			if (!File.Exists(filePath))
			{
				PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
				AnalyticsReporter2.ReportPreviewRepairFile(RepairAction, PreviewFile, fileExtension, FileRepairs.Count);
			}
			else
			{
				// Must be set before StartPreview, because the LoadPreview callback overwrites
				// only a Previewing status; a status left at None would stay None.
				PreviewFile.PreviewStatus = PreviewStatus.Previewing;
				StartPreview(PreviewFile, filePath);
			}
		}
		catch
		{
		}
	}

	private void StartPreview(PreviewRepairFile item, string filePath)
	{
		// Nothing waits on this task; its result reaches the UI only through the dispatcher
		// callback at the end of LoadPreview.
		Task.Factory.StartNew(delegate
		{
			LoadPreview(item, filePath);
		}, TaskCreationOptions.PreferFairness);
	}

	/// <summary>
	/// Renders the preview off the UI thread and posts its status there. Images, audio and video are
	/// shown from the path itself (the image is decoded once to prove it loads); PDF and Office files
	/// are converted beside the repair work files; text shows its head in the detected charset;
	/// archives list their entries.
	/// </summary>
	private void LoadPreview(PreviewRepairFile item, string filePath)
	{
		// Stays PreviewFailed unless a branch succeeds, and also when an exception is caught.
		PreviewStatus status = PreviewStatus.PreviewFailed;
		try
		{
			switch (item.PreviewFormat)
			{
			case PreviewFormat.Audio:
			case PreviewFormat.Video:
				item.PreviewContent = filePath;
				status = PreviewStatus.PreviewCompleted;
				break;
			case PreviewFormat.Image:
			{
				System.Windows.Media.Imaging.BitmapSource bitmapSource = ImageExtensions.LoadThumbnailAsync(filePath, 100);
				if (bitmapSource != null)
				{
					ImageExtensions.ReleaseImageStream(bitmapSource);
					item.PreviewContent = filePath;
					status = PreviewStatus.PreviewCompleted;
				}
				break;
			}
			case PreviewFormat.Pdf:
			case PreviewFormat.Office:
			{
				// The output goes in a subfolder named after the file Id under the temp folder and
				// keeps the source's base name, with one of two extensions chosen by
				// IsLegacyExtension. Example: Id 7 and report.docx give file report in subfolder
				// 7, plus the chosen extension.
				string output = Path.Combine(StoragePaths.EnsureDirectory(Path.Combine(StoragePaths.GetTempFolder(), item.File.Id.ToString())), Path.GetFileNameWithoutExtension(filePath) + (ConversionHost.IsLegacyExtension(item.File.FileName) ? RuntimeGuard.dpy(2051020620) : RuntimeGuard.dpy(2051035783)));
				lock (syncRoot)
				{
					// The configured timeout is multiplied by 1000 as an unsigned value. A result
					// of 1 sets status None, and the break leaves the switch, releasing the lock
					// on the way.
					if (ConversionHost.GetInstance().RunConversion(filePath, SytaRel.Helper.PathHelper.GetExtension(item.File.FileName), output, ConfigManager.GetInstance().GetDocPreviewTimeout() * 1000u) == 1)
					{
						status = PreviewStatus.None;
						break;
					}
				}
				// On success PreviewContent points at the converted output, not at the source
				// file.
				System.Windows.Media.Imaging.BitmapSource bitmapSource = ImageExtensions.LoadThumbnailFromPath(output, 100);
				if (bitmapSource != null)
				{
					ImageExtensions.ReleaseImageStream(bitmapSource);
					item.PreviewContent = output;
					status = PreviewStatus.PreviewCompleted;
				}
				break;
			}
			case PreviewFormat.Text:
			{
				byte[] buffer;
				// FileShare.ReadWrite lets the read go ahead while another handle has the file
				// open for writing.
				using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					// Reads at most 3072 bytes; Read may return fewer, and Take trims the buffer
					// to the count read. Example: a 1000-byte file gives a 1000-byte buffer.
					buffer = new byte[Math.Min(stream.Length, 3 * 1024)];
					buffer = buffer.Take(stream.Read(buffer, 0, buffer.Length)).ToArray();
				}
				// Falls back to UTF-8 when detection gives no result or no encoding.
				System.Text.Encoding encoding = UtfUnknown.CharsetDetector.DetectFromBytes(buffer)?.Detected?.Encoding ?? System.Text.Encoding.UTF8;
				item.PreviewContent = encoding.GetString(buffer);
				status = PreviewStatus.PreviewCompleted;
				break;
			}
			case PreviewFormat.Archive:
				// The listing must succeed and return at least one entry, so an empty archive
				// stays failed.
				if (SytaRel.Utils.FileSystemTools.ListFolderWithTimeout(filePath, out List<SytaRel.Models.DiskBase> entries) && entries != null && entries.Count > 0)
				{
					item.ArchiveInfo = new ArchiveInfo { Count = entries.Count, ArchiveDatas = entries };
					status = PreviewStatus.PreviewCompleted;
				}
				break;
			}
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex);
		}
		// The status is posted whatever happened above, including after a caught exception.
		DispatcherHelper.AsyncRunOnUI(delegate
		{
			// A preview replaced meanwhile was reset to None by OnFileSelectChanged: it stays so.
			if (item.PreviewStatus == PreviewStatus.Previewing)
			{
				item.PreviewStatus = status;
			}
		});
	}

	/// <summary>
	/// Maps the repair type, and for documents the file name, to a renderer; repair types not
	/// listed give None. The document checks run in order and the first match wins, and the Office
	/// format also needs CheckAvailability or a registered ProgID.
	/// </summary>
	private PreviewFormat GetPreviewFormat(FileRepair item)
	{
		PreviewFormat result = PreviewFormat.None;
		switch (item.RepairType)
		{
		case RepairType.Photo:
			// Photos get Image only when IsDirectOrDocumentFile accepts the name.
			result = (FileTypeRegistry.IsDirectOrDocumentFile(item.FileName) ? PreviewFormat.Image : PreviewFormat.None);
			break;
		case RepairType.Video:
			result = PreviewFormat.Video;
			break;
		case RepairType.Audio:
			result = PreviewFormat.Audio;
			break;
		case RepairType.Document:
			if (ConversionHost.IsBinaryExtension(item.FileName))
			{
				result = PreviewFormat.Pdf;
			}
			else if (ConversionHost.IsSecondaryExtension(item.FileName))
			{
				result = (ConversionHost.CheckAvailability() ? PreviewFormat.Office : PreviewFormat.None);
			}
			else if (ConversionHost.IsLegacyExtension(item.FileName))
			{
				result = (ConversionHost.IsProgIdRegistered() ? PreviewFormat.Office : PreviewFormat.None);
			}
			else if (ConversionHost.IsPrimaryExtension(item.FileName))
			{
				result = PreviewFormat.Text;
			}
			else if (item.FileName.EndsWith(RuntimeGuard.dpy("㈐㈟㈣⽔⑺⑴㌯㈐⽑⽔㭃"), StringComparison.OrdinalIgnoreCase))
			{
				result = PreviewFormat.Archive;
			}
			else
			{
				result = PreviewFormat.None;
			}
			break;
		}
		return result;
	}

	private void OnBuy()
	{
		try
		{
			// The click is reported before the purchase link opens; any exception from either call
			// is swallowed.
			AnalyticsReporter2.ReportBuyClick(PromoCategory.Upgrade, PromoPlacement.Upgrade_Repair_Preview);
			PurchaseFlow.OpenPurchaseLink(PromoPlacement.Upgrade_Repair_Preview, NavigationAction.None);
		}
		catch
		{
		}
	}

	private void OnFileExport()
	{
		if (FileRepairs == null)
		{
			return;
		}
		IMessenger @default = TS.MvvmLight.Messaging.Messenger.Default;
		// A single file is exported whether or not it is checked. With several files only the
		// checked ones go, so the list can be empty. Example: three files with one checked send a
		// list of one.
		List<FileRepair> list = ((FileRepairs.Count == 1) ? FileRepairs : FileRepairs.Where((FileRepair item) => item.IsChecked).ToList());
		@default.Send<object>(list, ViewAction.PreviewRepairExport);
	}

	private void OnBackRepair()
	{
		// Added items simply close; otherwise, when a file is selected, advanced repair is
		// requested for its repair type.
		if (RepairAction == ItemAction.Added)
		{
			OnClose();
		}
		else if (SelectedItem != null)
		{
			AnalyticsReporter2.ReportFileRepairUpgrade(RuntimeGuard.dpy("㦆㦼㦄㦨㦔㦆㦊㦕"));
			TS.MvvmLight.Messaging.Messenger.Default.Send<object>(SelectedItem.RepairType, ViewAction.AdvancedRepair);
		}
	}

	private void OnClose()
	{
		// The finally sends CancelTipsType even if unsubscribing or releasing the host throws;
		// here only an Office preview releases the host.
		try
		{
			AnalyticsReporter.RemoveLoginHandler(OnLoginStateChanged);
			if (PreviewFile != null && PreviewFile.PreviewFormat == PreviewFormat.Office)
			{
				ConversionHost.GetInstance().ReleaseActiveHost();
			}
		}
		finally
		{
			TS.MvvmLight.Messaging.Messenger.Default.Send(ViewAction.CancelTipsType, ViewAction.CancelTipsType);
		}
	}

	private void RefreshDisplayBuy()
	{
		try
		{
			// Before any preview exists PreviewFile is null, and the exception is swallowed.
			PreviewFile.DisplayBuy = (!PurchaseFlow.HasEntitlement());
		}
		catch
		{
		}
	}
}

namespace ValbeRia.Models
{
    /// <summary>
    /// What the repair preview shows for one FileRepair: how it is rendered, how far that got, and
    /// the rendered content (a path or text) or archive listing.
    /// </summary>
    public class PreviewRepairFile : TS.MvvmLight.BindBase
    {
        private PreviewStatus previewStatus;

        private string previewContent;

        private ArchiveInfo archiveInfo;

        /// <summary>
        /// Starts true and is cleared only for zero-size or unsupported files in
        /// OnFileSelectChanged.
        /// </summary>
        private bool isSupport = true;

        private bool displayBuy;

        /// <summary>
        /// File and PreviewFormat raise no notification, so they are set in the object initializer
        /// before the view binds to them.
        /// </summary>
        public FileRepair File { get; set; }

        public PreviewFormat PreviewFormat { get; set; }

        public PreviewStatus PreviewStatus
        {
            get => previewStatus;
            // These setters notify on every assignment, even when the value is unchanged.
            set { previewStatus = value; RaisePropertyChanged(nameof(PreviewStatus)); }
        }

        public string PreviewContent
        {
            get => previewContent;
            set { previewContent = value; RaisePropertyChanged(nameof(PreviewContent)); }
        }

        public ArchiveInfo ArchiveInfo
        {
            get => archiveInfo;
            set { archiveInfo = value; RaisePropertyChanged(nameof(ArchiveInfo)); }
        }

        public bool IsSupport
        {
            get => isSupport;
            set { isSupport = value; RaisePropertyChanged(nameof(IsSupport)); }
        }

        public bool DisplayBuy
        {
            get => displayBuy;
            set { displayBuy = value; RaisePropertyChanged(nameof(DisplayBuy)); }
        }
    }
}
