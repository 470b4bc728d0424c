/*
 * Drives a file-selection screen for a scanned drive: it awaits a set of file buckets while
 * stepping a four-step progress counter, then exposes four buckets whose selection flags decide
 * which files are chosen. Loading starts once through RequestLoad, and both the step sequence and
 * the bucket task must finish before results are applied. Toggling a bucket rebuilds the
 * deduplicated selection, Restore reports it and raises the restore-completed event, and Stop
 * halts further steps and withholds the completion event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using SytaRel.Helper;
using SytaRel.Models;

public sealed partial class FileSelectionViewModel : ViewModelBase
{
    private DiskFileBuckets _buckets;
    private readonly Task<DiskFileBuckets> _bucketsTask;
    private bool _stopped;
    private bool _loadRequested;
    private readonly string _driveName;
    private EventHandler _restoreCompleted;
    private EventHandler _loadCompleted;
    private EventHandler _loadFailed;
    private bool _isLoading = true;
    private int _currentStep = 1;
    private List<DiskBase> _selectedItems = new List<DiskBase>();

    /// <summary>
    /// Used when buckets are already available; isLoading is written straight to the field, so no
    /// notification is raised, and RequestLoad treats false as already loaded.
    /// </summary>
    internal FileSelectionViewModel(DiskFileBuckets buckets, bool isLoading)
    {
        _bucketsTask = Task.FromResult(buckets);
        ApplyBuckets(buckets);
        _isLoading = isLoading;
        _driveName = GetDriveName();
    }

    /// <summary>
    /// Used while buckets are still being computed; the bucket properties stay null until
    /// LoadAnalysisAsync applies the task's result.
    /// </summary>
    internal FileSelectionViewModel(Task<DiskFileBuckets> bucketsTask)
    {
        _bucketsTask = bucketsTask;
        _driveName = GetDriveName();
    }

    /// <summary>
    /// The name of the scanned drive: the path tree's root.
    /// </summary>
    private static string GetDriveName()
    {
        return DataParseHelper.FolderRoots?.FirstOrDefault()?.FileName ?? string.Empty;
    }

    public DiskFileBucket Common { get; private set; }

    public DiskFileBucket HighFrequency { get; private set; }

    public DiskFileBucket Deleted { get; private set; }

    public DiskFileBucket Other { get; private set; }

    public string DriveName => _driveName;

    public DiskFolder ScanRootFolder => DataParseHelper.FolderRoots?.FirstOrDefault();

    public int TotalCount => _buckets?.GetFiles().Count ?? 0;

    public IEnumerable<DiskFile> AllFiles => _buckets?.GetFiles() ?? Enumerable.Empty<DiskFile>();

    public bool AnalysisFailed { get; private set; }

    public bool IsLoading
    {
        get => _isLoading;
        private set
        {
            if (_isLoading != value)
            {
                _isLoading = value;
                RaisePropertyChanged(RuntimeGuard.GetString(2051041396));
                RaisePropertyChanged(RuntimeGuard.GetString(2051041348));
            }
        }
    }

    public bool IsResultVisible => !IsLoading;

    public int CurrentStep
    {
        get => _currentStep;
        private set
        {
            if (_currentStep != value)
            {
                _currentStep = value;
                RaisePropertyChanged(RuntimeGuard.GetString(2051041362));
            }
        }
    }

    public int SelectedCount => _selectedItems.Count;

    public bool CanRestore => SelectedCount > 0;

    public DelegateCommand ExecuteWindowLoaded => new DelegateCommand(OnWindowLoaded);

    public DelegateCommand<DiskFileBucket> ExecuteToggleGroup => new DelegateCommand<DiskFileBucket>(ToggleGroup);

    public DelegateCommand ExecuteRestore => new DelegateCommand(Restore);

    public void AddRestoreCompletedHandler(EventHandler handler)
    {
        AddHandler(ref _restoreCompleted, handler);
    }

    public void RemoveRestoreCompletedHandler(EventHandler handler)
    {
        RemoveHandler(ref _restoreCompleted, handler);
    }

    public void AddLoadCompletedHandler(EventHandler handler)
    {
        AddHandler(ref _loadCompleted, handler);
    }

    public void RemoveLoadCompletedHandler(EventHandler handler)
    {
        RemoveHandler(ref _loadCompleted, handler);
    }

    public void AddLoadFailedHandler(EventHandler handler)
    {
        AddHandler(ref _loadFailed, handler);
    }

    public void RemoveLoadFailedHandler(EventHandler handler)
    {
        RemoveHandler(ref _loadFailed, handler);
    }

    public void Stop()
    {
        _stopped = true;
    }

    /// <summary>
    /// Returns a copy, so callers cannot alter the selection held here.
    /// </summary>
    public List<DiskBase> GetSelectedItems()
    {
        return new List<DiskBase>(_selectedItems);
    }

    /// <summary>
    /// Appends without a lock: if another thread replaced the field between the read and
    /// CompareExchange, the returned value differs from previous and the combine is retried on the
    /// newer delegate.
    /// </summary>
    private static void AddHandler(ref EventHandler field, EventHandler handler)
    {
        EventHandler current = field;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref field, combined, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Same retry loop as AddHandler, using Delegate.Remove; removing an absent handler leaves the
    /// field unchanged.
    /// </summary>
    private static void RemoveHandler(ref EventHandler field, EventHandler handler)
    {
        EventHandler current = field;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref field, remaining, previous);
        }
        while (current != previous);
    }

    private void UpdateSelection()
    {
        // A file found in several selected buckets counts once, kept from the first bucket in the
        // order Common, HighFrequency, Deleted, Other; for example id 7 in both Common and Deleted
        // adds one entry.
        HashSet<int> seenIds = new HashSet<int>();
        List<DiskBase> selected = new List<DiskBase>();
        foreach (DiskFileBucket bucket in new[] { Common, HighFrequency, Deleted, Other })
        {
            if (bucket == null || !bucket.IsSelected)
            {
                continue;
            }
            foreach (DiskFile file in bucket.Files)
            {
                if (seenIds.Add(file.Id))
                {
                    selected.Add(file);
                }
            }
        }
        _selectedItems = selected;
        RaisePropertyChanged(RuntimeGuard.GetString(2051041324));
        RaisePropertyChanged(RuntimeGuard.GetString(2051041336));
    }

    private void OnWindowLoaded()
    {
        RequestLoad();
    }

    internal void RequestLoad()
    {
        // The load runs at most once and never after Stop.
        if (_stopped || _loadRequested)
        {
            return;
        }
        _loadRequested = true;
        // With ready buckets and isLoading false there is nothing to await, so completion is
        // signalled at once.
        if (!IsLoading)
        {
            _loadCompleted?.Invoke(this, EventArgs.Empty);
            return;
        }
        LoadAnalysisAsync();
    }

    private async Task LoadAnalysisAsync()
    {
        try
        {
            // Results appear only after the bucket task ends and the step sequence has run, at
            // least 1500 ms (400+400+400+300) unless Stop cuts the steps short.
            await Task.WhenAll(AdvanceStepsAsync(), _bucketsTask);
            DiskFileBuckets buckets = await _bucketsTask;
            // An empty result is treated as a failure and goes through the catch path.
            if (!buckets.HasAnyItems())
            {
                throw new InvalidOperationException(RuntimeGuard.GetString(2051041502));
            }
            ApplyBuckets(buckets);
            IsLoading = false;
            // Results are applied and loading cleared even after Stop; only the completion event
            // is withheld.
            if (!_stopped)
            {
                _loadCompleted?.Invoke(this, EventArgs.Empty);
            }
        }
        catch (Exception ex)
        {
            // Any failure, including an empty result, sets AnalysisFailed, logs and raises the
            // failed event, and unlike success this is not withheld after Stop.
            AnalysisFailed = true;
            ProcessHelper.LogError(ex, RuntimeGuard.GetString(2051041414));
            _loadFailed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Moves CurrentStep from its initial 1 to 4 at 400 ms intervals, checking Stop after each
    /// delay; the last 300 ms wait keeps step 4 current before this task ends.
    /// </summary>
    private async Task AdvanceStepsAsync()
    {
        await Task.Delay(400);
        if (_stopped)
        {
            return;
        }
        CurrentStep = 2;
        await Task.Delay(400);
        if (_stopped)
        {
            return;
        }
        CurrentStep = 3;
        await Task.Delay(400);
        if (_stopped)
        {
            return;
        }
        CurrentStep = 4;
        await Task.Delay(300);
    }

    private void ApplyBuckets(DiskFileBuckets buckets)
    {
        _buckets = buckets;
        Common = buckets.GetFirstBucket();
        HighFrequency = buckets.GetSecondBucket();
        Deleted = buckets.GetThirdBucket();
        Other = buckets.GetFourthBucket();
        // Buckets with files start selected; Other starts deselected even when it has files.
        Common.IsSelected = Common.HasFiles;
        HighFrequency.IsSelected = HighFrequency.HasFiles;
        Deleted.IsSelected = Deleted.HasFiles;
        Other.IsSelected = false;
        UpdateSelection();
        RaisePropertyChanged(RuntimeGuard.GetString(2051041291));
        RaisePropertyChanged(RuntimeGuard.GetString(2051041310));
        RaisePropertyChanged(RuntimeGuard.GetString(2051041770));
        RaisePropertyChanged(RuntimeGuard.GetString(2051041784));
        RaisePropertyChanged(RuntimeGuard.GetString(2051041740));
    }

    private void ToggleGroup(DiskFileBucket bucket)
    {
        // Empty buckets cannot be toggled, so their flag stays as ApplyBuckets set it.
        if (bucket == null || !bucket.HasFiles)
        {
            return;
        }
        bucket.IsSelected = !bucket.IsSelected;
        UpdateSelection();
    }

    private void Restore()
    {
        // Does nothing while no file is selected; otherwise the report is sent before the
        // restore-completed event fires.
        if (CanRestore)
        {
            AnalyticsReporter2.SendDiskReport(this);
            _restoreCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
