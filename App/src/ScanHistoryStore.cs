/*
 * Records a scan into a zip archive in the backup folder, saves a record of it as Base64-encoded
 * JSON under a "/type/hash/date" key in RegistryStore, and later finds, replays or deletes those
 * records and archives. A writer's calls must come in order: StartArchive opens the archive,
 * AppendEntry adds one entry per buffer, and FinishArchive closes the archive and saves or amends
 * the record. The archive fields are shared, and zipFileLockObj guards appending and closing.
 * LoadArchive runs under its own lock and reports through loadingFlag and the three handler lists.
 * The lookups are static and read records back by key prefix.
 */
using App;
using Microsoft.Win32;
using SharpCompress.Common;
using SharpCompress.Readers;
using SharpCompress.Readers.Zip;
using SharpCompress.Writers.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SytaRel.Helper;
using SytaRel.Utils;
using SytaRel.Models;

public sealed partial class ScanHistoryStore
{
	/// <summary>
	/// Open only between StartArchive and FinishArchive, and null otherwise. While it is null,
	/// AppendEntry drops the buffers it is given.
	/// </summary>
	private ZipWriter zipFile;

	private FileStream zipFileStream;

	private string zipFileName;

	private string zipUserName;

	/// <summary>
	/// Counter for entry names. StartArchive resets it to 0, so the first entry of an archive is
	/// named "d1".
	/// </summary>
	private long zipEntityNo;

	/// <summary>
	/// 1 while the open archive belongs to a deep pass. FinishArchive then amends the current
	/// record instead of making a new one. ResetCurrentHistory clears it.
	/// </summary>
	private int disablePartitionDeep;

	private readonly object zipFileLockObj = new object();

	/// <summary>
	/// Serializes LoadArchive calls. It is a different lock from zipFileLockObj, so replaying one
	/// archive does not block appends to the archive being written.
	/// </summary>
	private readonly object zipParseLockObj = new object();

	private ScanHistory scanHistory;

	private static bool cacheEnabled;

	/// <summary>
	/// Holds 0 or 1 and is only touched through Interlocked in IsLoading, so any thread reads the
	/// current value without taking a lock.
	/// </summary>
	private static long loadingFlag = 0L;

	private Action loadStarted;

	private Action<double> loadProgress;

	private Action loadCompleted;

	private static ScanHistoryStore instance;

	private static readonly object instanceLock = new object();

	private ScanHistoryStore()
	{
		LoadIcon();
	}

	public ScanHistory GetCurrentHistory()
	{
		ScanHistory result = scanHistory;
		return result;
	}

	public static bool GetCacheEnabled()
	{
		return cacheEnabled;
	}

	public static void SetCacheEnabled(bool value)
	{
		cacheEnabled = value;
	}

	public static bool IsLoading
	{
		get
		{
			return Interlocked.Read(ref loadingFlag) == 1;
		}
		private set
		{
			Interlocked.Exchange(ref loadingFlag, (!value) ? 0 : 1);
		}
	}

	/// <summary>
	/// Lock-free add: if another thread swapped the delegate between the read and the
	/// CompareExchange, the loop combines again against the newer value. The five other handler
	/// methods use the same loop.
	/// </summary>
	public void AddLoadStartedHandler(Action value)
	{
		Action action = loadStarted;
		Action current;
		do
		{
			current = action;
			Action updated = (Action)Delegate.Combine(current, value);
			action = Interlocked.CompareExchange(ref loadStarted, updated, current);
		}
		while (action != current);
	}

	public void RemoveLoadStartedHandler(Action value)
	{
		Action action = loadStarted;
		Action current;
		do
		{
			current = action;
			Action updated = (Action)Delegate.Remove(current, value);
			action = Interlocked.CompareExchange(ref loadStarted, updated, current);
		}
		while (action != current);
	}

	public void AddLoadProgressHandler(Action<double> value)
	{
		Action<double> action = loadProgress;
		Action<double> current;
		do
		{
			current = action;
			Action<double> updated = (Action<double>)Delegate.Combine(current, value);
			action = Interlocked.CompareExchange(ref loadProgress, updated, current);
		}
		while (action != current);
	}

	public void RemoveLoadProgressHandler(Action<double> value)
	{
		Action<double> action = loadProgress;
		Action<double> current;
		do
		{
			current = action;
			Action<double> updated = (Action<double>)Delegate.Remove(current, value);
			action = Interlocked.CompareExchange(ref loadProgress, updated, current);
		}
		while (action != current);
	}

	public void AddLoadCompletedHandler(Action value)
	{
		Action action = loadCompleted;
		Action current;
		do
		{
			current = action;
			Action updated = (Action)Delegate.Combine(current, value);
			action = Interlocked.CompareExchange(ref loadCompleted, updated, current);
		}
		while (action != current);
	}

	public void RemoveLoadCompletedHandler(Action value)
	{
		Action action = loadCompleted;
		Action current;
		do
		{
			current = action;
			Action updated = (Action)Delegate.Remove(current, value);
			action = Interlocked.CompareExchange(ref loadCompleted, updated, current);
		}
		while (action != current);
	}

	/// <summary>
	/// Double-checked locking: the second null test stops two threads that both passed the first
	/// test from each building a store. Building the store also starts the icon load.
	/// </summary>
	public static ScanHistoryStore GetInstance()
	{
		if (ScanHistoryStore.instance == null)
		{
			object obj = instanceLock;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(obj, ref lockTaken);
				if (ScanHistoryStore.instance == null)
				{
					ScanHistoryStore.instance = new ScanHistoryStore();
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(obj);
				}
			}
		}
		return ScanHistoryStore.instance;
	}

	public void StartArchive(DiskPartition diskPartition, bool isEnhancedScanFlow, bool isMacLocalScanFlow)
	{
		try
		{
			// When the partition carries no record, the previous scanHistory is kept. This lets a
			// deep pass that follows a normal scan amend that scan's record in FinishArchive.
			if (diskPartition.History != null)
			{
				scanHistory = diskPartition.History;
			}
			zipEntityNo = 0L;
			disablePartitionDeep = isEnhancedScanFlow ? 1 : 0;
			zipUserName = GetUniqueForm(diskPartition.ScanPartitionType, diskPartition);
			string backupFolder = StoragePaths.GetBackupFolder();
			if (string.IsNullOrWhiteSpace(backupFolder))
			{
				return;
			}
			// The date is written in year-month-day form, with "-deep" appended for an enhanced
			// pass, so both passes of one day get separate file names.
			string text = DateTime.Now.ToString("yyyy-MM-dd") + (isEnhancedScanFlow ? "-deep" : "");
			// One archive per source type, source and day, as the record's key names them; a deep
			// pass gets its own, so it keeps the normal archive of the same day.
			zipFileName = Path.Combine(backupFolder, string.Format("{0}_{1}_{2}.temp", (byte)diskPartition.ScanPartitionType, zipUserName, text));
			// FileMode.Create truncates an archive of the same name, and FileShare.ReadWrite lets
			// others open the file while it is being written.
			zipFileStream = new FileStream(zipFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
			ZipWriterOptions zipWriterOptions = new ZipWriterOptions(CompressionType.Deflate);
			zipWriterOptions.ArchiveEncoding.Default = Encoding.UTF8;
			zipFile = new ZipWriter(zipFileStream, zipWriterOptions);
		}
		catch
		{
		}
	}

	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	public void LoadArchive(string filePath, bool isICloud, Action<bool> progressCallback, Action completedCallback)
	{
		object obj = zipParseLockObj;
		bool lockTaken = false;
		try
		{
			Monitor.Enter(obj, ref lockTaken);
			IsLoading = true;
			try
			{
				// A blank, missing or empty file returns before loadStarted fires. The finally
				// block still clears IsLoading and raises all three completion signals.
				if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath) || new FileInfo(filePath).Length == 0L)
				{
					return;
				}
				loadStarted?.Invoke();
				// Set two seconds in the past so that the first parsed entry reports to
				// progressCallback at once.
				DateTime lastNotifyTime = DateTime.UtcNow.AddSeconds(-2.0);
				using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					ReaderOptions readerOptions = new ReaderOptions();
					readerOptions.ArchiveEncoding.Default = Encoding.UTF8;
					double readSize = 0.0;
					using (ZipReader reader = ZipReader.Open(fileStream, readerOptions))
					{
						while (reader.MoveToNextEntry())
						{
							// Directories and entries with no compressed size are skipped and do
							// not count toward progress.
							if (reader.Entry.IsDirectory || reader.Entry.CompressedSize <= 0L)
							{
								continue;
							}
							readSize += reader.Entry.CompressedSize;
							using (MemoryStream entryStream = new MemoryStream())
							{
								reader.WriteEntryTo(entryStream);
								if (isICloud)
								{
									DataParseHelper.ParseiCloudBuffer(entryStream.ToArray());
								}
								else
								{
									DataParseHelper.ParseBuffer(entryStream.ToArray());
								}
								// Percent of the archive file read so far. For example, 300
								// compressed bytes out of a 1000-byte file gives 30. Zip headers
								// count in the file length, so the value stays below 100.
								loadProgress?.Invoke(readSize / fileStream.Length * 100.0);
								// Throttles progressCallback(false) to at most once every two
								// seconds, while loadProgress fires for every entry.
								if ((DateTime.UtcNow - lastNotifyTime).TotalSeconds >= 2.0)
								{
									lastNotifyTime = DateTime.UtcNow;
									progressCallback?.Invoke(false);
								}
							}
						}
					}
					fileStream.Close();
				}
			}
			catch
			{
			}
			finally
			{
				// IsLoading is cleared before any callback runs, so handlers already see the load
				// as over. progressCallback(true) marks the final report.
				IsLoading = false;
				completedCallback?.Invoke();
				progressCallback?.Invoke(true);
				loadCompleted?.Invoke();
			}
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(obj);
			}
		}
	}

	/// <summary>
	/// Each buffer becomes one deflated entry, named by the counter. The stream is flushed after
	/// every entry so the data reaches the file during the scan.
	/// </summary>
	public void AppendEntry(byte[] buf)
	{
		object obj = zipFileLockObj;
		bool lockTaken = false;
		try
		{
			Monitor.Enter(obj, ref lockTaken);
			try
			{
				if (zipFile == null)
				{
					return;
				}
				using (MemoryStream inputStream = new MemoryStream(buf))
				{
					// The counter is incremented before the write, so a failed write still uses up
					// its number.
					zipEntityNo = zipEntityNo + 1;
					zipFile.Write(string.Format("d{0}", zipEntityNo), inputStream, DateTime.Now);
				}
				zipFileStream.Flush();
			}
			catch
			{
			}
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(obj);
			}
		}
	}

	/// <summary>
	/// Closing the writer first writes the end of the zip, and only then is the stream disposed.
	/// Both happen under zipFileLockObj, so AppendEntry cannot write in the middle of the close.
	/// After that the record is saved.
	/// </summary>
	public void FinishArchive(ScanHistory scanHistory, int scanResultCode)
	{
		object obj = zipFileLockObj;
		bool lockTaken = false;
		try
		{
			Monitor.Enter(obj, ref lockTaken);
			try
			{
				if (zipFile != null)
				{
					zipFile.Dispose();
					zipFile = null;
				}
			}
			catch
			{
			}
			try
			{
				if (zipFileStream != null)
				{
					zipFileStream.Dispose();
					zipFileStream = null;
				}
			}
			catch
			{
			}
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(obj);
			}
		}
		try
		{
			if (string.IsNullOrWhiteSpace(zipFileName) || !File.Exists(zipFileName))
			{
				return;
			}
			// For a deep pass, the kept record gets the archive as DeepFilePath and keeps its key.
			// The scanHistory argument is not used on this path.
			if (this.scanHistory != null && disablePartitionDeep != 0)
			{
				this.scanHistory.DeepFilePath = zipFileName;
				this.scanHistory.ScanDeepCode = scanResultCode;
				PersistHistory(this.scanHistory);
			}
			else
			{
				// For a normal pass, the caller's record becomes current. A null argument throws
				// here, the exception is caught, and nothing is saved.
				this.scanHistory = scanHistory;
				this.scanHistory.SaveFilePath = zipFileName;
				this.scanHistory.ScanResultCode = scanResultCode;
				// The key is "/type/hash/date", and lookups list values under "/type/hash", so
				// there is one record per source type, source and day. A second scan of the same
				// source on the same day overwrites the record, just as FileMode.Create truncates
				// that source's archive of the day.
				this.scanHistory.Key = string.Format("/{0}/{1}/{2}", (byte)scanHistory.ScanPartitionType, zipUserName, DateTime.Now.ToString("yyyy-MM-dd"));
				PersistHistory(this.scanHistory);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// The record is turned into JSON, encoded as UTF-8 bytes and then Base64, and stored under its
	/// Key. LoadHistoriesByKey reverses these steps in the opposite order.
	/// </summary>
	public static void PersistHistory(ScanHistory scanHistory)
	{
		string value = Convert.ToBase64String(Encoding.UTF8.GetBytes(SerializableHelper.JsonSerialize(scanHistory)));
		RegistryStore.WriteValue<string>(scanHistory.Key, value, RegistryValueKind.String);
	}

	public void DeleteCurrentHistory()
	{
		DeleteHistoryFiles(scanHistory);
	}

	/// <summary>
	/// After a reset, the next FinishArchive takes the normal path and makes a new record.
	/// </summary>
	public void ResetCurrentHistory()
	{
		scanHistory = null;
		disablePartitionDeep = 0;
	}

	/// <summary>
	/// Identity of the source: the disk's Uuid for disks and external disks, the cloud user name
	/// for Cloud, and HisUuid for every other type. It is hashed before use in file names and keys.
	/// </summary>
	private static string GetUniqueForm(DiskPartitionType partitionID, DiskPartition partition)
	{
		string uniqueForm = string.Empty;
		if (partitionID == DiskPartitionType.Disk || partitionID == DiskPartitionType.ExternalDisk)
		{
			uniqueForm = DiskScanner.Instance.FindDiskByIndex(partition.DiskIndex)?.Uuid;
		}
		else if (partitionID == DiskPartitionType.Cloud)
		{
			uniqueForm = CloudPipeClient2.GetInstance().UserName;
		}
		else
		{
			uniqueForm = partition.HisUuid;
		}
		// StartArchive, FinishArchive and every lookup must build this value the same way, or the
		// records and archives they reach will not match.
		return SystemInfo.HashStringMd5(uniqueForm);
	}

	/// <summary>
	/// Unhashed identity, compared against ScanHistory.Uuid. Unlike GetUniqueForm, the Cloud type
	/// falls through to HisUuid here.
	/// </summary>
	public static string GetPartitionUuid(DiskPartition partition)
	{
		if (partition.ScanPartitionType == DiskPartitionType.Disk || partition.ScanPartitionType == DiskPartitionType.ExternalDisk)
		{
			return DiskScanner.Instance.FindDiskByIndex(partition.DiskIndex)?.Uuid;
		}
		return partition.HisUuid;
	}

	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	public static async Task<List<ScanHistory>> LoadHistoriesAsync(List<Disk> disks)
	{
		if (disks == null || disks.Count == 0)
		{
			return null;
		}
		return await Task.Factory.StartNew(() => CollectDiskHistories(disks), TaskCreationOptions.PreferFairness);
	}

	/// <summary>
	/// Every saved record but the deleted ones, newest first. A record made of a source that is
	/// attached now is bound to that live partition; the others keep the partition stored with them.
	/// </summary>
	private static List<ScanHistory> CollectDiskHistories(List<Disk> disks)
	{
		// Gathers the partitions of all disks, skipping null disks and disks with no children.
		List<DiskPartition> partitions = disks.Where((Disk d) => d?.Children != null).SelectMany((Disk d) => d.Children).ToList();
		List<ScanHistory> list = LoadHistoriesByKey("/").Where((ScanHistory h) => !h.IsDeleted).ToList();
		foreach (ScanHistory history in list)
		{
			// Matches on the unhashed Uuid. A record with a blank Uuid is never bound to a live
			// partition.
			DiskPartition partition = partitions.FirstOrDefault((DiskPartition p) => !string.IsNullOrWhiteSpace(history.Uuid) && GetPartitionUuid(p) == history.Uuid);
			if (partition != null)
			{
				history.Partition = partition;
			}
		}
		return (from x in list
		orderby x.ScanDateTime descending
		select x).ToList<ScanHistory>();
	}

	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	public static List<ScanHistory> LoadUserHistories()
	{
		List<ScanHistory> emptyList = new List<ScanHistory>();
		try
		{
			string uuid = SystemInfo.HashStringMd5(CloudPipeClient2.GetInstance().UserName);
			List<ScanHistory> list = LoadHistoriesByKey(string.Format("/{0}/{1}", (byte)DiskPartitionType.Cloud, uuid));
			if (list == null)
			{
				return null;
			}
			return (from x in list
			orderby x.ScanDateTime descending
			select x).ToList<ScanHistory>();
		}
		catch
		{
			return emptyList;
		}
	}

	/// <summary>
	/// Lists the value names under the key path and decodes each one. A value that fails to decode
	/// is skipped by itself, as is a record whose archive file is gone.
	/// </summary>
	public static List<ScanHistory> LoadHistoriesByKey(string keys)
	{
		List<ScanHistory> scanHistoryList = new List<ScanHistory>();
		try
		{
			List<string> list = RegistryStore.ListValueNames(keys);
			if (list == null || list.Count == 0)
			{
				return scanHistoryList;
			}
			foreach (string text in list)
			{
				try
				{
					string utf8String = RegistryStore.ReadValue<string>(text)?.ToString();
					ScanHistory scanHistory = SerializableHelper.JsonDerialize<ScanHistory>(Encoding.UTF8.GetString(Convert.FromBase64String(utf8String)));
					if (!File.Exists(scanHistory.SaveFilePath))
					{
						continue;
					}
					// The record's Key is replaced with the value name it was read from, so a
					// later PersistHistory or DeleteHistoryFiles addresses the same value.
					scanHistory.Key = text;
					scanHistory.Source = HisSource.History;
					scanHistoryList.Add(scanHistory);
				}
				catch
				{
				}
			}
		}
		catch
		{
		}
		return scanHistoryList;
	}

	/// <summary>
	/// Shreds both archives and removes the record's value. It then shreds the folder that has the
	/// archive's name without its extension, next to the archive: for "B\x.temp" this is "B\x". Any
	/// failure stops the remaining steps without an error.
	/// </summary>
	public static void DeleteHistoryFiles(ScanHistory scanHistory)
	{
		try
		{
			if (scanHistory == null)
			{
				return;
			}
			FileSystemTools.ShredFile(scanHistory.SaveFilePath);
			FileSystemTools.ShredFile(scanHistory.DeepFilePath);
			RegistryStore.DeleteValue<string>(scanHistory.Key);
			string deepTempDataPath = Path.Combine(Path.GetDirectoryName(scanHistory.SaveFilePath), Path.GetFileNameWithoutExtension(scanHistory.SaveFilePath));
			FileSystemTools.ShredDirectory(deepTempDataPath);
		}
		catch (Exception)
		{
		}
	}

	private static void LoadIcon()
	{
		// Runs as long-running so the icon scan does not take up a pool thread.
		Task.Factory.StartNew(delegate()
		{
			LocalIconHelper.LoadIconList();
		}, TaskCreationOptions.LongRunning);
	}

	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	public static ScanHistory FindLatestScan(DiskPartition diskPartition)
	{
		try
		{
			List<ScanHistory> list = new List<ScanHistory>();
			string text = GetUniqueForm(diskPartition.ScanPartitionType, diskPartition);
			// Folder kinds look under both Folder and SelectedFolder keys, and partition kinds
			// under both Partition and LostPartition. This way a source saved under either type of
			// its pair is found.
			if (diskPartition.ScanPartitionType == DiskPartitionType.Folder || diskPartition.ScanPartitionType == DiskPartitionType.SelectedFolder)
			{
				List<ScanHistory> folderList = LoadHistoriesByKey(string.Format("/{0}/{1}", (byte)DiskPartitionType.Folder, text));
				if (folderList != null && folderList.Count > 0)
				{
					list.AddRange(folderList);
				}
				folderList = LoadHistoriesByKey(string.Format("/{0}/{1}", (byte)DiskPartitionType.SelectedFolder, text));
				if (folderList != null && folderList.Count > 0)
				{
					list.AddRange(folderList);
				}
			}
			else if (diskPartition.ScanPartitionType == DiskPartitionType.Partition || diskPartition.ScanPartitionType == DiskPartitionType.LostPartition)
			{
				List<ScanHistory> partitionList = LoadHistoriesByKey(string.Format("/{0}/{1}", (byte)DiskPartitionType.Partition, text));
				if (partitionList != null && partitionList.Count > 0)
				{
					list.AddRange(partitionList);
				}
				partitionList = LoadHistoriesByKey(string.Format("/{0}/{1}", (byte)DiskPartitionType.LostPartition, text));
				if (partitionList != null && partitionList.Count > 0)
				{
					list.AddRange(partitionList);
				}
			}
			else
			{
				list = LoadHistoriesByKey(string.Format("/{0}/{1}", (byte)diskPartition.ScanPartitionType, text));
			}
			if (list == null || list.Count == 0)
			{
				return null;
			}
			ScanHistory history = null;
			// An enhanced video scan, like a scan with no ScanFolder, takes the newest record
			// whose archive exists. A scan with a ScanFolder takes the newest record whose
			// FilePath equals that folder.
			if (diskPartition.IsEnhancedVideoScan)
			{
				history = (from x in list
				orderby x.ScanDateTime descending
				select x).FirstOrDefault((ScanHistory x) => !string.IsNullOrWhiteSpace(x.SaveFilePath) && File.Exists(x.SaveFilePath));
			}
			else if (!string.IsNullOrWhiteSpace(diskPartition.ScanFolder))
			{
				history = (from x in list
				orderby x.ScanDateTime descending
				select x).FirstOrDefault((ScanHistory x) => x.FilePath == diskPartition.ScanFolder);
			}
			else
			{
				history = (from x in list
				orderby x.ScanDateTime descending
				select x).FirstOrDefault((ScanHistory x) => !string.IsNullOrWhiteSpace(x.SaveFilePath) && File.Exists(x.SaveFilePath));
			}
			// The chosen record is accepted only if it counted files and its archive still exists.
			// It is then re-bound to the live partition and marked as Current.
			if (history != null && history.FileCount > 0L && !string.IsNullOrWhiteSpace(history.SaveFilePath) && File.Exists(history.SaveFilePath))
			{
				history.PartitionType = (int)diskPartition.ScanPartitionType;
				history.Partition = diskPartition;
				history.Uuid = GetPartitionUuid(diskPartition);
				history.Source = HisSource.Current;
				return history;
			}
		}
		catch
		{
		}
		return null;
	}

	/// <summary>
	/// Applies the same choice as FindLatestScan, but searches only the record's own type. It skips
	/// the file-count check and returns the record as stored, with Source set to History.
	/// </summary>
	public static ScanHistory FindLatestHistory(ScanHistory rescanHistory)
	{
		try
		{
			string uniqueForm = GetUniqueForm(rescanHistory.ScanPartitionType, rescanHistory.Partition);
			List<ScanHistory> list = LoadHistoriesByKey(string.Format("/{0}/{1}", (byte)rescanHistory.ScanPartitionType, uniqueForm));
			if (list == null || list.Count == 0)
			{
				return null;
			}
			ScanHistory result = null;
			if (rescanHistory.IsEnhancedVideoScan)
			{
				result = (from x in list
				orderby x.ScanDateTime descending
				select x).FirstOrDefault((ScanHistory x) => !string.IsNullOrWhiteSpace(x.SaveFilePath) && File.Exists(x.SaveFilePath));
			}
			else if (!string.IsNullOrWhiteSpace(rescanHistory.ScanFolderPath))
			{
				result = (from x in list
				orderby x.ScanDateTime descending
				select x).FirstOrDefault((ScanHistory x) => x.FilePath == rescanHistory.ScanFolderPath);
			}
			else
			{
				result = (from x in list
				orderby x.ScanDateTime descending
				select x).FirstOrDefault((ScanHistory x) => !string.IsNullOrWhiteSpace(x.SaveFilePath) && File.Exists(x.SaveFilePath));
			}
			return result;
		}
		catch
		{
			return null;
		}
	}

	public static void NormalizeFileSystemType(ScanHistory scanHistory)
	{
		// Only a partition whose file system is Unknown is changed, and only when the record holds
		// a known type. The volume name is copied only in that same case.
		if (scanHistory.Partition != null && scanHistory.Partition.SystemType == FileSystemType.Unknown)
		{
			FileSystemType? systemType = scanHistory.SystemType;
			if (systemType.HasValue && systemType.Value != FileSystemType.Unknown)
			{
				scanHistory.Partition.SystemType = systemType.Value;
				if (!string.IsNullOrWhiteSpace(scanHistory.VolumeName))
				{
					scanHistory.Partition.Name = scanHistory.VolumeName;
				}
			}
		}
	}
}

/// <summary>
/// The icons the history list shows beside its entries: the local drives' shell icons, read once
/// in the background.
/// </summary>
internal static class LocalIconHelper
{
	/// <summary>
	/// Keyed by drive name, ignoring case. The constructor fills it on a background task, so a
	/// reader may find it empty or only partly filled.
	/// </summary>
	internal static Dictionary<string, System.Drawing.Icon> Icons { get; } = new Dictionary<string, System.Drawing.Icon>(StringComparer.OrdinalIgnoreCase);

	internal static void LoadIconList()
	{
		foreach (System.IO.DriveInfo drive in System.IO.DriveInfo.GetDrives())
		{
			try
			{
				// Removable drives get the removable-drive icon, and every other drive type gets
				// the fixed-drive icon. A drive that throws is skipped.
				Icons[drive.Name] = System.Drawing.SystemIcons.GetStockIcon(drive.DriveType == System.IO.DriveType.Removable ? System.Drawing.StockIconId.DriveRemovable : System.Drawing.StockIconId.DriveFixed);
			}
			catch
			{
			}
		}
	}
}
