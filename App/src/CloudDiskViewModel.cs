/*
 * Drives the cloud-storage picker and the iCloud login, data-type and scan pages. The constructor
 * builds one entry per offered provider from saved logins. Clicking iCloud sets up the type list
 * and Messenger count handlers once; other providers are handed off as a LoginViewModel through
 * Messenger. Login runs on a background task, and on success SaveCloudUser stores the account in
 * ReInfo and marks CloudPipeClient2 as logged in. Scanning and history import both fill
 * CloudPipeClient2's shared TypeCounts, turn it into cloud DiskPartitions for ScanState and
 * DiskScanner, then navigate to the iCloud scan task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Shell;
using SytaRel.Models;
using SytaRel.Models.Cloud;
using SytaRel.Helper;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;
using TS.MvvmLight.Threading;
using App;

public sealed class CloudDiskViewModel : TS.MvvmLight.ViewModelBase
{
   /// <summary>
   /// Built in the constructor with one AccountBind per offered provider; Account is filled from
   /// ReInfo.CloudLogins when a saved login exists, and the iCloud entry's Account is later set or
   /// cleared by login, user deletion and credential loading.
   /// </summary>
   private List<AccountBind> cloudDisks = null;
   private bool displayiCloud = false;
   private bool displayiCloudDataType = false;
   /// <summary>
   /// Holds the remembered users loaded from ReInfo. DeleteUser sets it to null rather than leaving
   /// it empty once the last user is removed, and SaveCloudUser recreates it when needed.
   /// </summary>
   private ObservableCollection<CloudUser> cloudUsers = null;
   /// <summary>
   /// The object the login form edits. InitiCloudDataTypes and SelectUserChanged assign copies of
   /// CloudUsers entries, so typing in the form does not change the stored entries until
   /// SaveCloudUser copies values back.
   /// </summary>
   private CloudUser currentUser = null;
   private bool isLogining = false;
   /// <summary>
   /// Holds the same ICloudType objects as the values of dicICloudTypes, so a count written through
   /// the dictionary shows up in this bound list.
   /// </summary>
   private List<ICloudType> iCloudTypes = null;
   /// <summary>
   /// Three-state selection flag: true means every type is selected, false means none, and null
   /// means some; SelectChanged recomputes it.
   /// </summary>
   private bool? isSelectAllType = true;
   private bool enableiCloudScan = true;
   private bool displayHistory = false;
   private ObservableCollection<ScanHistory> iCloudHistorys = null;
   private int iCloudHistoryCount = 0;
   /// <summary>
   /// Keyed by type number and filled only on the first iCloud click; a Count of zero is how
   /// InitiCloudDataTypes tells that setup has not run yet.
   /// </summary>
   private readonly SafeDictionary<ICloudTypeNumber, ICloudType> dicICloudTypes = new SafeDictionary<ICloudTypeNumber, ICloudType>();
   private DateTime lastSelectAllTypeClick = DateTime.Now;
   private bool isSelectAllTypeClick = true;
   public CloudDiskViewModel()
   {
      this.InitCloudDisks();
   }
   #region 命令列表
   /// <summary>
   /// 点击、右键点击云盘
   /// </summary>
   public DelegateCommand<object> ExecuteCloudDiskClick
   {
      // Each read of the property builds a new command that only wraps the handler method, so the
      // command objects carry no state of their own.
      get
      {
         return new DelegateCommand<object>(this.CloudDiskClick);
      }
   }
   /// <summary>
   /// 切换账号
   /// </summary>
   public DelegateCommand<object> ExecuteCloudDiskAccountChanged
   {
      get
      {
         return new DelegateCommand<object>(this.CloudDiskAccountChanged);
      }
   }
   /// <summary>
   /// 选择用户变化
   /// </summary>
   public DelegateCommand<object> ExecuteSelectUserChanged
   {
      get
      {
         return new DelegateCommand<object>(this.SelectUserChanged);
      }
   }
   /// <summary>
   /// 删除用户
   /// </summary>
   public DelegateCommand<object> ExecuteDeleteUser
   {
      get
      {
         return new DelegateCommand<object>(this.DeleteUser);
      }
   }
   /// <summary>
   /// 忘记密码
   /// </summary>
   public DelegateCommand ExecuteiCloudForgotPwd
   {
      get
      {
         return new DelegateCommand(this.iCloudForgotPwd);
      }
   }
   /// <summary>
   /// 登录
   /// </summary>
   public DelegateCommand ExecuteiCloudLogin
   {
      get
      {
         return new DelegateCommand(this.iCloudLogin);
      }
   }
   /// <summary>
   /// 登出
   /// </summary>
   public DelegateCommand ExecuteiCloudLoginOut
   {
      get
      {
         return new DelegateCommand(this.iCloudLoginOut);
      }
   }
   /// <summary>
   /// 全选 反选
   /// </summary>
   public DelegateCommand ExecuteSelectedAll
   {
      get
      {
         return new DelegateCommand(this.SelectedAll);
      }
   }
   /// <summary>
   /// 选择数据类型
   /// </summary>
   public DelegateCommand ExecuteSelectChanged
   {
      get
      {
         return new DelegateCommand(this.SelectChanged);
      }
   }
   /// <summary>
   /// 刷新
   /// </summary>
   public DelegateCommand ExecuteRefreshiCloud
   {
      get
      {
         return new DelegateCommand(this.RefreshiCloud);
      }
   }
   /// <summary>
   /// 扫描
   /// </summary>
   public DelegateCommand ExecuteiCloudScan
   {
      get
      {
         return new DelegateCommand(this.iCloudScan);
      }
   }
   /// <summary>
   /// 点击历史记录
   /// </summary>
   public DelegateCommand ExecuteShowHistory
   {
      get
      {
         return new DelegateCommand(this.ShowHistory);
      }
   }
   /// <summary>
   /// 点击隐藏历史记录
   /// </summary>
   public DelegateCommand ExecuteHideHistory
   {
      get
      {
         return new DelegateCommand(this.HideHistory);
      }
   }
   /// <summary>
   /// 点击历史记录中的记录
   /// </summary>
   public DelegateCommand<object> ExecuteImportHistory
   {
      get
      {
         return new DelegateCommand<object>(this.ImportHistory);
      }
   }
   /// <summary>
   /// 删除记录
   /// </summary>
   public DelegateCommand<object> ExecuteDeleteHistory
   {
      get
      {
         return new DelegateCommand<object>(this.DeleteHistory);
      }
   }
   /// <summary>
   /// 点击数据安全政策
   /// </summary>
   public DelegateCommand ExecuteiCloudPolicy
   {
      get
      {
         return new DelegateCommand(this.iCloudPolicy);
      }
   }
   #endregion
   #region 与UI绑定的属性
   /// <summary>
   /// 云盘列表
   /// </summary>
   public List<AccountBind> CloudDisks
   {
      get
      {
         return this.cloudDisks;
      }
      set
      {
         if (this.cloudDisks != value)
         {
            this.cloudDisks = value;
            RaisePropertyChanged("CloudDisks");
         }
      }
   }
   /// <summary>
   /// 是否显示iCloud页面
   /// </summary>
   public bool DisplayiCloud
   {
      get
      {
         return this.displayiCloud;
      }
      set
      {
         if (this.displayiCloud != value)
         {
            this.displayiCloud = value;
            RaisePropertyChanged("DisplayiCloud");
         }
      }
   }
   /// <summary>
   /// 是否显示iCloud页面中的数据类型
   /// </summary>
   public bool DisplayiCloudDataType
   {
      get
      {
         return this.displayiCloudDataType;
      }
      set
      {
         if (this.displayiCloudDataType != value)
         {
            this.displayiCloudDataType = value;
            RaisePropertyChanged("DisplayiCloudDataType");
         }
      }
   }
   /// <summary>
   /// iCloud帐号列表
   /// </summary>
   public ObservableCollection<CloudUser> CloudUsers
   {
      get
      {
         return this.cloudUsers;
      }
      set
      {
         if (this.cloudUsers != value)
         {
            this.cloudUsers = value;
            RaisePropertyChanged("CloudUsers");
         }
      }
   }
   /// <summary>
   /// 当前登录的账号密码
   /// </summary>
   public CloudUser CurrentUser
   {
      get
      {
         return this.currentUser;
      }
      set
      {
         if (this.currentUser != value)
         {
            this.currentUser = value;
            RaisePropertyChanged("CurrentUser");
         }
      }
   }
   /// <summary>
   /// 是否正在登录
   /// </summary>
   public bool IsLogining
   {
      get
      {
         return this.isLogining;
      }
      set
      {
         if (this.isLogining != value)
         {
            this.isLogining = value;
            RaisePropertyChanged("IsLogining");
         }
      }
   }
   /// <summary>
   /// 数据类型
   /// </summary>
   public List<ICloudType> ICloudTypes
   {
      get
      {
         return this.iCloudTypes;
      }
      set
      {
         if (this.iCloudTypes != value)
         {
            this.iCloudTypes = value;
            RaisePropertyChanged("ICloudTypes");
         }
      }
   }
   /// <summary>
   /// 数据类型是否全选，null表示状态不确定
   /// </summary>
   public bool? IsSelectAllType
   {
      get
      {
         return this.isSelectAllType;
      }
      set
      {
         if (this.isSelectAllType != value)
         {
            this.isSelectAllType = value;
            RaisePropertyChanged("IsSelectAllType");
         }
      }
   }
   /// <summary>
   /// 是否允许扫描iCloud
   /// </summary>
   public bool EnableiCloudScan
   {
      get
      {
         return this.enableiCloudScan;
      }
      set
      {
         if (this.enableiCloudScan != value)
         {
            this.enableiCloudScan = value;
            RaisePropertyChanged("EnableiCloudScan");
         }
      }
   }
   /// <summary>
   /// 是否显示扫描历史记录
   /// </summary>
   public bool DisplayHistory
   {
      get
      {
         return this.displayHistory;
      }
      set
      {
         if (this.displayHistory != value)
         {
            this.displayHistory = value;
            RaisePropertyChanged("DisplayHistory");
         }
      }
   }
   /// <summary>
   /// iCloud扫描历史记录
   /// </summary>
   public ObservableCollection<ScanHistory> ICloudHistorys
   {
      get
      {
         return this.iCloudHistorys;
      }
      set
      {
         if (this.iCloudHistorys != value)
         {
            this.iCloudHistorys = value;
            RaisePropertyChanged("ICloudHistorys");
         }
      }
   }
   /// <summary>
   /// 历史记录条数
   /// </summary>
   public int ICloudHistoryCount
   {
      get
      {
         return this.iCloudHistoryCount;
      }
      set
      {
         if (this.iCloudHistoryCount != value)
         {
            this.iCloudHistoryCount = value;
            RaisePropertyChanged("ICloudHistoryCount");
         }
      }
   }
   #endregion
   #region 事件处理程序
   /// <summary>
   /// 初始化云盘列表
   /// </summary>
   private void InitCloudDisks()
   {
      try
      {
         var cloudLogins = new List<AccountBind>();

         // The main PID selects the provider set: for the four listed values only WeChat and QQ
         // are offered, and for any other value iCloud is added as a third entry.
         int mainPid = TSCommon.PidProvider.Instance().GetMainPID();
         List<StorageProvider> providers;
         if (mainPid == 10314 || mainPid == 10341 || mainPid == 10330 || mainPid == 10355)
         {
            providers = new List<StorageProvider>();
            providers.Add(StorageProvider.WeChat);
            providers.Add(StorageProvider.QQ);
         }
         else
         {
            providers = new List<StorageProvider>();
            providers.Add(StorageProvider.WeChat);
            providers.Add(StorageProvider.QQ);
            providers.Add(StorageProvider.iCloud);
         }
         foreach (var item in providers)
         {
            // The provider's enum integer is the key into ReInfo.CloudLogins; a provider with no
            // saved entry, or a null dictionary, gets an AccountBind with no Account.
            int key = (int)item;
            if (ReInfo.Instance.CloudLogins != null && ReInfo.Instance.CloudLogins.ContainsKey(key))
            {
               cloudLogins.Add(new AccountBind() { Type = item, Account = ReInfo.Instance.CloudLogins[key] });
            }
            else
            {
               cloudLogins.Add(new AccountBind() { Type = item });
            }
         }
         this.CloudDisks = cloudLogins;
      }
      catch(Exception ex)
      {
         // On any failure the error is logged and CloudDisks keeps its previous value, which is
         // null when called from the constructor.
         ProcessHelper.LogError(ex);
      }
   }

   /// <summary>
   /// 点击、右键点击云盘
   /// </summary>
   /// <param name="cloudDisk"></param>
   private void CloudDiskClick(object cloudDisk)
   {
      // Anything that is not an AccountBind, including null, is ignored.
      var ucloudDisk = cloudDisk as AccountBind;
      if (ucloudDisk == null)
      {
         return;
      }

      // iCloud is handled on this page itself; every other provider is sent as a LoginViewModel to
      // whatever listens on ViewAction.CloudLogin, with false here where CloudDiskAccountChanged
      // passes true.
      if (ucloudDisk.Type == StorageProvider.iCloud)
      {
         this.InitiCloudDataTypes();
      }
      else
      {
         Messenger.Default.Send<object>(new LoginViewModel(ucloudDisk, false), ViewAction.CloudLogin);
      }
      AnalyticsReporter2.ReportCloudDriveClick(ucloudDisk.Type);
   }

   /// <summary>
   /// 切换账号
   /// </summary>
   /// <param name="cloudDisk"></param>
   private void CloudDiskAccountChanged(object cloudDisk)
   {
      var ucloudDisk = cloudDisk as AccountBind;
      if (ucloudDisk == null)
      {
         return;
      }
      if (ucloudDisk.Type == StorageProvider.iCloud)
      {
         // For iCloud the page is shown first, then ResetICloudState(false) hides the data types
         // and history, keeps DisplayiCloud true, and disposes the shared CloudPipeClient2
         // instance.
         this.InitiCloudDataTypes();
         this.ResetICloudState(false);
         return;
      }
      Messenger.Default.Send<object>(new LoginViewModel(ucloudDisk, true), ViewAction.CloudLogin);
   }

   /// <summary>
   /// 初始化iCloud设备的对应的数据类型
   /// </summary>
   private void InitiCloudDataTypes()
   {
      try
      {
         // Setup runs only once; later calls skip straight to loading saved credentials.
         if (dicICloudTypes.Count == 0)
         {
            // Removing every registration for this instance first means the six registrations
            // below cannot be added twice.
            Messenger.Default.Unregister(this);
            // Each count message arrives under a token from ICloudDataType and is routed to a
            // setter that passes its fixed type number to SetSelectAllCloudNumber.
            Messenger.Default.Register<int>(this, ICloudDataType.DiskNumber, new Action<int>(this.SetSelectAllCloudDiskNumber), true);
            Messenger.Default.Register<int>(this, ICloudDataType.PhotoNumber, new Action<int>(this.SetSelectAllCloudPhotoNumber), true);
            Messenger.Default.Register<int>(this, ICloudDataType.ContactNumber, new Action<int>(this.SetSelectAllCloudContactNumber), true);
            Messenger.Default.Register<int>(this, ICloudDataType.NoteNumber, new Action<int>(this.SetSelectAllCloudNoteNumber), true);
            Messenger.Default.Register<int>(this, ICloudDataType.ReminderNumber, new Action<int>(this.SetSelectAllCloudReminderNumber), true);
            Messenger.Default.Register<int>(this, ICloudDataType.CalendarNumber, new Action<int>(this.SetSelectAllCloudCalendarNumber), true);

            var iCloudTypes = new List<ICloudType>();
            // Creates one ICloudType for every enum value from Computer through Reminder
            // inclusive, each starting selected and with no count, and adds the same object to
            // both the dictionary and the list.
            for (ICloudTypeNumber iCloudTypeNumber = ICloudTypeNumber.Computer; iCloudTypeNumber <= ICloudTypeNumber.Reminder; iCloudTypeNumber++)
            {
               ICloudType iCloudType = null;
               iCloudType = new ICloudType();
               iCloudType.Type = iCloudTypeNumber;
               iCloudType.IsSelected = true;
               this.dicICloudTypes.TryAdd(iCloudTypeNumber, iCloudType);
               iCloudTypes.Add(iCloudType);
            }
            this.ICloudTypes = iCloudTypes;
         }
         #region 获取记录的账号密码
         // Saved credentials are reloaded only while no session is active; when logged in,
         // CurrentUser is left as it was.
         if (!CloudPipeClient2.GetInstance().IsLogined)
         {
            var currentICloudDisk = this.CloudDisks.FirstOrDefault(i => i.Type == StorageProvider.iCloud);
            this.CurrentUser = null;
            if (ReInfo.Instance.CloudUsers != null && ReInfo.Instance.CloudUsers.Count > 0)
            {
               this.CloudUsers = new ObservableCollection<CloudUser>(ReInfo.Instance.CloudUsers);
               if (currentICloudDisk != null && string.IsNullOrWhiteSpace(currentICloudDisk.Account) == false)
               {
                  // Picks the remembered user whose name matches the account shown on the iCloud
                  // disk and takes a copy; with no match, CurrentUser stays null and the fallback
                  // below applies.
                  this.CurrentUser = this.CloudUsers.FirstOrDefault(i => i.UserName == currentICloudDisk.Account)?.Copy();
               }
            }
            // Fallback to an empty form; the disk's Account is also cleared so the disk no longer
            // shows an account that has no remembered user.
            if (this.CurrentUser == null)
            {
               this.CurrentUser = new CloudUser() { UserName = string.Empty, Pwd = string.Empty };
               if (currentICloudDisk != null)
               {
                  currentICloudDisk.Account = null;
               }
            }
         }
         #endregion

         // Set last, so any exception swallowed above leaves the page hidden.
         this.DisplayiCloud = true;
      }
      catch
      {
         
      }
   }
   /// <summary>
   /// 计算机数据个数
   /// </summary>
   /// <param name="Number"></param>
   private void SetSelectAllCloudDiskNumber(int Number)
   {
      this.SetSelectAllCloudNumber(ICloudTypeNumber.Computer, Number);
   }
   /// <summary>
   /// 照片和视频数据个数
   /// </summary>
   /// <param name="Number"></param>
   private void SetSelectAllCloudPhotoNumber(int Number)
   {
      this.SetSelectAllCloudNumber(ICloudTypeNumber.PhotoAndVideo, Number);
   }
   /// <summary>
   /// 通讯录数据个数
   /// </summary>
   /// <param name="Number"></param>
   private void SetSelectAllCloudContactNumber(int Number)
   {
      this.SetSelectAllCloudNumber(ICloudTypeNumber.Contact, Number);
   }
   /// <summary>
   /// 备忘录数据个数
   /// </summary>
   /// <param name="Number"></param>
   private void SetSelectAllCloudNoteNumber(int Number)
   {
      this.SetSelectAllCloudNumber(ICloudTypeNumber.Note, Number);
   }
   /// <summary>
   /// 提醒事项数据个数
   /// </summary>
   /// <param name="Number"></param>
   private void SetSelectAllCloudReminderNumber(int Number)
   {
      this.SetSelectAllCloudNumber(ICloudTypeNumber.Reminder, Number);
   }
   /// <summary>
   /// 日历数据个数
   /// </summary>
   /// <param name="Number"></param>
   private void SetSelectAllCloudCalendarNumber(int Number)
   {
      this.SetSelectAllCloudNumber(ICloudTypeNumber.Calendar, Number);
   }
   /// <summary>
   /// 设置iCloud相应的数据类型
   /// </summary>
   /// <param name="iCloudTypeNumber"></param>
   /// <param name="Number"></param>
   private void SetSelectAllCloudNumber(ICloudTypeNumber iCloudTypeNumber, int Number)
   {
      // Count messages for a type not yet in the dictionary, for example before the first iCloud
      // click, are dropped.
      if (this.dicICloudTypes.ContainsKey(iCloudTypeNumber))
      {
         // The count is written synchronously on the UI thread because Number is bound to the view
         // and the message may come from a worker thread.
         DispatcherHelper.SyncRunOnUI(() =>
         {
            this.dicICloudTypes[iCloudTypeNumber].Number = Number;
         });
      }
   }
   /// <summary>
   /// 选择登录有效的账号密码
   /// </summary>
   /// <param name="arg"></param>
   private void SelectUserChanged(object arg)
   {
      var cloudUser = arg as CloudUser;
      if (cloudUser == null)
      {
         return;
      }

      // Choosing the user already in the form does nothing, so any edits the user has made to that
      // form are kept.
      if (this.CurrentUser != null && this.CurrentUser.UserName == cloudUser.UserName)
      {
         return;
      }
      // A copy is taken so the form does not edit the list entry directly.
      this.CurrentUser = cloudUser.Copy();
      AnalyticsReporter2.ReportUserSelected();

   }
   /// <summary>
   /// 点击删除账户
   /// </summary>
   private void DeleteUser(object arg)
   {
      var cloudUser = arg as CloudUser;
      if (cloudUser == null)
      {
         return;
      }
      try
      {
         // If the deleted user is the account shown on the iCloud disk, the disk entry is cleared
         // as well.
         var currentICloudDisk = this.CloudDisks.FirstOrDefault(i => i.Type == StorageProvider.iCloud);
         if (currentICloudDisk != null && currentICloudDisk.Account == cloudUser.UserName)
         {
            currentICloudDisk.Account = null;
         }
         this.CloudUsers.Remove(cloudUser);
         // The remaining users are written back to ReInfo and saved right away.
         ReInfo.Instance.CloudUsers = this.CloudUsers.ToList();
         ReInfo.Instance.Save();
         // When no users are left, the collection becomes null and the form's password and
         // remember flag are cleared, while the typed user name is kept.
         if (this.CloudUsers.Count == 0)
         {
            this.CloudUsers = null;
            this.CurrentUser.Pwd = string.Empty;
            this.CurrentUser.IsRemember = false;
         }
         else if (string.IsNullOrWhiteSpace(this.CurrentUser.UserName))
         {
            this.CurrentUser.Pwd = string.Empty;
            this.CurrentUser.IsRemember = false;
         }
      }
      catch
      {
         
      }
   }
   /// <summary>
   /// 跳转至忘记密码
   /// </summary>
   private void iCloudForgotPwd()
   {
      PurchaseFlow.OpenProductLink(TSCommon.ProductLinkType.EditPassword, string.Empty);
      AnalyticsReporter2.ReportForgotPassword();
   }
   /// <summary>
   /// iCloud账户登录
   /// </summary>
   private void iCloudLogin()
   {
      this.IsLogining = true;
      // The name and password are trimmed in place, so the trimmed values are also what
      // SaveCloudUser stores.
      this.CurrentUser.UserName = this.CurrentUser.UserName.Trim();
      this.CurrentUser.Pwd = this.CurrentUser.Pwd.Trim();
      // Every type is set back to selected with no count before each login attempt, so the
      // data-type page starts from a known state.
      this.ResetDataTypeSelectAll();
      // Runs as a long-running task so the blocking login call stays off the UI thread.
      var task = Task.Factory.StartNew<int>(()=>
      {
         // The code treats only a result of 1 as success; any other value leaves the data types
         // hidden and saves nothing.
         var result = CloudLogin.Login(this.CurrentUser.UserName, this.CurrentUser.Pwd);
         if (result == 1)
         {
            // Saving runs synchronously on the UI thread because it changes bound collections, and
            // it finishes before the task returns its result.
            DispatcherHelper.SyncRunOnUI(() => this.SaveCloudUser());
         }
         return result;
      }, TaskCreationOptions.LongRunning);
      // ConfigureAwait(true) makes IsLogining false on the captured UI context when the task ends.
      // This happens whether the login succeeded or failed; a success shows the data types.
      task.ConfigureAwait(true).GetAwaiter().OnCompleted(new Action(delegate
      {
         this.IsLogining = false;
         this.DisplayiCloudDataType = task.Result == 1;
      }));
   }
   /// <summary>
   /// 保存账户密码成功的账号密码
   /// </summary>
   private void SaveCloudUser()
   {
      try
      {
         // Marking the session as logged in stops InitiCloudDataTypes from reloading saved
         // credentials over the current form.
         CloudPipeClient2.GetInstance().IsLogined = true;
         // The account name is stored in CloudLogins under this fixed key; an existing entry is
         // overwritten rather than duplicated.
         var cloudLogins = 3;

         if (ReInfo.Instance.CloudLogins == null)
         {
            ReInfo.Instance.CloudLogins = new Dictionary<int, string>();
         }
         if (!ReInfo.Instance.CloudLogins.ContainsKey(cloudLogins))
         {
            ReInfo.Instance.CloudLogins.Add(cloudLogins, this.CurrentUser.UserName);
         }
         else
         {
            ReInfo.Instance.CloudLogins[cloudLogins] = this.CurrentUser.UserName;
         }
         var currentICloudDisk = this.CloudDisks.FirstOrDefault(i => i.Type == StorageProvider.iCloud);
         if (currentICloudDisk != null)
         {
            currentICloudDisk.Account = this.CurrentUser.UserName;
         }            
         
         if (this.CloudUsers == null)
         {
            this.CloudUsers = new ObservableCollection<CloudUser>();
         }
         // IsCurrentUser matches by user name. A new user is inserted at the front as a copy; an
         // existing one only gets its password and remember flag updated.
         var cloudUser = this.CloudUsers.FirstOrDefault(this.IsCurrentUser);
         if (cloudUser == null)
         {
            this.CloudUsers.Insert(0, this.CurrentUser.Copy());
         }
         else
         {
            cloudUser.IsRemember = this.CurrentUser.IsRemember;
            cloudUser.Pwd = this.CurrentUser.Pwd;
         }
         // ToList holds the same CloudUser objects as CloudUsers, so blanking Pwd for users who
         // are not remembered also blanks it on the bound entries before saving.
         ReInfo.Instance.CloudUsers = this.CloudUsers.ToList();
         foreach (var item in ReInfo.Instance.CloudUsers)
         {
            if (item.IsRemember == false)
            {
               item.Pwd = string.Empty;
            }
         }
         ReInfo.Instance.Save();
      }
      catch
      {
         
      }
   }
   /// <summary>
   /// iCloud帐号退出登录
   /// </summary>
   private void iCloudLoginOut()
   {
      try
      {
         // Resets the same page flags as ResetICloudState(false), disposes the shared client
         // instance, then reports the logout.
         this.DisplayiCloudDataType = false;
         this.DisplayHistory = false;
         this.DisplayiCloud = true;
         this.EnableiCloudScan = true;
         CloudPipeClient2.GetInstance().Dispose();
         AnalyticsReporter2.ReportLogout();
      }
      catch
      {
         
      }
   }
   /// <summary>
   /// 重置iCloud页面状态
   /// </summary>
   /// <param name="isICloud"></param>
   public void ResetICloudState(bool isICloud)
   {
      try
      {
         DisplayiCloudDataType = false;
         DisplayHistory = false;
         // true hides the iCloud page; false keeps it shown with the data types and history
         // hidden.
         DisplayiCloud = !isICloud;
         EnableiCloudScan = true;
         CloudPipeClient2.GetInstance().Dispose();
      }
      catch
      {
      }
   }
   /// <summary>
   /// 重置数据类型为全选
   /// </summary>
   private void ResetDataTypeSelectAll()
   {
      // Walks the dictionary values, which are the same objects as ICloudTypes; a null Number
      // marks a count as not yet known.
      foreach (var item in this.dicICloudTypes.Values)
      {
         item.Number = null;
         item.IsSelected = true;
      }
      this.IsSelectAllType = true;
      this.isSelectAllTypeClick = true;
      this.lastSelectAllTypeClick = DateTime.Now;
   }
   /// <summary>
   /// 数据类型全选和反选
   /// </summary>
   private void SelectedAll()
   {
      foreach (var item in this.ICloudTypes)
      {
         // Applies the current flag to every type; null counts as false, so an indeterminate state
         // clears every selection.
         item.IsSelected = this.IsSelectAllType == true;
      }
   }
   /// <summary>
   /// 选择数据类型运行的命令
   /// </summary>
   private void SelectChanged()
   {
      // Example: with two types selected and the rest not, All is false and Any is true, so the
      // flag becomes null.
      if (this.ICloudTypes.All(i => i.IsSelected == true))
      {
         IsSelectAllType = true;
      }
      else if (this.ICloudTypes.Any(i => i.IsSelected == true))
      {
         IsSelectAllType = null;
      }
      else
      {
         IsSelectAllType = false;
      }
   }
   /// <summary>
   /// 刷新所有数据
   /// </summary>
   private void RefreshiCloud()
   {
      List<ICloudTypeNumber> iCloudFileScanTypes = new List<ICloudTypeNumber>();
      // Only selected types have their counts cleared and are queued for loading; unselected types
      // keep their last counts.
      foreach (var iCloudType in this.ICloudTypes.Where(i => i.IsSelected == true))
      {
         iCloudType.Number = null;
         iCloudFileScanTypes.Add(iCloudType.Type);
      }
      // With nothing selected the method returns early, so scanning is never disabled.
      if (iCloudFileScanTypes.Count == 0)
      {
         return;
      }
      // Scanning stays disabled while the counts load.
      this.EnableiCloudScan = false;
      // This method reads nothing back from LoadICloudDatas; counts reach the types only through
      // SetSelectAllCloudNumber. Scanning is enabled again once the call returns.
      Task.Factory.StartNew(() =>
      {
         CloudPipeClient2.GetInstance().LoadICloudDatas(iCloudFileScanTypes);
         this.EnableiCloudScan = true;
      }, TaskCreationOptions.PreferFairness);
      AnalyticsReporter2.ReportRefreshAll();
   }
   /// <summary>
   /// 扫描所选数据类型
   /// </summary>
   private void iCloudScan()
   {
      // The shared TypeCounts is rebuilt from the selected types, with an unknown count recorded
      // as 0; the ContainsKey check keeps Add from throwing on a repeated type.
      CloudPipeClient2.GetInstance().TypeCounts.Clear();
      foreach (var iCloudType in this.ICloudTypes.Where(i => i.IsSelected == true))
      {
         if (CloudPipeClient2.GetInstance().TypeCounts.ContainsKey(iCloudType.Type))
         {
            continue;
         }
         CloudPipeClient2.GetInstance().TypeCounts.Add(iCloudType.Type, iCloudType.Number.HasValue ? iCloudType.Number.Value : 0);
      }
      // Nothing selected means no scan starts and the page stays as it is.
      if (CloudPipeClient2.GetInstance().TypeCounts.Count == 0)
      {
         return;
      }
      var iCloudPartitions = this.GetCloudPartitions(CloudPipeClient2.GetInstance().TypeCounts);
      // Sets up a fresh cloud scan: disk not loaded, not cancelled, partition type Cloud, and the
      // cloud partitions built from the selected types.
      ScanState.SetIsDiskLoaded(false);
      ScanState.IsEnhancedVideoScan = false;
      ScanState.SetIsCancelled(false);
      ScanState.SetPartitionType(DiskPartitionType.Cloud);
      ScanState.SetPartitions(iCloudPartitions);
      //清除强制扫描文件夹的结效
      ScanState.SetFileSystem(FileSystemType.Unknown);
      ScanState.IsLostPartition = false;
      DataParseHelper.FileTypeFilterDic.Clear();
      // DiskScanner gets the same partition list as ScanState before navigation, and the iCloud
      // page is hidden afterwards.
      DiskScanner.Instance.SetScanPartitions(iCloudPartitions);
      MainViewModel.Instance.NavigateTo(ScanTask.ScaniCloud);
      this.DisplayiCloud = false;
      AnalyticsReporter2.ReportDiskSummary("yingyonghui_iCloud1-刷新列表_全部-自动成功", "yingyonghui_iCloud1-刷新列表_全部-自动成功", "yingyonghui_iCloud1-刷新列表_全部-自动成功");
      AnalyticsReporter2.ReportICloudScanBegin();   
   }
   /// <summary>
   /// 获取云盘分区
   /// </summary>
   /// <param name="dicICloudTypeNumbers"></param>
   /// <returns></returns>
   private List<DiskPartition> GetCloudPartitions(Dictionary<ICloudTypeNumber, int> dicICloudTypeNumbers)
   {
      // Only the dictionary keys are used, never the counts. Three type numbers each expand to two
      // scan types, and the output order is fixed whatever the dictionary order. Example: keys
      // {PhotoAndVideo, Contact} give ICLOUD_PHOTO_SCAN, ICLOUD_VIDEO_SCAN and ICloudContact, so
      // three partitions.
      var scanTypes = new List<FileScanType>();
      if (dicICloudTypeNumbers.ContainsKey(ICloudTypeNumber.Computer)) scanTypes.Add(FileScanType.ICloudDisk);
      if (dicICloudTypeNumbers.ContainsKey(ICloudTypeNumber.PhotoAndVideo))
      {
         scanTypes.Add(FileScanType.ICLOUD_PHOTO_SCAN);
         scanTypes.Add(FileScanType.ICLOUD_VIDEO_SCAN);
      }
      if (dicICloudTypeNumbers.ContainsKey(ICloudTypeNumber.Contact)) scanTypes.Add(FileScanType.ICloudContact);
      if (dicICloudTypeNumbers.ContainsKey(ICloudTypeNumber.Note))
      {
         scanTypes.Add(FileScanType.ICloudNote);
         scanTypes.Add(FileScanType.ICloudUrl);
      }
      if (dicICloudTypeNumbers.ContainsKey(ICloudTypeNumber.Reminder)) scanTypes.Add(FileScanType.ICloudReminder);
      if (dicICloudTypeNumbers.ContainsKey(ICloudTypeNumber.Calendar))
      {
         scanTypes.Add(FileScanType.ICloudCalendar);
         scanTypes.Add(FileScanType.ICloudCalendarEvent);
      }

      // One partition per scan type. MountPoint is "ST" followed by the scan type's integer, and
      // Uuid and HisUuid are that integer as text, so each scan type gets its own identifiers
      // while all share the Cloud name.
      var partitions = new List<DiskPartition>();
      foreach (var type in scanTypes)
      {
         partitions.Add(new DiskPartition()
         {
            Name = string.Format("{0}", DiskPartitionType.Cloud),
            MountPoint = string.Format("ST{0}", (int)type),
            Uuid = string.Format("{0}", (int)type),
            HisUuid = string.Format("{0}", (int)type),
            ScanPartitionType = DiskPartitionType.Cloud,
            PartitionType = this.GetICloudPartitionType(type),
            EnableSmallMemory = false,
            IsEnhancedVideoScan = false,
            History = null
         });
      }
      return partitions;
   }
   /// <summary>
   /// 获取扫描参数
   /// </summary>
   /// <param name="type"></param>
   /// <returns></returns>
   private DiskPartitionType GetICloudPartitionType(FileScanType type)
   {
      // ICloudDisk and any scan type not listed below map to the plain Cloud partition type.
      DiskPartitionType icloudType = DiskPartitionType.Cloud;
      switch (type)
      {
         case FileScanType.ICloudDisk:
            icloudType = DiskPartitionType.Cloud;
            break;
         case FileScanType.ICLOUD_PHOTO_SCAN:
            icloudType = DiskPartitionType.ICloudPhoto;
            break;
         case FileScanType.ICLOUD_VIDEO_SCAN:
            icloudType = DiskPartitionType.ICloudVideo;
            break;
         case FileScanType.ICloudContact:
            icloudType = DiskPartitionType.iCloudContact;
            break;
         case FileScanType.ICloudNote:
            icloudType = DiskPartitionType.iCloudNote;
            break;
         case FileScanType.ICloudReminder:
            icloudType = DiskPartitionType.iCloudReminder;
            break;
         case FileScanType.ICloudCalendar:
            icloudType = DiskPartitionType.iCloudCalendar;
            break;
         case FileScanType.ICloudUrl:
            icloudType = DiskPartitionType.iCloudSafari;
            break;
         case FileScanType.ICloudCalendarEvent:
            icloudType = DiskPartitionType.iCloudCalendarEvent;
            break;
         default:
            break;
      }
      return icloudType;
   }
   /// <summary>
   /// 点击iCloud历史记录
   /// </summary>
   private void ShowHistory()
   {
      this.DisplayHistory = true;
      // History is read from ScanHistoryStore each time the panel opens, and the count is taken
      // from that load.
      this.ICloudHistorys = new ObservableCollection<ScanHistory>(ScanHistoryStore.LoadUserHistories());
      this.ICloudHistoryCount = this.ICloudHistorys.Count;
      AnalyticsReporter2.ReportHistoryShown();
   }
   /// <summary>
   /// 点击iCloud隐藏历史记录
   /// </summary>
   private void HideHistory()
   {
      this.DisplayHistory = false;
   }
   /// <summary>
   /// 导入历史记录并打开扫描结果
   /// </summary>
   /// <param name="data"></param>
   private void ImportHistory(object data)
   {
      var history = data as ScanHistory;
      if (history == null)
      {
         return;
      }
      CloudPipeClient2.GetInstance().TypeCounts.Clear();
      // A history without a type filter is imported with every known type at count 0; otherwise
      // only the filter's keys are used, each cast to ICloudTypeNumber.
      if (history.FileTypeFilter == null || history.FileTypeFilter.Count == 0)
      {
         foreach (var item in this.ICloudTypes)
         {
            if (CloudPipeClient2.GetInstance().TypeCounts.ContainsKey(item.Type))
            {
               continue;
            }
            CloudPipeClient2.GetInstance().TypeCounts.Add(item.Type, 0);
         }
      }
      else
      {
         foreach (ICloudTypeNumber item in history.FileTypeFilter.Keys)
         {
            if (CloudPipeClient2.GetInstance().TypeCounts.ContainsKey(item) == false)
            {
               CloudPipeClient2.GetInstance().TypeCounts.Add(item, 0);
            }
         }
      }
      if (CloudPipeClient2.GetInstance().TypeCounts.Count == 0)
      {
         return;
      }
      var iCloudPartitions = this.GetCloudPartitions(CloudPipeClient2.GetInstance().TypeCounts);
      // The history is attached only to the first partition; all the others keep History null.
      iCloudPartitions[0].History = history;
      ScanState.SetIsDiskLoaded(false);
      ScanState.IsEnhancedVideoScan = false;
      // Here the cancelled flag is set to true, while iCloudScan passes false; the rest of the
      // scan-state setup matches iCloudScan.
      ScanState.SetIsCancelled(true);
      ScanState.SetPartitionType(DiskPartitionType.Cloud);
      ScanState.SetPartitions(iCloudPartitions);
      //清除强制扫描文件夹的结效
      ScanState.SetFileSystem(FileSystemType.Unknown);
      ScanState.IsLostPartition = false;
      DataParseHelper.FileTypeFilterDic.Clear();
      DiskScanner.Instance.SetScanPartitions(iCloudPartitions);
      MainViewModel.Instance.NavigateTo(ScanTask.ScaniCloud);
      // Both the history panel and the iCloud page are hidden once navigation starts.
      this.DisplayHistory = false;
      this.DisplayiCloud = false;
      AnalyticsReporter2.ReportHistoryImport(history.FileCount);
   }
   /// <summary>
   /// 删除历史记录
   /// </summary>
   /// <param name="arg"></param>
   private void DeleteHistory(object arg)
   {
      var history = arg as ScanHistory;
      if (history == null)
      {
         return;
      }
      // Files are deleted and the row removed only when the user confirms; the deletion is
      // reported either way.
      bool result = DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString("aa"), LanguageSettings.GetLocalizedString("sd"), LanguageSettings.GetLocalizedString("kaishidaoru"), NoticeType.YesNo);
      if (result)
      {
         ScanHistoryStore.DeleteHistoryFiles(history);
         this.ICloudHistorys.Remove(history);
      }
      AnalyticsReporter2.ReportHistoryDeleted();
   }
   /// <summary>
   /// 单击数据安全政策按钮触发的事件
   /// </summary>
   private void iCloudPolicy()
   {
      PurchaseFlow.OpenProductLink(TSCommon.ProductLinkType.Privacy, string.Empty);
   }
   #endregion
   #region 辅助方法
   /// <summary>
   /// 判断是否是当前账户
   /// </summary>
   /// <param name="cloudUser"></param>
   /// <returns></returns>
   private bool IsCurrentUser(CloudUser cloudUser)
   {
       // Used as the lookup predicate in SaveCloudUser; names are compared with string equality,
       // so case and whitespace must match exactly.
       CloudUser user = cloudUser;
       return (user.UserName == this.CurrentUser.UserName);
   }
   #endregion
}
