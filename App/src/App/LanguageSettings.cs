/*
 * Process-wide language flags, reached through a lazily created singleton. InitLanguage picks a
 * resource path by app variant, subscribes to the language service's change event and initializes
 * that service. SwitchLanguage asks the service for a new culture only when the LCID differs. On
 * each change, OnLanguageChanged recomputes IsArab and EnableAICustomer from the registered
 * language name and refreshes resources, pricing, account and taskbar state. It then raises its
 * own handler list, which callers manage through the lock-free add and remove methods.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using AccountCenterV3.Services;
using CommonRegister.Helpers;
using TS.Language;
using TS.MvvmLight;

namespace App
{
	public sealed class LanguageSettings : BindBase
	{
		public bool IsArab
		{
			get
			{
				return this.isArab;
			}
			set
			{
				if (this.isArab != value)
				{
					this.isArab = value;
					base.RaisePropertyChanged(StringTable.dpy(2051064589));
				}
			}
		}

		public bool EnableAICustomer
		{
			get
			{
				return this.enableAICustomer;
			}
			set
			{
				if (this.enableAICustomer != value)
				{
					this.enableAICustomer = value;
					base.RaisePropertyChanged(StringTable.dpy(2051064592));
				}
			}
		}

		/// <summary>
		/// Lock-free add: combine with a snapshot and publish with CompareExchange; if another
		/// thread swapped the list meanwhile, the loop retries against the newer value so neither
		/// update is lost.
		/// </summary>
		public void AddLanguageChangedHandler(EventHandler handler)
		{
			EventHandler current = this.languageChangedHandlers;
			EventHandler original;
			do
			{
				original = current;
				EventHandler combined = (EventHandler)Delegate.Combine(original, handler);
				current = Interlocked.CompareExchange<EventHandler>(ref this.languageChangedHandlers, combined, original);
			}
			while (current != original);
		}

		/// <summary>
		/// Same retry loop as the add; Delegate.Remove returns the list unchanged when the handler
		/// is absent and null once the last handler is removed.
		/// </summary>
		public void RemoveLanguageChangedHandler(EventHandler handler)
		{
			EventHandler current = this.languageChangedHandlers;
			EventHandler original;
			do
			{
				original = current;
				EventHandler remaining = (EventHandler)Delegate.Remove(original, handler);
				current = Interlocked.CompareExchange<EventHandler>(ref this.languageChangedHandlers, remaining, original);
			}
			while (current != original);
		}

		public static LanguageSettings Instance
		{
			get
			{
				// Double-checked creation: the outer test skips the lock once the instance exists,
				// and the inner test stops a thread that waited on the lock from creating a second
				// one.
				if (LanguageSettings.instance == null)
				{
					object obj = LanguageSettings.syncRoot;
					bool lockTaken = false;
					try
					{
						Monitor.Enter(obj, ref lockTaken);
						if (LanguageSettings.instance == null)
						{
							LanguageSettings.instance = new LanguageSettings();
						}
					}
					finally
					{
						if (lockTaken)
						{
							Monitor.Exit(obj);
						}
					}
				}
				return LanguageSettings.instance;
			}
		}

		/// <summary>
		/// Picks the language resource path by app variant; IsUltdataAC3 is checked before
		/// IsUltFone.
		/// </summary>
		public void InitLanguage()
		{
			string langHelperPath;
			if (AppInfo.Instance.IsUltdataAC3)
			{
				langHelperPath = StringTable.dpy(2051064041);
			}
			else
			{
				if (AppInfo.Instance.IsUltFone)
				{
					langHelperPath = StringTable.dpy(2051021210);
				}
				else
				{
					langHelperPath = StringTable.dpy(2051021186);
				}
			}
			// Removing before adding keeps repeated InitLanguage calls from subscribing this
			// handler more than once.
			LanguageService.Instance.LanguageChanged -= this.OnLanguageChanged;
			LanguageService.Instance.LanguageChanged += this.OnLanguageChanged;
			LanguageService.Instance.Init(langHelperPath, null);
		}

		public void SwitchLanguage(LanguageItemInfo mem)
		{
			try
			{
				if (mem != null && mem.Culture != null)
				{
					// Short-circuiting on a missing current language avoids dereferencing null and
					// lets the change go through; otherwise an equal LCID means no change is
					// requested.
					bool noCurrentCulture = LanguageService.Instance.CurrentLanguage == null || LanguageService.Instance.CurrentLanguage.Culture == null;
					if (noCurrentCulture || mem.Culture.LCID != LanguageService.Instance.CurrentLanguage.Culture.LCID)
					{
						LanguageService.Instance.ChangeLanguage(mem.Culture);
					}
				}
			}
			catch
			{
			}
		}

		public static string GetLocalizedString(string key)
		{
			return LanguageService.Instance.GetString(key);
		}

		private void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
		{
			try
			{
				string language = LanguageService.Instance.RegLanName;
				// Language names are compared case-insensitively, so a different casing still sets
				// the flags.
				this.IsArab = language.Equals(StringTable.dpy(2051021847), StringComparison.OrdinalIgnoreCase);
				this.EnableAICustomer = language.Equals(StringTable.dpy(2051021947), StringComparison.OrdinalIgnoreCase) || language.Equals(StringTable.dpy(2051021869), StringComparison.OrdinalIgnoreCase) || language.Equals(StringTable.dpy(2051022334), StringComparison.OrdinalIgnoreCase) || language.Equals(StringTable.dpy(2051064008), StringComparison.OrdinalIgnoreCase);
				ResourceDictionaryHelper.InitLanguageResource(e.NewValue.Culture);
				TSCommon.PidProvider.Instance().ChangedLanguage(e.NewValue.Culture);
				AnalyticsReporter.RefreshAccount();
				PriceViewModel.Instance.ApplyLocalizedPrices();
				TaskbarProgress.PostRefresh();
				AccountCenterManager.Instance.SwitchLanguage(LanguageService.Instance.CurrentLanguage.Culture, new int?(TSCommon.PidProvider.Instance().GetPID()));
				ProcessHelper.LogInfo(StringTable.dpy(2051064029) + LanguageService.Instance.RegLanName);
			}
			catch (Exception ex)
			{
				ProcessHelper.LogError(ex);
			}
			// Kept outside the try so subscribers are notified even when a refresh step above
			// throws; the field is read once so a concurrent removal can't null it between the
			// test and the call.
			EventHandler languageChanged = this.languageChangedHandlers;
			if (languageChanged != null)
			{
				languageChanged(this, new EventArgs());
			}
		}

		private bool isArab;

		private bool enableAICustomer;

		private EventHandler languageChangedHandlers;

		private static LanguageSettings instance;

		private static readonly object syncRoot = new object();
	}
}
