/*
 * Exports the results of a repair job. When the view loads, the files in TotalFiles are queued,
 * and a long-running worker task dequeues them one at a time. For each one it copies the repaired
 * output into ExportDir and updates FileName, Progress, ExportCount and ExportSize. The stop
 * command and the worker share a pause flag, a stop flag, the queue and an AutoResetEvent: the
 * worker waits while a confirmation dialog is open, and a confirmed stop empties the queue and
 * cuts off the copy in progress. After the worker ends, OnExportCompleted fills the completion
 * texts, so TotalFiles must be set before the loaded command runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using App;
using ValbeRia.Common;
using ValbeRia.Models;
using TS.Common;
using SytaRel.Utils;

using TS.MvvmLight;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;

public sealed class RepairViewModel : ViewModelBase
{
    #region field

    /// <summary>
    /// Releases the worker after OnStop ends a pause. If Set runs while no thread is waiting, the
    /// event stays signaled and the next WaitOne returns at once.
    /// </summary>
    private readonly AutoResetEvent _autoResetEvent = new AutoResetEvent(false);

    private string _exportDir = string.Empty;

    private RepairType _repairType;

    private double _progress;

    private string _fileName;

    /// <summary>
    /// The flags are longs so that Interlocked can read and write them from the UI thread and the
    /// worker thread alike, with 1 meaning set.
    /// </summary>
    private long _pauseFlag;

    private long _stopFlag;

    private long _hasLostFlag;

    private long _exportCount;

    private long _exportSize;

    private string _completeTitle;

    private string _completeText;

    private string _viewText;

    private bool _isCompleted;

    private List<FileRepair> _totalFiles;

    private Action _completedAction;

    /// <summary>
    /// The worker dequeues from this queue, and OnStop drains it to end the worker loop.
    /// </summary>
    private ConcurrentQueue<FileRepair> _waitRepairFiles;

    /// <summary>
    /// This is a double so the progress calculation divides in floating point rather than as
    /// integers.
    /// </summary>
    private double _totalFilesCount;

    #endregion


    #region property

    /// <summary>
    /// Each run rebuilds the queue from the full TotalFiles list and resets the flags and counters,
    /// so a second load starts the export over.
    /// </summary>
    public DelegateCommand ExecuteLoaded => new DelegateCommand(() =>
    {
        _waitRepairFiles = new ConcurrentQueue<FileRepair>(TotalFiles);
        _totalFilesCount = TotalFiles.Count;

        IsStop = IsHasLost = IsPause = false;
        ExportCount = ExportSize = 0;
        ProcessHelper.LogInfo($"StartRepair repairType:{RepairType} totalFileCount:{_totalFilesCount}");

        // ExportFiles catches its own exceptions, so this completion callback runs after both a
        // normal finish and a failure. It resumes on the context captured when the command ran.
        Task.Factory.StartNew(ExportFiles, TaskCreationOptions.LongRunning)
            .ConfigureAwait(true)
            .GetAwaiter()
            .OnCompleted(OnExportCompleted);
    });

    public DelegateCommand ExecuteUnLoaded => new DelegateCommand(OnUnloaded);


    public DelegateCommand ExecuteStop => new DelegateCommand(OnStop);

    public DelegateCommand ExecuteViewResult => new DelegateCommand(OnViewResult);

    public DelegateCommand ExecuteClose => new DelegateCommand(OnClose);

    public RepairType RepairType
    {
        get => _repairType;
        set
        {
            if (_repairType != value)
            {
                _repairType = value;
                RaisePropertyChanged(nameof(RepairType));
            }
        }
    }

    public double Progress
    {
        get => _progress;
        set
        {
            if (_progress != value)
            {
                _progress = value;
                RaisePropertyChanged(nameof(Progress));
            }
        }
    }

    public string FileName
    {
        get => _fileName;
        set
        {
            if (_fileName != value)
            {
                _fileName = value;
                RaisePropertyChanged(nameof(FileName));
            }
        }
    }

    public bool IsPause
    {
        get => Interlocked.Read(ref _pauseFlag) == 1;
        private set => Interlocked.Exchange(ref _pauseFlag, value ? 1 : 0);
    }

    public bool IsStop
    {
        get => Interlocked.Read(ref _stopFlag) == 1;
        private set => Interlocked.Exchange(ref _stopFlag, value ? 1 : 0);
    }

    public bool IsHasLost
    {
        get => Interlocked.Read(ref _hasLostFlag) == 1;
        private set => Interlocked.Exchange(ref _hasLostFlag, value ? 1 : 0);
    }

    /// <summary>
    /// Unlike ExportSize, this raises PropertyChanged on every set, even when the value is
    /// unchanged.
    /// </summary>
    public long ExportCount
    {
        get => Interlocked.Read(ref _exportCount);
        set
        {
            Interlocked.Exchange(ref _exportCount, value);
            RaisePropertyChanged(nameof(ExportCount));
        }
    }

    public long ExportSize
    {
        get => Interlocked.Read(ref _exportSize);
        private set => Interlocked.Exchange(ref _exportSize, value);
    }

    public string CompleteTitle
    {
        get => _completeTitle;
        set
        {
            if (_completeTitle != value)
            {
                _completeTitle = value;
                RaisePropertyChanged(nameof(CompleteTitle));
            }
        }
    }

    public string CompleteText
    {
        get => _completeText;
        set
        {
            if (_completeText != value)
            {
                _completeText = value;
                RaisePropertyChanged(nameof(CompleteText));
            }
        }
    }

    public string ViewText
    {
        get => _viewText;
        set
        {
            if (_viewText != value)
            {
                _viewText = value;
                RaisePropertyChanged(nameof(ViewText));
            }
        }
    }

    public bool IsCompleted
    {
        get => _isCompleted;
        set
        {
            if (_isCompleted != value)
            {
                _isCompleted = value;
                RaisePropertyChanged(nameof(IsCompleted));
            }
        }
    }

    public List<FileRepair> TotalFiles
    {
        get => _totalFiles;
        set => _totalFiles = value;
    }

    public Action CompletedAction
    {
        get => _completedAction;
        set => _completedAction = value;
    }

    public string ExportDir
    {
        get => _exportDir;
        set => _exportDir = value;
    }
    #endregion

    #region method

    private void OnUnloaded()
    {
        _completedAction?.Invoke();
    }

    private void OnStop()
    {
        // Pausing first makes the worker wait at the top of its next iteration while the dialog is
        // open. A file already being copied finishes unless the stop is confirmed.
        IsPause = true;

        if (DialogHelper.ConfirmRepairWithOptions(RepairType, GetStopPrompt(), LanguageSettings.GetLocalizedString($"30004"), LanguageSettings.GetLocalizedString($"30003"), NoticeType.Normal))
        {
            // Emptying the queue makes the worker loop exit after the file it currently holds.
            while (!_waitRepairFiles.IsEmpty)
            {
                _waitRepairFiles.TryDequeue(out _);
            }

            MainViewModel.DisposeCoreServices();

            // CopyPreviewFile checks this flag after each chunk it reads, and shreds a target that
            // was left incomplete.
            IsStop = true;
        }

        // The pause is cleared and the worker is released whether or not the user confirmed the
        // stop.
        IsPause = false;
        _autoResetEvent.Set();
    }

    private void OnViewResult()
    {
        try
        {
            // The quotes keep a path containing spaces as a single argument. Failures are ignored,
            // and the view still closes.
            Process.Start("explorer", "\"" + _exportDir + "\"");
        }

        catch
        {
            // ignored
        }

        OnClose();
    }

    private void OnClose()
    {
        // ViewAction.CancelSecondTipsType is sent as both the message and the token.
        Messenger.Default.Send(ViewAction.CancelSecondTipsType,
            ViewAction.CancelSecondTipsType);
    }

    /// <summary>
    /// Repair Completed Action
    /// </summary>
    private void OnExportCompleted()
    {
        CompleteTitle = LanguageSettings.GetLocalizedString($"30005");
        // The plural key is chosen when ExportCount is greater than 1, and the singular key
        // otherwise, including when the count is 0.
        CompleteText = string.Format(
LanguageSettings.GetLocalizedString(ExportCount > 1 ? $"30001" : $"30002"), ExportCount,
SizeFormatter.FormatSize(ExportSize, 2, SizeUnit.AUTO, true));

        ViewText = LanguageSettings.GetLocalizedString($"30000");
        IsCompleted = true;

        ProcessHelper.LogInfo(
            $"RepairCompleted repairType:{RepairType} totalFiles:{_totalFilesCount} exportCount:{ExportCount}");

        DialogHelper.CloseLoader();
    }

    /// <summary>
    /// When targetPath already exists, the method retries recursively with
    /// "&lt;fileNameWithoutExtension&gt; &lt;n&gt;&lt;ext&gt;" in ExportDir until it finds a free
    /// name. For example, if "a_x.jpg" is taken, it tries "a_x 1.jpg" and then "a_x 2.jpg". The
    /// extension always comes from sourcePath.
    /// </summary>
    private void CopyPreviewFile(string sourcePath, string targetPath, string fileNameWithoutExtension, int serialNumber)
    {
        if (!File.Exists(targetPath))
        {
            using (var sourceFs = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                long totalBytesCount = 0;

                using (var targetFs = new FileStream(targetPath, FileMode.Create, FileAccess.Write))
                {
                    int readCount;
                    // The buffer is 0x200000 bytes, which is 2 MiB per read.
                    var buffer = new byte[0x200000];

                    // Stop is checked only after each read, so it takes effect within one chunk,
                    // and the chunk read last is not written.
                    while ((readCount = sourceFs.Read(buffer, 0, buffer.Length)) > 0 && !IsStop)
                    {
                        totalBytesCount += readCount;
                        targetFs.Write(buffer, 0, readCount);
                    }
                }

                // A partial copy is shredded only when the stop arrived before all source bytes
                // were written. A copy that finished is kept even if stop was pressed.
                if (IsStop && totalBytesCount < sourceFs.Length)
                {
                    FileSystemTools.ShredFile(targetPath);
                }
            }
        }
        else
        {
            var newFileName = Path.Combine(ExportDir,
                $"{fileNameWithoutExtension} {serialNumber}{Path.GetExtension(sourcePath)}");

            CopyPreviewFile(sourcePath, newFileName, fileNameWithoutExtension, serialNumber + 1);
        }
    }

    private string GetStopPrompt()
    {
        string prompt = string.Empty;

        // The count is never below 1, so an empty queue yields the singular prompt for one file.
        int count = _waitRepairFiles.Count > 0 ? _waitRepairFiles.Count : 1;

        // Photo has its own keys, while Video, Audio and Document share one pair. Any other type
        // leaves the prompt empty.
        switch (RepairType)
        {
            case RepairType.Photo:

                prompt = string.Format(LanguageSettings.GetLocalizedString(count > 1 ? $"30006" : $"30007"), count);
                break;
            case RepairType.Video:

                prompt = string.Format(LanguageSettings.GetLocalizedString(count > 1 ? $"30008" : $"30009"), count);
                break;
            case RepairType.Audio:

                prompt = string.Format(LanguageSettings.GetLocalizedString(count > 1 ? $"30008" : $"30009"), count);
                break;
            case RepairType.Document:

                prompt = string.Format(LanguageSettings.GetLocalizedString(count > 1 ? $"30008" : $"30009"), count);
                break;
        }

        return prompt;
    }

    private void ExportFiles()
    {
        string baseName = null;
        int remaining;
        try
        {
            // The loop ends when the queue is empty, either because every file was processed or
            // because OnStop drained it.
            while (!_waitRepairFiles.IsEmpty)
            {
                // Pause is checked only here, once per file and never during a copy.
                if (IsPause)
                {
                    _autoResetEvent.WaitOne();
                }

                // Dequeuing can fail if OnStop drains the queue between the emptiness check and
                // this call. The continue then re-checks the loop condition.
                if (!_waitRepairFiles.TryDequeue(out var repairFile)) continue;

                // The count is read after dequeuing, so the current file counts as done. With 4
                // files, the first pass gives (4 - 3) / 4 * 100 = 25.
                remaining = _waitRepairFiles.Count;

                try
                {
                    baseName = string.Empty;

                    if (repairFile.IsPreviewFile)
                    {
                        // can't recover file, export preview file
                        var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(repairFile.FilePath);

                        // The export name is "<original base name>_<repair file name>". When
                        // RepairPath does not exist, nothing is copied, but the file is still
                        // counted below.
                        FileName = $"{fileNameWithoutExtension}_{Path.GetFileName(repairFile.RepairPath)}";
                        if (File.Exists(repairFile.RepairPath))
                        {
                            CopyPreviewFile(repairFile.RepairPath, Path.Combine(ExportDir, FileName),
                                Path.GetFileNameWithoutExtension(FileName), 1);
                        }
                    }
                    else
                    {
                        // export correct file
                        var directoryName = Path.GetDirectoryName(repairFile.RepairPath);
                        FileName = Path.GetFileName(repairFile.FilePath);

                        // Every top-level file in the repair directory is exported, each prefixed
                        // with the base name of the original file.
                        var files = Directory.GetFiles(directoryName);
                        baseName = Path.GetFileNameWithoutExtension(FileName);

                        foreach (var file in files)
                        {
                            if (File.Exists(file))
                            {
                                var tempFileName = $"{baseName}_{Path.GetFileName(file)}";
                                CopyPreviewFile(file, Path.Combine(ExportDir, tempFileName),
                                    Path.GetFileNameWithoutExtension(tempFileName), 1);
                            }
                        }

                        // document needs its repaired folder exported too
                        if (repairFile.RepairType == RepairType.Document)
                        {
                            // correct path
                            var correctPath = Path.Combine(directoryName, Config.Value.DocumentCorrectFolder);

                            // Document repairs also copy the folder named by DocumentCorrectFolder
                            // into "<base>_<localized folder name>" under ExportDir.
                            if (Directory.Exists(correctPath))
                            {
                                // Judging that intact document Folders are available
                                var exportCorrectPath = Path.Combine(ExportDir,
                                    $"{baseName}_{LanguageSettings.GetLocalizedString(Config.Value.DocumentCorrectFolder)}");

                                if (!Directory.Exists(exportCorrectPath))
                                {
                                    Directory.CreateDirectory(exportCorrectPath);
                                }

                                StoragePaths.CopyDirectory(correctPath, exportCorrectPath);
                            }
                        }
                    }

                    // The counters grow only when the export raised no exception. The size added
                    // is repairFile.FileSize, not the number of bytes copied.
                    ExportCount += 1;
                    ExportSize += repairFile.FileSize;
                }
                catch
                {
                    // ignored
                }

                // Progress advances even for a file whose export failed.
                Progress = ((_totalFilesCount - remaining) / _totalFilesCount) * 100;
            }
        }
        catch (Exception ex)
        {
            // Errors outside the per-file try end the worker. Once the task completes,
            // OnExportCompleted still runs.
            ProcessHelper.LogError(ex);
        }
    }
    #endregion
}
