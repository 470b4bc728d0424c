using App;
using SharpCompress.Common;
using System;
using System.IO;
using System.Threading.Tasks;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;
using SytaRel.Models;

public sealed partial class ImportViewModel : ViewModelBase
{
  private string filePath;
  private double progress;
  private TransferStatus historyStatus;
  private Action<ScanHistory> importCompleted;

  public DelegateCommand ExecuteLoaded
  {
    get
    {
      return new DelegateCommand(new Action(OnLoaded));
    }
  }

  public DelegateCommand ExecuteClose
  {
    get
    {
      return new DelegateCommand(new Action(OnClose));
    }
  }

  public string FilePath
  {
    get
    {
      return filePath;
    }
    set
    {
      filePath = value;
    }
  }

  public double Progress
  {
    get
    {
      return progress;
    }
    set
    {
      if (progress == value)
        return;
      progress = value;
      RaisePropertyChanged(RuntimeGuard.dpy(2051020182));
    }
  }

  public TransferStatus HistoryStatus
  {
    get
    {
      return historyStatus;
    }
    set
    {
      if (historyStatus == value)
        return;
      historyStatus = value;
      RaisePropertyChanged(RuntimeGuard.dpy(2051062989));
    }
  }

  public Action<ScanHistory> ImportCompleted
  {
    get
    {
      return importCompleted;
    }
    set
    {
      importCompleted = value;
    }
  }

  /// <summary>
  /// Starts a background scan when no transfer status is set yet, or an import when the status is
  /// Importing; any other status does nothing.
  /// </summary>
  private void OnLoaded()
  {
    if (HistoryStatus == default(TransferStatus))
    {
      ImportViewModel.ScanClosure scanClosure = new ImportViewModel.ScanClosure();
      scanClosure.owner = this;
      scanClosure.scanTask = Task.Factory.StartNew<bool>(new Func<bool>(RunScan), TaskCreationOptions.LongRunning);
      // ConfigureAwait(true) resumes the completion callback on the captured context, so the
      // closure can update bound properties from the UI thread.
      scanClosure.scanTask.ConfigureAwait(true).GetAwaiter().OnCompleted(new Action(scanClosure.OnScanCompleted));
    }
    else
    {
      if (HistoryStatus != TransferStatus.Importing)
        return;
      ImportViewModel.ImportClosure importClosure = new ImportViewModel.ImportClosure();
      importClosure.owner = this;
      importClosure.importTask = Task.Factory.StartNew<ScanHistory>(new Func<ScanHistory>(RunImport), TaskCreationOptions.LongRunning);
      importClosure.importTask.ConfigureAwait(true).GetAwaiter().OnCompleted(new Action(importClosure.OnImportCompleted));
    }
  }

  /// <summary>
  /// Copies one archive entry to the temp folder in 1 MiB chunks and returns its path; bytesRead
  /// carries the running total across entries so progress spans the whole archive.
  /// </summary>
  private string ExtractEntry(EntryStream entryStream, string fileName, ref long bytesRead, double totalSize)
  {
    string tempFolder = StoragePaths.GetTempFolder();
    string str = Path.Combine(tempFolder, fileName);
    // Rejects entry names such as "..\x" or rooted paths that would resolve outside the temp
    // folder, before anything is written or deleted.
    if (!IsInsideFolder(tempFolder, str))
      throw new IOException("Archive entry path is outside the extraction folder: " + fileName);
    if (File.Exists(str))
      File.Delete(str);
    FileStream fileStream = new FileStream(str, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
    try
    {
      int num = 0;
      byte[] buffer = new byte[1048576];
      while ((num = entryStream.Read(buffer, 0, buffer.Length)) > 0)
      {
        bytesRead += (long) num;
        fileStream.Write(buffer, 0, num);
        try
        {
          // Example: 3 MiB read of a 12 MiB total gives 25.0; a zero total gives infinity or NaN
          // rather than throwing.
          Progress = (double) bytesRead / totalSize * 100.0;
        }
        catch
        {
        }
      }
      fileStream.Flush();
    }
    finally
    {
      fileStream.Dispose();
    }
    FileInfo fileInfo = new FileInfo(str);
    // The file is marked hidden only after the stream is closed and fully flushed.
    fileInfo.Attributes = fileInfo.Attributes | FileAttributes.Hidden;
    fileInfo.Refresh();
    return str;
  }

  private static bool IsInsideFolder(string folder, string path)
  {
    // A trailing separator is forced onto the root so a sibling such as "Temp2" does not pass a
    // prefix check against "Temp"; an empty folder means the current directory.
    string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
    string full = Path.GetFullPath(path);
    // Comparison ignores case, matching Windows file name rules.
    return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
  }

  private void OnClose()
  {
    Messenger.Default.Send<ViewAction>(ViewAction.CancelSecondTipsType, ViewAction.CancelSecondTipsType);
  }

  /// <summary>
  /// Any failure is logged and reported as false, so the completion callback always sees a result
  /// instead of a faulted task.
  /// </summary>
  private bool RunScan()
  {
    try
    {
      return ScanArchive();
    }
    catch (Exception ex)
    {
      ProcessHelper.LogError(ex);
    }
    return false;
  }

  /// <summary>
  /// Failures are logged and turned into a null history; callers must handle null.
  /// </summary>
  private ScanHistory RunImport()
  {
    try
    {
      return ImportHistory();
    }
    catch (Exception ex)
    {
      ProcessHelper.LogError(ex);
    }
    return (ScanHistory) null;
  }

  [Serializable]
  private sealed class CallCache
  {
    public static Func<string, long> parseCache;
    public static readonly ImportViewModel.CallCache instance = new ImportViewModel.CallCache();
  }

  private sealed class ImportResultHolder
  {
    public ScanHistory importedHistory;
  }

  private sealed partial class ImportClosure
  {
    public Task<ScanHistory> importTask;
    public ImportViewModel owner;
  }

  private sealed partial class ScanClosure
  {
    public Task<bool> scanTask;
    public ImportViewModel owner;
  }
}
