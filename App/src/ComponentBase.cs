using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using SytaRel.Helper;
using SytaRel.Models.PipeMsg;

public abstract partial class ComponentBase : PipeClientBase2
{
    private string componentName;
    /// <summary>
    /// Used as the timeout in seconds by RunWithTimeout, so the default is three minutes.
    /// </summary>
    private int priority = 180;
    private readonly object syncRoot = new object();

    /// <summary>
    /// The engine's commands: repair a file, check a file, capture a video frame.
    /// </summary>
    private const int RepairCommand = 1;
    private const int CheckCommand = 2;
    private const int ThumbnailCommand = 3;

    /// <summary>
    /// Both directories sit next to the entry executable, so they need a managed entry assembly.
    /// </summary>
    protected static readonly string CacheDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), RuntimeGuard.dpy(2051073809));
    protected static readonly string BackupDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), RuntimeGuard.dpy(2051073253));

    public override string Name
    {
        get { return PipeClientBase2.DecodeBase64(RuntimeGuard.dpy(2051073259)); }
    }

    /// <summary>
    /// The repair function the engine runs for this component; it names the engine's pipes.
    /// </summary>
    public virtual string FunctionName
    {
        get { return componentName; }
    }

    public virtual string ComponentName()
    {
        return FunctionName;
    }

    private void SetComponentName(string value)
    {
        componentName = value;
    }

    public virtual int Priority
    {
        get { return priority; }
    }

    private void SetPriority(int value)
    {
        priority = value;
    }

    public override string InPipeName()
    {
        // The instance id keeps pipe names apart when several copies run at once.
        return FunctionName + RuntimeGuard.dpy(2051073228) + NativeMethods2.InstanceId;
    }

    public override string OutPipeName()
    {
        return FunctionName + RuntimeGuard.dpy(2051073244) + NativeMethods2.InstanceId;
    }

    public override string ProcessArguments()
    {
        return RuntimeGuard.dpy(2051072848) + FunctionName + RuntimeGuard.dpy(2051076375) + NativeMethods2.InstanceId;
    }

    /// <summary>
    /// Returns the task result, or -100 after a timeout, when the component is disposed; the task
    /// itself is not cancelled.
    /// </summary>
    public int RunWithTimeout(string sourcePath, string targetPath)
    {
        RunContext context = new RunContext();
        context.owner = this;
        context.sourcePath = sourcePath;
        context.targetPath = targetPath;
        Task<int> task = Task.Factory.StartNew<int>(new Func<int>(context.SendRepairCommand), TaskCreationOptions.PreferFairness);
        if (task.Wait(TimeSpan.FromSeconds(Priority)))
        {
            return task.Result;
        }
        Dispose();
        return -100;
    }

    /// <summary>
    /// Asks the engine to check a file without repairing it; 1 means it is damaged.
    /// </summary>
    public int CheckFile(string filePath)
    {
        return SendCommand(CheckCommand, filePath);
    }

    /// <summary>
    /// Asks the engine for the frame of a video at the given second, written as an image to
    /// thumbnailPath.
    /// </summary>
    public int CaptureThumbnail(string videoPath, string thumbnailPath, int second)
    {
        return SendCommand(ThumbnailCommand, videoPath, thumbnailPath, second.ToString());
    }

    /// <summary>
    /// Sends the engine a command with its arguments and returns the code of its reply; -1 when
    /// the engine could not be started or did not answer.
    /// </summary>
    private int SendCommand(int command, params string[] arguments)
    {
        string request = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string[]> { Cmd = command, Data = arguments });
        PipeMsg<string> reply = SendRequest<PipeMsg<string>>(request);
        return reply == null ? -1 : reply.Code;
    }

    /// <summary>
    /// Renames every file in the directory to a numbered name keeping its extension, in GetFiles
    /// order, which is not guaranteed sorted.
    /// </summary>
    public static bool RenameFiles(string directory, out string firstFile, out int count)
    {
        count = 0;
        firstFile = string.Empty;
        if (Directory.Exists(directory))
        {
            string[] files = Directory.GetFiles(directory);
            if (files != null && files.Length != 0)
            {
                string[] targets = new string[files.Length];
                for (int i = 0; i < files.Length; i++)
                {
                    string extension = Path.GetExtension(files[i]);
                    string newPath = Path.Combine(directory, string.Format(RuntimeGuard.dpy(2051073197), i + 1, extension));
                    targets[i] = newPath;
                    // Skips files already carrying their target name; others first move to a
                    // temporary name so no target name is still held by a later file.
                    if (files[i] != newPath)
                    {
                        string tempPath = Path.Combine(directory, Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + extension);
                        Directory.Move(files[i], tempPath);
                        files[i] = tempPath;
                    }
                }
                for (int i = 0; i < files.Length; i++)
                {
                    if (files[i] != targets[i])
                    {
                        Directory.Move(files[i], targets[i]);
                        files[i] = targets[i];
                    }
                }
                // Reports the count and the first file's new path; empty or missing directories
                // return false.
                count = files.Length;
                firstFile = files[0];
                return true;
            }
        }
        return false;
    }

    public static bool TryGetFirstFile(string directory, out string firstFile)
    {
        firstFile = string.Empty;
        if (Directory.Exists(directory))
        {
            string[] files = Directory.GetFiles(directory);
            if (files != null && files.Length != 0)
            {
                firstFile = files[0];
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Overwrites existing targets; the target directory must already exist.
    /// </summary>
    public static void CopyFilesNumbered(string sourceDirectory, string targetDirectory, string prefix)
    {
        if (Directory.Exists(sourceDirectory))
        {
            string[] files = Directory.GetFiles(sourceDirectory);
            if (files != null && files.Length != 0)
            {
                for (int i = 0; i < files.Length; i++)
                {
                    string extension = Path.GetExtension(files[i]);
                    string newPath = Path.Combine(targetDirectory, string.Format(RuntimeGuard.dpy(2051073211), prefix, i + 1, extension));
                    File.Copy(files[i], newPath, true);
                }
            }
        }
    }

    /// <summary>
    /// Only the first subdirectory is tried; code stays 1 whatever the outcome.
    /// </summary>
    public bool TryFindSubdirectory(string directory, string target, out int code)
    {
        code = 1;
        if (Directory.Exists(directory))
        {
            string[] directories = Directory.GetDirectories(directory);
            if (directories != null && directories.Length != 0 && ArchiveUtilities.BuildLaunchCommand(directories[0], target, string.Empty))
            {
                return true;
            }
        }
        return false;
    }

    private sealed partial class RunContext
    {
        public ComponentBase owner;
        public string sourcePath;
        public string targetPath;

        /// <summary>
        /// Sends the engine the file to repair and where to write the result, and returns the
        /// code of its reply; -1 when the engine could not be started or did not answer.
        /// </summary>
        public int SendRepairCommand()
        {
            return owner.SendCommand(RepairCommand, sourcePath, targetPath);
        }
    }
}
