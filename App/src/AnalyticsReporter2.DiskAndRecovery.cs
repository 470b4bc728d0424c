/*
 * Turns disk, partition, scan-selection, recovery and preview state into string dictionaries and
 * sends each as a core analytics event through AnalyticsReporter.ReportCoreEvent, with the
 * category taken from GetScanCategory. Every key and most values come from RuntimeGuard.dpy, and
 * the same numeric key ids are reused in different events, so a key's meaning depends on the event
 * it is sent with. Private Describe helpers map enums to labels, and several of them fall back to
 * the same string, id 2051019523, when something throws. Public senders catch their own
 * exceptions, and most drop the event silently, so a failing report never reaches the caller.
 * RunInBackground is the exception: it hands recovery reporting to a thread-pool task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ValbeRia.Models;
using SytaRel.Models;

public static partial class AnalyticsReporter2
{
	/// <summary>
	/// Sends the disk-statistics event for the current selection, counting only selected files and
	/// selected buckets; a null selection sends nothing.
	/// </summary>
	public static void SendDiskReport(FileSelectionViewModel selection)
	{
		try
		{
			if (selection == null)
			{
				return;
			}
			Dictionary<string, string> dictionary = AnalyticsReporter2.BuildDiskStatistics(selection, true);
			// BuildDiskStatistics returns null after logging its own exception, so the event is
			// skipped rather than sent half-filled.
			if (dictionary != null)
			{
				AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.CoreFuncEvent, 0, EventCategory.Recover, AnalyticsEvent.Recover_InfoCurrentScanDataPage_Scan, dictionary);
			}
		}
		catch (Exception ex)
		{
			string text = RuntimeGuard.dpy(2051025595);
			ProcessHelper.LogError(ex, text);
		}
	}

	/// <summary>
	/// When selectedOnly is true, the total covers only the selected items that are DiskFile
	/// instances, and each bucket's count and size are kept only if that bucket IsSelected; when
	/// false, all files and all buckets are counted. Returns null if anything throws, for example a
	/// null bucket.
	/// </summary>
	private static Dictionary<string, string> BuildDiskStatistics(FileSelectionViewModel selection, bool selectedOnly)
	{
		Dictionary<string, string> result;
		try
		{
			// OfType drops any selected item that is not a DiskFile, so it adds nothing to the
			// total.
			IEnumerable<DiskFile> enumerable = (selectedOnly ? Enumerable.OfType<DiskFile>(selection.GetSelectedItems()) : selection.AllFiles);
			ulong totalBytes = 0uL;
			foreach (DiskFile item in enumerable)
			{
				ulong previousTotal = totalBytes;
				DiskFile diskFile = item;
				ulong? fileSize = ((DiskBase)diskFile).Size;
				long addedBytes = 0L;
				// A file with no known Size adds 0 instead of failing the whole sum.
				if (fileSize.HasValue)
				{
					addedBytes = (long)fileSize.GetValueOrDefault();
				}
				totalBytes = (ulong)((long)previousTotal + addedBytes);
			}
			DiskFileBucket common = selection.Common;
			DiskFileBucket lightSpeedIfEligible = selection.HighFrequency;
			DiskFileBucket deleted = selection.Deleted;
			// The total above depends only on the files, while these flags gate each bucket
			// separately; for example, with selectedOnly true and only Deleted selected, the
			// Common and HighFrequency counts become "0" and their sizes become FormatByteSize(0).
			bool includeCommon = !selectedOnly || common.IsSelected;
			bool includeHighFrequency = !selectedOnly || lightSpeedIfEligible.IsSelected;
			bool includeDeleted = !selectedOnly || deleted.IsSelected;

			return new Dictionary<string, string>
			{
				{
					RuntimeGuard.dpy(2051041992),
					AnalyticsReporter2.FormatByteSize(totalBytes)
				},
				{
					RuntimeGuard.dpy(2051020861),
					(includeCommon ? common.Count : 0).ToString(System.Globalization.CultureInfo.InvariantCulture)
				},
				{
					RuntimeGuard.dpy(2051020800),
					AnalyticsReporter2.FormatByteSize((ulong)(includeCommon ? common.TotalBytes : 0L))
				},
				{
					RuntimeGuard.dpy(2051023494),
					(includeHighFrequency ? lightSpeedIfEligible.Count : 0).ToString(System.Globalization.CultureInfo.InvariantCulture)
				},
				{
					RuntimeGuard.dpy(2051023509),
					AnalyticsReporter2.FormatByteSize((ulong)(includeHighFrequency ? lightSpeedIfEligible.TotalBytes : 0L))
				},
				{
					RuntimeGuard.dpy(2051023471),
					(includeDeleted ? deleted.Count : 0).ToString(System.Globalization.CultureInfo.InvariantCulture)
				},
				{
					RuntimeGuard.dpy(2051023367),
					AnalyticsReporter2.FormatByteSize((ulong)(includeDeleted ? deleted.TotalBytes : 0L))
				}
			};
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051025508));
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Converts a byte count to binary gigabytes (1024^3) and formats it with a dpy format string
	/// under the invariant culture, so the separators do not depend on the user's locale. For
	/// example, 1610612736 bytes gives 1.5 before formatting. If formatting throws, the error is
	/// logged and the dpy fallback for id 2051036260 is returned.
	/// </summary>
	private static string FormatByteSize(ulong bytes)
	{
		try
		{
			double value = (double)bytes / 1073741824.0;
			return value.ToString(RuntimeGuard.dpy(2051025478), System.Globalization.CultureInfo.InvariantCulture);
		}
		catch (Exception ex)
		{
			string text = RuntimeGuard.dpy(2051025483);
			ProcessHelper.LogError(ex, text);
		}
		return RuntimeGuard.dpy(2051036260);
	}

	private static string DescribePartitionFileType(DiskPartition partition)
	{
		try
		{
			// RAW, General and DynamicLogic partitions all share one fixed label, the same id
			// DescribeDiskType uses for its default case; every other scan type reports the
			// partition's own PartitionFileType text.
			if (partition.ScanPartitionType == DiskPartitionType.RAW || partition.ScanPartitionType == DiskPartitionType.General || partition.ScanPartitionType == DiskPartitionType.DynamicLogic)
			{
				return RuntimeGuard.dpy(2051025450);
			}
			return partition.PartitionFileType;
		}
		catch (Exception ex)
		{
			string text = RuntimeGuard.dpy(2051025465);
			ProcessHelper.LogError(ex, text);
		}
		// Reached only after an exception, such as a null partition, and returns the shared
		// fallback label.
		return RuntimeGuard.dpy(2051019523);
	}

	private static string DescribeDiskType(DiskPartition partition)
	{
		try
		{
			DiskType diskType = partition.DiskType;
			// The case order in this switch does not change the result: MEMORY_CARD,
			// VIRTUAL_MACHINE, Image and any unlisted value share one label, and only DEFAULT,
			// FLASH_DRIVES, UDISK and LIGHTING_C get their own.
			switch (diskType)
			{
			case DiskType.DEFAULT:
				return RuntimeGuard.dpy(2051025905);
			case DiskType.FLASH_DRIVES:
				return RuntimeGuard.dpy(2051025903);
			case DiskType.UDISK:
				return RuntimeGuard.dpy(2051025893);
			case DiskType.MEMORY_CARD:
			case DiskType.VIRTUAL_MACHINE:
			case DiskType.Image:
			default:
				return RuntimeGuard.dpy(2051025450);
			case DiskType.LIGHTING_C:
				return RuntimeGuard.dpy(2051025915);
			}
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051025869));
		}
		return RuntimeGuard.dpy(2051019523);
	}

	/// <summary>
	/// The partitions are enumerated twice, once for each Any, so a lazy source is evaluated twice.
	/// The combined label must be checked first, because the single-flag checks below would
	/// otherwise catch that case. An empty sequence gives the shared fallback label.
	/// </summary>
	private static string BuildPartitionWarning(IEnumerable<DiskPartition> partitions)
	{
		try
		{
			bool hasWorldProDrive = Enumerable.Any(partitions, (DiskPartition p) => p.IsWorldProDrive);
			bool hasTsRaid = Enumerable.Any(partitions, (DiskPartition p) => p.IsTsRaid);
			if (hasWorldProDrive && hasTsRaid)
			{
				return RuntimeGuard.dpy(2051025833);
			}
			if (hasWorldProDrive)
			{
				return RuntimeGuard.dpy(2051025813);
			}
			if (hasTsRaid)
			{
				return RuntimeGuard.dpy(2051025799);
			}
			return RuntimeGuard.dpy(2051019523);
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051025819));
		}
		return RuntimeGuard.dpy(2051019523);
	}

	private static string DescribePartitionStatus(DiskPartition partition)
	{
		try
		{
			// The checks run in priority order: a partition that is being BitLocker-encrypted is
			// reported as that even if it is also lost, and a lost partition is reported as lost
			// whatever its file system.
			if (partition.BitLockerStatus == BitLockerStatus.ProcessingEncryption)
			{
				return RuntimeGuard.dpy(2051025733);
			}
			if (partition.IsLostPartition)
			{
				return RuntimeGuard.dpy(2051025756);
			}
			FileSystemType systemType = partition.SystemType;
			FileSystemType fileSystemType = systemType;
			// File-system types whose underlying integer value is 3 through 7, plus REFS, share
			// one label; every other type gets the label that follows.
			if (((int)fileSystemType >= 3 && (int)fileSystemType <= 7) || fileSystemType == FileSystemType.REFS)
			{
				return RuntimeGuard.dpy(2051025704);
			}
			return RuntimeGuard.dpy(2051025670);
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051025683));
		}
		return RuntimeGuard.dpy(2051019523);
	}

	/// <summary>
	/// Returns at once, without waiting: ReportRecovery runs on a thread-pool task with
	/// PreferFairness, and this method does not observe the task's exceptions. The BackgroundTask
	/// instance carries the result, the target name and the repaired flag to that task.
	/// </summary>
	public static void RunInBackground(DiskScanResult result, string targetName, bool isRepaired)
	{
		BackgroundTask task = new BackgroundTask
		{
			TargetName = targetName,
			Record = result,
			IsRepaired = isRepaired
		};
		Task.Factory.StartNew(new Action(task.ReportRecovery), TaskCreationOptions.PreferFairness);
	}

	/// <summary>
	/// Sends which kind of location the user chose and its name. Both values start with the same
	/// default, id 2051041784, and the default survives whenever no branch below assigns one. A
	/// folder type is used only when no path is selected; a selected path without a folder type is
	/// matched against three known strings; when both are set, both defaults are sent. Any
	/// exception drops the event silently.
	/// </summary>
	private static void SendFolderTypeReport()
	{
		try
		{
			string selectionKind = RuntimeGuard.dpy(2051041784);
			string selectionName = RuntimeGuard.dpy(2051041784);
			FolderType? next = ScanState.GetSelectedFolderType();
			if (next.HasValue)
			{
				// When a folder type and a path are both set, this branch is skipped and the
				// defaults are reported.
				if (ScanState.GetSelectedPath() == null)
				{
					selectionKind = RuntimeGuard.dpy(2051023202);
					next = ScanState.GetSelectedFolderType();
					// Folder types not listed here keep the default name. History appears in this
					// switch but has no case in DescribeFolderType.
					switch (next)
					{
					case FolderType.History:
						selectionName = RuntimeGuard.dpy(2051025144);
						break;
					case FolderType.Desktop:
						selectionName = RuntimeGuard.dpy(2051025097);
						break;
					case FolderType.Downloads:
						selectionName = RuntimeGuard.dpy(2051025112);
						break;
					case FolderType.Photos:
						selectionName = RuntimeGuard.dpy(2051025067);
						break;
					case FolderType.Music:
						selectionName = RuntimeGuard.dpy(2051025031);
						break;
					case FolderType.Document:
						selectionName = RuntimeGuard.dpy(2051025040);
						break;
					case FolderType.Videos:
						selectionName = RuntimeGuard.dpy(2051024995);
						break;
					case FolderType.Checklist:
						selectionName = RuntimeGuard.dpy(2051025020);
						break;
					case FolderType.Mail:
						selectionName = RuntimeGuard.dpy(2051024975);
						break;
					case FolderType.Archive:
						selectionName = RuntimeGuard.dpy(2051024984);
						break;
					case FolderType.VoiceMessage:
						selectionName = RuntimeGuard.dpy(2051024939);
						break;
					}
				}
			}
			else if (ScanState.GetSelectedPath() != null)
			{
				selectionKind = RuntimeGuard.dpy(2051024953);
				string selectedPath = ScanState.GetSelectedPath();
				// Plain string equality, so a path that differs only in case or in a trailing
				// separator falls through to the catch-all label below.
				if (selectedPath == RuntimeGuard.dpy(2051046605))
				{
					selectionName = RuntimeGuard.dpy(2051024898);
				}
				else if (selectedPath == RuntimeGuard.dpy(2051046539))
				{
					selectionName = RuntimeGuard.dpy(2051025376);
				}
				else if (selectedPath == RuntimeGuard.dpy(2051046523))
				{
					selectionName = RuntimeGuard.dpy(2051025404);
				}
				else
				{
					selectionName = RuntimeGuard.dpy(2051025367);
				}
			}
			Dictionary<string, string> labels = new Dictionary<string, string>();
			labels.Add(RuntimeGuard.dpy(2051041992), selectionKind);
			labels.Add(RuntimeGuard.dpy(2051020861), selectionName);
			AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.CoreFuncEvent, 0, EventCategory.Recover, AnalyticsEvent.Recover_InfoLeftPage_Recover, labels);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Reports recovery results. Counts and sizes are each joined with the same dpy separator as
	/// total, frame value, and the difference; for example, 10 files with frame.Count 7 gives
	/// "10&lt;sep&gt;7&lt;sep&gt;3". The second part of the size field comes from frame.GetFlags().
	/// Any file whose Size is null makes the long cast throw, and the event is then dropped
	/// silently.
	/// </summary>
	public static void SendRecoverResultReport(FrameInfo frame, List<DiskFile> files, double elapsed)
	{
		try
		{
			// The status value is chosen by whether frame.GetIndex() equals -2, and the raw index
			// is also sent as its own field.
			Dictionary<string, string> database = new Dictionary<string, string>
			{
				{
					RuntimeGuard.dpy(2051025316),
					SizeFormatter.FormatPlain(elapsed, 0) ?? string.Empty
				},
				{
					RuntimeGuard.dpy(2051025322),
					frame.GetIndex() != -2 ? RuntimeGuard.dpy(2051041712) : RuntimeGuard.dpy(2051025337)
				},
				{
					RuntimeGuard.dpy(2051035873),
					frame.GetIndex().ToString()
				},
				{
					RuntimeGuard.dpy(2051023289),
					SizeFormatter.FormatPlain(files.Count, 0) + RuntimeGuard.dpy(2051023308) + SizeFormatter.FormatPlain(frame.Count, 0) + RuntimeGuard.dpy(2051023308) + SizeFormatter.FormatPlain(files.Count - frame.Count, 0)
				},
				{
					RuntimeGuard.dpy(2051024340),
					SizeFormatter.FormatSize(files.Sum((DiskFile p) => (long)((DiskBase)p).Size), 2, default(SizeUnit), true) + RuntimeGuard.dpy(2051023308) + SizeFormatter.FormatSize(frame.GetFlags(), 2, default(SizeUnit), true) + RuntimeGuard.dpy(2051023308) + SizeFormatter.FormatSize(files.Sum((DiskFile p) => (long)((DiskBase)p).Size) - (long)frame.GetFlags(), 2, default(SizeUnit), true)
				}
			};
			AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.CoreFuncEvent, 0, EventCategory.Recover, AnalyticsEvent.Recover_ResultRecover, database);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Sends two preview events for one file, each in its own try, so a failure in the first does
	/// not stop the second. isPreviewCompleted is computed outside both trys, so a null previewFile
	/// throws to the caller. A DiskFile with no Size throws at Size.Value, and that event is
	/// skipped.
	/// </summary>
	public static void SendPreviewResult(PreviewDiskFile previewFile, string reason)
	{
		Dictionary<string, string> database2;
		bool isPreviewCompleted = previewFile.PreviewStatus == PreviewStatus.PreviewCompleted;
		try
		{
			// A preview that did not complete on a file that was repaired replaces the caller's
			// reason with a fixed label; otherwise the reason is sent unchanged.
			Dictionary<string, string> database = new Dictionary<string, string>
			{
				{
					RuntimeGuard.dpy(2051025322),
					((!isPreviewCompleted) ? RuntimeGuard.dpy(2051024168) : RuntimeGuard.dpy(2051024191))
				},
				{
					RuntimeGuard.dpy(2051035873),
					(!isPreviewCompleted && previewFile.HasRepaired) ? RuntimeGuard.dpy(2051025295) : reason
				},
				{
					RuntimeGuard.dpy(2051025304),
					(SizeFormatter.FormatPlain((DateTime.UtcNow - previewFile.StartTime).TotalSeconds, 0) ?? string.Empty)
				},
				{
					RuntimeGuard.dpy(2051041992),
					((DiskBase)previewFile.DiskFile).Extension
				},
				{
					RuntimeGuard.dpy(2051020861),
					AnalyticsReporter2.DescribeFolderType(((DiskBase)previewFile.DiskFile).FolderType)
				},
				{
					RuntimeGuard.dpy(2051024340),
					(SizeFormatter.FormatSize(((DiskBase)previewFile.DiskFile).Size.Value, 2, default(SizeUnit), true) ?? string.Empty)
				},
				{
					RuntimeGuard.dpy(2051024610),
					AnalyticsReporter2.GetFileSystemName()
				},
				{
					RuntimeGuard.dpy(2051025262),
					AnalyticsReporter2.GetDiskTypeText()
				},
				{
					RuntimeGuard.dpy(2051025273),
					AnalyticsReporter2.GetPartitionKindText()
				},
				{
					RuntimeGuard.dpy(2051025237),
					(++AnalyticsReporter2.errorCount).ToString()
				}
			};
			AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.CoreFuncEvent, 0, EventCategory.Preview, AnalyticsEvent.Preview_ResultPreview, database);
		}
		catch
		{
		}
		try
		{
			// The second event reuses the generic positional key ids with a different set of
			// fields and adds whether the file is marked similar; unlike the first event, it
			// touches no counter.
			database2 = new Dictionary<string, string>
			{
				{
					RuntimeGuard.dpy(2051041992),
					((!isPreviewCompleted) ? RuntimeGuard.dpy(2051024168) : RuntimeGuard.dpy(2051024191))
				},
				{
					RuntimeGuard.dpy(2051020861),
					(!isPreviewCompleted && previewFile.HasRepaired) ? RuntimeGuard.dpy(2051025295) : reason
				},
				{
					RuntimeGuard.dpy(2051020800),
					AnalyticsReporter2.DescribeFolderType(((DiskBase)previewFile.DiskFile).FolderType)
				},
				{
					RuntimeGuard.dpy(2051023494),
					((DiskBase)previewFile.DiskFile).Extension
				},
				{
					RuntimeGuard.dpy(2051023509),
					(SizeFormatter.FormatSize(((DiskBase)previewFile.DiskFile).Size.Value, 2, default(SizeUnit), true) ?? string.Empty)
				},
				{
					RuntimeGuard.dpy(2051023471),
					previewFile.IsSimilar ? RuntimeGuard.dpy(2051030186) : RuntimeGuard.dpy(2051032361)
				}
			};
			AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.CoreFuncEvent, 0, EventCategory.Preview, AnalyticsEvent.Preview_Result_Preview, database2);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Sends where a view was opened, whether search is open in the main view model, and whether
	/// the layout is Thumb, with any other layout sharing a single label.
	/// </summary>
	public static void SendViewReport(string source, App.ListLayout layout)
	{
		try
		{
			Dictionary<string, string> database = new Dictionary<string, string>
			{
				{
					RuntimeGuard.dpy(2051041992),
					source
				},
				{
					RuntimeGuard.dpy(2051020861),
					App.MainViewModel.Instance.IsOpenSearch ? RuntimeGuard.dpy(2051030786) : RuntimeGuard.dpy(2051041965)
				},
				{
					RuntimeGuard.dpy(2051020800),
					(layout == App.ListLayout.Thumb) ? RuntimeGuard.dpy(2051025186) : RuntimeGuard.dpy(2051025241)
				}
			};
			AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.CoreFuncEvent, 0, EventCategory.Preview, AnalyticsEvent.Preview_Result_MT_Preview, database);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Unlisted folder types, History included, give an empty string rather than a fallback label.
	/// Archive uses the same id that other helpers use for their generic label.
	/// </summary>
	private static string DescribeFolderType(FolderType folderType)
	{
		string result = string.Empty;
		switch (folderType)
		{
		case FolderType.Desktop:
			result = RuntimeGuard.dpy(2051025207);
			break;
		case FolderType.Downloads:
			result = RuntimeGuard.dpy(2051025211);
			break;
		case FolderType.Photos:
			result = RuntimeGuard.dpy(2051025167);
			break;
		case FolderType.Music:
			result = RuntimeGuard.dpy(2051025180);
			break;
		case FolderType.Document:
			result = RuntimeGuard.dpy(2051026666);
			break;
		case FolderType.Videos:
			result = RuntimeGuard.dpy(2051026686);
			break;
		case FolderType.Checklist:
			result = RuntimeGuard.dpy(2051026636);
			break;
		case FolderType.Mail:
			result = RuntimeGuard.dpy(2051026640);
			break;
		case FolderType.Archive:
			result = RuntimeGuard.dpy(2051025450);
			break;
		case FolderType.VoiceMessage:
			result = RuntimeGuard.dpy(2051026598);
			break;
		}
		return result;
	}

	/// <summary>
	/// Sends two repair events from one try, so if the first throws, the second is not sent.
	/// repairCounter is a separate static counter from the one SendPreviewResult uses, and it rises
	/// only when the first dictionary is built successfully. A null DiskFile Size drops both
	/// events.
	/// </summary>
	public static void SendPreviewRepairResult(bool succeeded, string reason, PreviewDiskFile previewFile, bool option)
	{
		try
		{
			Dictionary<string, string> database = new Dictionary<string, string>
			{
				{
					RuntimeGuard.dpy(2051025322),
					succeeded ? RuntimeGuard.dpy(2051024191) : RuntimeGuard.dpy(2051024168)
				},
				{
					RuntimeGuard.dpy(2051035873),
					reason
				},
				{
					RuntimeGuard.dpy(2051025304),
					(SizeFormatter.FormatPlain((DateTime.UtcNow - previewFile.StartTime).TotalSeconds, 0) ?? string.Empty)
				},
				{
					RuntimeGuard.dpy(2051041992),
					((DiskBase)previewFile.DiskFile).Extension
				},
				{
					RuntimeGuard.dpy(2051024340),
					(SizeFormatter.FormatSize(((DiskBase)previewFile.DiskFile).Size.Value, 2, default(SizeUnit), true) ?? string.Empty)
				},
				{
					RuntimeGuard.dpy(2051025237),
					(++AnalyticsReporter2.repairCounter).ToString()
				}
			};
			AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.CoreFuncEvent, 0, EventCategory.Preview, AnalyticsEvent.Preview_ResultRepair, database);
			// The second dictionary mirrors the second preview event's layout and adds one more
			// field for the option flag.
			database = new Dictionary<string, string>();
			Dictionary<string, string> obj = database;
			string key = RuntimeGuard.dpy(2051041992);
			obj.Add(key, succeeded ? RuntimeGuard.dpy(2051024191) : RuntimeGuard.dpy(2051024168));
			database.Add(RuntimeGuard.dpy(2051020861), reason);
			database.Add(RuntimeGuard.dpy(2051020800), AnalyticsReporter2.DescribeFolderType(((DiskBase)previewFile.DiskFile).FolderType));
			database.Add(RuntimeGuard.dpy(2051023494), ((DiskBase)previewFile.DiskFile).Extension);
			database.Add(RuntimeGuard.dpy(2051023509), (SizeFormatter.FormatSize(((DiskBase)previewFile.DiskFile).Size.Value, 2, default(SizeUnit), true) ?? string.Empty));
			database.Add(RuntimeGuard.dpy(2051023471), previewFile.IsSimilar ? RuntimeGuard.dpy(2051030186) : RuntimeGuard.dpy(2051032361));
			database.Add(RuntimeGuard.dpy(2051023367), option ? RuntimeGuard.dpy(2051026563) : RuntimeGuard.dpy(2051026608));
			AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.CoreFuncEvent, 0, EventCategory.Preview, AnalyticsEvent.Preview_Result_PreviewRepair, database);
		}
		catch
		{
		}
	}

	/// <summary>
	/// A null, empty or whitespace detail is replaced by the shared fallback label so the field is
	/// never blank; the message is sent as given and the count is formatted by
	/// SizeFormatter.FormatInt.
	/// </summary>
	public static void SendFailureReport(string message, string detail, int count)
	{
		try
		{
			Dictionary<string, string> database = new Dictionary<string, string>
			{
				{
					RuntimeGuard.dpy(2051041992),
					(!string.IsNullOrWhiteSpace(detail)) ? detail : RuntimeGuard.dpy(2051019523)
				},
				{
					RuntimeGuard.dpy(2051020861),
					message
				},
				{
					RuntimeGuard.dpy(2051020800),
					SizeFormatter.FormatInt(count)
				}
			};
			AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.CoreFuncEvent, 0, EventCategory.Preview, AnalyticsEvent.Preview_Result_MT_SimilarFile, database);
		}
		catch
		{
		}
	}
}
