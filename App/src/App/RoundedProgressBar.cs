/*
 * Adds a CornerRadius dependency property to ProgressBar, defaulting to a zero radius, which
 * styles or templates can bind to round the bar.
 */
namespace App;

using System.Windows;
using System.Windows.Controls;

public sealed class RoundedProgressBar : ProgressBar
{
	public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(StringTable.dpy(2051035033), typeof(CornerRadius), typeof(RoundedProgressBar), new PropertyMetadata(default(CornerRadius)));

	public CornerRadius CornerRadius
	{
		get
		{
			return (CornerRadius)GetValue(CornerRadiusProperty);
		}
		set
		{
			SetValue(CornerRadiusProperty, value);
		}
	}
}
