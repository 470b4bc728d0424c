/*
 * Attaches to a window to fit it to its monitor's work area, mark one key combination handled,
 * pass its moves to a docker and turn device plug and unplug notices into one settled message.
 * Once the native handle exists, it starts a background watcher, registers for device-interface
 * notices, hooks the window procedure, and shrinks and centers the window if the work area is too
 * small. The window procedure runs on the UI thread and records the newest device event in a
 * shared field, then sets a reset event. The watcher waits on that event, lets the field settle,
 * sends one message through the messenger and clears both. Activation and deactivation of the
 * application resume or pause purchase polling.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using ValbeRia.Helper;
using TS.MvvmLight.Interactivity;
using TS.MvvmLight.Messaging;

namespace App
{
    public sealed class WindowDisplayBehavior : Behavior<Window>
    {
        /// <summary>
        /// Standard Win32 message ids: the first asks a window for its size limits before a move or
        /// resize, and the second reports hardware and device changes.
        /// </summary>
        private const int WM_GETMINMAXINFO = 0x0024;
        private const int WM_DEVICECHANGE = 0x0219;
        /// <summary>
        /// Tells Windows to report device-interface events for every interface class, which makes
        /// it ignore the class GUID in the filter.
        /// </summary>
        private const int DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 4;
        /// <summary>
        /// If the window lies on no monitor, the lookup falls back to the monitor nearest to it.
        /// </summary>
        private const int MONITOR_DEFAULTTONEAREST = 2;
        /// <summary>
        /// The window never gets a maximum below these sizes, and they become its minimum when it
        /// has to be scaled down to fit.
        /// </summary>
        private const double MinWindowWidth = 800d;
        private const double MinWindowHeight = 600d;

        /// <summary>
        /// The window procedure sets this when it records a new kind of device event, and the
        /// watcher resets it after sending its message.
        /// </summary>
        private readonly ManualResetEvent deviceChangedSignal = new ManualResetEvent(false);
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        /// <summary>
        /// Last-seen times per device path, with keys compared without case. Used to drop repeated
        /// notices for the same device within one second.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> deviceTimestamps =
            new ConcurrentDictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Holds a DeviceEvent value as a long so the UI thread and the watcher can read and swap
        /// it atomically; -1 means nothing is pending.
        /// </summary>
        private long deviceEvent = -1;

        public DeviceEvent GetDeviceEvent() => (DeviceEvent)Interlocked.Read(ref deviceEvent);
        public void SetDeviceEvent(DeviceEvent value) => Interlocked.Exchange(ref deviceEvent, (long)value);

        protected override void OnAttached()
        {
            // Removing each handler before adding it keeps it subscribed once even if the behavior
            // is attached again, since removing an absent handler does nothing.
            AssociatedObject.PreviewKeyDown -= OnPreviewKey;
            AssociatedObject.PreviewKeyUp -= OnPreviewKey;
            AssociatedObject.SourceInitialized -= OnSourceInitialized;
            AssociatedObject.LocationChanged -= OnLocationChanged;
            Application.Current.Activated -= OnAppActivated;
            Application.Current.Deactivated -= OnAppDeactivated;
            AssociatedObject.PreviewKeyDown += OnPreviewKey;
            AssociatedObject.PreviewKeyUp += OnPreviewKey;
            AssociatedObject.SourceInitialized += OnSourceInitialized;
            AssociatedObject.LocationChanged += OnLocationChanged;
            Application.Current.Activated += OnAppActivated;
            Application.Current.Deactivated += OnAppDeactivated;
        }

        private void OnAppActivated(object sender, EventArgs e) => PurchaseFlow.ResumePollingIfPending();
        private void OnAppDeactivated(object sender, EventArgs e) => PurchaseFlow.PausePollingIfPending();

        private void OnLocationChanged(object sender, EventArgs e)
        {
            try
            {
                if (WindowDocker.Instance.IsShowed)
                {
                    // The point passed on is the window's top-right corner in device-independent
                    // units.
                    var pos = new {X = AssociatedObject.Left + AssociatedObject.Width, Y = AssociatedObject.Top};
                    WindowDocker.PostPosition(pos.X, pos.Y);
                }
            }
            catch
            {
            }
        }

        private void OnPreviewKey(object sender, KeyEventArgs e)
        {
            // Marks the event handled when its key states equal those of F4 and Alt is the only
            // modifier held. Both key-down and key-up events come through here.
            if (e.KeyStates == Keyboard.GetKeyStates(Key.F4)
                && Keyboard.Modifiers == ModifierKeys.Alt) e.Handled = true;
        }

        private void OnSourceInitialized(object sender, EventArgs e)
        {
            // SourceInitialized is the first point at which the window has a native handle, and
            // the notification registration, the hook and the monitor lookup all need it.
            IntPtr hwnd = default;
            HwndSource source = default;
            try
            {
                StartDeviceWatcher();
                hwnd = new WindowInteropHelper(AssociatedObject).Handle;
                source = HwndSource.FromHwnd(hwnd);
                // A failure here is ignored so that the work-area fitting below still runs.
                try
                {
                    RegisterDeviceNotification(hwnd);
                    if (source != null) source.AddHook(WndProc);
                }
                catch
                {
                }

                var ms = GetMonitorInfo(hwnd);
                if (ms != null)
                {
                    var rect = ms.rcWork;
                    // Monitor coordinates are in device pixels, and this matrix turns them into
                    // WPF units. For example, at 150% scaling a 1920 by 1080 work area becomes
                    // 1280 by 720.
                    var matrix = source?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity;
                    var p1 = matrix.Transform(new Point(rect.left, rect.top));
                    var p2 = matrix.Transform(new Point(rect.right, rect.bottom));
                    var width = Math.Abs(p2.X - p1.X);
                    var height = Math.Abs(p2.Y - p1.Y);
                    // Maximum sizes are applied only when the work area reaches the 800 by 600
                    // floor.
                    if (height >= MinWindowHeight) AssociatedObject.MaxHeight = height;
                    if (width >= MinWindowWidth) AssociatedObject.MaxWidth = width;
                    // Scaling happens only when the window is at least as wide or at least as tall
                    // as the work area.
                    if (width > 0 && height > 0)
                        if (width <= AssociatedObject.Width || height <= AssociatedObject.Height)
                        {
                            // Scales both sides by the smaller ratio to keep the aspect ratio,
                            // then centers the window on the work area. Example: work area 1280 by
                            // 720 and window 1400 by 900 give ratio min(0.914, 0.8) = 0.8, so the
                            // window becomes 1120 by 720 with Left = p1.X + 80 and Top = p1.Y.
                            var ratio = Math.Min(width / AssociatedObject.Width, height / AssociatedObject.Height);
                            AssociatedObject.MinWidth = MinWindowWidth;
                            AssociatedObject.MinHeight = MinWindowHeight;
                            AssociatedObject.Width *= ratio;
                            AssociatedObject.Height *= ratio;
                            AssociatedObject.Left = p1.X + (width - AssociatedObject.Width) / 2;
                            AssociatedObject.Top = p1.Y + (height - AssociatedObject.Height) / 2;
                        }
                }
            }
            catch (Exception)
            {
            }
        }

        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        public void RegisterDeviceNotification(IntPtr hwnd)
        {
            IntPtr ptr = IntPtr.Zero;
            int size = default;
            try
            {
                // The filter is a DEV_BROADCAST_DEVICEINTERFACE, and its size field must hold its
                // own marshaled size.
                size = Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE));
                var header = default(DEV_BROADCAST_DEVICEINTERFACE);
                header.dbcc_size = (uint)size;
                header.dbcc_devicetype = (uint)DeviceBroadcastType.DeviceInterface;
                header.dbcc_reserved = 0u;
                header.dbcc_classguid =
                    new Guid((uint)0x4d1e55b2, (ushort)0xf16f, (ushort)0x11cf, 0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00,
                        0x30);
                // The filter is placed in unmanaged memory for the native call, and finally frees
                // it whether or not registration throws.
                ptr = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(header, ptr, true);
                NativeMonitor.RegisterDeviceNotification(hwnd, ptr, DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (ptr != IntPtr.Zero) Marshal.FreeHGlobal(ptr);
            }
        }

        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                RECT prcWork = default;
                double width = default, height = default;
                Matrix matrix = default;
                Point p1 = default, p2 = default;
                switch (msg)
                {
                    // This message comes before the window is moved or resized. The maximum size
                    // is recomputed for whichever monitor the window is now nearest, with the same
                    // unit conversion and 800 by 600 floor used at start-up.
                    case WM_GETMINMAXINFO:
                        handled = true;
                        var m = GetMonitorInfo(hwnd);
                        if (m != null)
                        {
                            prcWork = m.rcWork;
                            var source = HwndSource.FromHwnd(hwnd);
                            var composition = source?.CompositionTarget?.TransformFromDevice;
                            matrix = composition.HasValue ? composition.GetValueOrDefault() : Matrix.Identity;
                            p1 = matrix.Transform(new Point(prcWork.left, prcWork.top));
                            p2 = matrix.Transform(new Point(prcWork.right, prcWork.bottom));
                            width = Math.Abs(p2.X - p1.X);
                            height = Math.Abs(p2.Y - p1.Y);
                            if (height >= MinWindowHeight) AssociatedObject.MaxHeight = height;
                            if (width >= MinWindowWidth) AssociatedObject.MaxWidth = width;
                        }

                        break;
                    case WM_DEVICECHANGE:
                        handled = true;
                        // With auto-refresh off, device notices are marked handled and otherwise
                        // ignored.
                        if (AppConfig.Instance.AutoRefreshDisk)
                            switch ((DeviceEventType)(uint)wParam.ToInt32())
                            {
                                case DeviceEventType.DBT_DEVICEARRIVAL:
                                case DeviceEventType.DBT_DEVICEREMOVECOMPLETE:
                                case DeviceEventType.DBT_DEVNODES_CHANGED:
                                    // A node-tree change carries no device data, so it is recorded
                                    // as a disk change straight away. It is recorded only when the
                                    // pending value differs, so a burst of identical notices
                                    // signals once.
                                    if ((DeviceEventType)(uint)wParam.ToInt32() == DeviceEventType.DBT_DEVNODES_CHANGED)
                                    {
                                        if (GetDeviceEvent() != DeviceEvent.DBT_DEVID_DISK_CHANGE)
                                        {
                                            SetDeviceEvent(DeviceEvent.DBT_DEVID_DISK_CHANGE);
                                            deviceChangedSignal.Set();
                                        }

                                        break;
                                    }

                                    // For arrival and removal notices, lParam points at a
                                    // broadcast structure. Only notices whose device name contains
                                    // the string-table entry go on.
                                    var broadcastDevice =
                                        Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_DEVICEINTERFACE)) as
                                            DEV_BROADCAST_DEVICEINTERFACE?;
                                    if (broadcastDevice.HasValue &&
                                        !string.IsNullOrWhiteSpace(broadcastDevice.Value.dbcc_name) &&
                                        broadcastDevice.Value.dbcc_name.IndexOf(StringTable.Get(2051033820), StringComparison.OrdinalIgnoreCase) >=
                                        0)
                                    {
                                        var path = broadcastDevice.Value.dbcc_name;
                                        // Debounce: every notice for a known path refreshes its
                                        // timestamp, and a notice less than 1000 ms after the
                                        // previous one is dropped. A path not yet in the map is
                                        // never dropped here.
                                        if (deviceTimestamps.ContainsKey(path))
                                        {
                                            var t = deviceTimestamps[path];
                                            deviceTimestamps[path] = DateTime.Now;
                                            if ((DateTime.Now - t).TotalMilliseconds < 1000) return IntPtr.Zero;
                                        }

                                        switch ((DeviceEventType)(uint)wParam.ToInt32())
                                        {
                                            case DeviceEventType.DBT_DEVICEARRIVAL:
                                                // Offset 4 in the broadcast header is the
                                                // device-type field.
                                                var arrivalDeviceType = Marshal.ReadInt32(lParam, 4);
                                                // The number is parsed through its decimal text.
                                                // Types that the switch does not list fall to its
                                                // default case and return without recording
                                                // anything.
                                                if (Enum.TryParse(arrivalDeviceType.ToString(), out DeviceBroadcastType arrivalType))
                                                {
                                                    switch (arrivalType)
                                                    {
                                                        case DeviceBroadcastType.Volume:
                                                        case DeviceBroadcastType.DeviceInterface:
                                                            // TryAdd keeps an existing entry, which the debounce
                                                            // step has just refreshed.
                                                            deviceTimestamps.TryAdd(path, DateTime.Now);
                                                            if (GetDeviceEvent() != DeviceEvent.DBT_DEVICEARRIVAL)
                                                            {
                                                                SetDeviceEvent(DeviceEvent.DBT_DEVICEARRIVAL);
                                                                deviceChangedSignal.Set();
                                                            }

                                                            break;
                                                        default:
                                                            return IntPtr.Zero;
                                                    }
                                                }
                                                else
                                                {
                                                    return IntPtr.Zero;
                                                }

                                                break;
                                            case DeviceEventType.DBT_DEVICEREMOVECOMPLETE:
                                                // Forgetting the path on removal means the next
                                                // arrival of the same device is not debounced.
                                                deviceTimestamps.TryRemove(path, out _);
                                                var removalDeviceType = Marshal.ReadInt32(lParam, 4);
                                                if (Enum.TryParse(removalDeviceType.ToString(), out DeviceBroadcastType removalType))
                                                {
                                                    switch (removalType)
                                                    {
                                                        case DeviceBroadcastType.Volume:
                                                        case DeviceBroadcastType.DeviceInterface:
                                                            if (GetDeviceEvent() != DeviceEvent.DBT_DEVICEREMOVECOMPLETE)
                                                            {
                                                                SetDeviceEvent(DeviceEvent.DBT_DEVICEREMOVECOMPLETE);
                                                                deviceChangedSignal.Set();
                                                            }

                                                            break;
                                                        default:
                                                            return IntPtr.Zero;
                                                    }
                                                }
                                                else
                                                {
                                                    return IntPtr.Zero;
                                                }

                                                break;
                                            case DeviceEventType.DBT_DEVNODES_CHANGED:
                                                if (GetDeviceEvent() != DeviceEvent.DBT_DEVID_DISK_CHANGE)
                                                {
                                                    SetDeviceEvent(DeviceEvent.DBT_DEVID_DISK_CHANGE);
                                                    deviceChangedSignal.Set();
                                                }

                                                break;
                                        }
                                    }

                                    break;
                            }
                        else return IntPtr.Zero;

                        break;
                }
            }
            catch (Exception)
            {
            }

            return IntPtr.Zero;
        }

        private void StartDeviceWatcher()
        {
            // LongRunning gives the watcher its own thread, since it blocks on the reset event
            // between device events.
            Task.Factory.StartNew(WatchDeviceChanges, TaskCreationOptions.LongRunning);
        }

        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        private static MONITORINFO GetMonitorInfo(IntPtr hwnd)
        {
            IntPtr monitorPtr;
            MONITORINFO info = default;
            try
            {
                monitorPtr = NativeMonitor.MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
                // Returns null when no monitor handle comes back, when the info call fails, or
                // when either call throws.
                if (monitorPtr == IntPtr.Zero) return null;
                var value = new MONITORINFO();
                if (!NativeMonitor.GetMonitorInfo(monitorPtr, value)) return null;
                info = value;
            }
            catch
            {
            }

            return info;
        }

        private void WatchDeviceChanges()
        {
            while (!cancellation.IsCancellationRequested)
            {
                // Blocks until the window procedure signals a new device event.
                deviceChangedSignal.WaitOne();
                DeviceEvent wp = (DeviceEvent)(-1);
                // Re-reads the pending event every 500 ms until it stays unchanged across one
                // wait, so a burst collapses into its last event. Example: an arrival is recorded
                // and a removal 300 ms later. The first pass reads the arrival, wakes to find the
                // removal and loops; the next pass reads the removal, finds it unchanged and sends
                // it.
                do
                {
                    wp = GetDeviceEvent();
                    Thread.Sleep(500);
                } while (GetDeviceEvent() != wp);

                // Subscribers registered for the DeviceChanged token receive the settled event.
                Messenger.Default.Send(wp, ViewAction.DeviceChanged);
                // Clearing the field and resetting the signal readies the watcher for the next
                // event.
                SetDeviceEvent((DeviceEvent)(-1));
                deviceChangedSignal.Reset();
            }
        }
    }
}
