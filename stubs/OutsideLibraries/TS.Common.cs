// Stand-in for the maker's TS.Common library, written from the app's callers only: disk-device
// helpers (opens a volume or disk device and asks Windows about it with DeviceIoControl); file drop
// on a window (WM_DROPFILES, also from a non-elevated Explorer); a product's settings copied between
// JSON files; the web-site opener (default browser); the goods/upgrade and A/B-test lookups against
// the maker's services, which are not known here: the goods lookup answers unpaid (no goods) and the
// A/B-test check finds no test.
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System;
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

namespace TS.Common.WPFFileDrag
{
    /// <summary>
    /// Takes files dropped from Explorer on a window: the window accepts drops (DragAcceptFiles),
    /// lets WM_DROPFILES through to an elevated process, and raises DragDrop with DropFilePaths.
    /// </summary>
    public sealed class WpfFileDragger
    {
        private const int WmDropFiles = 0x0233;
        private const int WmCopyData = 0x004A;
        private const int WmCopyGlobalData = 0x0049;
        private const uint MsgfltAllow = 1;

        private System.Windows.Interop.HwndSource source;

        public IntPtr Hwnd { get; set; }

        public System.Collections.Generic.List<string> DropFilePaths { get; } = new System.Collections.Generic.List<string>();

        public event EventHandler DragDrop;

        public void AddHook()
        {
            source = System.Windows.Interop.HwndSource.FromHwnd(Hwnd);
            source?.AddHook(WndProc);
            foreach (uint message in new uint[] { WmDropFiles, WmCopyData, WmCopyGlobalData })
            {
                ChangeWindowMessageFilterEx(Hwnd, message, MsgfltAllow, IntPtr.Zero);
            }
            DragAcceptFiles(Hwnd, true);
        }

        public void RemoveHook()
        {
            if (Hwnd != IntPtr.Zero)
            {
                DragAcceptFiles(Hwnd, false);
            }
            source?.RemoveHook(WndProc);
            source = null;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WmDropFiles)
            {
                DropFilePaths.Clear();
                uint count = DragQueryFile(wParam, uint.MaxValue, null, 0);
                for (uint i = 0; i < count; i++)
                {
                    var name = new System.Text.StringBuilder((int)DragQueryFile(wParam, i, null, 0) + 1);
                    DragQueryFile(wParam, i, name, (uint)name.Capacity);
                    DropFilePaths.Add(name.ToString());
                }
                DragFinish(wParam);
                handled = true;
                DragDrop?.Invoke(this, EventArgs.Empty);
            }
            return IntPtr.Zero;
        }

        [DllImport("shell32.dll")]
        private static extern void DragAcceptFiles(IntPtr hwnd, bool accept);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern uint DragQueryFile(IntPtr hDrop, uint index, System.Text.StringBuilder file, uint size);

        [DllImport("shell32.dll")]
        private static extern void DragFinish(IntPtr hDrop);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ChangeWindowMessageFilterEx(IntPtr hwnd, uint message, uint action, IntPtr changeFilterStruct);
    }
}

namespace TS.Common.Helper.TSConfig
{
    using System.Text.Json.Nodes;

    /// <summary>
    /// The settings file beside the program holds one JSON object per sub-product key; a companion
    /// tool reads the same file name in its own folder.
    /// </summary>
    public sealed class TsConfigSubProductService
    {
        /// <summary>The object stored under productKey, or null when the file or key is missing.</summary>
        public JsonObject ReadSubProductConfigByKey(string configFile, string productKey)
        {
            if (!File.Exists(configFile))
                return null;
            return (JsonNode.Parse(File.ReadAllText(configFile)) as JsonObject)?[productKey]?.DeepClone() as JsonObject;
        }

        /// <summary>Writes each setting of config into the target file, keeping its other settings.</summary>
        public void ApplyToAgentSupport(string targetFile, JsonObject config)
        {
            if (config == null)
                return;
            JsonObject target = (File.Exists(targetFile) ? JsonNode.Parse(File.ReadAllText(targetFile)) as JsonObject : null) ?? new JsonObject();
            foreach (var setting in config)
                target[setting.Key] = setting.Value?.DeepClone();
            File.WriteAllText(targetFile, target.ToJsonString());
        }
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
