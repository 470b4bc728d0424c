// Stand-in for the maker's VariousUtils library (its BitLocker helper), which no registry serves.
// It unlocks a BitLocker volume through Windows' own WMI class Win32_EncryptableVolume: the text the
// user typed is tried as a password, then as a 48-digit recovery key. The automatic unlock has no
// key of its own to try: it only finds out whether Windows already holds the volume open.
// The partition comes back with IsDecry true while it stays locked, as its caller reads it.
using System;
using System.Management;
using SytaRel.Models;

namespace VariousUtils
{
    public class UnlockParams
    {
        public DiskPartition LockPartition { get; set; }
        public string LockPassword { get; set; }
    }

    public class BitlockerUtils
    {
        public static BitlockerUtils CreateInstace()
        {
            return new BitlockerUtils();
        }

        public DiskPartition UnlockBitkcker(UnlockParams param)
        {
            string key = (param.LockPassword ?? string.Empty).Trim();
            bool unlocked = Invoke(param.LockPartition, "UnlockWithPassphrase", "Passphrase", key)
                || Invoke(param.LockPartition, "UnlockWithNumericalPassword", "NumericalPassword", key);
            param.LockPartition.IsDecry = !unlocked && IsLocked(param.LockPartition);
            return param.LockPartition;
        }

        public DiskPartition AutoUnlockBitlocker(UnlockParams param)
        {
            param.LockPartition.IsDecry = IsLocked(param.LockPartition);
            return param.LockPartition;
        }

        private static bool IsLocked(DiskPartition partition)
        {
            using (ManagementObject volume = FindVolume(partition))
            {
                if (volume == null)
                {
                    return true;
                }
                ManagementBaseObject result = volume.InvokeMethod("GetLockStatus", null, null);
                return Convert.ToUInt32(result["ReturnValue"]) != 0 || Convert.ToUInt32(result["LockStatus"]) != 0;
            }
        }

        /// <summary>True when the WMI method returns 0 (S_OK).</summary>
        private static bool Invoke(DiskPartition partition, string method, string argument, string value)
        {
            try
            {
                using (ManagementObject volume = FindVolume(partition))
                {
                    if (volume == null)
                    {
                        return false;
                    }
                    ManagementBaseObject input = volume.GetMethodParameters(method);
                    input[argument] = value;
                    return Convert.ToUInt32(volume.InvokeMethod(method, input, null)["ReturnValue"]) == 0;
                }
            }
            catch (ManagementException)
            {
                return false;
            }
        }

        /// <summary>The volume by its drive letter ("E:"), else by its device id (\\?\Volume{...}\).</summary>
        private static ManagementObject FindVolume(DiskPartition partition)
        {
            string mount = partition.MountPoint ?? string.Empty;
            string query = mount.Length >= 2 && mount[1] == ':'
                ? "SELECT * FROM Win32_EncryptableVolume WHERE DriveLetter = '" + mount.Substring(0, 2) + "'"
                : "SELECT * FROM Win32_EncryptableVolume WHERE DeviceID = '" + (partition.DeviceId ?? string.Empty).Replace("\\", "\\\\").Replace("'", "") + "'";
            using (var searcher = new ManagementObjectSearcher(@"root\CIMV2\Security\MicrosoftVolumeEncryption", query))
            {
                foreach (ManagementObject volume in searcher.Get())
                {
                    return volume;
                }
            }
            return null;
        }
    }
}
