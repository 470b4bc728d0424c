/*
 * Backs the save-location dialog for recovered files. When the window loads, it resets its results
 * and runs a short background check, then builds a cloud list from saved logins and a local list
 * of desktop, picked folder and ready drives on the UI thread. Local entries are measured against
 * FileSize off the UI thread and republished. Device arrival or removal messages repeat that
 * refresh once the first load has finished. Recovery either checks the local target, or runs a
 * cloud sign-in through the pipe client; both close the window with DialogResult, SavePath and,
 * for cloud, CloudType holding the outcome.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Security.Principal;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;
using SytaRel;
using SytaRel.Models;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;
using TS.MvvmLight.Threading;

namespace App
{
	public sealed partial class RecoveryViewModel2 : ViewModelBase
	{
		/// <summary>
		/// Nothing is prepared here; every field the dialog depends on is reset in OnWindowLoaded.
		/// </summary>
		public RecoveryViewModel2()
		{
		}

		/// <summary>
		/// Each read builds a new command; its parameter is expected to be the window itself.
		/// </summary>
		public DelegateCommand<object> ExecuteWindowLoaded
		{
			get
			{
				return new DelegateCommand<object>(new Action<object>(this.OnWindowLoaded));
			}
		}

		private void OnWindowLoaded(object sender)
		{
			// Kept so RecoverToLocal and OnCloudLoginChecked can close the dialog; a parameter
			// that is not a Window leaves this null, and those methods then skip the close.
			this.window = sender as Window;
			// Declared before the handler so the lambda captures the variable rather than its
			// current null value; the handler sees the task once it is assigned below.
			Task<bool> loadTask = null;
			// Removing earlier registrations first means a second load does not add a second
			// device handler.
			Messenger.Default.Unregister(this);
			Messenger.Default.Register<DeviceEvent>(this, ViewAction.DeviceChanged, new Action<DeviceEvent>(delegate(DeviceEvent action)
			{
				this.OnDeviceMessage(action, loadTask);
			}), true);
			// Without scan results both counts are zero, so any location with free space above
			// zero bytes later counts as having enough.
			if (this.Infos != null)
			{
				this.FileSize = this.Infos.FileSize;
				this.FileCount = this.Infos.FileCount;
			}
			else
			{
				this.FileSize = 0UL;
				this.FileCount = 0UL;
			}
			// -1 means no cloud drive was chosen; only a successful sign-in in OnCloudLoginChecked
			// stores another value.
			this.CloudType = -1;
			this.SavePath = string.Empty;
			this.DialogResult = false;
			// PreferFairness only hints at queue order; the task runs on the thread pool.
			loadTask = Task.Factory.StartNew<bool>(new Func<bool>(RecoveryViewModel2.PrepareLoad), TaskCreationOptions.PreferFairness);
			// ConfigureAwait(true) keeps the captured synchronization context, so OnLoadCompleted,
			// and with it LoadSaveLocations, runs back on the UI thread where the bound properties
			// are set.
			loadTask.ConfigureAwait(true).GetAwaiter().OnCompleted(delegate()
			{
				this.OnLoadCompleted(loadTask);
			});
		}

		/// <summary>
		/// Builds both location lists: the first scanned partition decides the cloud options, saved
		/// logins decide the preselected cloud drive, and a final refresh lists the local drives.
		/// Each block swallows its own exceptions so that one failing does not stop the next.
		/// </summary>
		private void LoadSaveLocations()
		{
			try
			{
				if (DiskScanner.Instance.ScanPartitions != null && DiskScanner.Instance.ScanPartitions.Count > 0)
				{
					// Lost-disk partitions are dropped; only the first remaining partition decides
					// the cloud flags below.
					List<DiskPartition> source = (from item in DiskScanner.Instance.ScanPartitions
					where item.ScanPartitionType != DiskPartitionType.LostDisk
					select item).ToList<DiskPartition>();
					if (source != null && source.Count<DiskPartition>() > 0)
					{
						DiskPartition diskPartition = source[0];
						// When that partition is a Time Machine one, IsiCloud, DisplayCloud and
						// partitionDevices all keep their previous values.
						if (diskPartition.ScanPartitionType != DiskPartitionType.MacTimemachine)
						{
							this.IsiCloud = (diskPartition.ScanPartitionType == DiskPartitionType.DynamicVhd);
							this.DisplayCloud = (!this.IsiCloud && diskPartition.ScanPartitionType != DiskPartitionType.DeletedRaid && diskPartition.ScanPartitionType != DiskPartitionType.RawRaid);
							// ToDictionary needs unique partition names; if it throws, the catch
							// below absorbs it and the analytics report is skipped too.
							this.partitionDevices = source.ToDictionary((DiskPartition discPar) => discPar.PartitionName, (DiskPartition p) => p.DosDeviceName);
						}
					}
				}
				AnalyticsReporter2.ReportDeviceDetails(this.Infos);
			}
			catch
			{
			}
			try
			{
				// Three fixed entries, with OneDrive marked selected when the list is made.
				this.CloudPaths = new List<DiskDriveInfo>
				{
					new DiskDriveInfo
					{
						PathType = LocationKind.Cloud,
						CloudType = CloudService.ONE_DRIVE,
						VolumeLabel = StringTable.dpy(2051042482),
						IsSelected = true
					},
					new DiskDriveInfo
					{
						PathType = LocationKind.Cloud,
						CloudType = CloudService.GOOGLE_DRIVE,
						VolumeLabel = StringTable.dpy(2051042435)
					},
					new DiskDriveInfo
					{
						PathType = LocationKind.Cloud,
						CloudType = CloudService.DROPBOX,
						VolumeLabel = StringTable.dpy(2051042460)
					}
				};
				// Saved logins are keyed by the integer value of CloudService; Item1 is the login
				// time in ticks and Item2 the account path shown as Letter.
				if (ReInfo.Instance.CloudSaveLogins != null && ReInfo.Instance.CloudSaveLogins.Count > 0)
				{
					foreach (DiskDriveInfo pathEntry in this.CloudPaths)
					{
						int key = (int)pathEntry.CloudType;
						if (ReInfo.Instance.CloudSaveLogins.ContainsKey(key))
						{
							pathEntry.Letter = ReInfo.Instance.CloudSaveLogins[key].Item2;
							pathEntry.Time = ReInfo.Instance.CloudSaveLogins[key].Item1;
						}
					}
					// Sorting by Time, newest first, preselects the drive signed in most recently.
					// Entries with no saved login keep their default Time and sort after those
					// that have one.
					this.CloudPathSelectedItem = (from pathEntry in this.CloudPaths
					orderby pathEntry.Time descending
					select pathEntry).FirstOrDefault<DiskDriveInfo>();
				}
				else
				{
					// With no saved logins the first entry, OneDrive, is preselected.
					this.CloudPathSelectedItem = this.CloudPaths[0];
				}
				if (this.CloudPathSelectedItem != null)
				{
					this.CloudPathSelectedItem.IsSelected = true;
				}
			}
			catch
			{
			}
			// Starts the first local listing, as if a device had arrived.
			this.OnDeviceChanged(DeviceEvent.DBT_DEVICEARRIVAL);
		}

		/// <summary>
		/// Refreshes the local list for device arrival and full removal only; other device events
		/// are ignored. The work itself runs in LoadLocalPaths on a background task.
		/// </summary>
		private void OnDeviceChanged(DeviceEvent action)
		{
			if (action != DeviceEvent.DBT_DEVICEARRIVAL && action != DeviceEvent.DBT_DEVICEREMOVECOMPLETE)
			{
				return;
			}
			// While a listing runs, further requests return at once; LoadLocalPaths clears the
			// flag when it publishes its list.
			if (this.IsLoading)
			{
				return;
			}
			this.IsLoading = true;
			List<DiskDriveInfo> list = new List<DiskDriveInfo>();
			// Existing entries, including a picked folder, are kept and remeasured rather than
			// rebuilt.
			if (this.LocalPaths != null && this.LocalPaths.Count > 0)
			{
				list = this.LocalPaths.ToList<DiskDriveInfo>();
			}
			else
			{
				// The first listing starts with the desktop and an empty folder entry. This
				// guarantees the list is never empty, which LoadLocalPaths relies on when it falls
				// back to its first item.
				list.Add(new DiskDriveInfo
				{
					PathType = LocationKind.DeskTop,
					FolderPath = SystemInfo.GetSpecialFolderPath(Environment.SpecialFolder.Desktop)
				});
				list.Add(new DiskDriveInfo
				{
					PathType = LocationKind.Folder
				});
			}
			// LongRunning lets the drive probing, which may wait on slow devices, run on its own
			// thread.
			Task.Factory.StartNew(delegate()
			{
				this.LoadLocalPaths(list);
			}, TaskCreationOptions.LongRunning);
		}

		public DelegateCommand<CancelEventArgs> ExecuteWindowClosing
		{
			get
			{
				return new DelegateCommand<CancelEventArgs>(new Action<CancelEventArgs>(this.OnWindowClosing));
			}
		}

		/// <summary>
		/// Restores the main window unless DisplayNew is set; choosing cloud recovery always clears
		/// DisplayNew.
		/// </summary>
		private void OnWindowClosing(CancelEventArgs args)
		{
			this.Cleanup();
			if (!this.DisplayNew)
			{
				Task.Factory.StartNew(new Action(RecoveryViewModel2.ShowMainWindow), TaskCreationOptions.PreferFairness);
			}
		}

		public DelegateCommand<object> ExecuteLocalPathSelected
		{
			get
			{
				return new DelegateCommand<object>(new Action<object>(this.OnLocalPathSelected));
			}
		}

		/// <summary>
		/// Selecting the empty folder entry opens the folder picker first. Any other entry, or a
		/// folder entry that already has a path, simply becomes the selection.
		/// </summary>
		private void OnLocalPathSelected(object arg)
		{
			DiskDriveInfo selectedItem = arg as DiskDriveInfo;
			if (selectedItem == null)
			{
				return;
			}
			try
			{
				if (selectedItem.PathType == LocationKind.Folder && string.IsNullOrWhiteSpace(selectedItem.FolderPath))
				{
					// Stops a second picker from opening while the first is shown; the finally
					// block clears the flag even if the picker throws.
					if (this.isBrowsingFolder)
					{
						return;
					}
					string folderPath = string.Empty;
					this.isBrowsingFolder = true;
					try
					{
						folderPath = FileDialogs.PickFolder();
					}
					finally
					{
						this.isBrowsingFolder = false;
					}
					// On cancel the previous selection is marked selected again and
					// LocalPathSelectedItem is left unchanged.
					if (string.IsNullOrWhiteSpace(folderPath))
					{
						if (this.LocalPathSelectedItem != null)
						{
							this.LocalPathSelectedItem.IsSelected = true;
						}
						return;
					}
					// If another folder entry already has this path (case is ignored), its
					// measurements are reused; otherwise the placeholder values below apply.
					DiskDriveInfo pathEntry = this.LocalPaths.Where((DiskDriveInfo lp) => lp.PathType == LocationKind.Folder).FirstOrDefault((DiskDriveInfo lp) => string.Equals(lp.FolderPath, folderPath, StringComparison.OrdinalIgnoreCase));
					if (pathEntry != null)
					{
						selectedItem.FreeSpace = pathEntry.FreeSpace;
						selectedItem.PathStatus = pathEntry.PathStatus;
						selectedItem.HasEnoughSpace = pathEntry.HasEnoughSpace;
						selectedItem.CanReadWrite = pathEntry.CanReadWrite;
					}
					else
					{
						// An unknown folder is marked unusable until the refresh below measures it.
						selectedItem.FreeSpace = 0UL;
						selectedItem.PathStatus = SpaceIssue.NoEnoughSpace;
						selectedItem.HasEnoughSpace = false;
						selectedItem.CanReadWrite = false;
					}
					// The folder's last path segment is shown as its label, e.g. a path ending in
					// "Recovered" shows "Recovered".
					selectedItem.VolumeLabel = new DirectoryInfo(folderPath).Name;
					selectedItem.FolderPath = folderPath;
					// Remeasures the list, which now holds the updated entry; if a listing is
					// already running, this call returns without doing anything.
					this.OnDeviceChanged(DeviceEvent.DBT_DEVICEARRIVAL);
				}
				this.LocalPathSelectedItem = selectedItem;
			}
			catch
			{
			}
		}

		public DelegateCommand<object> ExecuteFolderSelected
		{
			get
			{
				return new DelegateCommand<object>(new Action<object>(this.OnFolderSelected));
			}
		}

		/// <summary>
		/// Repicks the path of an existing folder entry without changing the selection. The same
		/// reuse-or-placeholder measuring and refresh apply as in OnLocalPathSelected.
		/// </summary>
		private void OnFolderSelected(object arg)
		{
			DiskDriveInfo lp = arg as DiskDriveInfo;
			if (lp == null)
			{
				return;
			}
			try
			{
				if (lp.PathType != LocationKind.Folder)
				{
					return;
				}
				if (this.isBrowsingFolder)
				{
					return;
				}
				string folderPath = string.Empty;
				this.isBrowsingFolder = true;
				try
				{
					folderPath = FileDialogs.PickFolder();
				}
				finally
				{
					this.isBrowsingFolder = false;
				}
				if (string.IsNullOrWhiteSpace(folderPath))
				{
					return;
				}
				DiskDriveInfo pathEntry = this.LocalPaths.Where((DiskDriveInfo selectedItem) => selectedItem.PathType == LocationKind.Folder).FirstOrDefault((DiskDriveInfo item) => string.Equals(item.FolderPath, folderPath, StringComparison.OrdinalIgnoreCase));
				if (pathEntry != null)
				{
					lp.FreeSpace = pathEntry.FreeSpace;
					lp.PathStatus = pathEntry.PathStatus;
					lp.HasEnoughSpace = pathEntry.HasEnoughSpace;
					lp.CanReadWrite = pathEntry.CanReadWrite;
				}
				else
				{
					lp.FreeSpace = 0UL;
					lp.PathStatus = SpaceIssue.NoEnoughSpace;
					lp.HasEnoughSpace = false;
					lp.CanReadWrite = false;
				}
				lp.VolumeLabel = new DirectoryInfo(folderPath).Name;
				lp.FolderPath = folderPath;
				this.OnDeviceChanged(DeviceEvent.DBT_DEVICEARRIVAL);
			}
			catch
			{
			}
		}

		public DelegateCommand<object> ExecuteCloudLogout
		{
			get
			{
				return new DelegateCommand<object>(new Action<object>(this.OnCloudLogout));
			}
		}

		/// <summary>
		/// Signs a cloud drive out. The saved login is removed and persisted on the calling thread,
		/// and the engine sign-out runs in the background.
		/// </summary>
		private void OnCloudLogout(object arg)
		{
			DiskDriveInfo cloud = arg as DiskDriveInfo;
			if (cloud == null)
			{
				return;
			}
			try
			{
				// Clearing Letter removes the shown account path even when no login was saved.
				cloud.Letter = string.Empty;
				int cloudType = (int)cloud.CloudType;
				if (SytaRel.Models.ReInfo.Instance.CloudSaveLogins != null && SytaRel.Models.ReInfo.Instance.CloudSaveLogins.ContainsKey(cloudType))
				{
					SytaRel.Models.ReInfo.Instance.CloudSaveLogins.Remove(cloudType);
					SytaRel.Models.ReInfo.Instance.Save();
				}
				// cloudType is a captured copy of the integer, so the task does not read the entry
				// again.
				Task.Factory.StartNew(delegate()
				{
					RecoveryViewModel2.SignOutCloud(cloudType);
				}, TaskCreationOptions.PreferFairness);
			}
			catch
			{
			}
		}

		public DelegateCommand ExecuteRecovery
		{
			get
			{
				return new DelegateCommand(new Action(this.OnRecovery));
			}
		}

		public DelegateCommand ExecuteCancelCloud
		{
			get
			{
				return new DelegateCommand(new Action(this.CancelCloud));
			}
		}

		/// <summary>
		/// Reports the chosen target, then continues only if PurchaseFlow.EnsureDiskSpaceAvailable
		/// returns true. Any exception from either branch is logged and nothing more happens.
		/// </summary>
		private void OnRecovery()
		{
			try
			{
				if (this.RecoveryType == StorageLocation.Local)
				{
					if (this.LocalPathSelectedItem == null)
					{
						return;
					}
					AnalyticsReporter2.ReportVolumeDetails(this.Infos, this.LocalPathSelectedItem, this.PathSaveType);
				}
				else
				{
					if (this.CloudPathSelectedItem == null)
					{
						return;
					}
					AnalyticsReporter2.ReportVolumeDetails(this.Infos, this.CloudPathSelectedItem, this.PathSaveType);
				}
				if (!PurchaseFlow.EnsureDiskSpaceAvailable(this.Infos))
				{
					return;
				}
				if (this.RecoveryType == StorageLocation.Local)
				{
					this.RecoverToLocal();
				}
				else
				{
					// The notice type follows the integer value: 0 gives Google, 1 gives Dropbox,
					// any other value gives OneDrive.
					int cloudType = (int)this.CloudPathSelectedItem.CloudType;
					NoticeType provider;
					if (cloudType != 0)
					{
						if (cloudType != 1)
						{
							provider = NoticeType.OneDrive;
						}
						else
						{
							provider = NoticeType.Dropbox;
						}
					}
					else
					{
						provider = NoticeType.Google;
					}
					this.LoadCloud(cloudType, this.CloudPathSelectedItem.VolumeLabel, provider);
				}
			}
			catch (Exception ex)
			{
				ProcessHelper.LogError(ex);
			}
		}

		/// <summary>
		/// Runs the local checks in order, each ending with a message: the source-partition
		/// warning, which the user can accept, then free space, then write access, then the
		/// large-file warning. Only when all pass is the path stored and the window closed.
		/// </summary>
		private void RecoverToLocal()
		{
			string targetPath = null;
			try
			{
				// Saving onto a partition being recovered needs confirmation; declining returns
				// without a further message.
				if (this.LocalPathSelectedItem.PathStatus == SpaceIssue.SourcePartition && !DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString(StringTable.dpy(2051042402)), LanguageSettings.GetLocalizedString(StringTable.dpy(2051042369)), LanguageSettings.GetLocalizedString(StringTable.dpy(2051042342)), NoticeType.Warn))
				{
					return;
				}
				if (!this.LocalPathSelectedItem.HasEnoughSpace)
				{
					// The message shows the shortfall: for 12 GB to recover and 5 GB free, it
					// reports 7 GB.
					DialogHelper.ShowImageMessage(string.Format(LanguageSettings.GetLocalizedString(StringTable.dpy(2051042354)), SizeFormatter.FormatSize(this.FileSize - this.LocalPathSelectedItem.FreeSpace, 2, SizeUnit.AUTO, true)), LanguageSettings.GetLocalizedString(StringTable.dpy(2051032720)), null, NoticeType.Error);
				}
				else if (!this.LocalPathSelectedItem.CanReadWrite)
				{
					DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString(StringTable.dpy(2051042790)), LanguageSettings.GetLocalizedString(StringTable.dpy(2051032720)), null, NoticeType.Error);
				}
				else
				{
					// For one drive format, named by a string-table entry, any file larger than
					// uint.MaxValue (4,294,967,295 bytes) triggers a warning. The user can still
					// go on.
					if (this.LocalPathSelectedItem.DriveFormat != null && this.LocalPathSelectedItem.DriveFormat.Equals(StringTable.dpy(2051042757), StringComparison.OrdinalIgnoreCase))
					{
						List<DiskFile> source = this.Infos.GetFiles();
						if (source.Exists((DiskFile file) => file.FileSize > uint.MaxValue) && !DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString(StringTable.dpy(2051042761)), LanguageSettings.GetLocalizedString(StringTable.dpy(2051042735)), LanguageSettings.GetLocalizedString(StringTable.dpy(2051042697)), NoticeType.Warn))
						{
							return;
						}
					}
					targetPath = string.Empty;
					if (this.LocalPathSelectedItem.PathType == LocationKind.DeskTop || this.LocalPathSelectedItem.PathType == LocationKind.Folder)
					{
						targetPath = this.LocalPathSelectedItem.FolderPath;
					}
					else
					{
						// Drive entries hold only a letter such as "D:", so a string-table suffix
						// is appended to form the path.
						targetPath = this.LocalPathSelectedItem.Letter + StringTable.dpy(2051046531);
					}
					this.SavePath = targetPath;
					// DialogResult and SavePath are set before Close so they hold the outcome when
					// closing handlers run.
					this.DialogResult = true;
					if (this.window != null)
					{
						this.window.Close();
					}
				}
			}
			catch (PathTooLongException)
			{
				// Raised for paths over the system length limit; it gets its own message instead
				// of the generic one.
				DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString(StringTable.dpy(2051042713)), LanguageSettings.GetLocalizedString(StringTable.dpy(2051032720)), null, NoticeType.Error);
			}
			catch (Exception ex)
			{
				ProcessHelper.LogError(ex, StringTable.dpy(2051042624));
				DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString(StringTable.dpy(2051042790)), LanguageSettings.GetLocalizedString(StringTable.dpy(2051032720)), null, NoticeType.Error);
			}
		}

		/// <summary>
		/// Starts a cloud sign-in off the UI thread and handles the answer back on it.
		/// IsCloudLoading rejects a second start until OnCloudLoginChecked clears it.
		/// </summary>
		private void LoadCloud(int cloudType, string cloudName, NoticeType provider)
		{
			if (this.IsCloudLoading)
			{
				return;
			}
			this.IsCloudLoading = true;
			string informationText = string.Format(LanguageSettings.GetLocalizedString(StringTable.dpy(2051042643)), AppInfo.Instance.Title);
			Task<Tuple<int, string>> checkAndLoginTask = null;
			// LongRunning because the call waits for the user to confirm the sign-in.
			checkAndLoginTask = Task.Factory.StartNew<Tuple<int, string>>(delegate()
			{
				return this.CheckCloudLogin(cloudType, informationText);
			}, TaskCreationOptions.LongRunning);
			Action continuation = delegate()
			{
				this.OnCloudLoginChecked(checkAndLoginTask, cloudType, cloudName, provider);
			};
			// The task is assigned before the continuation runs, and ConfigureAwait(true) brings
			// OnCloudLoginChecked back to the UI thread.
			checkAndLoginTask.ConfigureAwait(true).GetAwaiter().OnCompleted(continuation);
		}

		private void CancelCloud()
		{
			// Disposes the instance that GetInstance returns, the same accessor the sign-in and
			// sign-out calls use.
			CloudPipeClient.GetInstance().Dispose();
		}

		/// <summary>
		/// Off the UI thread: reads the saved cloud logins before the lists are built.
		/// </summary>
		private static bool PrepareLoad()
		{
			return ReInfo.Instance != null;
		}

		private void OnLoadCompleted(Task<bool> loadTask)
		{
			this.LoadSaveLocations();
		}

		/// <summary>
		/// A device that comes or goes before the first listing has finished is covered by that
		/// listing, so only later messages refresh it.
		/// </summary>
		private void OnDeviceMessage(DeviceEvent action, Task<bool> loadTask)
		{
			// Until the first load has finished, device messages are dropped rather than queued.
			if (loadTask == null || !loadTask.IsCompleted)
			{
				return;
			}
			DispatcherHelper.AsyncRunOnUI(delegate()
			{
				this.OnDeviceChanged(action);
			});
		}

		/// <summary>
		/// Lists the ready drives after the entries kept from before and measures every entry:
		/// free space against the size to recover, whether it can be written, and whether it is a
		/// partition being recovered. Runs off the UI thread; the list is published on it.
		/// </summary>
		private void LoadLocalPaths(List<DiskDriveInfo> list)
		{
			try
			{
				// The system drive root, such as "C:\", is used to tag that drive as System.
				string systemRoot = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
				foreach (DriveInfo drive in DriveInfo.GetDrives())
				{
					// Only ready fixed or removable drives are listed; network, optical and
					// unready drives are left out.
					if (!drive.IsReady || (drive.DriveType != DriveType.Fixed && drive.DriveType != DriveType.Removable))
					{
						continue;
					}
					string letter = drive.Name.TrimEnd('\\');
					// A drive already present as a kept entry (matched by letter, ignoring case)
					// is not added twice. A kept drive that is gone stays in the list and is
					// measured as not ready, with no format, zero free space and no write access.
					if (list.Exists((DiskDriveInfo item) => item.PathType != LocationKind.DeskTop && item.PathType != LocationKind.Folder && string.Equals(item.Letter, letter, StringComparison.OrdinalIgnoreCase)))
					{
						continue;
					}
					list.Add(new DiskDriveInfo
					{
						PathType = string.Equals(drive.Name, systemRoot, StringComparison.OrdinalIgnoreCase) ? LocationKind.System : (drive.DriveType == DriveType.Removable ? LocationKind.External : LocationKind.Local),
						Letter = letter,
						VolumeLabel = string.IsNullOrWhiteSpace(drive.VolumeLabel) ? letter : drive.VolumeLabel
					});
				}
				foreach (DiskDriveInfo item in list)
				{
					// Drive entries are measured at their root, e.g. "D:" becomes "D:\". An empty
					// folder entry has no path and keeps its old values.
					string folder = (item.PathType == LocationKind.DeskTop || item.PathType == LocationKind.Folder) ? item.FolderPath : item.Letter + Path.DirectorySeparatorChar;
					if (string.IsNullOrWhiteSpace(folder))
					{
						continue;
					}
					DriveInfo drive = new DriveInfo(Path.GetPathRoot(folder));
					item.DriveFormat = drive.IsReady ? drive.DriveFormat : null;
					item.FreeSpace = drive.IsReady ? (ulong)drive.AvailableFreeSpace : 0UL;
					// The comparison is strict: with 10 GB to recover and exactly 10 GB free, the
					// entry has not enough space.
					item.HasEnoughSpace = item.FreeSpace > this.FileSize;
					item.CanReadWrite = RecoveryViewModel2.CanWrite(folder);
					string root = drive.Name.TrimEnd('\\');
					// The status follows a fixed order: source partition first, then space, then
					// write access, so a full drive that is also being recovered shows
					// SourcePartition.
					if (this.partitionDevices != null && this.partitionDevices.Values.Any((string device) => string.Equals(device, root, StringComparison.OrdinalIgnoreCase)))
					{
						item.PathStatus = SpaceIssue.SourcePartition;
					}
					else if (!item.HasEnoughSpace)
					{
						item.PathStatus = SpaceIssue.NoEnoughSpace;
					}
					else if (!item.CanReadWrite)
					{
						item.PathStatus = SpaceIssue.NoCanReadWrite;
					}
					else
					{
						item.PathStatus = SpaceIssue.None;
					}
				}
			}
			catch (Exception ex)
			{
				// After a failure the list is still published, with the entries reached so far
				// measured.
				ProcessHelper.LogError(ex);
			}
			DispatcherHelper.AsyncRunOnUI(delegate()
			{
				// The old selection is matched by folder path or else letter, so selecting "D:"
				// survives a refresh. With no match, the first entry is selected; the list always
				// has at least one entry.
				string selected = this.LocalPathSelectedItem?.FolderPath ?? this.LocalPathSelectedItem?.Letter;
				this.LocalPaths = new ObservableCollection<DiskDriveInfo>(list);
				this.LocalPathSelectedItem = list.FirstOrDefault((DiskDriveInfo item) => selected != null && (item.FolderPath ?? item.Letter) == selected) ?? list[0];
				this.LocalPathSelectedItem.IsSelected = true;
				this.IsLoading = false;
			});
		}

		/// <summary>
		/// Proves write access by creating and removing an empty directory named by a 32-digit hex
		/// GUID. Any exception, from access rights to a missing drive, gives false.
		/// </summary>
		private static bool CanWrite(string folder)
		{
			try
			{
				string probe = Path.Combine(folder, Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(probe);
				Directory.Delete(probe);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Brings the main window back once the save dialog has closed.
		/// </summary>
		private static void ShowMainWindow()
		{
			DispatcherHelper.AsyncRunOnUI(delegate()
			{
				Window mainWindow = Application.Current?.MainWindow;
				if (mainWindow != null)
				{
					mainWindow.Show();
					mainWindow.Activate();
				}
			});
		}

		/// <summary>
		/// The cloud engine signs in to the chosen drive (the user confirms in the browser it
		/// opens) and answers with its code and the account's save path.
		/// </summary>
		private Tuple<int, string> CheckCloudLogin(int cloudType, string informationText)
		{
			return CloudPipeClient.GetInstance().OpenCloudSession(cloudType, informationText, PipeCommand.Login);
		}

		private static void SignOutCloud(int cloudType)
		{
			CloudPipeClient.GetInstance().OpenCloudSession(cloudType, string.Empty, PipeCommand.Logout);
		}

		/// <summary>
		/// A signed-in drive is remembered with its time and closes the dialog with the drive's
		/// path; a refused or failed sign-in tells the user and keeps the dialog open.
		/// </summary>
		private void OnCloudLoginChecked(Task<Tuple<int, string>> checkAndLoginTask, int cloudType, string cloudName, NoticeType provider)
		{
			this.IsCloudLoading = false;
			// A faulted task counts as a failed sign-in; success needs code 0 and a non-blank
			// path.
			Tuple<int, string> result = checkAndLoginTask.IsFaulted ? null : checkAndLoginTask.Result;
			if (result == null || result.Item1 != 0 || string.IsNullOrWhiteSpace(result.Item2))
			{
				// The notice shows the cloud drive's name with its provider's icon type.
				DialogHelper.ShowImageMessage(cloudName, LanguageSettings.GetLocalizedString(StringTable.dpy(2051032720)), null, provider);
				return;
			}
			if (ReInfo.Instance.CloudSaveLogins == null)
			{
				ReInfo.Instance.CloudSaveLogins = new Dictionary<int, Tuple<long, string>>();
			}
			// Storing the current ticks makes this drive the newest login, so LoadSaveLocations
			// preselects it next time.
			ReInfo.Instance.CloudSaveLogins[cloudType] = Tuple.Create(DateTime.Now.Ticks, result.Item2);
			ReInfo.Instance.Save();
			this.CloudPathSelectedItem.Letter = result.Item2;
			this.CloudType = cloudType;
			this.SavePath = result.Item2;
			this.DialogResult = true;
			if (this.window != null)
			{
				this.window.Close();
			}
		}

		#region property 

		/// <summary>
		/// Set from the load command's parameter and used only to close the dialog.
		/// </summary>
		private System.Windows.Window window;


		#endregion property 

		/// <summary>
		/// Shared by both folder-pick commands so only one picker is open at a time.
		/// </summary>
		private bool isBrowsingFolder = false;

		/// <summary>
		/// 文件数量
		/// </summary>
		private ulong fileCount;

		/// <summary>
		/// 可恢复文件大小
		/// </summary>
		private ulong fileSize;

		/// <summary>
		/// 是否正在加载磁盘分区信息
		/// </summary>
		private long isLoading;

		/// <summary>
		/// 是否正在加载云盘信息
		/// </summary>
		private bool isCloudLoading;

		/// <summary>
		/// 是否显示云盘选项
		/// </summary>
		private bool displayCloud = true;

		/// <summary>
		/// 是否显示isCloud
		/// </summary>
		private bool isICloud;

		/// <summary>
		/// 本地路径信息
		/// </summary>
		private ObservableCollection<DiskDriveInfo> localPaths;

		/// <summary>
		/// 选中的本地路径
		/// </summary>
		private DiskDriveInfo localPathSelectedItem;

		/// <summary>
		/// 云盘路径信息
		/// </summary>
		private List<DiskDriveInfo> cloudPaths;

		/// <summary>
		/// 选中的云盘路径
		/// </summary>
		private DiskDriveInfo cloudPathSelectedItem;

		/// <summary>
		/// 选中的恢复类型
		/// </summary>
		private StorageLocation recoveryType;

		/// <summary>
		/// Passed with each report in OnRecovery; nothing in this class changes it except its
		/// setter.
		/// </summary>
		private ExportMode pathSaveType = ExportMode.PathSave;

		private bool displayNew;

		private readonly object syncRoot = new object();

		private bool dialogResult = false;

		/// <summary>
		/// 选择的路径
		/// </summary>
		private string savePath;

		/// <summary>
		/// 云盘类型
		/// </summary>
		private int cloudType = -1;

		/// <summary>
		/// 磁盘名与其盘符的对应关系
		/// </summary>
		private Dictionary<string, string> partitionDevices;

		/// <summary>
		/// Copied from Infos on load; nothing in this class reads it beyond that.
		/// </summary>
		public ulong FileCount
		{
			get
			{
				return this.fileCount;
			}
			set
			{
				if (this.fileCount != value)
				{
					this.fileCount = value;
					base.RaisePropertyChanged(StringTable.dpy(2051043221));
				}
			}
		}

		/// <summary>
		/// The size every local entry is compared with when LoadLocalPaths measures it.
		/// </summary>
		public ulong FileSize
		{
			get
			{
				return this.fileSize;
			}
			set
			{
				if (this.fileSize != value)
				{
					this.fileSize = value;
					base.RaisePropertyChanged(StringTable.dpy(2051043173));
				}
			}
		}

		/// <summary>
		/// Stored as a long so Interlocked can read and swap it atomically between the UI thread
		/// and the listing task. Every set raises the change, even when the value is the same.
		/// </summary>
		public bool IsLoading
		{
			get
			{
				return Interlocked.Read(ref this.isLoading) == 1L;
			}
			set
			{
				Interlocked.Exchange(ref this.isLoading, (long)(value ? 1 : 0));
				base.RaisePropertyChanged(StringTable.dpy(2051041396));
			}
		}

		public bool IsCloudLoading
		{
			get
			{
				return this.isCloudLoading;
			}
			set
			{
				if (this.isCloudLoading != value)
				{
					this.isCloudLoading = value;
					base.RaisePropertyChanged(StringTable.dpy(2051043178));
				}
			}
		}

		public bool DisplayCloud
		{
			get
			{
				return this.displayCloud;
			}
			set
			{
				if (this.displayCloud != value)
				{
					this.displayCloud = value;
					base.RaisePropertyChanged(StringTable.dpy(2051043137));
				}
			}
		}

		public bool IsiCloud
		{
			get
			{
				return this.isICloud;
			}
			set
			{
				if (this.isICloud != value)
				{
					this.isICloud = value;
					base.RaisePropertyChanged(StringTable.dpy(2051043154));
				}
			}
		}

		public ObservableCollection<DiskDriveInfo> LocalPaths
		{
			get
			{
				return this.localPaths;
			}
			set
			{
				if (this.localPaths != value)
				{
					this.localPaths = value;
					base.RaisePropertyChanged(StringTable.dpy(2051043107));
				}
			}
		}

		public DiskDriveInfo LocalPathSelectedItem
		{
			get
			{
				return this.localPathSelectedItem;
			}
			set
			{
				if (this.localPathSelectedItem != value)
				{
					this.localPathSelectedItem = value;
					base.RaisePropertyChanged(StringTable.dpy(2051043122));
				}
			}
		}

		public List<DiskDriveInfo> CloudPaths
		{
			get
			{
				return this.cloudPaths;
			}
			set
			{
				if (this.cloudPaths != value)
				{
					this.cloudPaths = value;
					base.RaisePropertyChanged(StringTable.dpy(2051043094));
				}
			}
		}

		public DiskDriveInfo CloudPathSelectedItem
		{
			get
			{
				return this.cloudPathSelectedItem;
			}
			set
			{
				if (this.cloudPathSelectedItem != value)
				{
					this.cloudPathSelectedItem = value;
					base.RaisePropertyChanged(StringTable.dpy(2051042529));
				}
			}
		}

		public StorageLocation RecoveryType
		{
			get
			{
				return this.recoveryType;
			}
			set
			{
				if (this.recoveryType != value)
				{
					this.recoveryType = value;
					base.RaisePropertyChanged(StringTable.dpy(2051042501));
					// Cloud recovery always turns DisplayNew off, so closing the dialog brings the
					// main window back.
					if (value == StorageLocation.Cloud)
					{
						this.DisplayNew = false;
					}
				}
			}
		}

		public ExportMode PathSaveType
		{
			get
			{
				return this.pathSaveType;
			}
			set
			{
				if (this.pathSaveType != value)
				{
					this.pathSaveType = value;
					base.RaisePropertyChanged(StringTable.dpy(2051042518));
				}
			}
		}

		public bool DisplayNew
		{
			get
			{
				return this.displayNew;
			}
			set
			{
				if (this.displayNew != value)
				{
					this.displayNew = value;
					base.RaisePropertyChanged(StringTable.dpy(2051042467));
				}
			}
		}

		/// <summary>
		/// True only after a successful local check or cloud sign-in; reset to false on each load.
		/// </summary>
		public bool DialogResult
		{
			get
			{
				return this.dialogResult;
			}
			private set
			{
				this.dialogResult = value;
			}
		}

		public string SavePath
		{
			get
			{
				return this.savePath;
			}
			private set
			{
				this.savePath = value;
			}
		}

		public int CloudType
		{
			get
			{
				return this.cloudType;
			}
			private set
			{
				this.cloudType = value;
			}
		}

		/// <summary>
		/// Set from outside before the window loads; OnWindowLoaded copies its sizes, and the
		/// recovery checks and reports read it.
		/// </summary>
		public DiskScanResult Infos
		{
			get
			{
				return this.infos;
			}
			set
			{
				this.infos = value;
			}
		}

		/// <summary>
		/// 磁盘信息
		/// </summary>
		private DiskScanResult infos;
	}
}

namespace App
{
	/// <summary>
	/// The save-location dialog; its model is made with it.
	/// </summary>
	public sealed partial class SaveDialog
	{
		/// <summary>
		/// The view model is created here; OnWindowLoaded then prepares it once the window loads.
		/// </summary>
		public SaveDialog()
		{
			this.InitializeComponent();
			// A fresh model has a null Infos unless it is set later, in which case the dialog
			// loads with zero size and count.
			base.DataContext = new RecoveryViewModel2();
		}
	}
}
