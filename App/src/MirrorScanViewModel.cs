/*
 * Drives the creation of a partition image file and then a scan of that image. OnInitialized takes
 * the partition from DiskScanner, sets the image name and path from its ScanThumbFolder and calls
 * StartMirror. StartMirror resets the progress fields, hooks OnMirrorProgress to ScanPipeClient
 * and runs the blocking copy in a ScanContext on a long-running task, whose completion comes back
 * on the captured context. CreateStatus moves from Start to Complete, Stop or Pause, and a cancel
 * disposes the pipe client. Once an image exists, StartMirrorScan hands its path to the engine as
 * a mirror-partition scan.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using App;
using TS.MvvmLight.Command;
using SytaRel.Helper;
using SytaRel.Models;
using SytaRel;

public sealed partial class MirrorScanViewModel : ViewModelBase2
{
  private TaskState createStatus;
  private DiskPartition mirrorPartition;
  private double progress;
  private bool isPaused;
  private int remainSeconds;
  private string mirrorName;
  private string mirrorPath;
  private double completedSize;
  private bool enableScan = true;
  /// <summary>
  /// Start of the timing window for the remaining-time estimate; StartMirror resets it, and so does
  /// the first positive progress report.
  /// </summary>
  private DateTime startTime = DateTime.Now;

  /// <summary>
  /// Each read of these command properties builds a new DelegateCommand. ExecuteRetryMirror reruns
  /// the same StartMirror flow as the first run.
  /// </summary>
  public DelegateCommand ExecuteBackHome => new DelegateCommand(BackHome);

  public DelegateCommand ExecuteMirrorScan => new DelegateCommand(StartMirrorScan);

  public DelegateCommand ExecuteMirrorStop => new DelegateCommand(StopMirror);

  public DelegateCommand ExecuteMirrorPause => new DelegateCommand(TogglePause);

  public DelegateCommand ExecuteOpenMirrorPath => new DelegateCommand(OpenMirrorFolder);

  public DelegateCommand ExecuteRetryMirror => new DelegateCommand(StartMirror);

  public TaskState CreateStatus
  {
    get => createStatus;
    set
    {
      if (createStatus == value)
        return;
      createStatus = value;
      RaisePropertyChanged(nameof (CreateStatus));
    }
  }

  public DiskPartition MirrorPartition
  {
    get => mirrorPartition;
    set
    {
      if (mirrorPartition == value)
        return;
      mirrorPartition = value;
      RaisePropertyChanged(nameof (MirrorPartition));
    }
  }

  public double Progress
  {
    get => progress;
    set
    {
      if (progress == value)
        return;
      progress = value;
      RaisePropertyChanged(nameof (Progress));
    }
  }

  public bool IsPaused
  {
    get => isPaused;
    set
    {
      if (isPaused == value)
        return;
      isPaused = value;
      RaisePropertyChanged(nameof (IsPaused));
    }
  }

  public int RemainSenconds
  {
    get => remainSeconds;
    set
    {
      if (remainSeconds == value)
        return;
      remainSeconds = value;
      RaisePropertyChanged(nameof (RemainSenconds));
    }
  }

  public string MirrorName
  {
    get => mirrorName;
    set
    {
      if (!(mirrorName != value))
        return;
      mirrorName = value;
      RaisePropertyChanged(nameof (MirrorName));
    }
  }

  public string MirrorPath
  {
    get => mirrorPath;
    set
    {
      if (!(mirrorPath != value))
        return;
      mirrorPath = value;
      RaisePropertyChanged(nameof (MirrorPath));
    }
  }

  public double CompletedSize
  {
    get => completedSize;
    set
    {
      if (completedSize == value)
        return;
      completedSize = value;
      RaisePropertyChanged(nameof (CompletedSize));
    }
  }

  public bool EnableScan
  {
    get => enableScan;
    set
    {
      if (enableScan == value)
        return;
      enableScan = value;
      RaisePropertyChanged(nameof (EnableScan));
    }
  }

  protected override void OnInitialized()
  {
    // DiskScanner must already hold a partition here; a null one throws on the next line.
    MirrorPartition = DiskScanner.Instance.MirrorPartition;
    MirrorName = PathHelper.GetFileName(MirrorPartition.ScanThumbFolder);
    MirrorPath = MirrorPartition.ScanThumbFolder;
    StartMirror();
  }

  private void BackHome()
  {
    // While the copy runs (Start), one warning is shown. In any state other than Start or Stop,
    // such as Pause or Complete, a second warning is shown. A false answer from either keeps the
    // view, and Stop resets the session without asking.
    if (CreateStatus == TaskState.Start && !DialogHelper.ShowRepairPrompt(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051054667)), string.Format(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051054627)), AppInfo.Instance.Title), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051052784)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051042342)), NoticeType.Warn) || CreateStatus != TaskState.Start && CreateStatus != TaskState.Stop && !DialogHelper.ShowRepairPrompt(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051054667)), string.Format(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051054649)), AppInfo.Instance.Title), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051032720)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051042342)), NoticeType.Warn))
      return;
    MainViewModel.Instance.ResetSession(false);
  }

  private void StartMirror()
  {
    ScanContext context = new ScanContext();
    context.Owner = this;
    // Start is set before the task runs, because OnMirrorCreated acts only on a job still marked
    // Start.
    CreateStatus = TaskState.Start;
    Progress = 0.0;
    startTime = DateTime.Now;
    CompletedSize = 0.0;
    RemainSenconds = 0;
    ScanPipeClient.GetInstance().SetTwoPhase(false);
    // The copy is one step: a disk scan's step counts would scale its percentage.
    ScanPipeClient.GetInstance().SetCompletedSteps(0);
    ScanPipeClient.GetInstance().SetTotalSteps(1);
    // Removing before adding stops a retry from attaching a second handler that would apply each
    // report twice.
    ScanPipeClient.GetInstance().RemoveProgressHandler(OnMirrorProgress);
    ScanPipeClient.GetInstance().AddProgressHandler(OnMirrorProgress);
    context.ScanTask = Task.Factory.StartNew<int>(context.CreateMirror, TaskCreationOptions.LongRunning);
    // ConfigureAwait(true) captures the current synchronization context, so when started from the
    // UI thread OnMirrorCreated runs there and can update bound properties.
    context.ScanTask.ConfigureAwait(true).GetAwaiter().OnCompleted(context.OnMirrorCreated);
  }

  private void OnMirrorProgress(double value)
  {
    try
    {
      // This is checked before Progress is overwritten, so the first positive report restarts the
      // clock and the estimate ignores any delay before reports began.
      if (Progress <= 0.0)
        startTime = DateTime.Now;
      Progress = value;
      TimeSpan timeSpan = DateTime.Now - startTime;
      double totalSeconds = timeSpan.TotalSeconds;
      // Example: TotalSize 1000 and value 25 at 10 s elapsed give CompletedSize 250, a projected
      // 10 / 0.25 = 40 s in total and RemainSenconds 30.
      CompletedSize = MirrorPartition.TotalSize * value / 100.0;
      double projectedSeconds = totalSeconds / (CompletedSize / MirrorPartition.TotalSize);
      RemainSenconds = (int) (projectedSeconds - totalSeconds);
    }
    catch
    {
    }
  }

  private void StartMirrorScan()
  {
    ScanState.SetPartitionType(DiskPartitionType.Mirror);
    ScanState.IsEnhancedVideoScan = false;
    AnalyticsReporter2.ReportPartition(MirrorPartition, false);
    // Scanning stays disabled until OnFileOperationCompleted turns it back on, which blocks a
    // second start.
    EnableScan = false;
    ScanPipeClient.GetInstance().StartFileOperation(MirrorPath, true, OnFileOperationCompleted);
  }

  private void StopMirror()
  {
    if (!DialogHelper.ShowRepairPrompt(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051054609)), string.Format(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051055081)), AppInfo.Instance.Title), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051052784)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051042342)), NoticeType.Warn))
      return;
    CancelMirror();
  }

  private void CancelMirror()
  {
    try
    {
      // An image file of at least one byte, say 4096, ends the job as Pause; a 0-byte file or no
      // file ends it as Stop.
      if (File.Exists(MirrorPath))
        CreateStatus = new FileInfo(MirrorPath).Length <= 0L ? TaskState.Stop : TaskState.Pause;
      else
        CreateStatus = TaskState.Stop;
      // Because the status has already left Start, OnMirrorCreated ignores the engine code that
      // follows.
      ScanPipeClient.GetInstance().Dispose();
    }
    catch
    {
    }
  }

  private void TogglePause()
  {
    // IsPaused is only read here: true pauses the scanner and false resumes it.
    if (IsPaused)
    {
      DiskScanner.Instance.PauseScan();
    }
    else
    {
      DiskScanner.Instance.ResumeScan();
    }
  }

  private void OpenMirrorFolder()
  {
    try
    {
      // Starts an external process with MirrorPath placed between two string-table pieces. The
      // click is reported only if the start does not throw, and any error is swallowed.
      System.Diagnostics.Process.Start(RuntimeGuard.dpy(2051021367), RuntimeGuard.dpy(2051055047) + MirrorPath + RuntimeGuard.dpy(2051021312));
      AnalyticsReporter.ReportCoreEvent(OperationKind.Click, EventLevel.Normal, 0, EventCategory.MirrorScan, AnalyticsEvent.OpenMirrorFolder, null);
    }
    catch
    {
    }
  }

  private void OnFileOperationCompleted()
  {
    EnableScan = true;
  }

  private sealed partial class ScanContext
  {
    public MirrorScanViewModel Owner;
    public Task<int> ScanTask;

    /// <summary>
    /// Asks the scan engine to copy the partition into the image file; blocks until it replies
    /// with its code, progress arriving meanwhile through OnMirrorProgress. The engine's job
    /// counts as running meanwhile, so the scanner's pause and resume reach it.
    /// </summary>
    public int CreateMirror()
    {
      // The switch is set before the request and cleared in finally, so it resets even when
      // SendBufferRequest throws and the task faults.
      DiskScanner.SetGlobalSwitch(true);
      try
      {
        return ScanPipeClient.GetInstance().SendBufferRequest(DataParser.FileToProtoBuf(null, Owner.MirrorPartition, Owner.MirrorPath));
      }
      finally
      {
        DiskScanner.SetGlobalSwitch(false);
      }
    }

    /// <summary>
    /// A cancel has already set Stop or Pause; only a job still marked Start takes the engine's
    /// code: 0 completes it, any other ends it as a cancel does.
    /// </summary>
    public void OnMirrorCreated()
    {
      // The handler is removed first, whatever the outcome, so no late report moves the bar after
      // the job ends.
      ScanPipeClient.GetInstance().RemoveProgressHandler(Owner.OnMirrorProgress);
      if (Owner.CreateStatus != TaskState.Start)
        return;
      if (ScanTask.Result == 0)
      {
        Owner.Progress = 100.0;
        Owner.CreateStatus = TaskState.Complete;
      }
      else
      {
        Owner.CancelMirror();
      }
    }
  }

  private sealed class ProgressCounter
  {
    public int Counter;
  }
}
