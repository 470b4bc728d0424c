/*
 * Holds the app-wide scan state in one lazily created instance: the current ScanJob, its
 * TaskState, and view flags for running, folder type, selection, checking, hidden, enabled and
 * visible. GetInstance creates the instance once, using double-checked locking; the getters and
 * setters below take no lock.
 */
using App;
using SytaRel.Models;

/// <summary>
/// 全局变量值
/// </summary>
public sealed class ScanContext
{
	private static ScanContext _instance;

	private ScanJob _scanJob;

	private TaskState _scanStatus;

	private bool _isRunning;

	private FolderType _folderType;

	/// <summary>
	/// Public field that is read and written both directly and through IsSelected and SetSelected.
	/// </summary>
	public bool isSelected;

	public bool isChecked;

	private bool _isHidden;

	/// <summary>
	/// Enabled and visible start true; the other flags start false.
	/// </summary>
	private bool _isEnabled = true;

	private bool _isVisible = true;

	private static readonly object _instanceLock = new object();

	private ScanContext()
	{
	}

	public static ScanContext GetInstance()
	{
		if (_instance == null)
		{
			lock (_instanceLock)
			{
				if (_instance == null)
				{
					_instance = new ScanContext();
				}
			}
		}
		return _instance;
	}

	public bool IsEnabled()
	{
		return _isEnabled;
	}

	public void SetEnabled(bool value)
	{
		_isEnabled = value;
	}

	public ScanJob GetScanJob()
	{
		return _scanJob;
	}

	public void SetScanJob(ScanJob value)
	{
		_scanJob = value;
	}

	/// <summary>
	/// Both derive from ScanStatus, so at most one of them is true.
	/// </summary>
	public bool IsPaused() => _scanStatus == TaskState.Pause;

	public bool IsCompleted() => _scanStatus == TaskState.Complete;

	public TaskState ScanStatus
	{
		get {
			return _scanStatus;
		}
		set {
			_scanStatus = value;
		}
	}

	public bool IsVisible()
	{
		return _isVisible;
	}

	public void SetVisible(bool v)
	{
		_isVisible = v;
	}

	public bool IsRunning()
	{
		return _isRunning;
	}

	public void SetRunning(bool v)
	{
		_isRunning = v;
	}

	//文件夹类型
	public FolderType FolderType
	{
		get {
			return _folderType;
		}
		set {
			_folderType = value;
		}
	}

	public bool IsSelected()
	{
		return isSelected;
	}

	public void SetSelected(bool val)
	{
		isSelected = val;
	}

	public bool IsChecked()
	{
		return isChecked;
	}

	public void SetChecked(bool val)
	{
		isChecked = val;
	}

	public bool IsHidden()
	{
		return _isHidden;
	}

	public void SetHidden(bool val)
	{
		_isHidden = val;
	}
}

/// <summary>
/// The scan job the context holds for the screens.
/// </summary>
public sealed class ScanJob
{
}
