/*
 * Bridges PasswordBox.Password to an attached Password property that can be bound. With Attach set
 * to true, each edit in the box is copied into the attached property while IsUpdating is raised.
 * The Password change callback skips writing back to the box while that flag is set, so the box's
 * own edit is not written onto it again. IsFocused false makes the box visible and focuses it, and
 * true collapses it.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValbeRia.Behaviors
{
	public static class PasswordBoxBehavior
	{
		public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached(RuntimeGuard.dpy(2051033976), typeof(string), typeof(PasswordBoxBehavior), new PropertyMetadata(string.Empty, OnPasswordChanged));

		public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(RuntimeGuard.dpy(2051033929), typeof(bool), typeof(PasswordBoxBehavior), new PropertyMetadata(false, OnAttachChanged));

		/// <summary>
		/// Private flag, raised only for the duration of OnPasswordBoxPasswordChanged.
		/// </summary>
		private static readonly DependencyProperty IsUpdatingProperty = DependencyProperty.RegisterAttached(RuntimeGuard.dpy(2051033948), typeof(bool), typeof(PasswordBoxBehavior));

		/// <summary>
		/// Callbacks run only on a change, so the default true does not collapse a box; only a
		/// later change to true does.
		/// </summary>
		public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached(RuntimeGuard.dpy(2051033903), typeof(bool), typeof(PasswordBoxBehavior), new PropertyMetadata(true, OnIsFocusedChanged));

		public static bool GetIsFocused(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsFocusedProperty);
		}

		public static void SetIsFocused(DependencyObject obj, bool value)
		{
			obj.SetValue(IsFocusedProperty, value);
		}

		public static void SetAttach(DependencyObject dp, bool value)
		{
			dp.SetValue(AttachProperty, value);
		}

		public static bool GetAttach(DependencyObject dp)
		{
			return (bool)dp.GetValue(AttachProperty);
		}

		public static string GetPassword(DependencyObject dp)
		{
			return (string)dp.GetValue(PasswordProperty);
		}

		public static void SetPassword(DependencyObject dp, string value)
		{
			dp.SetValue(PasswordProperty, value);
		}

		private static bool GetIsUpdating(DependencyObject dp)
		{
			return (bool)dp.GetValue(IsUpdatingProperty);
		}

		private static void SetIsUpdating(DependencyObject dp, bool value)
		{
			dp.SetValue(IsUpdatingProperty, value);
		}

		private static void OnIsFocusedChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
		{
            try
            {
                PasswordBox passwordBox = dp as PasswordBox;
				if (!(bool)e.NewValue)
				{
					passwordBox.Visibility = Visibility.Visible;
					passwordBox.Focus();
					// Looks up a non-public PasswordBox instance method by reflection and calls it
					// with the password length and 0; if the lookup finds nothing, the box is only
					// shown and focused.
					System.Reflection.MethodInfo method = typeof(PasswordBox).GetMethod(RuntimeGuard.dpy(2051033919), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
					if (method != null)
					{
						method.Invoke(passwordBox, new object[2]
						{
							passwordBox.Password.Length,
							0
						});
					}
				}
				else
				{
					passwordBox.Visibility = Visibility.Collapsed;
				}
			}
			catch
			{
			}
		}

		private static void OnPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
		{
            try
            {
                PasswordBox passwordBox = dp as PasswordBox;
				// The handler is detached during the write so setting Password does not raise it
				// and copy the value back. Adding it again afterwards hooks any box whose Password
				// property changes, whether or not Attach is set.
				passwordBox.PasswordChanged -= OnPasswordBoxPasswordChanged;
				// When the change came from the box itself, the box already holds this text.
				if (!GetIsUpdating(passwordBox))
				{
					passwordBox.Password = (string)e.NewValue;
				}
				passwordBox.PasswordChanged += OnPasswordBoxPasswordChanged;
			}
			catch
			{
			}
		}

		private static void OnAttachChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
		{
            try
            {
                PasswordBox passwordBox = dp as PasswordBox;
				if (passwordBox != null)
				{
					// Unhooks when Attach goes from true to false.
					if ((bool)e.OldValue)
					{
						passwordBox.PasswordChanged -= OnPasswordBoxPasswordChanged;
					}
					if ((bool)e.NewValue)
					{
						// Removing first keeps the handler from being attached twice if it was
						// already added by OnPasswordChanged.
						passwordBox.PasswordChanged -= OnPasswordBoxPasswordChanged;
						passwordBox.PasswordChanged += OnPasswordBoxPasswordChanged;
					}
				}
			}
			catch
			{
			}
		}

		private static void OnPasswordBoxPasswordChanged(object sender, RoutedEventArgs e)
		{
			try
			{
				if (sender is PasswordBox d)
				{
					try
					{
						// The finally block lowers the flag even if SetPassword throws, so later
						// bound values still reach the box.
						SetIsUpdating(d, value: true);
						SetPassword(d, d.Password);
					}
					finally
					{
						SetIsUpdating(d, value: false);
					}
				}
			}
			catch
			{
			}
		}
	}
}
