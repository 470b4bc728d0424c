/*
 * Sends analytics events for scan status, device and export details, disc creation results, file
 * filters, price popups and cloud drive actions, through AnalyticsReporter.ReportCoreEvent,
 * ReportCoreEventSynced or ReportActionWithExit. Most public methods build a string-to-string
 * property map whose keys and fixed values come from RuntimeGuard.dpy. The same key numbers are
 * reused in the same order, so the first, second and third properties line up across events. The
 * operation kind comes from GetScanCategory, from GetCloudOperationKind for cloud results, or is
 * fixed per method. Nearly every public method swallows all exceptions so reporting never breaks
 * the caller; ReportCorePublicModule does not. Two shared fields are used here: pendingReports
 * caps ReportLimitedEvent, and completedItems makes the start and close keypoints fire once.
 */
using App;
using System;
using System.Collections.Generic;

public static partial class AnalyticsReporter2
{
	/// <summary>
	/// Reports which scan state the user was viewing when they opened help, sent as the label of a
	/// UserOperation action.
	/// </summary>
	public static void ReportScanStatus()
	{
		try
		{
			string status = string.Empty;
			// Only the scan view looks at DiskScanner's state; any other navigation token reports
			// one fixed text.
			if (MainViewModel.Instance.NavigateToken == ScanTask.Scan)
			{
				TaskState state = DiskScanner.Instance.ScanStatus;
				// A TaskState not listed below leaves status as string.Empty, and that empty label
				// is still reported.
				switch (state)
				{
				case TaskState.Start:
					status = RuntimeGuard.dpy(2051068556);
					break;
				case TaskState.Pause:
					status = RuntimeGuard.dpy(2051068562);
					break;
				case TaskState.Stop:
					status = RuntimeGuard.dpy(2051026773);
					break;
				case TaskState.Complete:
					status = RuntimeGuard.dpy(2051026758);
					break;
				}
			}
			else
			{
				status = RuntimeGuard.dpy(2051068607);
			}
			AnalyticsReporter.ReportActionWithExit(EventCategory.UserOperation, AnalyticsEvent.UserOperation_ScanStautsViewHelp, status, false);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Sends a single event with no properties; the kind is whatever GetScanCategory returns at
	/// call time.
	/// </summary>
	public static void ReportStartupEvent()
	{
		try
		{
			AnalyticsReporter.ReportCoreEvent(GetScanCategory(), EventLevel.Event, 0, EventCategory.PECroller, AnalyticsEvent.PECreate_Croller_DragFile, null);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Same shape as ReportStartupEvent but with the DragFolder event, so the two can be told apart
	/// downstream.
	/// </summary>
	public static void ReportShutdownEvent()
	{
		try
		{
			AnalyticsReporter.ReportCoreEvent(GetScanCategory(), EventLevel.Event, 0, EventCategory.PECroller, AnalyticsEvent.PECreate_Croller_DragFolder, null);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Collects six device properties from the other helpers of this partial class into one event.
	/// If any helper throws, the whole event is dropped by the empty catch.
	/// </summary>
	public static void ReportDeviceDetails(DiskScanResult scanResult)
	{
		try
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add(RuntimeGuard.dpy(2051041992), GetExplanationText(scanResult));
			dictionary.Add(RuntimeGuard.dpy(2051020861), GetFileSystemName());
			dictionary.Add(RuntimeGuard.dpy(2051020800), GetDiskTypeText());
			dictionary.Add(RuntimeGuard.dpy(2051023494), GetPartitionKindText());
			// The cancelled flag from ScanState picks one of two fixed texts.
			dictionary.Add(RuntimeGuard.dpy(2051023509), (ScanState.GetIsCancelled() ? RuntimeGuard.dpy(2051023413) : RuntimeGuard.dpy(2051023448)));
			dictionary.Add(RuntimeGuard.dpy(2051023471), GetScanStatusText());
			OperationKind kind = GetScanCategory();
			AnalyticsReporter.ReportCoreEvent(kind, EventLevel.Event, 0, EventCategory.PECreate, AnalyticsEvent.PECreate_QuickBurn_DiskType, dictionary);
		}
		catch
		{
		}
	}

	/// <summary>
	/// The drive is read directly, so a null drive throws inside the try and no event is sent.
	/// </summary>
	public static void ReportVolumeDetails(DiskScanResult scanResult, DiskDriveInfo drive, ExportMode mode)
	{
		try
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add(RuntimeGuard.dpy(2051041992), GetExplanationText(scanResult));
			// Cloud locations get one fixed text for this property and every other LocationKind
			// gets the other.
			dictionary.Add(RuntimeGuard.dpy(2051020861), (drive.PathType == LocationKind.Cloud) ? RuntimeGuard.dpy(2051068518) : RuntimeGuard.dpy(2051024102));
			dictionary.Add(RuntimeGuard.dpy(2051020800), drive.VolumeLabel);
			dictionary.Add(RuntimeGuard.dpy(2051023494), GetSaveTypeText(mode));
			dictionary.Add(RuntimeGuard.dpy(2051023509), GetPathStatusText(drive));
			OperationKind kind = GetScanCategory();
			AnalyticsReporter.ReportCoreEvent(kind, EventLevel.Event, 0, EventCategory.PECreate, AnalyticsEvent.PECreate_Target_DiskCurrentPath, dictionary);
		}
		catch
		{
		}
	}

	public static void ReportSaveOperation(ExportMode mode)
	{
		try
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add(RuntimeGuard.dpy(2051041992), GetSaveTypeText(mode));
			OperationKind kind = GetScanCategory();
			AnalyticsReporter.ReportCoreEvent(kind, EventLevel.Event, 0, EventCategory.PECreate, AnalyticsEvent.PECreate_Target_UserClick_SaveType, dictionary);
		}
		catch
		{
		}
	}

	/// <summary>
	/// The flag picks between two result texts, and the count is recorded as text.
	/// </summary>
	public static void ReportSaveResult(ExportMode mode, bool flag, int count)
	{
		try
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add(RuntimeGuard.dpy(2051041992), flag ? RuntimeGuard.dpy(2051025337) : RuntimeGuard.dpy(2051041712));
			// A count of zero maps to a fixed text, the same one ReportDatedEvent uses for a
			// missing date. Any other count, such as 5, is passed through string.Format with the
			// format string from RuntimeGuard.dpy(2051039829).
			dictionary.Add(RuntimeGuard.dpy(2051020861), (count == 0) ? RuntimeGuard.dpy(2051019523) : string.Format(RuntimeGuard.dpy(2051039829), count));
			dictionary.Add(RuntimeGuard.dpy(2051020800), GetSaveTypeText(mode));
			OperationKind kind = GetScanCategory();
			AnalyticsReporter.ReportCoreEvent(kind, EventLevel.Event, 0, EventCategory.PECreate, AnalyticsEvent.PECreate_Target_RealityCount, dictionary);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Maps the three known export modes to their texts. Any other ExportMode value returns
	/// string.Empty, and callers add that to the map unchanged.
	/// </summary>
	private static string GetSaveTypeText(ExportMode mode)
	{
		string empty = string.Empty;
		switch (mode)
		{
		case ExportMode.TypeSave:
			empty = RuntimeGuard.dpy(2051023202);
			break;
		case ExportMode.PathSave:
			empty = RuntimeGuard.dpy(2051024953);
			break;
		case ExportMode.OneSave:
			empty = RuntimeGuard.dpy(2051068522);
			break;
		}
		return empty;
	}

	/// <summary>
	/// The cloud check comes first, so for cloud drives PathStatus is never read. For local paths,
	/// only NoEnoughSpace and NoCanReadWrite get their own text; every other SpaceIssue value falls
	/// to the default text.
	/// </summary>
	private static string GetPathStatusText(DiskDriveInfo drive)
	{
		if (drive.PathType == LocationKind.Cloud)
		{
			return RuntimeGuard.dpy(2051068484);
		}
		string empty = string.Empty;
		switch (drive.PathStatus)
		{
		case SpaceIssue.NoEnoughSpace:
			empty = RuntimeGuard.dpy(2051068497);
			break;
		case SpaceIssue.NoCanReadWrite:
			empty = RuntimeGuard.dpy(2051068450);
			break;
		default:
			empty = RuntimeGuard.dpy(2051068465);
			break;
		}
		return empty;
	}

	/// <summary>
	/// The isPE media text pair is shared with ReportLevelEvent, ReportBurnResult and
	/// ReportMessageEvent. The option flag uses the same on/off pair as ReportRetentionChoice.
	/// </summary>
	public static void ReportToggleEvent(bool isPE, bool option)
	{
		try
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add(RuntimeGuard.dpy(2051041992), isPE ? RuntimeGuard.dpy(2051024734) : RuntimeGuard.dpy(2051068422));
			dictionary.Add(RuntimeGuard.dpy(2051020861), option ? RuntimeGuard.dpy(2051068424) : RuntimeGuard.dpy(2051023512));
			AnalyticsReporter.ReportCoreEventSynced(OperationKind.Creation, EventLevel.Event, 0, EventCategory.Creation, AnalyticsEvent.Creation_UserClick_NextButton, dictionary, false, false);
		}
		catch
		{
		}
	}

	/// <summary>
	/// The failure reason is sent as its enum name from ToString, so renaming a FailureReason
	/// member changes the reported value.
	/// </summary>
	public static void ReportLevelEvent(bool isPE, FailureReason reason)
	{
		try
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add(RuntimeGuard.dpy(2051041992), isPE ? RuntimeGuard.dpy(2051024734) : RuntimeGuard.dpy(2051068422));
			dictionary.Add(RuntimeGuard.dpy(2051020861), reason.ToString());
			AnalyticsReporter.ReportCoreEventSynced(OperationKind.Creation, EventLevel.Event, 0, EventCategory.Creation, AnalyticsEvent.Creation_Result_Fail, dictionary, false, false);
		}
		catch
		{
		}
	}

	public static void ReportBurnResult(BurnResult result, bool isPE)
	{
		try
		{
			// The same media text pair (isPE true or false) is shared with ReportToggleEvent,
			// ReportLevelEvent and ReportMessageEvent, so all creation events split on the same
			// values.
			string mediaText = ((!isPE) ? RuntimeGuard.dpy(2051068422) : RuntimeGuard.dpy(2051024734));
			// The default text is set before the switch and set again in the default branch, so a
			// BurnResult outside the three cases reports it with reason left at Succeed.
			string text = RuntimeGuard.dpy(2051068446);
			FailureReason reason = FailureReason.Succeed;
			switch (result)
			{
			case BurnResult.Succeed:
				text = RuntimeGuard.dpy(2051068906);
				break;
			case BurnResult.Fail:
				text = RuntimeGuard.dpy(2051068868);
				// Fail is reported with reason FormatError and Cancel with UnzipError;
				// ReportLevelEvent below receives these reasons.
				reason = FailureReason.FormatError;
				break;
			case BurnResult.Cancel:
				text = RuntimeGuard.dpy(2051068887);
				reason = FailureReason.UnzipError;
				break;
			default:
				text = RuntimeGuard.dpy(2051068446);
				break;
			}
			// The line is logged locally through ProcessHelper before the analytics call, so it is
			// still written even if the report throws.
			ProcessHelper.LogInfo(mediaText + RuntimeGuard.dpy(2051021783) + text);
			AnalyticsReporter.ReportCoreEventSynced(OperationKind.PEBurn, EventLevel.Event, 0, EventCategory.PECreate, AnalyticsEvent.PECreate_BurnStatus, new Dictionary<string, string>
			{
				{
					RuntimeGuard.dpy(2051041992),
					mediaText
				},
				{
					RuntimeGuard.dpy(2051020861),
					text
				}
			}, false, false);
			// Compares the enum's underlying value with 0. Any nonzero result also sends a
			// Creation_Result_Fail event through ReportLevelEvent with the reason chosen above.
			if (result != 0)
			{
				ReportLevelEvent(isPE, reason);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// The message is stored as given; a null message becomes a null property value.
	/// </summary>
	public static void ReportMessageEvent(bool isPE, string message)
	{
		try
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add(RuntimeGuard.dpy(2051041992), isPE ? RuntimeGuard.dpy(2051024734) : RuntimeGuard.dpy(2051068422));
			dictionary.Add(RuntimeGuard.dpy(2051020861), message);
			AnalyticsReporter.ReportCoreEventSynced(OperationKind.Creation, EventLevel.Event, 0, EventCategory.Creation, AnalyticsEvent.Creation_Result_Message, dictionary, false, false);
		}
		catch
		{
		}
	}

	/// <summary>
	/// pendingReports acts as a quota: while it is positive, each call sends one event and uses one
	/// unit. For example, starting at 2, the first two calls report and the third returns at once.
	/// </summary>
	public static void ReportLimitedEvent(string label)
	{
		if (pendingReports <= 0)
		{
			return;
		}
		try
		{
			AnalyticsReporter.ReportActionWithExit(EventCategory.Result, AnalyticsEvent.Result_ShowRecoveryFile_UserClick, label, false);
		}
		catch
		{
		}
		// The decrement sits outside the try, so a report that throws still uses up one unit of
		// the quota.
		pendingReports--;
	}

	/// <summary>
	/// Sends a Keypoint with no properties and OperationKind.Null, so it does not depend on the
	/// scan state.
	/// </summary>
	public static void ReportDefaultEvent()
	{
		try
		{
			AnalyticsReporter.ReportCoreEventSynced(OperationKind.Null, EventLevel.Keypoint, 0, EventCategory.CorePublicModule, AnalyticsEvent.CorePublicModule_Recover, null, false, false);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Each direction is sent at most once per completedItems lifetime. Each direction sends a
	/// CrashRate keypoint first and then the CorePublicModule keypoint. There is no try here, so
	/// exceptions from the reporter reach the caller.
	/// </summary>
	public static void ReportCorePublicModule(bool isStart)
	{
		if (isStart)
		{
			if (completedItems.Contains(AnalyticsEvent.CorePublicModule_Start))
			{
				return;
			}
			// The event is marked done before sending, so if a send throws, a later call will not
			// send it again.
			completedItems.Add(AnalyticsEvent.CorePublicModule_Start);
			AnalyticsReporter.ReportCoreEventSynced(OperationKind.Null, EventLevel.Keypoint, 0, EventCategory.CrashRate, AnalyticsEvent.CrashRate_Start, null, true, false);
			AnalyticsReporter.ReportCoreEventSynced(OperationKind.Null, EventLevel.Keypoint, 0, EventCategory.CorePublicModule, AnalyticsEvent.CorePublicModule_Start, null, true, false);
		}
		else
		{
			if (completedItems.Contains(AnalyticsEvent.CorePublicModule_Close))
			{
				return;
			}
			completedItems.Add(AnalyticsEvent.CorePublicModule_Close);
			AnalyticsReporter.ReportCoreEventSynced(OperationKind.Null, EventLevel.Keypoint, 0, EventCategory.CrashRate, AnalyticsEvent.CrashRate_Close, null, true, false);
			// Only this final close call passes true for the last argument; the other keypoints
			// pass false.
			AnalyticsReporter.ReportCoreEventSynced(OperationKind.Null, EventLevel.Keypoint, 0, EventCategory.CorePublicModule, AnalyticsEvent.CorePublicModule_Close, null, true, true);
		}
	}

	/// <summary>
	/// The kind and integer from GetScanMode go into the kind and the integer argument of the
	/// keypoint.
	/// </summary>
	public static void ReportScanModeEvent()
	{
		try
		{
			Tuple<OperationKind, int> tuple = GetScanMode();
			OperationKind kind = tuple.Item1;
			int item = tuple.Item2;
			// Sent as a Keypoint with no property map.
			AnalyticsReporter.ReportCoreEventSynced(kind, EventLevel.Keypoint, item, EventCategory.CorePublicModule, AnalyticsEvent.CorePublicModule_ScanCutOff_UserCutOff, null, false, false);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Sends the value as the first property under an extension-name filter event.
	/// </summary>
	public static void ReportFailureEvent(string value)
	{
		try
		{
			AnalyticsReporter.ReportCoreEventSynced(GetScanCategory(), EventLevel.Event, 0, EventCategory.RFFileFilter, AnalyticsEvent.RFFileFilter_FilterByExtensionName, new Dictionary<string, string>
			{
				{
					RuntimeGuard.dpy(2051041992),
					value
				}
			}, false, false);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Same shape as ReportFailureEvent, but under the condition-key filter event.
	/// </summary>
	public static void ReportWarningEvent(string value)
	{
		try
		{
			AnalyticsReporter.ReportCoreEventSynced(GetScanCategory(), EventLevel.Event, 0, EventCategory.RFFileFilter, AnalyticsEvent.RFFileFilter_FilterByContionKey, new Dictionary<string, string>
			{
				{
					RuntimeGuard.dpy(2051041992),
					value
				}
			}, false, false);
		}
		catch
		{
		}
	}

	/// <summary>
	/// The flag uses the same pair of texts as ReportSizeEvent. A null date falls back to the same
	/// fixed text that ReportSaveResult uses for a count of zero. A date is formatted through
	/// string.Format with the format string from RuntimeGuard.dpy(2051068855).
	/// </summary>
	public static void ReportDatedEvent(bool flag, DateTime? date, string label)
	{
		try
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add(RuntimeGuard.dpy(2051025322), flag ? RuntimeGuard.dpy(2051026736) : RuntimeGuard.dpy(2051026735));
			dictionary.Add(RuntimeGuard.dpy(2051035873), label);
			dictionary.Add(RuntimeGuard.dpy(2051068839), date.HasValue ? string.Format(RuntimeGuard.dpy(2051068855), date.Value) : RuntimeGuard.dpy(2051019523));
			AnalyticsReporter.ReportCoreEvent(OperationKind.RecoveryFile, EventLevel.Event, 0, EventCategory.RFBPcFile, AnalyticsEvent.RFBPcFile_UserClick_RecoverButton, dictionary);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Checks are made in order and the first match wins. The null result comes only when
	/// DiskScanner is not scanning and NasScanClient is not idle or paused. After that, the
	/// multi-partition test comes before the combine test. Only the final branch can return 2, and
	/// only when IsSupportMergeScan is true.
	/// </summary>
	private static Tuple<OperationKind, int> GetScanMode()
	{
		if (!DiskScanner.Instance.IsScaning && !NasScanClient.GetInstance().IsIdleOrPaused())
		{
			return Tuple.Create(OperationKind.Null, 0);
		}
		if (DiskScanner.Instance.NeedsMultiPartitionScan())
		{
			return Tuple.Create(OperationKind.OnlyQuickScan, 1);
		}
		if (DiskScanner.Instance.CanUseCombineScan())
		{
			return Tuple.Create(OperationKind.OnlyDeepScan, 1);
		}
		return Tuple.Create(OperationKind.CombineScan, DiskScanner.Instance.IsSupportMergeScan ? 2 : 1);
	}

	/// <summary>
	/// The three strings fill the first three keys in order, so swapping arguments swaps the
	/// properties.
	/// </summary>
	public static void ReportKeyedEvent(string first, string second, string third)
	{
		try
		{
			AnalyticsReporter.ReportCoreEvent(OperationKind.CloudTypeFilter, EventLevel.Event, 0, EventCategory.RFFileFilterCondition, AnalyticsEvent.RFFileFilter_FilterByCloudType, new Dictionary<string, string>
			{
				{
					RuntimeGuard.dpy(2051041992),
					first
				},
				{
					RuntimeGuard.dpy(2051020861),
					second
				},
				{
					RuntimeGuard.dpy(2051020800),
					third
				}
			});
		}
		catch
		{
		}
	}

	/// <summary>
	/// The caller's map is passed through unchanged, so its keys decide the properties.
	/// </summary>
	public static void ReportDictionaryEvent(Dictionary<string, string> values)
	{
		try
		{
			AnalyticsReporter.ReportCoreEvent(OperationKind.CloudTypeFilterMS, EventLevel.Event, 0, EventCategory.RFFileFilterMS, AnalyticsEvent.RFFileFilter_FilterByCloudTypeForMS, values);
		}
		catch
		{
		}
	}

	public static void ReportSizeEvent(bool flag, string label, double size)
	{
		try
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add(RuntimeGuard.dpy(2051025322), flag ? RuntimeGuard.dpy(2051026736) : RuntimeGuard.dpy(2051026735));
			dictionary.Add(RuntimeGuard.dpy(2051035873), label);
			dictionary.Add(RuntimeGuard.dpy(2051025304), SizeFormatter.FormatPlain(size, 0));
			AnalyticsReporter.ReportCoreEvent(OperationKind.FileSizeFilter, EventLevel.Event, 0, EventCategory.RFFileFilterCondition, AnalyticsEvent.RFFileFilter_FilterByFileSize, dictionary);
		}
		catch
		{
		}
	}

	/// <summary>
	/// The action enum is formatted through the same format string ReportSaveResult uses for
	/// counts. The kind is Titlebar when fromTitlebar is set and otherwise comes from
	/// GetScanCategory.
	/// </summary>
	public static void ReportBestPriceEvent(PopupAction action, OperationKind? operation, bool fromTitlebar, PromoPlacement placement)
	{
		try
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add(RuntimeGuard.dpy(2051041992), string.Format(RuntimeGuard.dpy(2051039829), action));
			dictionary.Add(RuntimeGuard.dpy(2051020861), ActivityManager.Instance.IsBestPrice ? RuntimeGuard.dpy(2051068811) : RuntimeGuard.dpy(2051021890));
			dictionary.Add(RuntimeGuard.dpy(2051020800), placement.ToString());
			OperationKind kind = (fromTitlebar ? OperationKind.Titlebar : GetScanCategory());
			// Sent at the Exposure level rather than Event.
			AnalyticsReporter.ReportCoreEvent(kind, EventLevel.Exposure, 0, EventCategory.Retention, AnalyticsEvent.Retention_ListPrice_Bubble, dictionary);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Identical to ReportBestPriceEvent except for the event, which lets the list-price and
	/// original-price bubbles be told apart.
	/// </summary>
	public static void ReportPriceEvent(PopupAction action, bool fromTitlebar, PromoPlacement placement)
	{
		try
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add(RuntimeGuard.dpy(2051041992), string.Format(RuntimeGuard.dpy(2051039829), action));
			dictionary.Add(RuntimeGuard.dpy(2051020861), ActivityManager.Instance.IsBestPrice ? RuntimeGuard.dpy(2051068811) : RuntimeGuard.dpy(2051021890));
			dictionary.Add(RuntimeGuard.dpy(2051020800), placement.ToString());
			OperationKind kind = (fromTitlebar ? OperationKind.Titlebar : GetScanCategory());
			AnalyticsReporter.ReportCoreEvent(kind, EventLevel.Exposure, 0, EventCategory.Retention, AnalyticsEvent.Retention_OriginalPrice_Bubble, dictionary);
		}
		catch
		{
		}
	}

	/// <summary>
	/// The two choice texts here differ from the pairs used by ReportPrivacyChoice and
	/// ReportRetentionChoice.
	/// </summary>
	public static void ReportBestPriceChoice(bool enabled)
	{
		try
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add(RuntimeGuard.dpy(2051041992), enabled ? RuntimeGuard.dpy(2051068779) : RuntimeGuard.dpy(2051068831));
			AnalyticsReporter.ReportCoreEvent(GetScanCategory(), EventLevel.Event, 0, EventCategory.Mini_Home, AnalyticsEvent.FeedBack_OpenMode, dictionary);
		}
		catch
		{
		}
	}

	public static void ReportPrivacyChoice(bool enabled)
	{
		try
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add(RuntimeGuard.dpy(2051041992), enabled ? RuntimeGuard.dpy(2051068740) : RuntimeGuard.dpy(2051026252));
			AnalyticsReporter.ReportCoreEvent(GetScanCategory(), EventLevel.Event, 0, EventCategory.Mini_Home, AnalyticsEvent.FeedBack_SwitchOnOff, dictionary);
		}
		catch
		{
		}
	}

	public static void ReportRetentionChoice(bool enabled)
	{
		try
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add(RuntimeGuard.dpy(2051041992), enabled ? RuntimeGuard.dpy(2051068424) : RuntimeGuard.dpy(2051023512));
			AnalyticsReporter.ReportCoreEvent(GetScanCategory(), EventLevel.Event, 0, EventCategory.Mini_Home, AnalyticsEvent.FeedBack_OpenMode_Switch, dictionary);
		}
		catch
		{
		}
	}

	/// <summary>
	/// iCloud is the starting value, so any provider other than the three cases below is reported
	/// as an iCloud click.
	/// </summary>
	public static void ReportCloudDriveClick(StorageProvider provider)
	{
		try
		{
			AnalyticsEvent analyticsEvent = AnalyticsEvent.CloudDrive_Click_iCloud;
			switch (provider)
			{
			case StorageProvider.GoogleDrive:
				analyticsEvent = AnalyticsEvent.CloudDrive_Click_GoogleDrive;
				break;
			case StorageProvider.Dropbox:
				analyticsEvent = AnalyticsEvent.CloudDrive_Click_Dropbox;
				break;
			case StorageProvider.OneDrive:
				analyticsEvent = AnalyticsEvent.CloudDrive_Click_OneDrive;
				break;
			}
			AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.CloudDrive, analyticsEvent, null);
		}
		catch
		{
		}
	}

	public static void ReportCloudAction(StorageProvider provider)
	{
		try
		{
			// The operation kind comes from GetCloudOperationKind for the provider, so cloud action and result
			// events are grouped by that mapping, not by scan category.
			OperationKind kind = GetCloudOperationKind(provider);
			AnalyticsReporter.ReportCoreEvent(kind, EventLevel.Event, 0, EventCategory.CloudDrive, AnalyticsEvent.CloudDrive_Croller_VideoOnly, null);
		}
		catch
		{
		}
	}

	/// <summary>
	/// The failed flag picks between two result texts. The kind is mapped from the provider the
	/// same way ReportCloudAction maps it.
	/// </summary>
	public static void ReportCloudDriveState(StorageProvider provider, bool failed)
	{
		try
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add(RuntimeGuard.dpy(2051041992), failed ? RuntimeGuard.dpy(2051024191) : RuntimeGuard.dpy(2051024168));
			AnalyticsReporter.ReportCoreEvent(GetCloudOperationKind(provider), EventLevel.Event, 0, EventCategory.CloudDrive, AnalyticsEvent.CloudDrive_Result, dictionary);
		}
		catch
		{
		}
	}
}
