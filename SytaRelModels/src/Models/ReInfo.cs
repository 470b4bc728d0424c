using System;
using System.Collections.Generic;
using System.IO;
using SytaRel.Helper;

namespace SytaRel.Models
{
    /// <summary>
    /// What the program remembers between runs: times of install, register and purchase, the
    /// accounts and NAS connections kept, and the last scan's file count. Kept as JSON in the
    /// user's local application data.
    /// </summary>
    public class ReInfo
    {
        private static readonly string _filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SytaRel", "ReInfo.json");
        private static ReInfo _instance;

        public static ReInfo Instance
        {
            get { return _instance ?? (_instance = SerializableHelper.JsonFileDerialize<ReInfo>(_filePath) ?? new ReInfo()); }
        }

        public bool IsRegister { get; set; }
        public bool IsOpenAIScan { get; set; }
        public long FindFileCount { get; set; }
        public DateTime? InstallTime { get; set; }
        public DateTime? RegisterTime { get; set; }
        public DateTime? FirstBuyTime { get; set; }
        public DateTime? LastBuyTime { get; set; }
        public List<CloudUser> CloudUsers { get; set; }
        public List<NasConnect> NasConnects { get; set; }
        public Dictionary<int, string> CloudLogins { get; set; }
        /// <summary>
        /// Per cloud type, when and where its files were last recovered.
        /// </summary>
        public Dictionary<int, Tuple<long, string>> CloudSaveLogins { get; set; }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            File.WriteAllText(_filePath, SerializableHelper.JsonSerialize(this));
        }

        /// <summary>
        /// The install time is set once; later calls keep it.
        /// </summary>
        public void SetInstallTime()
        {
            if (InstallTime == null)
            {
                InstallTime = DateTime.Now;
                Save();
            }
        }

        public void SetRegisterTime()
        {
            RegisterTime = DateTime.Now;
            Save();
        }

        /// <summary>
        /// Every purchase is the last one; only the first sets the first purchase time.
        /// </summary>
        public void SetFirstBuyTime()
        {
            LastBuyTime = DateTime.Now;
            if (FirstBuyTime == null)
            {
                FirstBuyTime = LastBuyTime;
            }
            Save();
        }
    }

    public class CloudUser
    {
        public string UserName { get; set; }
        public string Pwd { get; set; }
        public bool IsRemember { get; set; }

        public CloudUser Copy()
        {
            return (CloudUser)MemberwiseClone();
        }
    }

    public class NasConnect
    {
        public string IpAddress { get; set; }
        public string Port { get; set; }
        public string Account { get; set; }
        public string Pwd { get; set; }
        public bool IsRemembered { get; set; }

        public NasConnect Copy()
        {
            return (NasConnect)MemberwiseClone();
        }
    }
}
