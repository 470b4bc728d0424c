/*
 * Builds string dictionaries from preview, disk, partition, purchase and scan state and passes
 * them to AnalyticsReporter's reporting calls. Nearly every reporting path runs inside try/catch,
 * so a failure while gathering or sending data is logged or swallowed and never reaches the
 * caller. The small sealed classes carry their inputs as public fields and expose one method that
 * does the work, so a caller fills the fields first and then calls that method. DelegateCache
 * keeps static delegate fields that are filled from its Shared instance the first time they are
 * needed, so later LINQ queries reuse the same delegate objects. ClearQueues empties the
 * queuedActions and onceTexts collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App;
using ValbeRia.Models;
using TS.Common.Helper;
using TSCommon;
using SytaRel.Models;
using SytaRel.Models.Cloud;

public static partial class AnalyticsReporter2
{
	
	/// <summary>
	/// Wraps one group of partitions keyed by disk index so that MatchesGroupKey can be passed as a
	/// predicate. BuildSummary uses it to count every partition on the group's disk, lost or not.
	/// </summary>
	private sealed class PartitionGroupMatcher
	{
		/// <summary>
		/// Must be set before MatchesGroupKey is called, because the predicate reads its Key.
		/// </summary>
		public IGrouping<int, DiskPartition> PartitionGroup;

		internal bool MatchesGroupKey(DiskPartition partition)
		{
			return partition.DiskIndex == PartitionGroup.Key;
		}
	}

	/// <summary>
	/// Sends Preview_Click_AIRepair for a previewed file. It returns without reporting when the
	/// preview or its DiskFile is null, and it logs any exception instead of throwing it.
	/// </summary>
	public static void ReportAIRepairClick(PreviewDiskFile previewFile)
	{
		if (previewFile == null || previewFile.DiskFile == null)
		{
			return;
		}
		DiskFile diskFile = previewFile.DiskFile;
		try
		{
			// A null Extension is sent as an empty string. A null Size becomes 0 through
			// GetValueOrDefault and is then formatted in bytes with two decimals.
			Dictionary<string, string> dictionary = new Dictionary<string, string>
			{
				{
					"PreviewRecoveryType",
					DescribeFolderType(diskFile.FolderType)
				},
				{
					"Extension",
					diskFile.Extension ?? string.Empty
				},
				{
					"Size",
					SizeFormatter.FormatSize(diskFile.Size.GetValueOrDefault(), 2, SizeUnit.BYTE, true)
				},
				{
					"HasCoverImage",
					GetFileSystemName()
				},
				{
					"IsFileExist",
					GetPartitionKindText()
				},
				{
					"Preview_Show_Type",
					GetDiskTypeText()
				}
			};
			// The operation kind comes from GetScanCategory, so the same click is filed under
			// whichever scan category is current.
			AnalyticsReporter.ReportCoreEvent(GetScanCategory(), EventLevel.Event, 0, EventCategory.Preview, AnalyticsEvent.Preview_Click_AIRepair, dictionary);
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051067936));
		}
	}

	/// <summary>
	/// Reports a preview-recover click with the suggestion kind, extension, size, preview outcome
	/// and the status text from DescribePreviewStatus. Exceptions are logged, not thrown.
	/// </summary>
	public static void ReportPreviewRecoverClick(SuggestionKind kind, string extension, int size, bool? previewResult, PreviewDiskFile previewFile)
	{
		try
		{
			// Any SuggestionKind other than the three handled cases leaves this as an empty
			// string.
			string station = string.Empty;
			switch (kind)
			{
			case SuggestionKind.None:
				station = RuntimeGuard.dpy(2051026862);
				break;
			case SuggestionKind.Suggest:
				station = RuntimeGuard.dpy(2051030183);
				break;
			case SuggestionKind.Similar:
				station = RuntimeGuard.dpy(2051030186);
				break;
			}
			// PreviewResult is three-way: null, false and true each map to their own text. A null
			// previewFile is allowed here because DescribePreviewStatus handles it.
			AnalyticsReporter.ReportCoreEvent(GetScanCategory(), EventLevel.Event, 0, EventCategory.Preview, AnalyticsEvent.Preview_Click_PreviewRecover, new Dictionary<string, string>
			{
				{
					"PreviewRecoveryType",
					station
				},
				{
					"Extension",
					extension
				},
				{
					"Size",
					SizeFormatter.FormatInt(size) ?? string.Empty
				},
				{
					"PreviewResult",
					previewResult.HasValue ? ((!previewResult.Value) ? RuntimeGuard.dpy(2051032361) : RuntimeGuard.dpy(2051030186)) : RuntimeGuard.dpy(2051067907)
				},
				{
					"HasCoverImage",
					DescribePreviewStatus(previewFile)
				}
			});
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051067935));
		}
	}

	/// <summary>
	/// Checks in a fixed order. A null preview gives the fallback text. A completed preview gives
	/// one of two texts, depending on HasRepaired. Otherwise any repair flag wins, and only after
	/// that is the fail reason used. An exception logs and returns the same fallback text as the
	/// null case.
	/// </summary>
	private static string DescribePreviewStatus(PreviewDiskFile previewFile)
	{
		string result;
		try
		{
			if (previewFile == null)
			{
				result = RuntimeGuard.dpy(2051068356);
			}
			else if (previewFile.PreviewStatus == PreviewStatus.PreviewCompleted)
			{
				result = (previewFile.HasRepaired ? RuntimeGuard.dpy(2051068335) : RuntimeGuard.dpy(2051068368));
			}
			else if (previewFile.HasRepaired || (previewFile.DiskFile?.IsRepairSuccessed ?? false))
			{
				// Reached only when the preview did not complete. Either HasRepaired or the
				// DiskFile's IsRepairSuccessed is enough, and a null DiskFile counts as not
				// repaired.
				result = RuntimeGuard.dpy(2051025295);
			}
			else
			{
				switch (previewFile.FailReason)
				{
				case PreviewFailReason.SizeLimit:
					result = RuntimeGuard.dpy(2051068347);
					break;
				case PreviewFailReason.NotSupport:
					result = RuntimeGuard.dpy(2051068307);
					break;
				// A fail reason other than SizeLimit or NotSupport shares the null-preview text.
				default:
					result = RuntimeGuard.dpy(2051068356);
					break;
				}
			}
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051068267));
			result = RuntimeGuard.dpy(2051068356);
		}
		return result;
	}

	/// <summary>
	/// Any exception from clearing is swallowed, so a call never fails.
	/// </summary>
	public static void ClearQueues()
	{
		try
		{
			queuedActions.Clear();
			onceTexts.Clear();
		}
		catch
		{
		}
	}

	
	/// <summary>
	/// Pairs an extension, lowercased and stripped of one leading dot, with a file count. Both
	/// comparison methods order by FileCount alone, so two instances with different extensions but
	/// equal counts compare as 0.
	/// </summary>
	private sealed class FileExtensionCount : IComparable, IComparer<FileExtensionCount>
	{
		private int fileCount;

		private readonly string trimmedPath = string.Empty;

		private readonly string normalizedPath = string.Empty;

		public int FileCount
		{
			get
			{
				return fileCount;
			}
			set
			{
				fileCount = value;
			}
		}

		/// <summary>
		/// Worked examples: ".JPG" stores ".jpg" as the normalized form and "jpg" as the trimmed
		/// form. "png" stays "png" in both. Null becomes the empty string in both. Only one dot is
		/// removed, so "..a" trims to ".a".
		/// </summary>
		public FileExtensionCount(string extension)
		{
			string text = extension;
			if (extension == null)
			{
				text = string.Empty;
			}
			normalizedPath = text;
			// ToLower here follows the current culture.
			normalizedPath = GetNormalizedPath().ToLower();
			if (GetNormalizedPath().StartsWith("."))
			{
				trimmedPath = GetNormalizedPath().Substring(1, GetNormalizedPath().Length - 1);
			}
			else
			{
				trimmedPath = GetNormalizedPath();
			}
		}

		public string GetTrimmedPath()
		{
			return trimmedPath;
		}

		public string GetNormalizedPath()
		{
			return normalizedPath;
		}

		/// <summary>
		/// The x == null check comes first, so Compare(null, null) returns -1, and a null x sorts
		/// before any y.
		/// </summary>
		public int Compare(FileExtensionCount x, FileExtensionCount y)
		{
			int result;
			if (x == null)
			{
				result = -1;
			}
			else if (y == null)
			{
				result = 1;
			}
			else
			{
				result = x.FileCount.CompareTo(y.FileCount);
			}
			return result;
		}

		/// <summary>
		/// A null argument, or one of another type, returns 1, placing this instance after it.
		/// </summary>
		public int CompareTo(object obj)
		{
			FileExtensionCount other = obj as FileExtensionCount;
			if (other != null)
			{
				return FileCount.CompareTo(other.FileCount);
			}
			return 1;
		}
	}

	
	/// <summary>
	/// Disks and Partitions must be filled before BuildSummary runs. If either is null, the
	/// exception is swallowed, and everything from that point on goes unreported.
	/// </summary>
	private sealed class DiskCollectionWorker
	{
		public List<SytaRel.Models.Disk> Disks;

		public bool IsCompact;

		public List<DiskPartition> Partitions;

		/// <summary>
		/// Sends, in order: one Count_Disk event for all disks, then one AppAction_InfoPartition
		/// event for all partitions, then one PCInfo_LostPartitionInfo event per lost partition. An
		/// exception anywhere stops the remaining reports silently.
		/// </summary>
		internal void BuildSummary()
		{
			try
			{
				StringBuilder vendors = new StringBuilder();
				StringBuilder products = new StringBuilder();
				StringBuilder diskTypes = new StringBuilder();
				StringBuilder externals = new StringBuilder();
				StringBuilder partitionTables = new StringBuilder();
				// Every field gets one slash-terminated entry per disk, so the i-th entries of all
				// fields describe the same disk. For example, vendors "A" and a null vendor give
				// "A//", which trims to "A/".
				foreach (SytaRel.Models.Disk item in Disks)
				{
					vendors.Append(item.VendorName + "/");
					products.Append(item.ProductName + "/");
					diskTypes.Append(string.Format("{0}/", item.DiskType));
					externals.Append(item.IsExternal ? "True/" : "False/");
					partitionTables.Append(string.Format("{0}/", item.DiskPTType));
				}
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				dictionary.Add("Count", Disks.Count.ToString());
				dictionary.Add("Vender", vendors.ToString().TrimEnd('/'));
				dictionary.Add("ProductName", products.ToString().TrimEnd('/'));
				dictionary.Add("Disk Type", diskTypes.ToString().TrimEnd('/'));
				dictionary.Add("IsExtDev", externals.ToString().TrimEnd('/'));
				dictionary.Add("PartitionType", partitionTables.ToString().TrimEnd('/'));
				// IsCompact is sent under the key IsEfi, as "1" when true and "0" when false.
				dictionary.Add("IsEfi", (!IsCompact) ? "0" : "1");
				AnalyticsReporter.ReportCoreEvent(OperationKind.Win64, EventLevel.Count, 0, EventCategory.Count, AnalyticsEvent.Count_Disk, dictionary);
				StringBuilder partitionValues = new StringBuilder();
				// The "??" assignment binds the delegate to DelegateCache.Shared only on first
				// use. Later calls reuse the cached static field.
				Func<DiskPartition, string> keySelector = DelegateCache.PartitionFileTypeSelector ?? (DelegateCache.PartitionFileTypeSelector = DelegateCache.Shared.SelectPartitionFileType);
				Func<IGrouping<string, DiskPartition>, string> groupKeySelector = DelegateCache.FileTypeGroupKeySelector ?? (DelegateCache.FileTypeGroupKeySelector = DelegateCache.Shared.SelectFileTypeKey);
				// GroupBy keeps the order in which keys first appear, so this yields each distinct
				// PartitionFileType once, in first-seen order, joined with "/".
				foreach (string name in Partitions.GroupBy(keySelector).Select(groupKeySelector).ToList())
				{
					partitionValues.Append(name + "/");
				}
				dictionary = new Dictionary<string, string>();
				// The format receives five counts: total, internal, external, lost and system. For
				// example, four partitions with one external, one lost and one system give 4, 3,
				// 1, 1, 1.
				dictionary.Add("Count", string.Format(RuntimeGuard.dpy(2051023146), Partitions.Count, Partitions.Count(DelegateCache.InternalPartitionPredicate ?? (DelegateCache.InternalPartitionPredicate = DelegateCache.Shared.IsInternalPartition)), Partitions.Count(DelegateCache.ExternalPartitionPredicate ?? (DelegateCache.ExternalPartitionPredicate = DelegateCache.Shared.IsExternalPartition)), Partitions.Count(DelegateCache.LostPartitionPredicate ?? (DelegateCache.LostPartitionPredicate = DelegateCache.Shared.IsLostForSummaryCount)), Partitions.Count(DelegateCache.SystemPartitionPredicate ?? (DelegateCache.SystemPartitionPredicate = DelegateCache.Shared.IsSystemPartition))));
				// When no partition is lost, a fixed text is sent. Otherwise the format is filled
				// with the number of lost internal and lost external partitions.
				dictionary.Add("IsPreDiskPart", Partitions.All(DelegateCache.NotLostPartitionPredicate ?? (DelegateCache.NotLostPartitionPredicate = DelegateCache.Shared.IsNotLostForSummary)) ? RuntimeGuard.dpy(2051019523) : string.Format(RuntimeGuard.dpy(2051023132), Partitions.Count(DelegateCache.LostInternalPartitionPredicate ?? (DelegateCache.LostInternalPartitionPredicate = DelegateCache.Shared.IsLostInternalPartition)), Partitions.Count(DelegateCache.LostExternalPartitionPredicate ?? (DelegateCache.LostExternalPartitionPredicate = DelegateCache.Shared.IsLostExternalPartition))));
				dictionary.Add("Partition_Value", partitionValues.ToString().TrimEnd('/'));
				AnalyticsReporter.ReportCoreEvent(OperationKind.PartiEnum, EventLevel.Event, 0, EventCategory.AppAction, AnalyticsEvent.AppAction_InfoPartition, dictionary);
				Func<DiskPartition, bool> lostPredicate = DelegateCache.LostPartitionEventPredicate ?? (DelegateCache.LostPartitionEventPredicate = DelegateCache.Shared.IsLostForDiskEvents);
				Func<DiskPartition, int> diskIndexSelector = DelegateCache.PartitionDiskIndexSelector ?? (DelegateCache.PartitionDiskIndexSelector = DelegateCache.Shared.SelectDiskIndex);
				// Only lost partitions are grouped, by disk index. ToList completes the grouping
				// before the loop starts.
				foreach (IGrouping<int, DiskPartition> group in Partitions.Where(lostPredicate).GroupBy(diskIndexSelector).ToList())
				{
					PartitionGroupMatcher locals = new PartitionGroupMatcher
					{
						PartitionGroup = group
					};
					// The disk can be null when no disk has this index. DiskSize then falls back
					// to the same fixed text used above.
					SytaRel.Models.Disk disk = DiskScanner.Instance.FindDiskByIndex(locals.PartitionGroup.Key);
					// Counts every partition on that disk, not only the lost ones. For example, a
					// disk with three partitions, two of them lost, yields two events that each
					// carry Count "3".
					int diskPartitionCount = Partitions.Count(new Func<DiskPartition, bool>(locals.MatchesGroupKey));
					foreach (DiskPartition current in locals.PartitionGroup)
					{
						dictionary = new Dictionary<string, string>();
						dictionary.Add("PartitionSize", SizeFormatter.FormatSize(current.TotalSize, 2, SizeUnit.GIGA, false));
						dictionary.Add("DiskSize", (disk != null) ? SizeFormatter.FormatSize(disk.TotalSize, 2, SizeUnit.GIGA, false) : RuntimeGuard.dpy(2051019523));
						dictionary.Add("Count", diskPartitionCount.ToString());
						// These per-partition events go through ReportCoreEventSynced, unlike the
						// two summary events above.
						AnalyticsReporter.ReportCoreEventSynced(OperationKind.Null, EventLevel.Event, 0, EventCategory.PCInfo, AnalyticsEvent.PCInfo_LostPartitionInfo, dictionary, false, false);
					}
				}
			}
			catch
			{
			}
		}
	}

	
	/// <summary>
	/// Binds a target disk so that IsOnTargetDisk can be used as a predicate matching partitions
	/// whose DiskIndex equals that disk's Index. TargetDisk must be set first.
	/// </summary>
	private sealed class DiskIndexMatcher
	{
		public SytaRel.Models.Disk TargetDisk;

		internal bool IsOnTargetDisk(DiskPartition partition)
		{
			return partition.DiskIndex == TargetDisk.Index;
		}
	}

	
	[Serializable]
	private sealed partial class DelegateCache
	{
		/// <summary>
		/// Each static field stays null until a caller assigns it from a Shared method with "??",
		/// as BuildSummary does. From then on, the same delegate object is reused.
		/// </summary>
		public static Func<SytaRel.Models.Disk, bool> DiskPredicate1;

		public static Func<SytaRel.Models.Disk, bool> DiskPredicate2;

		public static Action<DiskPartition> PartitionAction;

		public static Predicate<SytaRel.Models.Disk> DiskMatcher;

		public static Func<SytaRel.Models.Disk, bool> DiskPredicate3;

		public static Func<DiskPartition, bool> PartitionPredicate1;

		public static Func<DiskPartition, bool> PartitionPredicate2;

		public static Func<DiskPartition, string> PartitionFileTypeSelector;

		public static Func<IGrouping<string, DiskPartition>, string> FileTypeGroupKeySelector;

		public static Func<DiskPartition, bool> InternalPartitionPredicate;

		public static Func<DiskPartition, bool> ExternalPartitionPredicate;

		public static Func<DiskPartition, bool> LostPartitionPredicate;

		public static Func<DiskPartition, bool> SystemPartitionPredicate;

		public static Func<DiskPartition, bool> NotLostPartitionPredicate;

		public static Func<DiskPartition, bool> LostInternalPartitionPredicate;

		public static Func<DiskPartition, bool> LostExternalPartitionPredicate;

		public static Func<DiskPartition, bool> LostPartitionEventPredicate;

		public static Func<DiskPartition, int> PartitionDiskIndexSelector;

		public static Func<DiskPartition, bool> ExternalCountPredicate;

		public static Func<DiskPartition, long> PartitionSizeSelector;

		public static Func<SytaRel.Models.Disk, bool> InternalDiskPredicate;

		public static Func<SytaRel.Models.Disk, DiskType> DiskTypeSelector;

		public static Func<IGrouping<DiskType, SytaRel.Models.Disk>, DiskType> DiskTypeGroupSelector;

		public static Func<DiskPartition, bool> NonNullPartitionPredicate;

		public static Func<CodeTextPair, string> FileItemKeySelector;

		public static Func<DiskPartition, bool> PartitionPredicate13;

		public static Func<DiskPartition, bool> PartitionPredicate14;

		public static Func<DiskFile, FileScanType> FileScanTypeSelector;

		public static Func<IGrouping<FileScanType, DiskFile>, FileScanType> FileScanTypeGroupSelector;

		public static Func<DiskFile, string> FileNameSelector;

		public static Func<DiskFile, FileScanType> FileScanTypeSelector2;

		public static Func<DiskFile, string> FileKeySelector;

		public static Func<IGrouping<string, DiskFile>, string> FileKeyGroupSelector;

		public static Func<DiskFile, FolderType> FileFolderTypeSelector;

		public static Func<DiskFile, long> FileSizeSelector;

		public static Func<DiskFile, long> FileSizeSelector2;

		public static Func<DiskPartition, bool> PartitionPredicate15;

		public static Func<DiskPartition, bool> PartitionPredicate16;

		public static Predicate<DiskPartition> PartitionMatcher1;

		public static Predicate<DiskPartition> PartitionMatcher2;

		public static Predicate<DiskPartition> PartitionMatcher3;

		public static Predicate<DiskPartition> PartitionMatcher4;

		public static Func<SytaRel.Models.Disk, bool> DiskPredicate5;

		public static Predicate<DiskPartition> PartitionMatcher5;

		public static Func<FileTypeFilterEx, bool> FileTypeFilterPredicate1;

		public static Func<FileTypeFilterEx, bool> FileTypeFilterPredicate2;

		public static Func<FileTypeFilterEx, FolderType> FileTypeFolderSelector;

		public static Func<ICloudTypeNumber, int> CloudTypeNumberSelector;

		public static Func<FileRepair, string> FileRepairNameSelector;

		/// <summary>
		/// The single instance whose methods are bound into the cached delegate fields.
		/// </summary>
		public static readonly DelegateCache Shared = new DelegateCache();

		internal bool IsNotLostForExternalCount(DiskPartition partition) => !partition.IsLostPartition;

		/// <summary>
		/// TotalSize is cast to long so that the partition size can serve as a long-typed selector.
		/// </summary>
		internal long SelectPartitionSize(DiskPartition partition) => (long)partition.TotalSize;

		internal bool IsInternalDisk(SytaRel.Models.Disk disk) => !disk.IsExternal;

		internal DiskType SelectDiskType(SytaRel.Models.Disk disk) => disk.DiskType;

		internal DiskType SelectDiskTypeKey(IGrouping<DiskType, SytaRel.Models.Disk> group) => group.Key;

		internal string SelectPairText(CodeTextPair item) => item.GetText();

		internal bool IsNotNull(DiskPartition partition) => partition != null;

		/// <summary>
		/// Reads DiskScanner.Instance.ScanPartitions on each call. It returns true when any scan
		/// partition carries this disk's index.
		/// </summary>
		internal bool HasScanPartition(SytaRel.Models.Disk disk) => DiskScanner.Instance.ScanPartitions.Exists(p => p.DiskIndex == disk.Index);

		internal bool IsLostForMergeSize(DiskPartition partition) => partition.IsLostPartition;

		/// <summary>
		/// Several methods below have identical bodies. Each backs its own cached field, so they
		/// are kept apart.
		/// </summary>
		internal bool IsWorldProDriveForAllCheck(DiskPartition partition) => partition.IsWorldProDrive;

		internal bool IsTsRaidForAllCheck(DiskPartition partition) => partition.IsTsRaid;

		internal bool IsWorldProDriveForMixedCheck(DiskPartition partition) => partition.IsWorldProDrive;

		internal bool IsTsRaidForMixedCheck(DiskPartition partition) => partition.IsTsRaid;

		internal bool IsWorldProDriveForAnyCheck(DiskPartition partition) => partition.IsWorldProDrive;

		internal bool IsTsRaidForAnyCheck(DiskPartition partition) => partition.IsTsRaid;

		internal string SelectPartitionFileType(DiskPartition partition) => partition.PartitionFileType;

		internal string SelectFileTypeKey(IGrouping<string, DiskPartition> group) => group.Key;

		internal bool IsInternalPartition(DiskPartition partition) => !partition.IsExternal;

		internal bool IsExternalPartition(DiskPartition partition) => partition.IsExternal;

		internal bool IsLostForSummaryCount(DiskPartition partition) => partition.IsLostPartition;

		internal bool IsSystemPartition(DiskPartition partition) => partition.IsSystemPartition;

		internal bool IsNotLostForSummary(DiskPartition partition) => !partition.IsLostPartition;

		/// <summary>
		/// Paired with IsLostExternalPartition. Together they split the lost partitions by
		/// IsExternal for the IsPreDiskPart value.
		/// </summary>
		internal bool IsLostInternalPartition(DiskPartition partition) => partition.IsLostPartition && !partition.IsExternal;

		internal bool IsLostExternalPartition(DiskPartition partition) => partition.IsLostPartition && partition.IsExternal;

		internal bool IsLostForDiskEvents(DiskPartition partition) => partition.IsLostPartition;

		internal int SelectDiskIndex(DiskPartition partition) => partition.DiskIndex;
	}

	
	/// <summary>
	/// Reports that the purchase prompt was shown, together with the two promo fields and a buy
	/// status derived from the goods authorization. All failures are swallowed.
	/// </summary>
	private sealed class AllPurchaseShowHandler
	{
		public PromoCategory Licensed;

		public PromoPlacement Quota;

		internal void ShowBuyPrompt()
		{
			try
			{
				List<int> pids = PidProvider.Instance().GetAllPIDs();
				PCUpgradeHelper.Instance.Init(new HttpRequestAdapter(), new LogBridge());
				// The default status. It is kept when no authorization is returned or when
				// Auth_unit matches none of the three cases.
				string buyStatus = RuntimeGuard.dpy(2051022867);
				// Only the out email is used here; the returned flag is ignored.
				PurchaseFlow.HasEntitlementWithEmail(out string email);
				// Product ids are deduplicated before the lookup.
				TS.Common.Helper.GoodsListItem goodsAuth = PCUpgradeHelper.Instance.GetGoodsAuth(pids.Distinct().ToArray(), email);
				if (goodsAuth != null)
				{
					switch (goodsAuth.Auth_unit)
					{
					case TS.Common.Helper.GoodsAuth.Forever:
						buyStatus = RuntimeGuard.dpy(2051023334);
						break;
					case TS.Common.Helper.GoodsAuth.Time:
						buyStatus = RuntimeGuard.dpy(2051023351);
						break;
					case TS.Common.Helper.GoodsAuth.Count:
						buyStatus = RuntimeGuard.dpy(2051023352);
						break;
					}
				}
				// Both promo values are sent through their enum ToString names.
				Dictionary<string, string> dictionary = new Dictionary<string, string>
				{
					{
						"Click_Large_Ad",
						Licensed.ToString()
					},
					{
						"Click_Small_Ad",
						Quota.ToString()
					},
					{
						"buyStatus",
						buyStatus
					}
				};
				AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.CoreFuncEvent, 0, EventCategory.AllPurchase, AnalyticsEvent.AllPurchase_Show_Buy, dictionary);
			}
			catch
			{
			}
		}
	}

	
	/// <summary>
	/// Runs the same authorization lookup as AllPurchaseShowHandler, but reports
	/// AllPurchase_Click_Buy for a click on the buy prompt.
	/// </summary>
	private sealed class AllPurchaseClickHandler
	{
		public PromoCategory Licensed;

		public PromoPlacement Quota;

		internal void HandleBuyClick()
		{
			try
			{
				List<int> pids = PidProvider.Instance().GetAllPIDs();
				PCUpgradeHelper.Instance.Init(new HttpRequestAdapter(), new LogBridge());
				// The default status, kept when the lookup returns null or an unhandled Auth_unit.
				string buyStatus = RuntimeGuard.dpy(2051022867);
				PurchaseFlow.HasEntitlementWithEmail(out string email);
				TS.Common.Helper.GoodsListItem goodsAuth = PCUpgradeHelper.Instance.GetGoodsAuth(pids.Distinct().ToArray(), email);
				if (goodsAuth != null)
				{
					switch (goodsAuth.Auth_unit)
					{
					case TS.Common.Helper.GoodsAuth.Forever:
						buyStatus = RuntimeGuard.dpy(2051023334);
						break;
					case TS.Common.Helper.GoodsAuth.Time:
						buyStatus = RuntimeGuard.dpy(2051023351);
						break;
					case TS.Common.Helper.GoodsAuth.Count:
						buyStatus = RuntimeGuard.dpy(2051023352);
						break;
					}
				}
				Dictionary<string, string> dictionary = new Dictionary<string, string>
				{
					{
						"Click_Large_Ad",
						Licensed.ToString()
					},
					{
						"Click_Small_Ad",
						Quota.ToString()
					},
					{
						"buyStatus",
						buyStatus
					}
				};
				AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.CoreFuncEvent, 0, EventCategory.AllPurchase, AnalyticsEvent.AllPurchase_Click_Buy, dictionary);
			}
			catch
			{
			}
		}
	}

	
	/// <summary>
	/// Holds the flag Run reads to choose between the two disk-size logging paths.
	/// </summary>
	private sealed class EnabledFlagContext
	{
		public bool IsEnabled;

		/// <summary>
		/// With the disk list loaded the sizes come from it; otherwise they are read through WMI.
		/// </summary>
		internal void Run()
		{
			if (IsEnabled)
			{
				LogHardDiskSizes();
			}
			else
			{
				LogWmiDiskSizes();
			}
		}
	}

	
	/// <summary>
	/// Sends a DataScan event without properties: ScanBegin when IsPending is true, ScanEnd when it
	/// is false. Errors are swallowed.
	/// </summary>
	private sealed class DataScanWorker
	{
		public bool IsPending;

		internal void Run()
		{
			try
			{
				AnalyticsReporter.ReportCoreEvent(GetScanCategory(), EventLevel.CoreFuncEvent, 0, EventCategory.DataScan, IsPending ? AnalyticsEvent.DataScan_Trigger_ScanBegin : AnalyticsEvent.DataScan_Trigger_ScanEnd, null);
			}
			catch
			{
			}
		}
	}

	
	/// <summary>
	/// Holds the recovery target name, the scan record and the repaired flag that ReportRecovery
	/// reads.
	/// </summary>
	private sealed class BackgroundTask
	{
		public string TargetName;

		public DiskScanResult Record;

		public bool IsRepaired;

		/// <summary>
		/// Reports the files sent to recovery (count, size, kinds, whether they were recovered
		/// before), then where they were chosen from.
		/// </summary>
		internal void ReportRecovery()
		{
			try
			{
				// A null Record throws here. The exception is swallowed, so only the folder-type
				// report below is sent.
				Dictionary<string, string> dictionary = new Dictionary<string, string>
				{
					{ RuntimeGuard.dpy(2051041992), TargetName ?? string.Empty },
					{ RuntimeGuard.dpy(2051020861), SizeFormatter.FormatPlain(Record.FileCount, 0) },
					{ RuntimeGuard.dpy(2051020800), SizeFormatter.FormatSize(Record.FileSize, 2, SizeUnit.AUTO, true) },
					{ RuntimeGuard.dpy(2051023494), BuildFileFlags(Record) },
					{ RuntimeGuard.dpy(2051023509), IsRepaired ? RuntimeGuard.dpy(2051030186) : RuntimeGuard.dpy(2051032361) }
				};
				AnalyticsReporter.ReportCoreEvent(GetScanCategory(), EventLevel.CoreFuncEvent, 0, EventCategory.Recover, AnalyticsEvent.Recover_Info_Recover, dictionary);
			}
			catch
			{
			}
			// Placed outside the try, so the folder-type report still runs when the recovery event
			// fails.
			SendFolderTypeReport();
		}
	}

	
	/// <summary>
	/// Holds the filter list and the flag Run reads to build the Scan_ScanFilter event.
	/// </summary>
	private sealed class FileTypeFilterContext
	{
		public List<FileTypeFilterEx> FileTypeFilters;

		public bool IncludeAll;

		/// <summary>
		/// Reports the file types chosen for the scan; IncludeAll marks the report sent when the
		/// start was called off.
		/// </summary>
		internal void Run()
		{
			try
			{
				// Only selected filters are named. If none are selected, the joined text is empty.
				// A null list throws, and nothing is reported.
				string types = string.Join(RuntimeGuard.dpy(2051023308), FileTypeFilters.Where(f => f.IsSelected).Select(f => f.Name.ToString()));
				AnalyticsReporter.ReportCoreEvent(GetScanCategory(), EventLevel.Event, 0, EventCategory.Scan, AnalyticsEvent.Scan_ScanFilter, new Dictionary<string, string>
				{
					{ RuntimeGuard.dpy(2051041992), types },
					{ RuntimeGuard.dpy(2051020861), IncludeAll ? RuntimeGuard.dpy(2051023413) : RuntimeGuard.dpy(2051023448) }
				});
			}
			catch
			{
			}
		}
	}

	
	/// <summary>
	/// Appends one extension's trimmed form and then LabelText to the accumulated text, which suits
	/// a fold over FileExtensionCount items. For example, with LabelText ";", the text "jpg;" and
	/// an item built from ".PNG" give "jpg;png;".
	/// </summary>
	private sealed class ExtensionJoiner
	{
		public string LabelText;

		internal string Join(string text, FileExtensionCount item)
		{
			return text + item.GetTrimmedPath() + LabelText;
		}
	}

	
	/// <summary>
	/// Holds the files and the flag Run uses to report their leading extensions.
	/// </summary>
	private sealed class ScannedFilesContext
	{
		public List<DiskFile> DiskFiles;

		public bool IsScanComplete;

		/// <summary>
		/// Reports the most common extensions among the given files.
		/// </summary>
		internal void Run()
		{
			try
			{
				// A null or empty list sends nothing.
				if (DiskFiles == null || DiskFiles.Count == 0)
				{
					return;
				}
				// Only file names are passed, and at most ten extensions are kept in the joined
				// text.
				string extensions = BuildTopExtensions(DiskFiles.Select(f => f.FileName).ToList(), 10, RuntimeGuard.dpy(2051030963));
				// IsScanComplete chooses the event: ViewMatchCheck when it is true, RecoveryFlies
				// when it is false.
				AnalyticsReporter.ReportActionWithExit(EventCategory.FilesType, IsScanComplete ? AnalyticsEvent.FilesType_ViewMatchCheck : AnalyticsEvent.FilesType_RecoveryFlies, extensions, false);
			}
			catch
			{
			}
		}
	}
}
