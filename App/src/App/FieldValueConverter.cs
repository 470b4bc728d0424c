/*
 * Turns a contact field's kind and its raw label text into a display label for a WPF
 * multi-binding. Convert picks one of seven case-insensitive tables by the ContactField in
 * values[1], then matches the text in values[2] against that table's keys. The matched entry's
 * value is passed to LanguageSettings.GetLocalizedString. Several keys in a table share one value,
 * so different spellings of one label type resolve to the same localized text. Text that matches
 * nothing is either cut down to the part between two delimiters or returned as given, and any
 * exception ends in Binding.DoNothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace App;

public sealed partial class FieldValueConverter : IMultiValueConverter
	{
		/// <summary>
		/// Keys are compared ignoring case. Every table in this class holds a key for
		/// StringTable.Get(2051043692), which Convert indexes directly as the default entry for
		/// blank text; the dictionary indexer would throw if that key were missing.
		/// </summary>
		private readonly Dictionary<string, string> emailLabels = new(StringComparer.OrdinalIgnoreCase)
		{
			{ StringTable.Get(2051043443), StringTable.Get(2051043398) },
			{ StringTable.Get(2051043422), StringTable.Get(2051043398) },
			{ StringTable.Get(2051043363), StringTable.Get(2051043382) },
			{ StringTable.Get(2051043342), StringTable.Get(2051043382) },
			{ StringTable.Get(2051043347), StringTable.Get(2051043808) },
			{ StringTable.Get(2051043834), StringTable.Get(2051043808) },
			{ StringTable.Get(2051043785), StringTable.Get(2051043806) },
			{ StringTable.Get(2051043760), StringTable.Get(2051043806) },
			{ StringTable.Get(2051043719), StringTable.Get(2051043733) },
			{ StringTable.Get(2051043692), StringTable.Get(2051043733) },
			{ StringTable.Get(2051043696), StringTable.Get(2051043733) }
		};

		/// <summary>
		/// Phone labels, laid out like emailLabels: pairs of keys share one value, and the shared
		/// default keys close the table.
		/// </summary>
		private readonly Dictionary<string, string> phoneLabels = new(StringComparer.OrdinalIgnoreCase)
		{
			{ StringTable.Get(2051043443), StringTable.Get(2051043654) },
			{ StringTable.Get(2051043422), StringTable.Get(2051043654) },
			{ StringTable.Get(2051043363), StringTable.Get(2051043678) },
			{ StringTable.Get(2051043342), StringTable.Get(2051043678) },
			{ StringTable.Get(2051043347), StringTable.Get(2051043638) },
			{ StringTable.Get(2051043834), StringTable.Get(2051043638) },
			{ StringTable.Get(2051043592), StringTable.Get(2051043609) },
			{ StringTable.Get(2051045107), StringTable.Get(2051043609) },
			{ StringTable.Get(2051045062), StringTable.Get(2051045079) },
			{ StringTable.Get(2051045033), StringTable.Get(2051045079) },
			{ StringTable.Get(2051045052), StringTable.Get(2051044995) },
			{ StringTable.Get(2051045019), StringTable.Get(2051044995) },
			{ StringTable.Get(2051044972), StringTable.Get(2051044988) },
			{ StringTable.Get(2051044945), StringTable.Get(2051044988) },
			{ StringTable.Get(2051044903), StringTable.Get(2051044988) },
			{ StringTable.Get(2051044916), StringTable.Get(2051044868) },
			{ StringTable.Get(2051044889), StringTable.Get(2051044868) },
			{ StringTable.Get(2051045359), StringTable.Get(2051044868) },
			{ StringTable.Get(2051045372), StringTable.Get(2051045314) },
			{ StringTable.Get(2051045285), StringTable.Get(2051045314) },
			{ StringTable.Get(2051043719), StringTable.Get(2051045289) },
			{ StringTable.Get(2051043692), StringTable.Get(2051045289) },
			{ StringTable.Get(2051043696), StringTable.Get(2051045289) }
		};

		/// <summary>
		/// Relation labels. Keys come in pairs that map to one value, followed by the same three
		/// default keys that close the other tables.
		/// </summary>
		private readonly Dictionary<string, string> relationLabels = new(StringComparer.OrdinalIgnoreCase)
		{
			{ StringTable.Get(2051045248), StringTable.Get(2051045265) },
			{ StringTable.Get(2051045226), StringTable.Get(2051045265) },
			{ StringTable.Get(2051045241), StringTable.Get(2051045193) },
			{ StringTable.Get(2051045165), StringTable.Get(2051045193) },
			{ StringTable.Get(2051045171), StringTable.Get(2051045120) },
			{ StringTable.Get(2051044581), StringTable.Get(2051045120) },
			{ StringTable.Get(2051044584), StringTable.Get(2051044601) },
			{ StringTable.Get(2051044562), StringTable.Get(2051044601) },
			{ StringTable.Get(2051044513), StringTable.Get(2051044535) },
			{ StringTable.Get(2051044488), StringTable.Get(2051044535) },
			{ StringTable.Get(2051044511), StringTable.Get(2051044458) },
			{ StringTable.Get(2051044437), StringTable.Get(2051044458) },
			{ StringTable.Get(2051044390), StringTable.Get(2051044402) },
			{ StringTable.Get(2051044370), StringTable.Get(2051044402) },
			{ StringTable.Get(2051044844), StringTable.Get(2051044805) },
			{ StringTable.Get(2051044774), StringTable.Get(2051044805) },
			{ StringTable.Get(2051044797), StringTable.Get(2051044747) },
			{ StringTable.Get(2051044725), StringTable.Get(2051044747) },
			{ StringTable.Get(2051044673), StringTable.Get(2051044689) },
			{ StringTable.Get(2051044661), StringTable.Get(2051044689) },
			{ StringTable.Get(2051044667), StringTable.Get(2051044622) },
			{ StringTable.Get(2051046113), StringTable.Get(2051044622) },
			{ StringTable.Get(2051046122), StringTable.Get(2051046084) },
			{ StringTable.Get(2051046106), StringTable.Get(2051046084) },
			{ StringTable.Get(2051046058), StringTable.Get(2051046078) },
			{ StringTable.Get(2051046038), StringTable.Get(2051046078) },
			{ StringTable.Get(2051046040), StringTable.Get(2051045995) },
			{ StringTable.Get(2051045966), StringTable.Get(2051045995) },
			{ StringTable.Get(2051045983), StringTable.Get(2051045933) },
			{ StringTable.Get(2051045895), StringTable.Get(2051045933) },
			{ StringTable.Get(2051045899), StringTable.Get(2051045912) },
			{ StringTable.Get(2051046397), StringTable.Get(2051045912) },
			{ StringTable.Get(2051046336), StringTable.Get(2051046353) },
			{ StringTable.Get(2051046314), StringTable.Get(2051046353) },
			{ StringTable.Get(2051046329), StringTable.Get(2051046281) },
			{ StringTable.Get(2051046253), StringTable.Get(2051046281) },
			{ StringTable.Get(2051046259), StringTable.Get(2051046221) },
			{ StringTable.Get(2051046179), StringTable.Get(2051046221) },
			{ StringTable.Get(2051046195), StringTable.Get(2051046147) },
			{ StringTable.Get(2051045607), StringTable.Get(2051046147) },
			{ StringTable.Get(2051043719), StringTable.Get(2051045621) },
			{ StringTable.Get(2051043692), StringTable.Get(2051045621) },
			{ StringTable.Get(2051043696), StringTable.Get(2051045621) }
		};

		/// <summary>
		/// URL labels, with the same pair-per-value layout and shared default keys.
		/// </summary>
		private readonly Dictionary<string, string> urlLabels = new(StringComparer.OrdinalIgnoreCase)
		{
			{ StringTable.Get(2051045583), StringTable.Get(2051045598) },
			{ StringTable.Get(2051045556), StringTable.Get(2051045598) },
			{ StringTable.Get(2051043443), StringTable.Get(2051045509) },
			{ StringTable.Get(2051043422), StringTable.Get(2051045509) },
			{ StringTable.Get(2051043347), StringTable.Get(2051045520) },
			{ StringTable.Get(2051043834), StringTable.Get(2051045520) },
			{ StringTable.Get(2051043363), StringTable.Get(2051045480) },
			{ StringTable.Get(2051043342), StringTable.Get(2051045480) },
			{ StringTable.Get(2051043719), StringTable.Get(2051045446) },
			{ StringTable.Get(2051043692), StringTable.Get(2051045446) },
			{ StringTable.Get(2051043696), StringTable.Get(2051045446) }
		};

		/// <summary>
		/// Date labels: only one pair plus the three default keys, so most date text falls through
		/// to the later steps of LookupLabel.
		/// </summary>
		private readonly Dictionary<string, string> dateLabels = new(StringComparer.OrdinalIgnoreCase)
		{
			{ StringTable.Get(2051045471), StringTable.Get(2051045419) },
			{ StringTable.Get(2051045385), StringTable.Get(2051045419) },
			{ StringTable.Get(2051043719), StringTable.Get(2051045403) },
			{ StringTable.Get(2051043692), StringTable.Get(2051045403) },
			{ StringTable.Get(2051043696), StringTable.Get(2051045403) }
		};

		/// <summary>
		/// Used for both InstantMessage and Profile fields. Unlike the other tables, most keys here
		/// map to a value of their own, and the table lacks the StringTable.Get(2051043719) key
		/// that the others end with.
		/// </summary>
		private readonly Dictionary<string, string> messengerLabels = new(StringComparer.OrdinalIgnoreCase)
		{
			{ StringTable.Get(2051045875), StringTable.Get(2051045831) },
			{ StringTable.Get(2051045842), StringTable.Get(2051045796) },
			{ StringTable.Get(2051045808), StringTable.Get(2051045763) },
			{ StringTable.Get(2051045784), StringTable.Get(2051045737) },
			{ StringTable.Get(2051045696), StringTable.Get(2051045714) },
			{ StringTable.Get(2051045686), StringTable.Get(2051045688) },
			{ StringTable.Get(2051045652), StringTable.Get(2051045656) },
			{ StringTable.Get(2051047158), StringTable.Get(2051047160) },
			{ StringTable.Get(2051047124), StringTable.Get(2051047131) },
			{ StringTable.Get(2051047088), StringTable.Get(2051047099) },
			{ StringTable.Get(2051047060), StringTable.Get(2051047013) },
			{ StringTable.Get(2051047024), StringTable.Get(2051046982) },
			{ StringTable.Get(2051047006), StringTable.Get(2051046957) },
			{ StringTable.Get(2051046917), StringTable.Get(2051046922) },
			{ StringTable.Get(2051047405), StringTable.Get(2051047411) },
			{ StringTable.Get(2051047371), StringTable.Get(2051047387) },
			{ StringTable.Get(2051043692), StringTable.Get(2051047345) },
			{ StringTable.Get(2051043696), StringTable.Get(2051047345) }
		};

		/// <summary>
		/// Address labels, with the same pair-per-value layout and shared default keys.
		/// </summary>
		private readonly Dictionary<string, string> addressLabels = new(StringComparer.OrdinalIgnoreCase)
		{
			{ StringTable.Get(2051043443), StringTable.Get(2051047311) },
			{ StringTable.Get(2051043422), StringTable.Get(2051047311) },
			{ StringTable.Get(2051043347), StringTable.Get(2051047265) },
			{ StringTable.Get(2051043834), StringTable.Get(2051047265) },
			{ StringTable.Get(2051043363), StringTable.Get(2051047237) },
			{ StringTable.Get(2051043342), StringTable.Get(2051047237) },
			{ StringTable.Get(2051043719), StringTable.Get(2051047263) },
			{ StringTable.Get(2051043692), StringTable.Get(2051047263) },
			{ StringTable.Get(2051043696), StringTable.Get(2051047263) }
		};

		public FieldValueConverter()
		{
		}

		/// <summary>
		/// values must have exactly three entries. values[0] is never read, values[1] must be a
		/// ContactField, and values[2] is the label text, turned into a string with ToString; a
		/// null values[2] leaves the text null.
		/// </summary>
		public object Convert(
			object[] values,
			Type targetType,
			object parameter,
			CultureInfo culture)
		{
			try
			{
				var input = new ConvertInput();
				if (values == null || values.Length != 3 || values[1] == null)
				{
					return Binding.DoNothing;
				}

				if (values[1] is not ContactField field)
				{
					return Binding.DoNothing;
				}

				input.Text = values[2]?.ToString();
				Dictionary<string, string> dictionary = null;
				// Field kinds not listed here leave dictionary null. The lookups after the switch
				// then throw, and the catch returns Binding.DoNothing.
				switch (field)
				{
					case ContactField.Email:
						dictionary = emailLabels;
						break;
					case ContactField.Phone:
						dictionary = phoneLabels;
						break;
					case ContactField.Relate:
						dictionary = relationLabels;
						break;
					case ContactField.Url:
						dictionary = urlLabels;
						break;
					case ContactField.Date:
						dictionary = dateLabels;
						break;
					case ContactField.Address:
						dictionary = addressLabels;
						break;
					// Messenger fields return inside this case and never reach LookupLabel. There
					// is no exact-key step and no delimiter step here, and unmatched text yields
					// the default label rather than the text itself.
					case ContactField.InstantMessage:
					case ContactField.Profile:
						dictionary = messengerLabels;
						if (string.IsNullOrWhiteSpace(input.Text))
						{
							return LanguageSettings.GetLocalizedString(dictionary[StringTable.Get(2051043692)]);
						}

						// Takes the first key, in the dictionary's enumeration order, that occurs
						// anywhere in the text. A key that is a substring of a longer key can
						// therefore win if it is enumerated first. input.Text is non-null here
						// because blank text has already returned.
						string text = dictionary.Keys.FirstOrDefault(input.Matches);
						if (!string.IsNullOrEmpty(text))
						{
							// For a Profile field, the StringTable.Get(2051045784) key is shown
							// with the label stored under StringTable.Get(2051045696) instead of
							// its own.
							if (text == StringTable.Get(2051045784) && field == ContactField.Profile)
							{
								return LanguageSettings.GetLocalizedString(dictionary[StringTable.Get(2051045696)]);
							}

							return LanguageSettings.GetLocalizedString(dictionary[text]);
						}

						return LanguageSettings.GetLocalizedString(dictionary[StringTable.Get(2051043692)]);
				}

				// Blank or null text gets the default entry's label, read from the chosen table.
				if (string.IsNullOrWhiteSpace(input.Text))
				{
					return LanguageSettings.GetLocalizedString(dictionary[StringTable.Get(2051043692)]);
				}

				return LookupLabel(dictionary, input.Text);
			}
			catch
			{
				return Binding.DoNothing;
			}
		}

		/// <summary>
		/// Tries these steps in order: an exact key match, which ignores case through the table's
		/// comparer; the first key contained in the text; the StringTable.Get(2051043696) entry
		/// when the text contains that key; a cut between two delimiters; and finally the text
		/// itself. Only the first three steps return localized text.
		/// </summary>
		private static string LookupLabel(
			Dictionary<string, string> labels,
			string key)
		{
			var matcher = new KeyMatcher();
			matcher.Key = key;
			if (labels.ContainsKey(matcher.Key))
			{
				return LanguageSettings.GetLocalizedString(labels[matcher.Key]);
			}

			string text = labels.Keys.FirstOrDefault(matcher.Matches);
			if (!string.IsNullOrEmpty(text))
			{
				return LanguageSettings.GetLocalizedString(labels[text]);
			}

			var fallbackKey = StringTable.Get(2051043696);
			if (labels.ContainsKey(fallbackKey) && matcher.Key.IndexOf(fallbackKey, StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return LanguageSettings.GetLocalizedString(labels[fallbackKey]);
			}

			// Both delimiter tests use Contains, which is ordinal and case-sensitive, unlike the
			// key matching above.
			if (matcher.Key.Contains(StringTable.Get(2051043435)) && matcher.Key.Contains(StringTable.Get(2051047216)))
			{
				// Returns what lies between the first opening delimiter and the last closing one,
				// starting one character after the opening index. For example, an opening
				// delimiter at index 3 and a closing one at index 10 give Substring(4, 6), which
				// is characters 4 to 9. If the closing delimiter occurs only before the opening
				// one, the length is negative, Substring throws, and Convert returns
				// Binding.DoNothing.
				return matcher.Key.Substring(matcher.Key.IndexOf(StringTable.Get(2051043435)) + 1, matcher.Key.LastIndexOf(StringTable.Get(2051047216)) - 1 - matcher.Key.IndexOf(StringTable.Get(2051043435)));
			}

			// Unmatched text without both delimiters is shown exactly as given, not localized.
			return matcher.Key;
		}

		/// <summary>
		/// Not a member of IMultiValueConverter. It ignores all of its arguments and returns
		/// Binding.DoNothing.
		/// </summary>
		public object ConvertNothing(
			object value,
			Type targetType,
			object parameter,
			CultureInfo culture) => Binding.DoNothing;

		/// <summary>
		/// Returns null, so the binding never pushes target values back to its sources.
		/// </summary>
		public object[] ConvertBack(
			object value,
			Type[] targetTypes,
			object parameter,
			CultureInfo culture) => null;

		private sealed partial class ConvertInput
		{
			/// <summary>
			/// Copied from values[2] and may be null, which is why Convert calls Matches only after
			/// its blank check.
			/// </summary>
			public string Text;

			/// <summary>
			/// The field's text names this label's type (the key appears in it, any casing).
			/// </summary>
			public bool Matches(string key)
			{
				return Text.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0;
			}
		}

		private sealed partial class KeyMatcher
		{
			/// <summary>
			/// Holds the raw text given to LookupLabel. Matches runs the same case-insensitive
			/// containment test as ConvertInput.Matches.
			/// </summary>
			public string Key;

			public bool Matches(string key)
			{
				return Key.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0;
			}
		}
	}
