/*
 * A content control that carries corner, margin and shadow settings as dependency properties, so
 * that styles, templates and bindings can set them; the class itself only stores these values and
 * their defaults.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App
{
	public sealed class ShadowBorder : ContentControl
	{
		/// <summary>
		/// The string is checked with IsValid before parsing, so an unparsable color falls back to
		/// default(Color) instead of throwing in the static initializer.
		/// </summary>
		public static readonly Color DefaultShadowColor = new ColorConverter().IsValid(StringTable.Get(2051043842)) ? (Color)ColorConverter.ConvertFromString(StringTable.Get(2051043842)) : default(Color);

		public static readonly DependencyProperty ShowMarginProperty = DependencyProperty.Register(StringTable.Get(2051043858), typeof(bool), typeof(ShadowBorder), new PropertyMetadata(true));

		public static readonly DependencyProperty ShowShadowProperty = DependencyProperty.Register(StringTable.Get(2051044333), typeof(bool), typeof(ShadowBorder), new PropertyMetadata(true));

		public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(StringTable.Get(2051035033), typeof(CornerRadius), typeof(ShadowBorder), new PropertyMetadata(default(CornerRadius)));

		public static readonly DependencyProperty ShadowOpacityProperty = DependencyProperty.Register(StringTable.Get(2051044348), typeof(double), typeof(ShadowBorder), new PropertyMetadata(0.1));

		/// <summary>
		/// Static field initializers run in text order, so DefaultShadowColor must stay declared
		/// above this field; otherwise the metadata default would be default(Color).
		/// </summary>
		public static readonly DependencyProperty ShadowColorProperty = DependencyProperty.Register(StringTable.Get(2051044296), typeof(Color), typeof(ShadowBorder), new PropertyMetadata(DefaultShadowColor));

		/// <summary>
		/// The wrappers only call GetValue and SetValue, because bindings and styles set the
		/// property system directly and bypass any extra code placed here.
		/// </summary>
		public bool ShowMargin
		{
			get
			{
				return (bool)GetValue(ShowMarginProperty);
			}
			set
			{
				SetValue(ShowMarginProperty, value);
			}
		}

		public bool ShowShadow
		{
			get
			{
				return (bool)GetValue(ShowShadowProperty);
			}
			set
			{
				SetValue(ShowShadowProperty, value);
			}
		}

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

		public double ShadowOpacity
		{
			get
			{
				return (double)GetValue(ShadowOpacityProperty);
			}
			set
			{
				SetValue(ShadowOpacityProperty, value);
			}
		}

		public Color ShadowColor
		{
			get
			{
				return (Color)GetValue(ShadowColorProperty);
			}
			set
			{
				SetValue(ShadowColorProperty, value);
			}
		}
	}
}
