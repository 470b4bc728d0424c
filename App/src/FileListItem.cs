using App;
using SytaRel.Models;

/// <summary>
/// One bindable row of the recoverable-file list. Setters raise change notices only when the value
/// actually changes.
/// </summary>
public sealed class FileListItem : BindBase
{
	private int parentFileId;
	private DiskFile diskFile;
	private CopyMode reason;
	private bool isPreviewChecked;
	private bool isPreviewSelected;

	/// <summary>
	/// This setter raises no change notice, so bound views do not refresh when the parent id
	/// changes.
	/// </summary>
	public int ParentFileId
	{
		get
		{
			return parentFileId;
		}
		set
		{
			parentFileId = value;
		}
	}

	public DiskFile DiskFile
	{
		get
		{
			return diskFile;
		}
		set
		{
			if (diskFile != value)
			{
				diskFile = value;
				RaisePropertyChanged(RuntimeGuard.dpy(2051051618));
			}
		}
	}

	public CopyMode Reason
	{
		get
		{
			return reason;
		}
		set
		{
			if (reason != value)
			{
				reason = value;
				RaisePropertyChanged(RuntimeGuard.dpy(2051051993));
			}
		}
	}

	public bool IsPreviewChecked
	{
		get
		{
			return isPreviewChecked;
		}
		set
		{
			if (isPreviewChecked != value)
			{
				isPreviewChecked = value;
				RaisePropertyChanged(RuntimeGuard.dpy(2051051948));
			}
		}
	}

	public bool IsPreviewSelected
	{
		get
		{
			return isPreviewSelected;
		}
		set
		{
			if (isPreviewSelected != value)
			{
				isPreviewSelected = value;
				RaisePropertyChanged(RuntimeGuard.dpy(2051051909));
			}
		}
	}
}
