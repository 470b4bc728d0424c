// Stand-in for the maker's TS.Common library (disk-device helpers, the web-site opener, and the
// goods/upgrade and A/B-test lookups against the maker's services). Written from the app's callers
// only: opens a volume or disk device and asks Windows about it with DeviceIoControl; opens web
// addresses in the default browser. The maker's services are not known here: the goods lookup
// answers unpaid (no goods) and the A/B-test check finds no test.
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace TS.Common.Helper.DiskDrive
{
    public sealed class DiskDevice : IDisposable
    {
        private const uint IoctlStorageQueryProperty = 0x002D1400;
        private const uint IoctlDiskGetDriveLayoutEx = 0x00070050;
        private const int BusTypeUsb = 7;

        private readonly SafeFileHandle handle;

        /// <summary>Opens a device path such as \\.\C: (readOnly: query access only).</summary>
        public DiskDevice(string devicePath, bool readOnly)
        {
            handle = CreateFile(devicePath, readOnly ? 0u : 0xC0000000u, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, 0, IntPtr.Zero);
            if (handle.IsInvalid)
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        /// <summary>Whether the device sits on a USB bus (STORAGE_DEVICE_DESCRIPTOR.BusType).</summary>
        public bool IsUSB()
        {
            // STORAGE_PROPERTY_QUERY: StorageDeviceProperty (0), PropertyStandardQuery (0).
            byte[] query = new byte[12];
            byte[] descriptor = Query(IoctlStorageQueryProperty, query, 1024);
            // BusType is the int after Version, Size, four bytes and four offsets.
            return BitConverter.ToInt32(descriptor, 28) == BusTypeUsb;
        }

        /// <summary>The disk's own identity: the GPT disk GUID, or the MBR signature.</summary>
        public string QueryDiskFixGuid()
        {
            byte[] layout = Query(IoctlDiskGetDriveLayoutEx, null, 4096);
            int style = BitConverter.ToInt32(layout, 0);
            if (style == 1)
            {
                byte[] guid = new byte[16];
                Array.Copy(layout, 8, guid, 0, 16);
                return new Guid(guid).ToString();
            }
            return BitConverter.ToUInt32(layout, 8).ToString("X8");
        }

        private byte[] Query(uint code, byte[] input, int outputSize)
        {
            byte[] output = new byte[outputSize];
            uint returned;
            if (!DeviceIoControl(handle, code, input, input == null ? 0u : (uint)input.Length, output, (uint)output.Length, out returned, IntPtr.Zero))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return output;
        }

        public void Dispose()
        {
            handle.Dispose();
        }

        [DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, FileShare shareMode, IntPtr securityAttributes, FileMode creationDisposition, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint ioControlCode, byte[] inBuffer, uint inBufferSize, byte[] outBuffer, uint outBufferSize, out uint bytesReturned, IntPtr overlapped);
    }
}

namespace TS.Common.Helper
{
    public enum GoodsAuth
    {
        None,
        Forever,
        Time,
        Count,
        Pro,
        Business,
        Demo
    }

    /// <summary>One offer: its price, currency and buy link.</summary>
    public sealed class GoodsInfo
    {
        public string Currency { get; set; }

        public string CurrencySymbol { get; set; }

        public string TotalPrice { get; set; }

        public string BuyLink { get; set; }
    }

    /// <summary>The goods an account bought, by their kind of licence.</summary>
    public sealed class GoodsListItem
    {
        public GoodsAuth Auth_unit { get; set; }
    }

    public static class WebSiteHelper
    {
        /// <summary>Opens an absolute http(s) address in the default browser; anything else is ignored.</summary>
        public static void OpenWebSite(string url)
        {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            }
        }
    }

    public sealed class PCUpgradeHelper
    {
        public static readonly PCUpgradeHelper Instance = new PCUpgradeHelper();

        public void Init(TS.Base.IHttpRequestBase request, TS.Base.ILogBase logger)
        {
        }

        /// <summary>Unpaid: no goods are found for any account.</summary>
        public GoodsListItem GetGoodsAuth(int[] pids, string email)
        {
            return null;
        }
    }

    public static class ABTestHeper
    {
        /// <summary>The test version to switch to, or null: no test is found.</summary>
        public static int? CanUpdateABTest(TS.Base.IHttpRequestBase request, TS.Base.ILogBase logger, string url, string trademark, string onlineValue, string version, int timeoutMs)
        {
            return null;
        }

        public static void UpdateABTest(int version, string mainPath, Action completed)
        {
        }
    }
}
