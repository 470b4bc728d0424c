/// <summary>
/// Nullable fields mean "not set". Callers must check HasValue before using a bound or flag.
/// </summary>
public sealed class ConfigOptions
{
	private int level;

	private string name;

	private int? value;

	private int? minimum;

	private int? maximum;

	private bool? enabled;

	private string title;

	private string footer;

	public int GetLevel()
	{
		return this.level;
	}

	internal void SetLevel(int level)
	{
		this.level = level;
	}

	public string Name
	{
		get
		{
			return this.name;
		}
		internal set
		{
			this.name = value;
		}
	}

	public int? Value
	{
		get
		{
			return this.value;
		}
		internal set
		{
			this.value = value;
		}
	}

	public int? GetMinimum()
	{
		return this.minimum;
	}

	/// <summary>
	/// Stores the minimum.
	/// </summary>
	internal void SetMinimum(int? minimum)
	{
		this.minimum = minimum;
	}

	public int? GetMaximum()
	{
		return this.maximum;
	}

	internal void SetMaximum(int? maximum)
	{
		this.maximum = maximum;
	}

	public bool? GetEnabled()
	{
		return this.enabled;
	}

	internal void SetEnabled(bool? enabled)
	{
		this.enabled = enabled;
	}

	public string GetTitle()
	{
		return this.title;
	}

	internal void SetTitle(string title)
	{
		this.title = title;
	}

	public string GetFooter()
	{
		return this.footer;
	}

	internal void SetFooter(string footer)
	{
		this.footer = footer;
	}
}
