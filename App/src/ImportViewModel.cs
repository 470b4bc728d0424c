/*
 * Backs a dialog that either exports the current scan history to a zip or imports one back;
 * HistoryStatus selects which when the view loads. Either job runs on a long-running task and
 * reports Progress as a percentage. When the task ends, a continuation sets HistoryStatus to a
 * success or failure value, and a successful import also hands the restored ScanHistory to
 * ImportCompleted. The import extracts every entry except the record into the temp folder and
 * repoints the record at the extracted copies.
 */
using App;
using SharpCompress.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SharpCompress.Readers;
using SharpCompress.Writers.Zip;
using SytaRel.Helper;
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

  private void OnLoaded()
  {
    // The default status value starts an export and Importing starts an import; any other status
    // does nothing.
    if (HistoryStatus == default(TransferStatus))
    {
      ImportViewModel.ScanClosure scanClosure = new ImportViewModel.ScanClosure();
      scanClosure.owner = this;
      scanClosure.scanTask = Task.Factory.StartNew<bool>(new Func<bool>(RunScan), TaskCreationOptions.LongRunning);
      // ConfigureAwait(true) runs the completion on the context that called OnLoaded, so status
      // changes reach bound properties there. The closure keeps the task because the completion
      // reads its Result.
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
  /// Adds each chunk to the shared bytesRead, so Progress covers the whole import and not just this
  /// entry. For example, after 3 MiB against a totalSize of 12 MiB, Progress is 25. The finished
  /// file is marked hidden.
  /// </summary>
  private string ExtractEntry(EntryStream entryStream, string fileName, ref long bytesRead, double totalSize)
  {
    string tempFolder = StoragePaths.GetTempFolder();
    string str = Path.Combine(tempFolder, fileName);
    // An entry key containing .. or a rooted path could resolve outside tempFolder. Such an entry
    // stops the whole import with an IOException.
    if (!IsInsideFolder(tempFolder, str))
      throw new IOException("Archive entry path is outside the extraction folder: " + fileName);
    if (File.Exists(str))
      File.Delete(str);
    FileStream fileStream = new FileStream(str, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
    try
    {
      int count = 0;
      byte[] buffer = new byte[1048576];
      while ((count = entryStream.Read(buffer, 0, buffer.Length)) > 0)
      {
        bytesRead += (long) count;
        fileStream.Write(buffer, 0, count);
        // A failing progress update is ignored so that it cannot stop the copy.
        try
        {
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
    fileInfo.Attributes = fileInfo.Attributes | FileAttributes.Hidden;
    fileInfo.Refresh();
    return str;
  }

  /// <summary>
  /// Compares full paths against the root with a trailing separator added. For example, C:\Temp\x
  /// matches C:\Temp\ but C:\TempOther\x does not. Case is ignored, and an empty folder means the
  /// current directory.
  /// </summary>
  private static bool IsInsideFolder(string folder, string path)
  {
    string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
    string full = Path.GetFullPath(path);
    return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
  }

  private void OnClose()
  {
    // Closing is left to whoever listens for CancelSecondTipsType; the value is used as both the
    // message and the token.
    Messenger.Default.Send<ViewAction>(ViewAction.CancelSecondTipsType, ViewAction.CancelSecondTipsType);
  }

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
  /// Any exception, including the invalid-archive error from ImportHistory, is logged and becomes
  /// null, which the completion reports as ImportFailed.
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

  /// <summary>
  /// Export: writes the current scan's record and its result archives (normal and deep) into one
  /// zip at FilePath. The record is the first entry, so an import knows what follows.
  /// </summary>
  private bool ScanArchive()
  {
    ScanHistory history = ScanHistoryStore.GetInstance().GetCurrentHistory();
    if (history == null || string.IsNullOrWhiteSpace(FilePath))
      return false;
    // Only paths that are set and exist are exported. With no deep archive just one file goes in,
    // and with neither file the export fails.
    List<string> files = new[] { history.SaveFilePath, history.DeepFilePath }.Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path)).ToList();
    if (files.Count == 0)
      return false;
    // The size delegate is cached in a static field, so later calls reuse it. Progress counts
    // archive bytes only; for example, files of 30 MB and 10 MB give 75 after the first and 100
    // after the second.
    double totalSize = files.Sum(CallCache.parseCache ?? (CallCache.parseCache = path => new FileInfo(path).Length));
    long bytesWritten = 0L;
    ZipWriterOptions options = new ZipWriterOptions(CompressionType.Deflate);
    options.ArchiveEncoding.Default = Encoding.UTF8;
    using (FileStream stream = new FileStream(FilePath, FileMode.Create, FileAccess.Write, FileShare.None))
    using (ZipWriter writer = new ZipWriter(stream, options))
    {
      // The JSON keeps the original paths, and ImportHistory finds the extracted archives by those
      // paths' file names.
      using (MemoryStream record = new MemoryStream(Encoding.UTF8.GetBytes(SerializableHelper.JsonSerialize(history))))
        writer.Write(HistoryEntryName, record, DateTime.Now);
      foreach (string path in files)
      {
        using (FileStream source = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
          writer.Write(Path.GetFileName(path), source, DateTime.Now);
        bytesWritten += new FileInfo(path).Length;
        Progress = bytesWritten / totalSize * 100.0;
      }
    }
    return true;
  }

  /// <summary>
  /// Import: extracts an exported zip into the temp folder and returns its record pointing at the
  /// extracted archives. An archive without a readable record, or without its result archive,
  /// fails.
  /// </summary>
  private ScanHistory ImportHistory()
  {
    ImportViewModel.ImportResultHolder holder = new ImportViewModel.ImportResultHolder();
    // Maps entry name to extracted path with case ignored. If the zip repeats a name, the last
    // entry wins.
    Dictionary<string, string> extracted = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    long bytesRead = 0L;
    double totalSize = new FileInfo(FilePath).Length;
    ReaderOptions options = new ReaderOptions();
    options.ArchiveEncoding.Default = Encoding.UTF8;
    using (FileStream stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
    using (IReader reader = ReaderFactory.Open(stream, options))
    {
      while (reader.MoveToNextEntry())
      {
        if (reader.Entry.IsDirectory)
          continue;
        using (EntryStream entryStream = reader.OpenEntryStream())
        {
          // The record is parsed in memory and never written to disk.
          if (reader.Entry.Key == HistoryEntryName)
          {
            using (StreamReader text = new StreamReader(entryStream, Encoding.UTF8))
              holder.importedHistory = SerializableHelper.JsonDerialize<ScanHistory>(text.ReadToEnd());
          }
          else
          {
            extracted[reader.Entry.Key] = ExtractEntry(entryStream, reader.Entry.Key, ref bytesRead, totalSize);
          }
        }
      }
    }
    ScanHistory history = holder.importedHistory;
    // Matching is by file name only. For example, a SaveFilePath of D:\scans\a.dat needs an entry
    // named a.dat, or the import throws.
    if (history == null || string.IsNullOrWhiteSpace(history.SaveFilePath) || !extracted.TryGetValue(Path.GetFileName(history.SaveFilePath), out string savePath))
      throw new InvalidDataException("Not an exported scan history: " + FilePath);
    history.SaveFilePath = savePath;
    // A missing deep archive is not an error; DeepFilePath then becomes null.
    history.DeepFilePath = !string.IsNullOrWhiteSpace(history.DeepFilePath) && extracted.TryGetValue(Path.GetFileName(history.DeepFilePath), out string deepPath) ? deepPath : null;
    history.Source = HisSource.History;
    return history;
  }

  private const string HistoryEntryName = "history.json";

  /// <summary>
  /// Holds the size delegate that ScanArchive creates on first use.
  /// </summary>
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

    /// <summary>
    /// By this point RunImport has finished, and because it catches its own exceptions, Result
    /// yields a history or null.
    /// </summary>
    public void OnImportCompleted()
    {
      ScanHistory history = importTask.Result;
      owner.HistoryStatus = history != null ? TransferStatus.ImportSuccess : TransferStatus.ImportFailed;
      if (history != null)
        owner.ImportCompleted?.Invoke(history);
    }
  }

  private sealed partial class ScanClosure
  {
    public Task<bool> scanTask;
    public ImportViewModel owner;

    public void OnScanCompleted()
    {
      owner.HistoryStatus = scanTask.Result ? TransferStatus.ExportSuccess : TransferStatus.ExportFailed;
    }
  }
}
