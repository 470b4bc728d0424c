/*
 * Runs a second window, a MainWindow3 with an AiChatViewModel, on its own background STA thread
 * and keeps it beside the main window's right edge. ShowWindow copies the main window's position,
 * starts that thread once through EnsureUiThread, and posts the opening there; while the window is
 * shown, a repeat call only brings it forward. Every later touch of the window is posted to that
 * thread's synchronization context, and main-window reads go back through
 * DispatcherHelper.SyncRunOnUI. Closing clears the window and IsShowed, so the next ShowWindow
 * opens a fresh one on the same thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using TS.MvvmLight;
using TS.MvvmLight.Threading;

namespace App
{
public sealed partial class WindowDocker : BindBase
{
    /// <summary>
    /// Held as a long of 1 or 0 so Interlocked can read and swap it from both threads.
    /// </summary>
    private long isShowed;

    private static WindowDocker instance;

    /// <summary>
    /// Each flag is 1 or 0 and changes only through its Set method.
    /// </summary>
    private static long attached = 0L;

    private static long suspended = 0L;

    private static long pinned = 0L;

    private static long topmost = 0L;

    private static MainWindow3 dockWindow = null;

    private static SynchronizationContext uiContext = null;

    private static readonly Object syncRoot = new object();

	public bool IsShowed
	{
		get
		{
			return Interlocked.Read(ref isShowed) == 1L;
		}
		set
		{
			Interlocked.Exchange(ref isShowed, value ? 1L : 0L);
			RaisePropertyChanged(StringTable.dpy(2051022409));
		}
	}

	public static bool IsAttached()
	{
		return Interlocked.Read(ref attached) == 1L;
	}

	public static void SetAttached(bool klG)
	{
		Interlocked.Exchange(ref attached, klG ? 1L : 0L);
	}

	public static bool IsSuspended()
	{
		return Interlocked.Read(ref suspended) == 1L;
	}

	public static void SetSuspended(bool klG)
	{
		Interlocked.Exchange(ref suspended, klG ? 1L : 0L);
	}

	public static bool IsPinned()
	{
		return Interlocked.Read(ref pinned) == 1L;
	}

	public static void SetPinned(bool klG)
	{
		Interlocked.Exchange(ref pinned, klG ? 1L : 0L);
	}

	public static bool IsTopmost()
	{
		return Interlocked.Read(ref topmost) == 1L;
	}

	public static void SetTopmost(bool klG)
	{
		Interlocked.Exchange(ref topmost, klG ? 1L : 0L);
	}

	public static WindowDocker Instance
	{
		get
		{
			// The outer check skips the lock once the instance exists; the inner one stops two
			// threads that both saw null from making two instances.
			if (instance == null)
			{
				lock (syncRoot)
				{
					if (instance == null)
					{
						instance = new WindowDocker();
					}
				}
			}
			return instance;
		}
	}

	private static void EnsureUiThread()
	{
		if (uiContext != null)
		{
			return;
		}
		// With no context yet, a background STA thread is started, as WPF windows need, and this
		// caller blocks until Run has published uiContext, so the Post that follows finds it set.
		ThreadStarter starter = new ThreadStarter();
		using ((starter.ResetSignal = new AutoResetEvent(false)))
		{
			Thread thread = new Thread(starter.Run)
			{
				IsBackground = true
			};
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			starter.ResetSignal.WaitOne();
		}
	}

	public static void ShowWindow()
	{
		if (Instance.IsShowed)
		{
			PostDetachUpdate();
			return;
		}
		try
		{
			// The main window is read here, before the hop, and Open then uses only these copies:
			// Left 100, Width 800 and Top 50 give RightEdge 900 and TopEdge 50.
			WindowSnapshot snapshot = new WindowSnapshot();
			Window mainWindow = Application.Current.MainWindow;
			snapshot.RightEdge = mainWindow.Left + mainWindow.Width;
			snapshot.TopEdge = mainWindow.Top;
			snapshot.IsMaximized = mainWindow.WindowState == WindowState.Maximized;
			EnsureUiThread();
			uiContext?.Post(snapshot.Open, null);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// On every move of the docked window: within 10 pixels of the main window's right edge it
	/// snaps there and counts as attached, else it is detached and Follow stops moving it. With
	/// that edge at 900, Left 907 snaps to 900 and Left 915 detaches.
	/// </summary>
	private static void AlignToMainWindow(object sender, EventArgs e)
	{
		try
		{
			DockPosition position = new DockPosition();
			position.Left = 0.0;
			position.Top = 0.0;
			// Left and Top are read right after, so this call is relied on to finish
			// ReadMainWindow first.
			DispatcherHelper.SyncRunOnUI(position.ReadMainWindow);
			if (Math.Abs(dockWindow.Left - position.Left) <= 10.0)
			{
				dockWindow.Left = position.Left;
				dockWindow.Top = position.Top;
				SetAttached(true);
			}
			else
			{
				SetAttached(false);
			}
		}
		catch (Exception)
		{
		}
	}

	public static void PostPosition(double x, double y)
	{
		PositionMessage message = new PositionMessage();
		message.X = x;
		message.Y = y;
		// Ignored until the window is shown; Follow also ignores it when detached.
		if (Instance.IsShowed)
		{
			try
			{
				uiContext?.Post(message.Follow, null);
			}
			catch (Exception)
			{
			}
		}
	}

	public static void PostToUi(Action action)
	{
		ActionCallback callback = new ActionCallback();
		callback.Callback = action;
		try
		{
			// Before the thread exists uiContext is null and the action is dropped.
			uiContext?.Post(callback.Invoke, null);
		}
		catch (Exception)
		{
		}
	}

	public static void PostAttachUpdate()
	{
		try
		{
			if (Instance.IsShowed)
			{
				uiContext?.Post(DispatchCallbacks.Shared.Redock, null);
			}
		}
		catch (Exception)
		{
		}
	}

	public static void PostDetachUpdate()
	{
		try
		{
			// Posted even when nothing is shown; BringToFront then returns early.
			uiContext?.Post(DispatchCallbacks.Shared.BringToFront, null);
		}
		catch (Exception)
		{
		}
	}

	[Serializable]
	private sealed partial class DispatchCallbacks
	{
		public static EventHandler ShownHandler;

		public static SendOrPostCallback AttachCallback;

		public static SendOrPostCallback DetachCallback;

		public static readonly DispatchCallbacks Shared = new DispatchCallbacks();

		/// <summary>
		/// Puts the shown window back beside the main window.
		/// </summary>
		public void Redock(object state)
		{
			// The window may have closed between the post and this run.
			if (dockWindow == null)
			{
				return;
			}
			DockPosition position = new DockPosition();
			DispatcherHelper.SyncRunOnUI(position.ReadMainWindow);
			dockWindow.Left = position.Left;
			dockWindow.Top = position.Top;
			SetAttached(true);
		}

		public void BringToFront(object state)
		{
			if (dockWindow == null)
			{
				return;
			}
			// A minimized window is restored first so activating it shows it.
			if (dockWindow.WindowState == WindowState.Minimized)
			{
				dockWindow.WindowState = WindowState.Normal;
			}
			dockWindow.Activate();
		}

		public void OnClosed(object sender, EventArgs e)
		{
			dockWindow = null;
			SetAttached(false);
			Instance.IsShowed = false;
		}
	}

	private sealed partial class DockPosition
	{
		public double Left;

		public double Top;

		/// <summary>
		/// Runs on the main window's thread: the point right of its right edge.
		/// </summary>
		public void ReadMainWindow()
		{
			Window mainWindow = Application.Current.MainWindow;
			Left = mainWindow.Left + mainWindow.Width;
			Top = mainWindow.Top;
		}
	}

	private sealed partial class ActionCallback
	{
		public Action Callback;

		/// <summary>
		/// Errors are logged here, since one thrown on the window's thread would end it.
		/// </summary>
		public void Invoke(object state)
		{
			try
			{
				Callback?.Invoke();
			}
			catch (Exception ex)
			{
				ProcessHelper.LogError(ex);
			}
		}
	}

	private sealed partial class WindowSnapshot
	{
		public bool IsMaximized;

		public double RightEdge;

		public double TopEdge;

		/// <summary>
		/// Opens the chat window beside the main window, or at the right of the work area when the
		/// main window is maximized.
		/// </summary>
		public void Open(object state)
		{
			// Runs on the dock thread, so the window belongs to that thread's dispatcher.
			dockWindow = new MainWindow3 { DataContext = new AiChatViewModel() };
			// Maximized: WorkArea.Right 1920 and Width 400 give Left 1520, and the window starts
			// detached.
			if (IsMaximized)
			{
				dockWindow.Left = SystemParameters.WorkArea.Right - dockWindow.Width;
				dockWindow.Top = SystemParameters.WorkArea.Top;
				SetAttached(false);
			}
			else
			{
				dockWindow.Left = RightEdge;
				dockWindow.Top = TopEdge;
				SetAttached(true);
			}
			// The handler is cached so each new window subscribes the same delegate.
			DispatchCallbacks.ShownHandler = DispatchCallbacks.ShownHandler ?? DispatchCallbacks.Shared.OnClosed;
			dockWindow.Closed += DispatchCallbacks.ShownHandler;
			dockWindow.LocationChanged += AlignToMainWindow;
			dockWindow.Show();
			Instance.IsShowed = true;
		}
	}

	private sealed partial class PositionMessage
	{
		public double X;

		public double Y;

		/// <summary>
		/// The main window moved: an attached chat window moves with it.
		/// </summary>
		public void Follow(object state)
		{
			if (dockWindow != null && IsAttached())
			{
				dockWindow.Left = X;
				dockWindow.Top = Y;
			}
		}
	}

	private sealed partial class ThreadStarter
	{
		public AutoResetEvent ResetSignal;

		/// <summary>
		/// The window's thread: its context is published, the waiting caller released, and the
		/// thread then runs its dispatcher until the program ends.
		/// </summary>
		public void Run()
		{
			uiContext = new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher);
			SynchronizationContext.SetSynchronizationContext(uiContext);
			ResetSignal.Set();
			Dispatcher.Run();
		}
	}
}
}
