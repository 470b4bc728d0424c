using SytaRel;
using SytaRel.Models;

public sealed class SelectedOptionBind : SelectedBindBase
{
	/// <summary>
	/// Holds the product option chosen for this selection.
	/// </summary>
	private App.ProductHint option;

	public App.ProductHint Option
	{
		get
		{
		    return option;
		}
		set
		{
		    option = value;
		}
	}
}
