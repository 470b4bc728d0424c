using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using TS.MvvmLight;
using TS.MvvmLight.Threading;

namespace App
{
    public sealed partial class AppInfo : BindBase
    {
        /// <summary>
        /// Created once, when the type is first used, and shared by all callers through Instance;
        /// its values stay at their field defaults until Initialize runs.
        /// </summary>
        private static readonly AppInfo _instance = new AppInfo();

        private string _Title = string.Empty;
        private string _Trademark = string.Empty;
        private string _Copyright = string.Empty;
        private string _Version = string.Empty;
        private string _Version3 = string.Empty;
        /// <summary>
        /// Defaults to construction time; Initialize replaces it with the last write time of the
        /// entry assembly's file.
        /// </summary>
        private DateTime _ReleaseTime = DateTime.Now;

        private bool _IsNXZ;
        private bool _IsNXZ360;
        private bool _IsNXZEvritra;
        private bool _IsUltFone;
        private bool _Is4DDiG;
        private bool _Is4DDiGFree;
        private bool _IsMicroStore;
        private bool _IsUltdataAC3;

        private string _IphoneProduct;
        private long _FreeShareSize;
        private long _FreeUsedSize;
        /// <summary>
        /// The size the free edition may recover: the default size, plus FreeShareSize once shared.
        /// </summary>
        private long _FreeRecoveryedTotalSize;
        /// <summary>
        /// Kept as a long holding 1 or 0 so it can go through Interlocked, which has no bool
        /// overload.
        /// </summary>
        private long _IsFreeShared;
        private bool _IsShowFreeBuy;

        public static AppInfo Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// True only when none of IsUltFone, IsNXZ, IsMicroStore and IsUltdataAC3 is set; it reads
        /// the flags live, so its value means something only after Initialize.
        /// </summary>
        public bool HasFileRepairSubProduct => !IsUltFone && !IsNXZ && !IsMicroStore && !IsUltdataAC3;

        public void Initialize()
        {
            // Any exception, such as a missing assembly attribute giving a null result, skips the
            // remaining assignments and leaves those properties at their previous values; the
            // dispatcher setup and deferred work below still run.
            try
            {
                Assembly assembly = Assembly.GetEntryAssembly();
                Version = assembly.GetName().Version.ToString(4);
                Version3 = assembly.GetName().Version.ToString(3);
                Title = assembly.GetCustomAttribute<AssemblyTitleAttribute>().Title;
                Trademark = assembly.GetCustomAttribute<AssemblyTrademarkAttribute>().Trademark;
                Copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright;
                // Each flag is an independent case-insensitive test on the trademark, so more than
                // one can be true; the StartsWith tests accept any text after the prefix.
                IsNXZ = Trademark.StartsWith(StringTable.Get(2051069636), StringComparison.OrdinalIgnoreCase);
                IsNXZ360 = Trademark.StartsWith(StringTable.Get(2051069656), StringComparison.OrdinalIgnoreCase);
                IsNXZEvritra = Trademark.StartsWith(StringTable.Get(2051069625), StringComparison.OrdinalIgnoreCase);
                IsUltFone = Trademark.StartsWith(StringTable.Get(2051065786), StringComparison.OrdinalIgnoreCase);
                // Equals requires the whole trademark to match, unlike the prefix tests; the free
                // edition accepts either of two strings.
                Is4DDiG = Trademark.Equals(StringTable.Get(2051018574), StringComparison.OrdinalIgnoreCase);
                Is4DDiGFree = Trademark.Equals(StringTable.Get(2051018622), StringComparison.OrdinalIgnoreCase) || Trademark.Equals(StringTable.Get(2051018578), StringComparison.OrdinalIgnoreCase);
                IsMicroStore = Trademark.StartsWith(StringTable.Get(2051069577), StringComparison.OrdinalIgnoreCase);
                // Contains is ordinal and case-sensitive here, unlike the tests above.
                IsUltdataAC3 = Trademark.Contains(StringTable.Get(2051065740));

                // IsNXZ is checked before IsUltFone, so if both flags are set the first branch
                // wins; every other edition falls to the last branch.
                if (IsNXZ)
                {
                    IphoneProduct = StringTable.Get(2051065756);
                }
                else if (IsUltFone)
                {
                    IphoneProduct = StringTable.Get(2051065715);
                }
                else
                {
                    IphoneProduct = StringTable.Get(2051065683);
                }
                ReleaseTime = File.GetLastWriteTime(Assembly.GetEntryAssembly().Location);
            }
            catch
            {

            }

            DispatcherHelper.Initialize();
            // Must come after the flag assignments because StartDeferredWork reads Is4DDiGFree;
            // passing true only loads stored state without writing it back, and null means there
            // is no callback.
            StartDeferredWork(true, null);

        }

        public string Title
        {
            get { return _Title; }
            set
            {
                // Assigning an equal value is ignored, so bindings are notified only on a real
                // change; the same pattern repeats in the setters below.
                if (_Title != value)
                {
                    _Title = value;
                    RaisePropertyChanged("Title");
                }
            }
        }

        public string Trademark
        {
            get { return _Trademark; }
            set
            {
                if (_Trademark != value)
                {
                    _Trademark = value;
                    RaisePropertyChanged("Trademark");
                }
            }
        }

        public string Copyright
        {
            get { return _Copyright; }
            set
            {
                if (_Copyright != value)
                {
                    _Copyright = value;
                    RaisePropertyChanged("Copyright");
                }
            }
        }

        public string Version
        {
            get { return _Version; }
            set
            {
                if (_Version != value)
                {
                    _Version = value;
                    RaisePropertyChanged("Version");
                }
            }
        }
        public string Version3
        {
            get { return _Version3; }
            set
            {
                if (_Version3 != value)
                {
                    _Version3 = value;
                    RaisePropertyChanged("Version3");
                }
            }
        }
        public DateTime ReleaseTime
        {
            get { return _ReleaseTime; }
            set
            {
                if (_ReleaseTime != value)
                {
                    _ReleaseTime = value;
                    RaisePropertyChanged("ReleaseTime");
                }
            }
        }


        public bool IsNXZ
        {
            get { return _IsNXZ; }
            set
            {
                if (_IsNXZ != value)
                {
                    _IsNXZ = value;
                    RaisePropertyChanged("IsNXZ");
                }
            }
        }

        /// <summary>
        /// The edition sold through Lenovo's store; nothing in this program's trademark tells it
        /// apart, so it stays false unless set.
        /// </summary>
        public bool IsNXZLenovo { get; set; }

        public bool IsNXZ360
        {
            get { return _IsNXZ360; }
            set
            {
                if (_IsNXZ360 != value)
                {
                    _IsNXZ360 = value;
                    RaisePropertyChanged("IsNXZ360");
                }
            }
        }

        public bool IsNXZEvritra
        {
            get { return _IsNXZEvritra; }
            set
            {
                if (_IsNXZEvritra != value)
                {
                    _IsNXZEvritra = value;
                    RaisePropertyChanged("IsNXZEvritra");
                }
            }
        }

        public bool IsUltFone
        {
            get { return _IsUltFone; }
            set
            {
                if (_IsUltFone != value)
                {
                    _IsUltFone = value;
                    RaisePropertyChanged("IsUltFone");
                }
            }
        }

        public bool Is4DDiG
        {
            get { return _Is4DDiG; }
            set
            {
                if (_Is4DDiG != value)
                {
                    _Is4DDiG = value;
                    RaisePropertyChanged("Is4DDiG");
                }
            }
        }

        public bool Is4DDiGFree
        {
            get { return _Is4DDiGFree; }
            set
            {
                if (_Is4DDiGFree != value)
                {
                    _Is4DDiGFree = value;
                    RaisePropertyChanged("Is4DDiGFree");
                }
            }
        }

        /// <summary>
        /// 是否是微软商店版本
        /// </summary>
        public bool IsMicroStore
        {
            get { return _IsMicroStore; }
            set
            {
                if (_IsMicroStore != value)
                {
                    _IsMicroStore = value;
                    RaisePropertyChanged("IsMicroStore");
                }
            }
        }

        public bool IsUltdataAC3
        {
            get { return _IsUltdataAC3; }
            set
            {
                if (_IsUltdataAC3 != value)
                {
                    _IsUltdataAC3 = value;
                    RaisePropertyChanged("IsUltdataAC3");
                }
            }
        }

        public string IphoneProduct
        {
            get { return _IphoneProduct; }
            set
            {
                if (_IphoneProduct != value)
                {
                    _IphoneProduct = value;
                    RaisePropertyChanged("IphoneProduct");
                }
            }
        }

        public long FreeShareSize
        {
            get { return _FreeShareSize; }
            set
            {
                if (_FreeShareSize != value)
                {
                    _FreeShareSize = value;
                    RaisePropertyChanged("FreeShareSize");
                }
            }
        }
        public long FreeUsedSize
        {
            // Interlocked makes reads and writes of this 64-bit value atomic when the background
            // task and another thread touch it; no change notification is raised.
            get { return Interlocked.Read(ref _FreeUsedSize); }
            set
            {
                Interlocked.Exchange(ref _FreeUsedSize, value);
            }
        }
        public long FreeRecoveryedTotalSize
        {
            get { return Interlocked.Read(ref _FreeRecoveryedTotalSize); }
            set
            {
                Interlocked.Exchange(ref _FreeRecoveryedTotalSize, value);
            }
        }

        public bool IsFreeShared
        {
            // Any stored value other than 1 reads as false.
            get { return Interlocked.Read(ref _IsFreeShared) == 1; }
            set
            {
                Interlocked.Exchange(ref _IsFreeShared, value ? 1 : 0);
            }
        }

        public bool IsShowFreeBuy
        {
            get { return _IsShowFreeBuy; }
            set
            {
                if (_IsShowFreeBuy != value)
                {
                    _IsShowFreeBuy = value;
                    RaisePropertyChanged("IsShowFreeBuy");
                }
            }
        }

        /// <summary>
        /// With bLoad true, the work only merges stored state into memory; with false, it also
        /// saves the merged state back. The callback may be null.
        /// </summary>
        public void StartDeferredWork(bool bLoad, Action callback)
        {
            // Work starts only for the free edition without an entitlement; otherwise nothing runs
            // and the callback is never invoked.
            if (Is4DDiGFree && !PurchaseFlow.HasEntitlement())
            {
                // PreferFairness is only a scheduler hint; the method returns before the work
                // finishes, and the callback later runs on the task's thread, not the caller's.
                Task.Factory.StartNew(() => RunDeferredWork(bLoad, callback), TaskCreationOptions.PreferFairness);
            }
        }

        /// <summary>
        /// Free-edition quota: takes the stored used size and share reward from the registry (the
        /// larger used size wins), stores them back when not loading, and sets the total the free
        /// edition may recover from the settings.
        /// </summary>
        private void RunDeferredWork(bool bLoad, Action callback)
        {
            try
            {
                long usedSize;
                bool shared;
                if (RegistryStore.LoadStoredState(out usedSize, out shared))
                {
                    // The larger of the in-memory and stored used size wins, so this merge never
                    // lowers it: 100 in memory and 300 stored gives 300.
                    FreeUsedSize = Math.Max(FreeUsedSize, usedSize);
                    // Once either side records a share, the result stays shared.
                    IsFreeShared = IsFreeShared || shared;
                }
                if (!bLoad)
                {
                    // The merged state is written back only when not loading, so a load call reads
                    // without changing the store.
                    RegistryStore.SaveStoredState(FreeUsedSize, IsFreeShared);
                }
                FreeShareSize = ConfigManager.GetInstance().GetFreeShareSize();
                // With a default of 500 and a share of 200, this gives 700 when shared and 500
                // otherwise.
                FreeRecoveryedTotalSize = ConfigManager.GetInstance().GetFreeDefaultSize() + (IsFreeShared ? FreeShareSize : 0L);
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex);
            }
            // Runs after success or after a logged failure, so a caller waiting on the callback is
            // released either way.
            callback?.Invoke();
        }

        public static string GetFileVersion()
        {
            try
            {
                var path = System.Reflection.Assembly.GetEntryAssembly().Location;

                var dirpath = Path.GetDirectoryName(path);

                // The file is resolved next to the entry assembly, not in the current directory.
                var updateFile = Path.Combine(dirpath, StringTable.Get(2051064833));

                // FileVersion can be null when the file has no version resource; a missing file
                // throws and falls through to the empty result.
                var version = System.Diagnostics.FileVersionInfo.GetVersionInfo(updateFile).FileVersion;

                return version;
            }
            catch (Exception)
            {
            }

            // An empty string means the version could not be read.
            return string.Empty;
        }
    }
}
