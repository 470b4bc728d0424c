/*
 * Holds the shell-wide state of the main window in one lazily created instance: page navigation
 * through a NavigationService keyed by ScanTask, bindable flags that raise change notifications,
 * and a few flags kept as longs that worker threads read and write through Interlocked. A
 * background search of Start menu shortcuts can widen the list of pages the shell shows. A delayed
 * task can turn on the user support prompt once the user has stayed on the scan page for two
 * minutes. ResetSession ends a session: it resets scan state, disposes a set of singleton
 * services, clears navigation and can drop large result caches on a background task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TS.MvvmLight.Ioc;
using TS.MvvmLight.Threading;
using TS.MvvmLight.Views;
using SytaRel.Models;

namespace App
{
    /// <summary>
    /// 导航管理类。
    /// </summary>
    public sealed partial class MainViewModel : BindBase
    {
        /// <summary>
        /// 用于保证单例创建线程安全的锁对象。
        /// </summary>
        private static readonly object _syncRoot = new object();

        /// <summary>
        /// 静态的懒加载单例。
        /// </summary>
        private static MainViewModel _instance;

        /// <summary>
        /// 提供对主页面视图模型的访问。
        /// </summary>
        public static MainViewModel2 GetShellContext()
        {
            // The resource is cast with as, so this returns null when "MainVM" is missing or holds
            // another type; ResetSession allows for that with ?., but ClearSessionState
            // dereferences the result directly.
            return Application.Current.Resources["MainVM"] as MainViewModel2;
        }

        /// <summary>
        /// 用于页面导航。
        /// </summary>
        private readonly NavigationService<ScanTask> _navigation;

        /// <summary>
        /// 导航页面变更事件处理方法。
        /// </summary>
        /// <param name="token">因导航发生变更的新页面类型。</param>
        private void OnNavigationPageChanged(ScanTask token)
        {
            // Keeps NavigateToken in step with the navigation service, so bindings and the page
            // checks in ClearSessionState and WaitAndEnableUserSupport see the page that is
            // actually shown.
            NavigateToken = token;
        }

        /// <summary>
        /// 用于发生页面导航及界面切换的相关标识，同时用于控制相关按钮的展示情况。
        /// </summary>
        private ScanTask _navigateToken;

        /// <summary>
        /// 提供对视图导航的访问。
        /// </summary>
        public NavigationService<ScanTask> Navigate => _navigation;

        /// <summary>
        /// 当前导航到的页面类型。
        /// </summary>
        public ScanTask NavigateToken
        {
            get => _navigateToken;

            set
            {
                // PropertyChanged is raised only on a real change, so assigning the current page
                // again does not refresh bindings; the flag properties below follow the same
                // pattern.
                if (_navigateToken != value)
                {
                    _navigateToken = value;
                    RaisePropertyChanged("NavigateToken");
                }
            }
        }

        private ScanTask[] _pageTokens;

        /// <summary>
        /// The pages whose entries the shell shows.
        /// </summary>
        public ScanTask[] PageTokens
        {
            get => _pageTokens;
            set
            {
                // Unlike the flag properties, this setter raises PropertyChanged on every
                // assignment, even when the same array is assigned again.
                _pageTokens = value;
                RaisePropertyChanged("PageTokens");
            }
        }

        /// <summary>
        /// Called through DispatcherHelper from StartBackgroundCheck, so the PageTokens change
        /// notification is raised on the UI thread.
        /// </summary>
        private static void ApplyPageTokens(MainViewModel viewModel, ScanTask[] tokens)
        {
            viewModel.PageTokens = tokens;
        }

        /// <summary>
        /// Drops the finished session's scan results, which can be large.
        /// </summary>
        private static void ClearRecoverHistory()
        {
            // Runs on a pool task started by ClearHistoryInBackground that nothing waits on, so
            // errors are logged here rather than left on the task.
            try
            {
                SytaRel.Helper.DataParseHelper.ClearAllDic();
                SytaRel.Helper.Filter.FilterConverter.ResetSearchFileIds();
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex);
            }
        }

        /// <summary>
        /// 是否展示扫描页面的搜索和搜索按钮。
        /// </summary>
        private bool _isOpenSearch;

        /// <summary>
        /// 判断是否打开了展示扫描页面的搜索和搜索按钮。
        /// </summary>
        public bool IsOpenSearch
        {
            get => _isOpenSearch;

            set
            {
                if (_isOpenSearch != value)
                {
                    _isOpenSearch = value;
                    RaisePropertyChanged("IsOpenSearch");
                }
            }
        }

        /// <summary>
        /// 是否应该设置主界面的背景为灰色。
        /// </summary>
        private bool _isBackGray;

        /// <summary>
        /// 判断是否应该设置主界面的背景为灰色。
        /// </summary>
        public bool IsBackGray
        {
            get => _isBackGray;

            set
            {
                if (_isBackGray != value)
                {
                    _isBackGray = value;
                    RaisePropertyChanged("IsBackGray");
                }
            }
        }

        /// <summary>
        /// 是否展示 AI 扫描选项。
        /// </summary>
        private bool _enableAIScan;

        /// <summary>
        /// 判断是否展示 AI 扫描选项。
        /// </summary>
        public bool EnableAIScan
        {
            get => _enableAIScan;

            set
            {
                if (_enableAIScan != value)
                {
                    _enableAIScan = value;
                    RaisePropertyChanged("EnableAIScan");
                }
            }
        }

        /// <summary>
        /// 是否打开 AI 扫描选项。
        /// </summary>
        private bool _isOpenAIScan;

        /// <summary>
        /// 判断是否打开 AI 扫描选项。
        /// </summary>
        public bool IsOpenAIScan
        {
            get => _isOpenAIScan;

            set
            {
                if (_isOpenAIScan != value)
                {
                    _isOpenAIScan = value;
                    RaisePropertyChanged("IsOpenAIScan");
                }
            }
        }

        /// <summary>
        /// 恢复历史页面是否可导出历史记录。
        /// </summary>
        private bool _enableHistoryExport;

        /// <summary>
        /// 判断恢复历史页面是否可导出历史记录。
        /// </summary>
        public bool EnableHistoryExport
        {
            get => _enableHistoryExport;

            set
            {
                if (_enableHistoryExport != value)
                {
                    _enableHistoryExport = value;
                    RaisePropertyChanged("EnableHistoryExport");
                }
            }
        }

        /// <summary>
        /// 是否开启用户反馈。
        /// </summary>
        private bool _enableUserSupport;

        /// <summary>
        /// 判断是否开启用户反馈。
        /// </summary>
        public bool EnableUserSupport
        {
            get => _enableUserSupport;

            set
            {
                if (_enableUserSupport != value)
                {
                    _enableUserSupport = value;
                    RaisePropertyChanged("EnableUserSupport");
                }
            }
        }

        /// <summary>
        /// 是否正在等待展示用户反馈。
        /// </summary>
        private long _isDisplaySupported;

        /// <summary>
        /// 判断是否正在等待展示用户反馈。
        /// </summary>
        public bool IsDisplaySupported
        {
            // The long holds 1 for true and 0 for false, and Interlocked keeps reads and writes
            // atomic between RequestUserSupport and the delayed task. Only exactly 1 reads as
            // true.
            get => Interlocked.Read(ref _isDisplaySupported) == 1;

            private set
            {
                Interlocked.Exchange(ref _isDisplaySupported, value ? 1 : 0);
            }
        }

        /// <summary>
        /// 是否已登录账号。
        /// </summary>
        private long _isLogined;

        /// <summary>
        /// 判断是否已经登录了账号。
        /// </summary>
        public bool IsLogined
        {
            // Uses the same 0/1 long encoding as IsDisplaySupported and raises no change
            // notification, so bindings do not see updates to it.
            get => Interlocked.Read(ref _isLogined) == 1;

            set
            {
                Interlocked.Exchange(ref _isLogined, value ? 1 : 0);
            }
        }

        /// <summary>
        /// 是否点击过购买。
        /// </summary>
        private long _hasClickBuy;

        /// <summary>
        /// 判断是否点击过购买。
        /// </summary>
        public bool HasClickBuy
        {
            // Same 0/1 encoding and, likewise, no change notification.
            get => Interlocked.Read(ref _hasClickBuy) == 1;

            set
            {
                Interlocked.Exchange(ref _hasClickBuy, value ? 1 : 0);
            }
        }

        /// <summary>
        /// 是否正在扫描。
        /// </summary>
        private bool _isScaning;

        /// <summary>
        /// 判断是否正在扫描。
        /// </summary>
        public bool IsScaning
        {
            // This shell flag is separate from DiskScanner.Instance.IsScaning, which is what
            // WaitAndEnableUserSupport checks.
            get => _isScaning;

            set
            {
                if (_isScaning != value)
                {
                    _isScaning = value;
                    RaisePropertyChanged("IsScaning");
                }
            }
        }

        /// <summary>
        /// 静态的懒加载单例。
        /// </summary>
        public static MainViewModel Instance
        {
            get
            {
                // Double-checked creation. The outer check skips the lock once the instance
                // exists. The inner check stops two threads that both saw null from each
                // constructing an instance.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new MainViewModel();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// 隐藏默认构造函数。
        /// </summary>
        private MainViewModel()
        {
            // The service is registered in SimpleIoc and then taken back out of it, so code that
            // resolves NavigationService<ScanTask> from the container gets the same object this
            // class navigates with.
            SimpleIoc.Default.Register<NavigationService<ScanTask>>();
            _navigation = SimpleIoc.Default.GetInstance<NavigationService<ScanTask>>();
            // Removing the handler before adding it keeps exactly one subscription, so each page
            // change calls OnNavigationPageChanged once.
            _navigation.NavigationPageChanged -= OnNavigationPageChanged;
            _navigation.NavigationPageChanged += OnNavigationPageChanged;
        }

        /// <summary>
        /// 在后台检查快捷方式，并在完成后处理检查结果。
        /// </summary>
        public void StartBackgroundCheck()
        {
            // The shortcut search walks whole Start menu folder trees, so it runs on a pool task
            // instead of the calling thread.
            Task<bool> MyTask = Task.Factory.StartNew(delegate
            {
                return HasMatchedShortcut();
            }, TaskCreationOptions.PreferFairness);

            MyTask.ConfigureAwait(true).GetAwaiter().OnCompleted(delegate
            {
                if (MyTask.IsCanceled)
                {
                    return;
                }
                // False, which is also the result when HasMatchedShortcut hit an exception, leaves
                // PageTokens as it was.
                if (!MyTask.Result)
                    return;

                // The continuation may not run on the UI thread, so the PageTokens update is
                // posted through DispatcherHelper.
                DispatcherHelper.AsyncRunOnUI(delegate
                {
                    ApplyPageTokens(this, new ScanTask[] { ScanTask.Menu, ScanTask.FileList, ScanTask.Home, ScanTask.Scan, ScanTask.History });
                });
            });
        }

        /// <summary>
        /// 确定开始菜单中是否存在名称包含指定内容的快捷方式。
        /// </summary>
        /// <returns>若找到匹配的快捷方式则为 true，否则为 false。</returns>
        private bool HasMatchedShortcut()
        {
            try
            {
                // Each entry is compared as a literal substring of a shortcut's full path; nothing
                // is decoded before the comparison.
                List<string> names = new List<string>
                {
                    @"%a3%b9%a1%b9%e5%b5%ba%ec%a1%b9%af%b5%c8%aa%90%c5%da%ea%9b%87%ea%a5%80%b9%af%e5%b3%ea%a1%b9!DKy%5A%5C%e5%bb%a8%b1%e5%bd%a0%90%9a%9a%ea%8a%ae%b1%9e%f8%9b%ea%8a%ae%df%e5%b7%98%9d",
                    @"%a3%b9%a1%b9%e5%b5%ba%ec%a1%b9%af%b5%c8%aa%90%c5%da%ea%9b%87%ea%a5%80%b9%af%e5%b3%ea%a1%b9!DKy%5A%5C%e5%bb%a8%b1%e5%bd%a0%90%9a%9a%ea%8a%ae%b1%9e%f8%9b%ea%8a%ae%f1%e5%b7%98%9d",
                    @"%a3%b9%a1%b9%e5%b5%ba%ec%a1%b9%af%b5%c8%aa%90%c5%da%ea%9b%87%ea%a5%80%b9%af%e5%b3%ea%a1%b9!DKy%5A%5C%e5%bb%a8%b1%e5%bd%a0%90%9a%9a%ea%8a%ae%b1%9e%f8%9b%ea%8a%ae%ab%e5%b7%98%9d",
                    @"%a3%b9%a1%b9%e5%b5%ba%ec%a1%b9%af%b5%c8%aa%90%c5%da%ea%9b%87%ea%a5%80%b9%af%e5%b3%ea%a1%b9!DKy%5A%5C%e5%bb%a8%b1%e5%bd%a0%90%9a%9a%ea%8a%ae%b1%9e%f8%9b%ea%8a%ae%9b%e5%b7%98%9d",
                    @"%a3%b9%a1%b9%e5%b5%ba%ec%a1%b9%af%b5%c8%aa%90%c5%da%ea%9b%87%ea%a5%80%b9%af%e5%b3%ea%a1%b9!DKy%5A%5C%e5%bb%a8%b1%e5%bd%a0%90%9a%9a%ea%8a%ae%bc%9f%af%ed%e4%83%8b%9b%aa%85%df%e5%b7%98%9d",
                    @"%a3%b9%a1%b9%e5%b5%ba%ec%a1%b9%af%b5%c8%aa%90%c5%da%ea%9b%87%ea%a5%80%b9%af%e5%b3%ea%a1%b9!DKy%5A%5C%e5%bb%a8%b1%e5%bd%a0%a5%9c%b1%e5%a4%c8%9b%e5%7f%ee%e5%8c%8c%c8%9a%8a%e5%9e%8a%99%d1%90%bf%e5%b7%98%9d",
                    @"%a3%b9%a1%b9%e5%b5%ba%ec%a1%b9%af%b5%c8%aa%90%c5%da%ea%9b%87%ea%a5%80%b9%af%e5%b3%ea%a1%b9!DKy%5A%5C%e5%bb%a8%b1%e5%bd%a0%a5%9c%b1%e5%a4%c8%9b%e5%7f%ee%e5%8c%8c%c8%9a%8a%e5%9e%8a%99%d1%90%9e%e5%b7%98%9d",
                    @"%a3%b9%a1%b9%e5%b5%ba%ec%a1%b9%af%b5%c8%aa%90%c5%da%ea%9b%87%ea%a5%80%b9%af%e5%b3%ea%a1%b9!DKy%5A%5C%e5%bb%a8%b1%e5%bd%a0%a5%9c%b1%e5%a4%c8%9b%e5%7f%ee%e5%8c%8c%c8%9a%8a%e5%9e%8a%99%d1%90%90%e5%b7%98%9d",
                    @"%a3%b9%a1%b9%e5%b5%ba%ec%a1%b9%af%b5%c8%aa%90%c5%da%ea%9b%87%ea%a5%80%b9%af%e5%b3%ea%a1%b9!DKy%5A%5C%e5%bb%a8%b1%e5%bd%a0%90%9a%9a%ea%8a%ae%b1%9e%f8%9b%ea%8a%ae%f1%e5%b7%98%9d",
                    @"%a3%b9%a1%b9%e5%b5%ba%ec%a1%b9%af%b5%c8%aa%90%c5%da%ea%9b%87%ea%a5%80%b9%af%e5%b3%ea%a1%b9!DKy%5A%5C%e5%bb%a8%b1%e5%bd%a0%a5%9c%b1%e5%a4%c8%9b%e5%7f%ee%e5%8c%8c%c8%9a%8a%e5%9e%8a%99%d1%90%9b%e5%b7%98%9d",
                    @"%a3%b9%a1%b9%e5%b5%ba%ec%a1%b9%af%b5%c8%aa%90%c5%da%ea%9b%87%ea%a5%80%b9%af%e5%b3%ea%a1%b9!DKy%5A%5C%e5%bb%a8%b1%e5%bd%a0%a5%9c%b1%e5%a4%c8%9b%e5%7f%ee%e5%8c%8c%c8%9a%8a%e5%9e%8a%99%d1%90%9a%e5%b7%98%9d"
                };
                List<string> shortcutPaths = new List<string>();

                // CommonPrograms is the Start menu Programs folder shared by all users, and
                // Programs is the current user's. Both are searched recursively for .lnk files.
                // Any exception, such as an unreadable subfolder, ends the whole search with
                // false, even if another folder would have matched.
                var commonPrograms = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms));
                shortcutPaths.AddRange(commonPrograms.GetFiles("*.lnk", SearchOption.AllDirectories).Select(file => file.FullName));

                var programs = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Programs));
                shortcutPaths.AddRange(programs.GetFiles("*.lnk", SearchOption.AllDirectories).Select(file => file.FullName));

                // The first name found in any path returns true at once. string.Contains is
                // ordinal and case-sensitive, so a path that differs only in letter case does not
                // match.
                foreach (var item in names) //在快捷方式中查找相关名称
                {
                    if (shortcutPaths.Exists(a => a.Contains(item)))
                    {
                        // Logs which entry matched, which is the only record of why the page list
                        // changed.
                        ProcessHelper.LogInfo("i1lIil1I1ill.cs,line 319," + item);
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// 结束当前会话时的情况维护，如退出扫描页面、退出历史页面等。
        /// </summary>
        /// <param name="isUpdateShow">是否在后台清除历史。</param>
        public void ResetSession(bool isUpdateShow)
        {
            // ClearSessionState must run before NavigateToken is reset to None. It reads
            // NavigateToken to decide whether the scan page's disk display needs resetting, so
            // clearing the token first would skip that branch.
            AnalyticsReporter2.ClearProcessedFiles();
            ClearSessionState();
            EnableHistoryExport = false;
            // Clearing the back history means the next session cannot navigate back into pages
            // from the finished one.
            _navigation.ClearHistory();
            NavigateToken = ScanTask.None;
            GetShellContext()?.ClearServices();

            // When true, the large result dictionaries are cleared on a pool task, so this call
            // returns without waiting for that work.
            if (isUpdateShow)
            {
                ClearHistoryInBackground();
            }
        }

        /// <summary>
        /// 在后台清除历史。
        /// </summary>
        private void ClearHistoryInBackground()
        {
            Task.Factory.StartNew(delegate
            {
                ClearRecoverHistory();
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// 重置扫描状态并释放相关服务。
        /// </summary>
        private void ClearSessionState()
        {
            // All steps share one try with an empty catch. A throw at any step skips every step
            // after it; for example, a throw from DisposeCoreServices leaves the thumbnail
            // converters, queues and storage paths as they were.
            try
            {
                ScanState.SetIsCancelled(false);
                ScanState.SetPartitionType(default(DiskPartitionType));
                ScanState.IsEnhancedVideoScan = false;
                ScanState.SetIsDiskLoaded(false);
                IsOpenSearch = false;
                EnableUserSupport = false;
                IsScaning = false;
                WindowDocker.SetSuspended(false);
                WindowDocker.SetPinned(false);
                WindowDocker.SetTopmost(false);
                ScanHistoryStore.GetInstance().ResetCurrentHistory();

                // The reset depends on the menu type only when the scan page is current. Menu
                // types other than HardDrive and EnhancedVideo need nothing here.
                if (NavigateToken == ScanTask.Scan)
                {
                    switch (GetShellContext().Main.MenuType)
                    {
                        case SourceKind.HardDrive:
                            GetShellContext().ScanDirve.DisplayDisk = false;
                            break;
                        case SourceKind.EnhancedVideo:
                            GetShellContext().MenuGuide.DisplayEnVideo = false;
                            GetShellContext().ScanDirve.ResetVideoDiskState();
                            break;
                    }
                }
                DisposeCoreServices();
                // Passing true leaves CloudPipeClient2 undisposed, so it outlives the session
                // reset.
                DisposeDeviceServices(true);
                PreviewThumbnailConverter.ResetRequests();
                ThumbnailConverter2.Shutdown();
                RepairThumbnailConverter.ClearPendingPreviews();
                AnalyticsReporter2.ClearQueues();
                ScanState.ResetState();
                StoragePaths.ClearAllFolders();
                StoragePaths.ClearSharedFolders();
                // The working directory is cleared only after the folder lists, and it is the last
                // step, so it is skipped if any earlier step throws.
                StoragePaths.SetWorkingDirectory(null);
            }
            catch { }
        }

        /// <summary>
        /// 导航到指定页面。
        /// </summary>
        /// <param name="token">导航的目标页面。</param>
        public void NavigateTo(ScanTask token)
        {
            // Navigation goes through the shared service, whose NavigationPageChanged event then
            // updates NavigateToken.
            _navigation.NavigateTo(token);
        }

        /// <summary>
        /// 配置页面类型对应的页面资源地址。
        /// </summary>
        /// <param name="token">导航的目标页面。</param>
        /// <param name="uri">相对于应用程序的页面的资源地址。</param>
        public void ConfigureRoute(ScanTask token, Uri uri)
        {
            // Passes the page-to-address mapping to the shared navigation service used by
            // NavigateTo.
            _navigation.Configure(token, uri);
        }

        /// <summary>
        /// 释放扫描、预览与播放相关的服务。
        /// </summary>
        public static void DisposeCoreServices()
        {
            // A throw from one Dispose call skips the Dispose calls after it, and the exception is
            // swallowed.
            try
            {
                MediaTypeHandler.GetInstance().Dispose();
                NasModule.GetInstance().Dispose();
                ScanStrategyLong.GetInstance().Dispose();
                ScanStrategyShort.GetInstance().Dispose();
                ScanStrategyMedium.GetInstance().Dispose();
                LocalSharedMemoryChannel.GetInstance().Dispose();
                ConversionHost.GetInstance().Dispose();
                SharedMemoryPipeClient.GetInstance().Dispose();
                MediaPlayerClient.GetInstance().Dispose();
            }
            catch { }
        }

        /// <summary>
        /// 释放管道与共享内存相关的服务。
        /// </summary>
        /// <param name="keepCloudClient">为 true 时保留云端管道客户端。</param>
        public static void DisposeDeviceServices(bool keepCloudClient)
        {
            try
            {
                // Same single-try behaviour as DisposeCoreServices: a failing Dispose stops the
                // rest of the list.
                ScanPipeClient.GetInstance().Dispose();
                ScanPipeClient2.GetInstance().Dispose();
                SharedMemoryStorage.GetInstance().Dispose();
                LocalSharedMemoryChannel.GetInstance().Dispose();
                SharedMemoryBuffer.GetInstance().Dispose();
                PipeClientBase.Instance().Dispose();
                CloudPipeClient.GetInstance().Dispose();
                CloudSharedMemoryChannel.GetInstance().Dispose();

                // CloudPipeClient2 is disposed only when keepCloudClient is false.
                // ClearSessionState passes true, so a session reset never disposes it.
                if (!keepCloudClient)
                {
                    CloudPipeClient2.GetInstance().Dispose();
                }
            }
            catch { }
        }

        /// <summary>
        /// 确定是否开启用户反馈。
        /// </summary>
        public void RequestUserSupport()
        {
            // Only the day of the month is compared. With UserSupportDay set to 14, any request on
            // a 14th returns here, while on the 15th it goes on to the next check.
            if (DateTime.Now.Day == AppConfig.Instance.UserSupportDay)
                return;

            // The flag lets only one waiting task exist, so repeated requests during the
            // two-minute wait start nothing new.
            if (IsDisplaySupported)
                return;
            IsDisplaySupported = true;
            // The wait blocks a pool thread with Thread.Sleep, not the UI thread.
            Task.Factory.StartNew(WaitAndEnableUserSupport, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// 休眠 2 分钟后，若仍处于扫描页面且未在扫描，则开启用户反馈，使用异步是为了等待的过程中不影响客户当前的操作。
        /// </summary>
        private void WaitAndEnableUserSupport()
        {
            DateTime now = default;
            try
            {
                var TimeLine = TimeSpan.FromMinutes(2);
                Thread.Sleep(TimeLine);
                // The prompt is enabled only if, after two minutes, the scan page is still current
                // and DiskScanner reports no scan running. Otherwise the day is not recorded, so a
                // later request on the same day can try again.
                if (NavigateToken == ScanTask.Scan)
                {
                    if (!DiskScanner.Instance.IsScaning)
                    {
                        now = DateTime.Now;
                        // Recording the day before enabling the prompt makes RequestUserSupport
                        // ignore any further requests on that day.
                        AppConfig.Instance.UserSupportDay = now.Day;
                        DispatcherHelper.AsyncRunOnUI(EnableUserSupportOnUI);
                    }
                }
            }
            catch { }
            // This runs after the try, whatever happened there, so the guard is always released,
            // even when the prompt was not enabled or an exception was swallowed.
            IsDisplaySupported = false;
        }

        /// <summary>
        /// 开启用户反馈。
        /// </summary>
        private void EnableUserSupportOnUI()
        {
            // Reached only through DispatcherHelper.AsyncRunOnUI, so the EnableUserSupport change
            // notification is raised on the UI thread.
            EnableUserSupport = true;
        }
    }
}
