/*
 * Holds program settings from the executable's .config appSettings section behind one lazily
 * created instance. The constructor opens the configuration once and copies a fixed set of keys
 * into backing fields, so those properties keep the values the file had at first access.
 * Properties such as ShowPCUpgraded and UserSupportDay instead go to the file on every get and
 * set, and the write-only ones only persist. Failures to open, convert or save are swallowed, so
 * callers get the default value or an unchanged file instead of an exception.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using TS.MvvmLight;

namespace App
{
	/// <summary>
	/// 系统配置文件 
	/// </summary>
	public sealed class AppConfig : BindBase
	{
		#region Static Methods
		/// <summary>
		/// Lock object guarding creation of the single instance.
		/// </summary>
		private static readonly object _syncRoot = new object();
		private static AppConfig _instance;
		/// <summary>
		/// 单例
		/// </summary>
		public static AppConfig Instance
		{
			get
			{
				// The outer check skips the lock once the instance exists; the inner check stops a
				// second thread that waited on the lock from building another instance.
				if (_instance == null)
				{
					lock (_syncRoot)
					{
						if (_instance == null)
						{
							_instance = new AppConfig();
						}
					}
				}

				return _instance;
			}
		}
		#endregion

		/// <summary>
		/// Opens the program's .config file and reads the settings kept on the instance.
		/// </summary>
		private AppConfig()
		{
			// If opening fails, _configuration stays null, so each GetSetting call falls into its
			// catch and returns the default, and SetSetting writes nothing.
			try
			{
				_configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			}
			catch
			{
				// ignored: every setting keeps its default
			}
			// These values are read only here; a later SetSetting on the same key does not update
			// the backing fields.
			DeviceTimeOut = GetSetting("DeviceTimeOut", 0d);
			ABTestUrl = GetSetting("ABTestUrl", string.Empty);
			DownloadConfigUrl = GetSetting("DownloadConfigUrl", string.Empty);
			DownloadServiceUrl = GetSetting("DownloadServiceUrl", string.Empty);
			WordProgID = GetSetting("WordProgID", string.Empty);
			WpsProgID = GetSetting("WpsProgID", string.Empty);
			AIAppId = GetSetting("AIAppId", string.Empty);
			AIServiceUrl = GetSetting("AIServiceUrl", string.Empty);
			HasUserResearch = GetSetting("HasUserResearch", false);
			AutoRefreshDisk = GetSetting("AutoRefreshDisk", false);
			OnlyScanExistData = GetSetting("OnlyScanExistData", false);
			EnableSmallMemory = GetSetting("EnableSmallMemory", false);
			DisplaySmallMemory = GetSetting("DisplaySmallMemory", false);
		}

		/// <summary>
		/// Shared by GetSetting and SetSetting, so values written through this instance are seen by
		/// its later reads.
		/// </summary>
		private System.Configuration.Configuration _configuration;

		private double _deviceTimeOut;
		/// <summary>
		/// 设备监控查询时间（单位：秒）
		/// </summary>
		public double DeviceTimeOut
		{
			get { return _deviceTimeOut; }
			private set { _deviceTimeOut = value; }
		}

		/// <summary>
		///服务器解析后的电脑版本号
		/// </summary>
		public string ComputerVersion
		{
			// Write-only: the value is saved to the file and never read back through this class.
			set { SetSetting("ComputerVersion", value); }
		}

		/// <summary>
		/// 那个设备被提权了的：1：U盘，2：手机，其它默认为无
		/// </summary>
		public byte ShowPCUpgraded
		{
			// Read from the configuration on each get; stored text that is not a valid byte, such
			// as "300", makes the conversion throw, and 0 is returned.
			get { return GetSetting<byte>("ShowPCUpgraded", 0); }
			// Stored as decimal text, so 2 is saved as "2".
			set { SetSetting("ShowPCUpgraded", string.Format("{0}", value)); }
		}

		/// <summary>
		/// 可使用的专业支持的天数.或者是买的机器，赠送的专业支持天数
		/// </summary>
		public int UserSupportDay
		{
			get { return GetSetting("UserSupportDay", 0); }
			set { SetSetting("UserSupportDay", string.Format("{0}", value)); }
		}

		/// <summary>
		/// 有AB测试值：1：是，其它：否
		/// </summary>
		public byte HasABTest
		{
			get { return GetSetting<byte>("HasABTest", 0); }
			set { SetSetting("HasABTest", value.ToString()); }
		}

		/// <summary>
		/// 启用AB测试值：1：是，其它：否
		/// </summary>
		public byte EnableABTest
		{
			get { return GetSetting<byte>("EnableABTest", 0); }
			set { SetSetting("EnableABTest", value.ToString()); }
		}

		/// <summary>
		/// 恢复到原语言：1：支持，其它：不
		/// </summary>
		public byte HasRecycleLan
		{
			set { SetSetting("HasRecycleLan", value.ToString()); }
		}

		private string _abTestUrl;
		/// <summary>
		/// AB测试链接
		/// </summary>
		public string ABTestUrl
		{
			get { return _abTestUrl; }
			private set { _abTestUrl = value; }
		}


		private string _downloadConfigUrl;
		/// <summary>
		/// 下载配置地址
		/// </summary>
		public string DownloadConfigUrl
		{
			get { return _downloadConfigUrl; }
			private set { _downloadConfigUrl = value; }
		}

		private string _downloadServiceUrl;
		/// <summary>
		/// 下载进度服务器地址
		/// </summary>
		public string DownloadServiceUrl
		{
			get { return _downloadServiceUrl; }
			private set { _downloadServiceUrl = value; }
		}

		private string _wordProgId;
		public string WordProgID
		{
			get { return _wordProgId; }
			private set { _wordProgId = value; }
		}

		private string _wpsProgId;
		public string WpsProgID
		{
			get { return _wpsProgId; }
			private set { _wpsProgId = value; }
		}

		private string _aiAppId;
		/// <summary>
		/// AI应用AppID
		/// </summary>
		public string AIAppId
		{
			get { return _aiAppId; }
			private set { _aiAppId = value; }
		}

		private string _aiServiceUrl;
		/// <summary>
		/// AI服务器地址
		/// </summary>
		public string AIServiceUrl
		{
			get { return _aiServiceUrl; }
			private set { _aiServiceUrl = value; }
		}


		private bool _hasUserResearch;
		/// <summary>
		/// 系统配置文件中是否设置了启动投研
		/// </summary>
		public bool HasUserResearch
		{
			get { return _hasUserResearch; }
			// Unlike the read-only settings, this public setter changes only the field, not the
			// file.
			set { _hasUserResearch = value; }
		}

		/// <summary>
		/// 系统配置文件中是否设置自动刷新
		/// </summary>
		private bool _autoRefreshDisk;
		/// <summary>
		/// 系统配置文件中是否设置自动刷新
		/// </summary>
		public bool AutoRefreshDisk
		{
			get { return _autoRefreshDisk; }
			private set { _autoRefreshDisk = value; }
		}
		/// <summary>
		/// 系统配置文件中是否设置只扫描存在数据
		/// </summary>
		private bool _onlyScanExistData;
		/// <summary>
		/// 系统配置文件中是否设置只扫描存在数据
		/// </summary>
		public bool OnlyScanExistData
		{
			get { return _onlyScanExistData; }
			private set { _onlyScanExistData = value; }
		}

		private bool _enableSmallMemory;
		/// <summary>
		/// 系统配置文件中是否启用节省内存
		/// </summary>
		public bool EnableSmallMemory
		{
			get { return _enableSmallMemory; }
			set
			{
				// Notifies bindings only on a real change, so assigning the same value raises
				// nothing.
				if (_enableSmallMemory != value)
				{
					_enableSmallMemory = value;
					RaisePropertyChanged("EnableSmallMemory");
				}
			}
		}
		private bool _displaySmallMemory;
		/// <summary>
		/// 系统配置文件中是否展示用户是否启用节省内存
		/// </summary>
		public bool DisplaySmallMemory
		{
			get { return _displaySmallMemory; }
			set
			{
				if (_displaySmallMemory != value)
				{
					_displaySmallMemory = value;
					RaisePropertyChanged("DisplaySmallMemory");
				}
			} 
		}

		/// <summary>
		/// 读取软件配置文件中的配置
		/// </summary>
		/// <typeparam name="T">配置值类型（T）</typeparam>
		/// <param name="key">配置键</param>
		/// <param name="value">默认值</param>
		/// <returns></returns>
		public T GetSetting<T>(string key, T value)
		{
			try
			{
				// A missing key returns the caller's default unchanged.
				if (!_configuration.AppSettings.Settings.AllKeys.Contains(key))
				{
					return value;
				}

				var sValue = _configuration.AppSettings.Settings[key].Value;

				// An empty or whitespace-only value also counts as unset.
				if (string.IsNullOrWhiteSpace(sValue))
				{
					return value;
				}

				// Parses with invariant culture, so "1.5" becomes 1.5 for DeviceTimeOut under any
				// user locale; for bool settings only "true" or "false" in any case parse, and "1"
				// throws and yields the default.
				value = (T)Convert.ChangeType(sValue, typeof(T), CultureInfo.InvariantCulture);
			}
			catch
			{
				// ignored
			}
			return value;
		}

		/// <summary>
		/// 保存或更新软件配置文件中的配置
		/// </summary>
		/// <param name="key">配置键</param>
		/// <param name="value">配置值</param>
		public void SetSetting(string key, string value)
		{
			try
			{
				// Adds the key when absent, otherwise overwrites it; both branches save only
				// modified settings.
				if (!_configuration.AppSettings.Settings.AllKeys.Contains(key))
				{
					_configuration.AppSettings.Settings.Add(key, value);
					_configuration.Save(ConfigurationSaveMode.Modified);
					// Makes ConfigurationManager.AppSettings reread the section from disk, so code
					// using that API also sees the new value.
					ConfigurationManager.RefreshSection("appSettings");
				}
				else
				{
					_configuration.AppSettings.Settings[key].Value = value;
					_configuration.Save(ConfigurationSaveMode.Modified);
					ConfigurationManager.RefreshSection("appSettings");
				}
			}
			catch
			{
				// ignored
			}
		}
	}
}
