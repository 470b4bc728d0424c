#pragma warning disable 1591


namespace App {
    public sealed class ThicknessConverter : System.Windows.Data.IValueConverter{
        
        
        #line 126 "..\..\TheBookOfSecretsV4\Resources\Resource.xaml"
        private int multiplier;
        
        /// <summary>
        /// Margin
        /// </summary>
        public int Multiplier {
            get {
                return this.multiplier;
            }
            
            set {
                this.multiplier = value;
            }
        }
        
        /// <summary>
        /// Convert
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            try {
                if ((value == null))
                {
                    return System.Windows.Data.Binding.DoNothing;
                }
                double margin = ((double)(((this.Multiplier * (ushort)value) 
                            * -1)));
                return new System.Windows.Thickness(margin, 0.0D, 0.0D, 0.0D);
            }
            catch {
            }
            return System.Windows.Data.Binding.DoNothing;
        }
        
        /// <summary>
        /// ConvertBack
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return System.Windows.Data.Binding.DoNothing;
        }
    }

    /// <summary>
    /// RadioBool
    /// </summary>
    public sealed class EqualityConverter : System.Windows.Data.IValueConverter{
        
        /// <summary>
        /// Convert
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            try {
                if (((value == null)
                            || (parameter == null)))
                {
                    return System.Windows.Data.Binding.DoNothing;
                }
                return (value.GetType() == parameter.GetType()) ? value.Equals(parameter) : value.Equals(System.Convert.ChangeType(parameter, value.GetType(), System.Globalization.CultureInfo.InvariantCulture));
            }
            catch {
            }
            return System.Windows.Data.Binding.DoNothing;
        }
        
        /// <summary>
        /// ConvertBack
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            try {
                if (((value == null)
                            || (parameter == null)))
                {
                    return System.Windows.Data.Binding.DoNothing;
                }
                if ((((bool)(value)) == false))
                {
                    return System.Windows.Data.Binding.DoNothing;
                }
                return (parameter.GetType() == targetType) ? parameter : System.Convert.ChangeType(parameter, targetType, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch {
            }
            return System.Windows.Data.Binding.DoNothing;
        }
    }

    /// <summary>
    /// ConvertBindingKey
    /// </summary>
    public sealed class ContactConverter : System.Windows.Data.IValueConverter{
        
        /// <summary>
        /// Convert
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            try {
                SytaRel.Models.DiskFile dk = value as SytaRel.Models.DiskFile;
                if (((dk == null) 
                            || ((dk.ScanType != SytaRel.Models.FileScanType.FolderContact) 
                            || string.IsNullOrWhiteSpace(dk.Key))))
                {
                    return new SytaRel.Models.Cloud.ContactBase();
                }
                else
                {
                    return SytaRel.Helper.SerializableHelper.JsonDerialize<SytaRel.Models.Cloud.ContactBase>(dk.Key);
                }
            }
            catch (System.Exception ) {
            }
            return new SytaRel.Models.Cloud.ContactBase();
        }
        
        /// <summary>
        /// ConvertBack
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}



namespace App {
    /// <summary>
    /// ConfirmationDialog
    /// </summary>
    public sealed partial class MessageDialog2 : System.Windows.Window {
        
        private bool result;
        
        
        public MessageDialog2() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// ConfirmationDialog
        /// </summary>
        public static bool Show(string message, string title, string okText, string cancelText, System.Windows.Media.ImageSource image) {
            try {
                App.MessageDialog2 frm = new App.MessageDialog2();
                DialogHelper.CenterWindow(frm);
                frm.iconImage.Source = image;
                frm.messageText.Text = message;
                frm.titleText.Text = title;
                frm.okButton.Content = okText;
                frm.okButton.Visibility = (!string.IsNullOrEmpty(okText)) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                frm.cancelButton.Content = cancelText;
                frm.cancelButton.Visibility = string.IsNullOrEmpty(cancelText) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                frm.ShowDialog();
                return frm.result;
            }
            catch {
            }
            return false;
        }
        
        /// <summary>
        /// ConfirmationDialog
        /// </summary>
        public static bool Show(string message, string title, string okText, string cancelText, System.Windows.Media.ImageSource image, MessageDialog2 frm) {
            try {
                DialogHelper.CenterWindow(frm);
                frm.iconImage.Source = image;
                frm.messageText.Text = message;
                frm.titleText.Text = title;
                frm.okButton.Content = okText;
                frm.okButton.Visibility = (!string.IsNullOrEmpty(okText)) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                frm.cancelButton.Content = cancelText;
                frm.cancelButton.Visibility = string.IsNullOrEmpty(cancelText) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                frm.ShowDialog();
                return frm.result;
            }
            catch {
            }
            return false;
        }
        
        /// <summary>
        /// Cancel
        /// </summary>
        private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e) {
            this.result = false;
            this.Close();
        }
        
        /// <summary>
        /// Submit
        /// </summary>
        private void OnOkClick(object sender, System.Windows.RoutedEventArgs e) {
            this.result = true;
            this.Close();
        }
    }
}



namespace App {
    /// <summary>
    /// App
    /// </summary>
    public sealed partial class App2 : System.Windows.Application {
        
        internal static readonly System.Threading.Mutex instanceMutex;
        
        static App2() {
            try {
                System.Threading.Mutex mt = new System.Threading.Mutex(true, "TheBookOfSecretsV4.exe");
                App.App2.instanceMutex = mt;
            }
            catch {
            }
        }
        
        protected override void OnStartup(System.Windows.StartupEventArgs e) {
            this.RunEntry(e.Args);
        }
        
        /// <summary>
        /// Reads the program's title and version, sets up logging and crash handling and the
        /// embedded-assembly resolver, stops when the deployed files fail their check, ends
        /// instances left behind, sets the working folder, starts the settings
        /// update and the analytics channel, then the UI dispatcher, language and theme before the main window shows.
        /// </summary>
        private void RunEntry(string[] args) {
            ScanState.StartTime = System.DateTime.UtcNow;
            AppInfo.Instance.Initialize();
            this.RegisterExceptionHandlers();
            System.AppDomain.CurrentDomain.AssemblyResolve += this.ResolveEmbeddedAssembly;
            if (!ExceptionFilters.CheckDeployedFiles()) {
                this.Shutdown();
                return;
            }
            this.KillOtherInstances();
            StoragePaths.SetWorkingDirectory(null);
            ConfigManager.CheckForUpdates();
            AnalyticsReporter.InitializeChannel(TSCommon.PidProvider.Instance().GetPID().ToString(), System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
            TS.MvvmLight.Threading.DispatcherHelper.Initialize();
            LanguageSettings.Instance.InitLanguage();
            ThemeManager.Instance.LoadTheme();
        }
        
        private System.Reflection.Assembly ResolveEmbeddedAssembly(object sender, System.ResolveEventArgs e) {
            try {
                if ((e.Name.Contains(RuntimeGuard.dpy(2051031144))
                            && (e.Name.Contains("RadLang") == false)))
                {
                    System.Windows.Resources.StreamResourceInfo streamInfo = System.Windows.Application.GetResourceStream(new System.Uri(RuntimeGuard.dpy(2051031124), System.UriKind.Absolute));
                    if ((streamInfo != null))
                    {
                        using (System.IO.Stream stream = streamInfo.Stream) {
                            byte[] buffer = new byte[streamInfo.Stream.Length];
                            streamInfo.Stream.Read(buffer, 0, buffer.Length);
                            return System.Reflection.Assembly.Load(buffer);
                        }
                    }
                }
            }
            catch (System.Exception ) {
            }
            return null;
        }
        
        private void KillOtherInstances() {
            try {
                System.Diagnostics.Process current = System.Diagnostics.Process.GetCurrentProcess();
                System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(current.ProcessName);
                for (int i = 0; (i < processes.Length); i = (i + 1)) {
                    System.Diagnostics.Process process = processes[i];
                    if ((process.Id != current.Id)) {
                        try {
                            process.Kill();
                        }
                        catch {
                        }
                    }
                }
            }
            catch {
            }
        }

        [System.Security.SecurityCritical()]
        [System.Security.SuppressUnmanagedCodeSecurity()]
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected override void OnExit(System.Windows.ExitEventArgs e) {
            try {
                App.App2.ReleaseInstanceMutex();
                try {
                    if ((ActivityManager.Instance.IsSaved == false)) {
                        ActivityManager.Instance.IsSaved = true;
                        SytaRel.Models.ReInfo.Instance.Save();
                    }
                }
                catch {
                }
                System.TimeSpan duration = (System.DateTime.UtcNow - ScanState.StartTime);
                string time = SizeFormatter.FormatPlain(duration.TotalMinutes, 2);
                AnalyticsReporter.ReportActionWithExit(EventCategory.Application, AnalyticsEvent.ApplicationClose1, time, false);
                AnalyticsReporter2.ReportCorePublicModule(false);
                ProcessHelper.LogInfo(AppInfo.Instance.Title + " 已关闭");
                System.Threading.Thread.Sleep(2000);
                NativeMethods.ReleaseKeepAwake();
                StoragePaths.ClearAllFolders();
                MainViewModel.DisposeCoreServices();
                MainViewModel.DisposeDeviceServices(false);
                TaskbarProgress.InvokeUpdate();
                SytaRel.Utils.FileSystemTools.SetEnabled(true);
            }
            catch (System.Exception ex) {
                ProcessHelper.LogError(ex, "退出程序异常:");
            }
            finally {
                ProcessHelper.LogInfo("退出程序.");
                base.OnExit(e);
            }
        }

        [System.Security.SecurityCritical()]
        [System.Security.SuppressUnmanagedCodeSecurity()]
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        private void RegisterExceptionHandlers() {
            this.DispatcherUnhandledException += this.OnDispatcherUnhandledException;
            System.AppDomain.CurrentDomain.UnhandledException += this.OnDomainUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += this.OnUnobservedTaskException;
            ProcessHelper.LogInfo("主程序异常捕获.");
            try {
                BugSplat.CrashReporter.Init("TheBookOfSecretsV4", "https://DATABASE_NAME.bugsplat.com/post/dotnet/default.aspx", AppInfo.Instance.Version);
                BugSplat.CrashReporter.QuietMode = true;
                BugSplat.CrashReporter.ExitOnError = false;
                BugSplat.CrashReporter.exceptionHandled += this.OnCrashReported;
            }
            catch (System.Exception ex) {
                ProcessHelper.LogError(ex, "BugSplat初始化异常:");
            }
            try {
                string arch = ((System.IntPtr.Size == 4) ? "x86" : "x64");
                ProcessHelper.LogSystemInfo();
                ProcessHelper.LogInfo(string.Format("程序：{0}，{1}，版本：{2}，系统：{3}，{4}，语言：{5}", new object[] {
                                            AppInfo.Instance.Title,
                                            AppInfo.Instance.Trademark,
                                            AppInfo.Instance.Version,
                                            System.Environment.OSVersion.Version,
                                            arch,
                                            System.Globalization.CultureInfo.InstalledUICulture.Name}));
            }
            catch {
            }
        }

        [System.Security.SecurityCritical()]
        [System.Security.SuppressUnmanagedCodeSecurity()]
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        private void OnCrashReported(System.Exception ex) {
            try {
                ProcessHelper.LogFatal(ex);
                App.App2.LogException(ex);
                if ((ex.TargetSite != null)) {
                    string title = ex.TargetSite.Name;
                    BugSplat.CrashReporter.UserDescription = title;
                }
                System.Collections.Generic.List<string> exs = new System.Collections.Generic.List<string>();
                string dir = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "BugSplat");
                if (System.IO.Directory.Exists(dir)) {
                    exs = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(System.IO.Directory.GetFiles(dir, "*.Exe", System.IO.SearchOption.AllDirectories), 
                                App.App2.DelegateCache.cachedFilter ?? (App.App2.DelegateCache.cachedFilter = new System.Func<string, bool>(App.App2.DelegateCache.Instance.IsWrittenThisRun))));
                }
                BugSplat.CrashReporter.AdditionalFiles = exs;
                DialogHelper.ShowMessageAsync(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051032826)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051032787)), null, NoticeType.Error);
            }
            catch {
            }
        }

        [System.Security.SecurityCritical()]
        [System.Security.SuppressUnmanagedCodeSecurity()]
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            App.App2.DispatcherErrorContext context = new App.App2.DispatcherErrorContext();
            context.sender = sender;
            context.args = e;
            e.Handled = true;
            if (ExceptionFilters.IsRepeatedFailure(e.Exception)) {
                return;
            }
            else if ((ExceptionFilters.IsKnownErrorMessage(e.Exception) || ExceptionFilters.IsKnownErrorMessage(e.Exception.InnerException))) {
                ProcessHelper.LogError(e.Exception);
                return;
            }
            else if ((e.Exception is System.Runtime.InteropServices.COMException)) {
                if ((((System.Runtime.InteropServices.COMException)(e.Exception)).ErrorCode == -2147221040)) {
                    ProcessHelper.LogError(e.Exception);
                    return;
                }
            }
            if ((e.Exception is System.OutOfMemoryException)) {
                ProcessHelper.LogError(e.Exception);
                DialogHelper.ShowMessageAsync(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051032756)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051032720)), null, NoticeType.Error);
                return;
            }
            TS.MvvmLight.Threading.DispatcherHelper.SyncRunOnUI(new System.Action(context.LogDispatcherException));
        }

        [System.Security.SecurityCritical()]
        [System.Security.SuppressUnmanagedCodeSecurity()]
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        private void OnDomainUnhandledException(object sender, System.UnhandledExceptionEventArgs e) {
            App.App2.DomainErrorContext context = new App.App2.DomainErrorContext();
            context.sender = sender;
            context.args = e;
            if ((e.ExceptionObject is System.Threading.ThreadAbortException)) {
                return;
            }
            else if ((ExceptionFilters.IsRepeatedFailure(e.ExceptionObject as System.Exception) || ExceptionFilters.IsKnownErrorMessage(e.ExceptionObject as System.Exception))) {
                return;
            }
            if ((e.ExceptionObject is System.OutOfMemoryException)) {
                ProcessHelper.LogError(e.ExceptionObject as System.Exception);
                DialogHelper.ShowMessageAsync(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051032756)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051032720)), null, NoticeType.Error);
                return;
            }
            TS.MvvmLight.Threading.DispatcherHelper.SyncRunOnUI(new System.Action(context.LogDomainException));
        }

        [System.Security.SecurityCritical()]
        [System.Security.SuppressUnmanagedCodeSecurity()]
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        private void OnUnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e) {
            ProcessHelper.LogInfo(e.Exception);
        }

        /// <summary>
        /// 异常记录
        /// </summary>
        private static void LogException(System.Exception ex) {
            try {
                if ((ex == null)) {
                    return;
                }
                if ((ex is System.OutOfMemoryException)) {
                    ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051032672));
                }
                ProcessHelper.LogSystemInfo();
            }
            catch {
            }
        }

        private static void ReleaseInstanceMutex() {
            try {
                if ((App.App2.instanceMutex != null)) {
                    App.App2.instanceMutex.ReleaseMutex();
                }
                if ((App.App2.instanceMutex != null)) {
                    App.App2.instanceMutex.Dispose();
                }
            }
            catch {
                return;
            }
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main() {
            if (!ThreadHelpers.IsRunningInstance())
            {
                return;
            }
            App.App2 app = new App.App2();
            app.InitializeComponent();
            int result = app.Run();
        }

        [System.Serializable]
        private sealed partial class DelegateCache {
            public static System.Func<string, bool> cachedFilter;
            public static readonly App.App2.DelegateCache Instance = new App.App2.DelegateCache();

            /// <summary>
            /// The crash report takes the files written during this run.
            /// </summary>
            internal bool IsWrittenThisRun(string path) {
                return System.IO.File.GetLastWriteTimeUtc(path) >= ScanState.StartTime;
            }
        }

        private sealed partial class DispatcherErrorContext {
            public object sender;
            public System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args;

            internal void LogDispatcherException() {
                ProcessHelper.LogError(this.args.Exception);
                App.App2.LogException(this.args.Exception);
            }
        }

        private sealed partial class DomainErrorContext {
            public object sender;
            public System.UnhandledExceptionEventArgs args;

            internal void LogDomainException() {
                System.Exception ex = this.args.ExceptionObject as System.Exception;
                ProcessHelper.LogFatal(ex);
                App.App2.LogException(ex);
            }
        }
    }
}



namespace App {
    /// <summary>
    /// DetailFileCalendarUC
    /// </summary>
    public sealed class CalendarConverter : System.Windows.Data.IValueConverter{
        
        /// <summary>
        /// Convert
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            try {
                SytaRel.Models.DiskFile dk = value as SytaRel.Models.DiskFile;
                if (((dk == null) 
                            || ((dk.ScanType != SytaRel.Models.FileScanType.FolderCalendar) 
                            || string.IsNullOrWhiteSpace(dk.Key))))
                {
                    return new SytaRel.Models.Cloud.CalendarContent();
                }
                else
                {
                    return SytaRel.Helper.SerializableHelper.JsonDerialize<SytaRel.Models.Cloud.CalendarContent>(dk.Key);
                }
            }
            catch (System.Exception ) {
            }
            return new SytaRel.Models.Cloud.CalendarContent();
        }
        
        /// <summary>
        /// ConvertBack
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}



namespace App {
    /// <summary>
    /// _ctlSelectLabelPage
    /// </summary>
    public sealed class DashboardPage : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector {
        
        #line 22 "..\..\TheBookOfSecretsV4\SubPage\_ctlSelectLabelPage.xaml"
        internal App.DashboardPage rootPage;
        
        #line default
        #line hidden
        
        
        #line 30 "..\..\TheBookOfSecretsV4\SubPage\_ctlSelectLabelPage.xaml"
        internal System.Windows.Controls.Grid headerGrid;
        
        #line default
        #line hidden
        
        
        #line 228 "..\..\TheBookOfSecretsV4\SubPage\_ctlSelectLabelPage.xaml"
        internal System.Windows.Controls.Grid contentGrid;
        
        #line default
        #line hidden
        
        
        #line 229 "..\..\TheBookOfSecretsV4\SubPage\_ctlSelectLabelPage.xaml"
        internal System.Windows.Controls.Grid sidebarGrid;
        
        #line default
        #line hidden
        
        
        #line 232 "..\..\TheBookOfSecretsV4\SubPage\_ctlSelectLabelPage.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton menuToggle;
        
        #line default
        #line hidden
        
        
        #line 259 "..\..\TheBookOfSecretsV4\SubPage\_ctlSelectLabelPage.xaml"
        internal System.Windows.Controls.Grid footerGrid;
        
        #line default
        #line hidden
        
        private bool contentLoaded;
        
        public DashboardPage() {
            this.InitializeComponent();
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/TheBookOfSecretsV4;component/subpage/_ctlselectlabelpage.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\TheBookOfSecretsV4\SubPage\_ctlSelectLabelPage.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        /// <summary>
        /// Connect
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.rootPage = ((App.DashboardPage)(target));
            return;
            case 2:
            this.headerGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.contentGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 4:
            this.sidebarGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 5:
            this.menuToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            return;
            case 6:
            this.footerGrid = ((System.Windows.Controls.Grid)(target));
            return;
            }
            this.contentLoaded = true;
        }
    }
}



namespace App {
    /// <summary>
    /// LabelDataTemplateSelector
    /// </summary>
    public sealed class LabelTemplateSelector : System.Windows.Controls.DataTemplateSelector{
        
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container) {
            try {
                SytaRel.Models.Cloud.NoteLabelField feild = item as SytaRel.Models.Cloud.NoteLabelField;
                if ((feild == null)) {
                    return null;
                }
                System.Windows.FrameworkElement element = container as System.Windows.FrameworkElement;
                if (((string.IsNullOrWhiteSpace(feild.Field) == false) 
                            && System.IO.File.Exists(feild.Field)))
                {
                    switch (SytaRel.Helper.DataParseHelper.GetFolderType(feild.Label)) {
                        case SytaRel.Models.FolderType.Calendar:
                            return element.FindResource("ctlFolderCalendarCardFT") as System.Windows.DataTemplate;
                        case SytaRel.Models.FolderType.Contact:
                            return element.FindResource("ctlFolderContactCardFT") as System.Windows.DataTemplate;
                        default:
                            return element.FindResource("ctlNoteCardFT") as System.Windows.DataTemplate;
                    }
                }
                else
                {
                    return element.FindResource("ctlNoteCardFT") as System.Windows.DataTemplate;
                }
            }
            catch (System.Exception ) {
            }
            return null;
        }
    }
}



#pragma warning restore 1591
