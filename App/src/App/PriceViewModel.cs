/*
 * Holds two localized price texts, ActivityPrice and BestPrice, on one shared instance. When the
 * activity manager reports a supported site, construction seeds two per-language tables with
 * built-in texts and starts a background fetch. That fetch overwrites or extends the tables from a
 * signed web request. On completion, the entry matching the current UI language is applied and
 * change notifications are raised. Both tables ignore key case, and every failure is swallowed,
 * leaving the previous texts in place.
 */
namespace App;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TS.Language;
using SytaRel.Helper;
using SytaRel.Models;

public sealed partial class PriceViewModel : SytaRel.Models.BindBase
{
	/// <summary>
	/// Guards lazy creation in Instance; the null check is repeated inside the lock so that two
	/// racing threads build only one object.
	/// </summary>
	private static readonly object syncRoot = new object();

	private readonly SytaRel.Helper.SafeDictionary<string, string> activityPrices;

	private readonly SytaRel.Helper.SafeDictionary<string, string> bestPrices;

	private string activityPrice;

	private string bestPrice;

	private static PriceViewModel instance;

	public string ActivityPrice
	{
		get
		{
			return activityPrice;
		}
		set
		{
			// Notifies only on a real change, so reapplying the same text raises no event.
			if (activityPrice != value)
			{
				activityPrice = value;
				RaisePropertyChanged(StringTable.dpy(2051021983));
			}
		}
	}

	public string BestPrice
	{
		get
		{
			return bestPrice;
		}
		set
		{
			if (bestPrice != value)
			{
				bestPrice = value;
				RaisePropertyChanged(StringTable.dpy(2051021931));
			}
		}
	}

	public static PriceViewModel Instance
	{
		get
		{
			if (instance == null)
			{
				lock (syncRoot)
				{
					if (instance == null)
					{
						instance = new PriceViewModel();
					}
				}
			}
			return instance;
		}
	}

	private PriceViewModel()
	{
		// Both tables are created before the site check, so later lookups never hit a null field.
		// On unsupported sites they stay empty and ApplyLocalizedPrices returns early.
		activityPrices = new SytaRel.Helper.SafeDictionary<string, string>((System.Collections.Generic.IEqualityComparer<string>)System.StringComparer.OrdinalIgnoreCase);
		bestPrices = new SytaRel.Helper.SafeDictionary<string, string>((System.Collections.Generic.IEqualityComparer<string>)System.StringComparer.OrdinalIgnoreCase);
		try
		{
			if (ActivityManager.Instance.IsSupportSite)
			{
				InitDefaultPrices();
				StartPriceRefresh();
			}
		}
		catch
		{
		}
	}

	private void InitDefaultPrices()
	{
		// Each language key gets a default in both tables. The first key here is also the fallback
		// that ResolveLanguageKey returns.
		activityPrices.TryAdd(StringTable.dpy(2051021947), StringTable.dpy(2051021890));
		activityPrices.TryAdd(StringTable.dpy(2051019629), StringTable.dpy(2051021910));
		activityPrices.TryAdd(StringTable.dpy(2051019636), StringTable.dpy(2051021910));
		activityPrices.TryAdd(StringTable.dpy(2051021914), StringTable.dpy(2051021890));
		activityPrices.TryAdd(StringTable.dpy(2051021869), StringTable.dpy(2051021876));
		activityPrices.TryAdd(StringTable.dpy(2051021880), StringTable.dpy(2051021827));
		activityPrices.TryAdd(StringTable.dpy(2051021847), StringTable.dpy(2051021890));
		activityPrices.TryAdd(StringTable.dpy(2051021854), StringTable.dpy(2051022306));
		activityPrices.TryAdd(StringTable.dpy(2051022327), StringTable.dpy(2051021910));
		activityPrices.TryAdd(StringTable.dpy(2051022334), StringTable.dpy(2051022273));
		activityPrices.TryAdd(StringTable.dpy(2051022292), StringTable.dpy(2051021890));
		activityPrices.TryAdd(StringTable.dpy(2051022303), StringTable.dpy(2051021890));
		activityPrices.TryAdd(StringTable.dpy(2051022246), StringTable.dpy(2051021890));
		activityPrices.TryAdd(StringTable.dpy(2051022249), StringTable.dpy(2051021827));
		activityPrices.TryAdd(StringTable.dpy(2051022256), StringTable.dpy(2051021827));
		activityPrices.TryAdd(StringTable.dpy(2051022267), StringTable.dpy(2051021890));
		bestPrices.TryAdd(StringTable.dpy(2051021947), StringTable.dpy(2051022210));
		bestPrices.TryAdd(StringTable.dpy(2051019629), StringTable.dpy(2051022230));
		bestPrices.TryAdd(StringTable.dpy(2051019636), StringTable.dpy(2051022230));
		bestPrices.TryAdd(StringTable.dpy(2051021914), StringTable.dpy(2051022210));
		bestPrices.TryAdd(StringTable.dpy(2051021869), StringTable.dpy(2051022234));
		bestPrices.TryAdd(StringTable.dpy(2051021880), StringTable.dpy(2051022190));
		bestPrices.TryAdd(StringTable.dpy(2051021847), StringTable.dpy(2051022210));
		bestPrices.TryAdd(StringTable.dpy(2051021854), StringTable.dpy(2051022194));
		bestPrices.TryAdd(StringTable.dpy(2051022327), StringTable.dpy(2051022230));
		bestPrices.TryAdd(StringTable.dpy(2051022334), StringTable.dpy(2051022151));
		bestPrices.TryAdd(StringTable.dpy(2051022292), StringTable.dpy(2051022210));
		bestPrices.TryAdd(StringTable.dpy(2051022303), StringTable.dpy(2051022210));
		bestPrices.TryAdd(StringTable.dpy(2051022246), StringTable.dpy(2051022210));
		bestPrices.TryAdd(StringTable.dpy(2051022249), StringTable.dpy(2051022190));
		bestPrices.TryAdd(StringTable.dpy(2051022256), StringTable.dpy(2051022190));
		bestPrices.TryAdd(StringTable.dpy(2051022267), StringTable.dpy(2051022210));
	}

	private void StartPriceRefresh()
	{
		// FetchPrices runs on a long-running task. ConfigureAwait(true) posts OnPricesFetched back
		// to the captured synchronization context, and OnPricesFetched runs even after a failed
		// fetch because FetchPrices catches everything.
		System.Threading.Tasks.Task.Factory.StartNew(new System.Action(FetchPrices), System.Threading.Tasks.TaskCreationOptions.LongRunning).ConfigureAwait(true).GetAwaiter()
			.OnCompleted(new System.Action(OnPricesFetched));
	}

	public void ApplyLocalizedPrices()
	{
		if (!ActivityManager.Instance.IsSupportSite)
		{
			return;
		}
		try
		{
			// A culture name shorter than two characters makes Substring throw, and the catch
			// leaves both prices unchanged.
			string text = ResolveLanguageKey(TS.Language.LanguageService.Instance.CurrentLanguage.Culture.Name);
			ActivityPrice = activityPrices[text];
			BestPrice = bestPrices[text];
		}
		catch
		{
		}
	}

	private string ResolveLanguageKey(string lang)
	{
		// Tries the first two letters, then the whole lower-cased name, then its last two letters,
		// and otherwise uses the default key. For "pt-BR" it checks "pt", then "pt-br", then "br".
		string lowerName = lang.ToLowerInvariant();
		string key = lowerName.Substring(0, 2);
		string regionKey = lowerName.Substring(lowerName.Length - 2);
		if (activityPrices.ContainsKey(key))
		{
			return key;
		}
		if (activityPrices.ContainsKey(lowerName))
		{
			return lowerName;
		}
		if (activityPrices.ContainsKey(regionKey))
		{
			return regionKey;
		}
		return StringTable.dpy(2051021947);
	}

	private void FetchPrices()
	{
		try
		{
			// Parameters are joined in name order using the default string comparer. The order
			// fixes the text that is hashed, so changing it changes the signature.
			System.Collections.Generic.Dictionary<string, string> parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add(StringTable.dpy(2051022154), global::SizeFormatter.FormatInt(TSCommon.PidProvider.Instance().GetMainPID()));
			parameters.Add(StringTable.dpy(2051022117), StringTable.dpy(2051036268));
			parameters.Add(StringTable.dpy(2051022126), global::SizeFormatter.FormatLong(ActivityManager.ToUnixSeconds(new System.DateTime(2100, 1, 1))));
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			// The identity key delegate is created on first use and cached in a static field for
			// later calls.
			System.Func<string, string> keySelector = SortKeyCache.KeySelector;
			if (keySelector == null)
			{
				keySelector = new System.Func<string, string>(SortKeyCache.Default.SelectKey);
				SortKeyCache.KeySelector = keySelector;
			}
			foreach (string key in System.Linq.Enumerable.OrderBy(parameters.Keys, keySelector))
			{
				stringBuilder.Append(string.Concat(key, StringTable.dpy(2051022142), parameters[key], StringTable.dpy(2051031786)));
			}
			// TrimEnd drops trailing '&' characters after the last pair.
			string query = stringBuilder.ToString().TrimEnd('&');
			// The signature is the MD5 helper's result over the query followed by a second table
			// string, and it is placed before the query in the URL.
			string sign = SystemInfo.HashStringMd5(string.Concat(query, StringTable.dpy(2051022086)));
			string url = string.Concat(StringTable.dpy(2051022111), sign, StringTable.dpy(2051031786), query);
			// One header is sent, and both timeout arguments are 15000. A null result, Data or
			// List skips the update.
			SytaRel.Models.ActivityResult activityResult = SytaRel.Helper.SerializableHelper.JsonDerialize<SytaRel.Models.ActivityResult>(new HttpRequestAdapter().Get(url, new System.Collections.Generic.Dictionary<string, string>
			{
				{ StringTable.dpy(2051015335), StringTable.dpy(2051042202) }
			}, 15000u, 15000u).Content);
			if (activityResult != null && activityResult.Data != null && activityResult.Data.List != null)
			{
				foreach (DiscountInfo item in activityResult.Data.List)
				{
					if (item.Lang_configs != null)
					{
						// Ids 204 and 206 feed the activity table, and 205 and 207 feed the
						// best-price table. Other ids, and entries without language configs, are
						// ignored.
						if (item.Id == 204 || item.Id == 206)
						{
							foreach (LangConfig langConfig in item.Lang_configs)
							{
								// Known codes are overwritten and new ones are added; because the
								// comparer ignores case, "EN" replaces "en". An exception partway
								// through keeps the entries already written.
								if (activityPrices.ContainsKey(langConfig.Lang_code))
								{
									activityPrices[langConfig.Lang_code] = langConfig.Text;
									continue;
								}
								activityPrices.TryAdd(langConfig.Lang_code, langConfig.Text);
							}
						}
						else if (item.Id == 205 || item.Id == 207)
						{
							foreach (LangConfig langConfig in item.Lang_configs)
							{
								if (bestPrices.ContainsKey(langConfig.Lang_code))
								{
									bestPrices[langConfig.Lang_code] = langConfig.Text;
								}
								else
								{
									bestPrices.TryAdd(langConfig.Lang_code, langConfig.Text);
								}
							}
						}
					}
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Runs after the fetch task completes, applying the merged tables to the bound properties.
	/// </summary>
	private void OnPricesFetched()
	{
		ApplyLocalizedPrices();
	}

	[System.Serializable]
	private sealed partial class SortKeyCache
	{
		/// <summary>
		/// Shared across calls and set lazily in FetchPrices; if threads race, each stores a
		/// delegate to the same method on Default.
		/// </summary>
		public static System.Func<string, string> KeySelector;

		public static readonly SortKeyCache Default = new SortKeyCache();

		/// <summary>
		/// Each parameter is sorted by its own name.
		/// </summary>
		internal string SelectKey(string key)
		{
			return key;
		}
	}
}
