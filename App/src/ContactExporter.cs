/*
 * Builds HTML reports and a CSV contact export as text in one shared static StringBuilder, then
 * writes that text to a file as UTF-8. Each public export clears the buffer, appends its parts in
 * a fixed order through the private Append helpers, writes the file, and clears the buffer again
 * in a finally block. Each export returns 0 on success and -1 if any step throws, including bad
 * input shapes and file errors. All fixed markup and column names come from RuntimeGuard.dpy,
 * while caller text is HTML-encoded for the reports and passed through EscapeCsvValue for the CSV.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using SytaRel.Helper;
using SytaRel.Models.Cloud;

public static class ContactExporter
{
	/// <summary>
	/// One buffer is shared by every method here, so two exports running at the same time would
	/// write into the same text; calls must not overlap.
	/// </summary>
	private static StringBuilder builder = new StringBuilder();

	/// <summary>
	/// Called first by both report exports; its counterpart AppendDocumentFooter is called last and
	/// ends with Append rather than AppendLine, so the file has no trailing line break.
	/// </summary>
	private static void AppendDocumentHeader()
	{
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051069158));
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051069180));
	}

	private static void AppendDocumentFooter()
	{
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051069123));
		ContactExporter.builder.Append(RuntimeGuard.dpy(2051069137));
	}

	/// <summary>
	/// Writes two fixed lines, then the HTML-encoded title between two fixed fragments, then one of
	/// two style bodies, then a closing fixed line.
	/// </summary>
	private static void AppendStyle(string title, bool useExtendedStyle)
	{
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051069095));
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051069098));
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051069055) + WebUtility.HtmlEncode(title) + RuntimeGuard.dpy(2051069005));
		if (useExtendedStyle)
		{
			ContactExporter.AppendExtendedStyleBody();
		}
		else
		{
			ContactExporter.AppendDefaultStyleBody();
		}
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051069010));
	}

	/// <summary>
	/// Shares its first two and last two lines with AppendExtendedStyleBody and differs only in the
	/// single middle line.
	/// </summary>
	private static void AppendDefaultStyleBody()
	{
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051068960));
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051068982));
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051069423));
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051069401));
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051069363));
	}

	/// <summary>
	/// Same as the default body except that one middle line is replaced by two others.
	/// </summary>
	private static void AppendExtendedStyleBody()
	{
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051068960));
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051068982));
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051069312));
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051069237));
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051069401));
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051069363));
	}

	/// <summary>
	/// Both title and subtitle are HTML-encoded, so markup characters in them show as text; they
	/// reuse the same closing fragment.
	/// </summary>
	private static void AppendTitleLines(string title, string subtitle)
	{
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051070707));
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051070662) + WebUtility.HtmlEncode(title) + RuntimeGuard.dpy(2051070537));
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051070555) + WebUtility.HtmlEncode(subtitle) + RuntimeGuard.dpy(2051070537));
	}

	/// <summary>
	/// Emits two opening lines, one encoded line per header in list order, and the closing line
	/// that AppendGroupHeader and AppendRow also use; an empty list still emits the opening and
	/// closing lines.
	/// </summary>
	private static void AppendHeaderRow(List<string> headers)
	{
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051070882));
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051070743));
		int index = 0;
		while (index < headers.Count)
		{
			ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051070186) + WebUtility.HtmlEncode(headers[index]) + RuntimeGuard.dpy(2051070168));
			index++;
		}
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051070124));
	}

	/// <summary>
	/// Starts a group block with the encoded name and detail; the block stays open until
	/// AppendGroupEnd, so rows appended in between belong to this group.
	/// </summary>
	private static void AppendGroupHeader(string name, string detail)
	{
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051070128));
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051070743));
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051070058) + WebUtility.HtmlEncode(name) + RuntimeGuard.dpy(2051069990));
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051069983) + WebUtility.HtmlEncode(detail) + RuntimeGuard.dpy(2051070455));
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051070124));
	}

	/// <summary>
	/// Closes the block opened by AppendGroupHeader or, in the header-based export, by
	/// AppendHeaderRow.
	/// </summary>
	private static void AppendGroupEnd()
	{
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051070458));
	}

	/// <summary>
	/// One line per cell, so the row has as many cells as the list; an empty list gives a row with
	/// only its opening and closing lines.
	/// </summary>
	private static void AppendRow(List<string> cells, bool highlight)
	{
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051070411));
		for (int i = 0; i < cells.Count; i++)
		{
			ContactExporter.AppendCell(cells[i], highlight);
		}
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051070124));
	}

	/// <summary>
	/// Two-column variant used by the grouped export, always writing exactly Item1 then Item2.
	/// </summary>
	private static void AppendRow(Tuple<string, string> cells, bool highlight)
	{
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051070411));
		ContactExporter.AppendCell(cells.Item1, highlight);
		ContactExporter.AppendCell(cells.Item2, highlight);
		ContactExporter.builder.AppendLine(RuntimeGuard.dpy(2051070124));
	}

	/// <summary>
	/// The highlight flag picks both the prefix and the suffix, so a cell never mixes the two
	/// forms; the value is HTML-encoded between them.
	/// </summary>
	private static void AppendCell(string value, bool highlight)
	{
		string prefix = ((!highlight) ? RuntimeGuard.dpy(2051070428) : RuntimeGuard.dpy(2051070369));
		string content = WebUtility.HtmlEncode(value);
		string suffix = ((!highlight) ? RuntimeGuard.dpy(2051070340) : RuntimeGuard.dpy(2051070344));
		ContactExporter.builder.AppendLine(prefix + content + suffix);
	}

	/// <summary>
	/// Writes a grouped report: for each group i, a header from groups[i] followed by every row in
	/// groupRows[i]. groupRows needs at least as many entries as groups, otherwise the index throws
	/// and the method returns -1.
	/// </summary>
	public static int ExportCards(string filePath, string title, string subtitle, List<Tuple<string, string>> groups, List<List<Tuple<string, string>>> groupRows)
	{
		int result;
		try
		{
			// Clears any text left in the shared buffer before building the new document.
			ContactExporter.builder.Clear();
			ContactExporter.AppendDocumentHeader();
			ContactExporter.AppendStyle(title, true);
			ContactExporter.AppendTitleLines(title, subtitle);
			for (int i = 0; i < groups.Count; i++)
			{
				// Item1 goes through PathHelper.GetFileName before encoding, while Item2 is shown
				// as given.
				ContactExporter.AppendGroupHeader(PathHelper.GetFileName(groups[i].Item1), groups[i].Item2);
				foreach (Tuple<string, string> row in groupRows[i])
				{
					ContactExporter.AppendRow(row, false);
				}
				ContactExporter.AppendGroupEnd();
			}
			ContactExporter.AppendDocumentFooter();
			// File.WriteAllText replaces any existing file at filePath with the whole document in
			// one write.
			File.WriteAllText(filePath, ContactExporter.builder.ToString(), UnicodeEncoding.UTF8);
			result = 0;
		}
		catch
		{
			// Any exception, from a null list to a file error, ends here and is reported only as
			// -1.
			result = -1;
		}
		finally
		{
			// Runs on success and failure alike, so a large document is not kept in the static
			// buffer after the call.
			ContactExporter.builder.Clear();
		}
		return result;
	}

	/// <summary>
	/// Writes a single flat report: one header row, then every row in rows, closed by one
	/// AppendGroupEnd; uses the default style body instead of the extended one.
	/// </summary>
	public static int ExportCards(string filePath, string title, string subtitle, List<string> headers, List<List<string>> rows)
	{
		int result;
		try
		{
			ContactExporter.builder.Clear();
			ContactExporter.AppendDocumentHeader();
			ContactExporter.AppendStyle(title, false);
			ContactExporter.AppendTitleLines(title, subtitle);
			ContactExporter.AppendHeaderRow(headers);
			foreach (List<string> row in rows)
			{
				ContactExporter.AppendRow(row, false);
			}
			ContactExporter.AppendGroupEnd();
			ContactExporter.AppendDocumentFooter();
			File.WriteAllText(filePath, ContactExporter.builder.ToString(), UnicodeEncoding.UTF8);
			result = 0;
		}
		catch
		{
			result = -1;
		}
		finally
		{
			ContactExporter.builder.Clear();
		}
		return result;
	}

	/// <summary>
	/// Builds a DataTable whose shape comes from columnCounts, fills one row per contact, then
	/// prints the table as comma-separated lines. columnCounts needs at least seven entries, and
	/// contacts at least as many items as displayNames; otherwise the method throws internally and
	/// returns -1.
	/// </summary>
	public static int ExportContactsToCsv(string filePath, List<string> displayNames, int[] columnCounts, List<ContactBase> contacts)
	{
		int result;
		try
		{
			ContactExporter.builder.Clear();
			DataTable dataTable = new DataTable();
			// Fourteen fixed columns come first; the code fills them by position 0 to 13, so their
			// order here must match the dataRow[0] to dataRow[13] assignments below.
			dataTable.Columns.Add(RuntimeGuard.dpy(2051070309));
			dataTable.Columns.Add(RuntimeGuard.dpy(2051070318));
			dataTable.Columns.Add(RuntimeGuard.dpy(2051070329));
			dataTable.Columns.Add(RuntimeGuard.dpy(2051070295));
			dataTable.Columns.Add(RuntimeGuard.dpy(2051070241));
			dataTable.Columns.Add(RuntimeGuard.dpy(2051070271));
			dataTable.Columns.Add(RuntimeGuard.dpy(2051070224));
			dataTable.Columns.Add(RuntimeGuard.dpy(2051071721));
			dataTable.Columns.Add(RuntimeGuard.dpy(2051071739));
			dataTable.Columns.Add(RuntimeGuard.dpy(2051071701));
			dataTable.Columns.Add(RuntimeGuard.dpy(2051071706));
			dataTable.Columns.Add(RuntimeGuard.dpy(2051071667));
			dataTable.Columns.Add(RuntimeGuard.dpy(2051071639));
			dataTable.Columns.Add(RuntimeGuard.dpy(2051071594));
			// Each loop adds a numbered set of columns per slot, numbered from 1. For example,
			// columnCounts {2,1,0,1,0,0,1} gives 14 + 4 + 2 + 0 + 6 + 1 + 0 + 0 + 3 + 1 = 31
			// columns.
			for (int i = 0; i < columnCounts[0]; i++)
			{
				dataTable.Columns.Add(string.Format(RuntimeGuard.dpy(2051071572), i + 1));
				dataTable.Columns.Add(string.Format(RuntimeGuard.dpy(2051071533), i + 1));
			}
			for (int j = 0; j < columnCounts[1]; j++)
			{
				dataTable.Columns.Add(string.Format(RuntimeGuard.dpy(2051071493), j + 1));
				dataTable.Columns.Add(string.Format(RuntimeGuard.dpy(2051071517), j + 1));
			}
			for (int k = 0; k < columnCounts[2]; k++)
			{
				dataTable.Columns.Add(string.Format(RuntimeGuard.dpy(2051071988), k + 1));
				dataTable.Columns.Add(string.Format(RuntimeGuard.dpy(2051071951), k + 1));
			}
			for (int l = 0; l < columnCounts[3]; l++)
			{
				dataTable.Columns.Add(string.Format(RuntimeGuard.dpy(2051071905), l + 1));
				dataTable.Columns.Add(string.Format(RuntimeGuard.dpy(2051071928), l + 1));
				dataTable.Columns.Add(string.Format(RuntimeGuard.dpy(2051071901), l + 1));
				dataTable.Columns.Add(string.Format(RuntimeGuard.dpy(2051071860), l + 1));
				dataTable.Columns.Add(string.Format(RuntimeGuard.dpy(2051071817), l + 1));
				dataTable.Columns.Add(string.Format(RuntimeGuard.dpy(2051071785), l + 1));
			}
			// Single unnumbered column placed between the address and date sets; the birthday
			// value is written to it by name below.
			dataTable.Columns.Add(RuntimeGuard.dpy(2051071757));
			for (int m = 0; m < columnCounts[4]; m++)
			{
				dataTable.Columns.Add(string.Format(RuntimeGuard.dpy(2051071762), m + 1));
				dataTable.Columns.Add(string.Format(RuntimeGuard.dpy(2051071211), m + 1));
			}
			for (int n = 0; n < columnCounts[5]; n++)
			{
				dataTable.Columns.Add(string.Format(RuntimeGuard.dpy(2051071171), n + 1));
				dataTable.Columns.Add(string.Format(RuntimeGuard.dpy(2051071141), n + 1));
			}
			for (int imColumn = 0; imColumn < columnCounts[6]; imColumn++)
			{
				dataTable.Columns.Add(string.Format(RuntimeGuard.dpy(2051071166), imColumn + 1));
				dataTable.Columns.Add(string.Format(RuntimeGuard.dpy(2051071114), imColumn + 1));
				dataTable.Columns.Add(string.Format(RuntimeGuard.dpy(2051071073), imColumn + 1));
			}
			// Last column, filled with the contact's notes at the end of each row.
			dataTable.Columns.Add(RuntimeGuard.dpy(2051071100));
			for (int contactIndex = 0; contactIndex < displayNames.Count; contactIndex++)
			{
				ContactBase contactBase = contacts[contactIndex];
				DataRow dataRow = dataTable.NewRow();
				// The row is added to the table before it is filled; columns left unset stay
				// DBNull.
				dataTable.Rows.Add(dataRow);
				dataRow[0] = ContactExporter.EscapeCsvValue(displayNames[contactIndex]);
				dataRow[1] = ContactExporter.EscapeCsvValue(contactBase.FirstName);
				dataRow[2] = ContactExporter.EscapeCsvValue(contactBase.MiddleName);
				dataRow[3] = ContactExporter.EscapeCsvValue(contactBase.LastName);
				dataRow[4] = ContactExporter.EscapeCsvValue(contactBase.PhoneticFirstName);
				// Column 5 is always left empty, and column 10 always gets the same fixed text,
				// whatever the contact holds.
				dataRow[5] = string.Empty;
				dataRow[6] = ContactExporter.EscapeCsvValue(contactBase.PhoneticLastName);
				dataRow[7] = ContactExporter.EscapeCsvValue(contactBase.Prefix);
				dataRow[8] = ContactExporter.EscapeCsvValue(contactBase.Suffix);
				dataRow[9] = ContactExporter.EscapeCsvValue(contactBase.NickName);
				dataRow[10] = RuntimeGuard.dpy(2051071040);
				dataRow[11] = ContactExporter.EscapeCsvValue(contactBase.CompanyName);
				dataRow[12] = ContactExporter.EscapeCsvValue(contactBase.JobTitle);
				dataRow[13] = ContactExporter.EscapeCsvValue(contactBase.Department);
				// Columns are looked up by their numbered names, so a contact with more phones
				// than columnCounts[0] hits a missing column, throws, and fails the whole export
				// with -1; the same holds for every list below.
				if (contactBase.Phones != null)
				{
					for (int phoneIndex = 0; phoneIndex < contactBase.Phones.Count; phoneIndex++)
					{
						// Labels are lowercased with the invariant culture; a null label stays
						// null and EscapeCsvValue turns it into an empty cell.
						dataRow[string.Format(RuntimeGuard.dpy(2051071572), phoneIndex + 1)] = ContactExporter.EscapeCsvValue(contactBase.Phones[phoneIndex].Label?.ToLowerInvariant());
						dataRow[string.Format(RuntimeGuard.dpy(2051071533), phoneIndex + 1)] = ContactExporter.EscapeCsvValue(contactBase.Phones[phoneIndex].Field);
					}
				}
				if (contactBase.EmailAddresses != null)
				{
					for (int emailIndex = 0; emailIndex < contactBase.EmailAddresses.Count; emailIndex++)
					{
						dataRow[string.Format(RuntimeGuard.dpy(2051071493), emailIndex + 1)] = ContactExporter.EscapeCsvValue(contactBase.EmailAddresses[emailIndex].Label?.ToLowerInvariant());
						dataRow[string.Format(RuntimeGuard.dpy(2051071517), emailIndex + 1)] = ContactExporter.EscapeCsvValue(contactBase.EmailAddresses[emailIndex].Field);
					}
				}
				if (contactBase.Urls != null)
				{
					for (int urlIndex = 0; urlIndex < contactBase.Urls.Count; urlIndex++)
					{
						dataRow[string.Format(RuntimeGuard.dpy(2051071988), urlIndex + 1)] = ContactExporter.EscapeCsvValue(contactBase.Urls[urlIndex].Label?.ToLowerInvariant());
						dataRow[string.Format(RuntimeGuard.dpy(2051071951), urlIndex + 1)] = ContactExporter.EscapeCsvValue(contactBase.Urls[urlIndex].Field);
					}
				}
				if (contactBase.StreetAddresses != null)
				{
					for (int addressIndex = 0; addressIndex < contactBase.StreetAddresses.Count; addressIndex++)
					{
						dataRow[string.Format(RuntimeGuard.dpy(2051071905), addressIndex + 1)] = ContactExporter.EscapeCsvValue(contactBase.StreetAddresses[addressIndex].Label?.ToLowerInvariant());
						// Only the first StreetItem of an address is exported; an address with a
						// null or empty Field keeps its label but leaves its five detail columns
						// empty.
						if (contactBase.StreetAddresses[addressIndex].Field != null && contactBase.StreetAddresses[addressIndex].Field.Count > 0 && contactBase.StreetAddresses[addressIndex].Field[0] != null)
						{
							StreetItem streetItem = contactBase.StreetAddresses[addressIndex].Field[0];
							dataRow[string.Format(RuntimeGuard.dpy(2051071928), addressIndex + 1)] = ContactExporter.EscapeCsvValue(streetItem.Street);
							dataRow[string.Format(RuntimeGuard.dpy(2051071901), addressIndex + 1)] = ContactExporter.EscapeCsvValue(streetItem.City);
							dataRow[string.Format(RuntimeGuard.dpy(2051071860), addressIndex + 1)] = ContactExporter.EscapeCsvValue(streetItem.State);
							dataRow[string.Format(RuntimeGuard.dpy(2051071817), addressIndex + 1)] = ContactExporter.EscapeCsvValue(streetItem.PostalCode);
							dataRow[string.Format(RuntimeGuard.dpy(2051071785), addressIndex + 1)] = ContactExporter.EscapeCsvValue(streetItem.Country);
						}
					}
				}
				// A birthday of 10 or more characters is cut to its first 10 and kept only if it
				// matches one pattern; one of exactly 5 characters is tested against another
				// pattern; any other length, or a failed match, leaves the column empty.
				if (!string.IsNullOrEmpty(contactBase.Birthday))
				{
					if (contactBase.Birthday.Length >= 10)
					{
						string fullDate = contactBase.Birthday.Substring(0, 10);
						if (Regex.IsMatch(fullDate, RuntimeGuard.dpy(2051071068)))
						{
							dataRow[RuntimeGuard.dpy(2051071757)] = ContactExporter.EscapeCsvValue(fullDate);
						}
					}
					else if (contactBase.Birthday.Length == 5)
					{
						string shortDate = contactBase.Birthday.Substring(0, 5);
						if (Regex.IsMatch(shortDate, RuntimeGuard.dpy(2051071039)))
						{
							dataRow[RuntimeGuard.dpy(2051071757)] = ContactExporter.EscapeCsvValue(shortDate);
						}
					}
				}
				if (contactBase.Dates != null)
				{
					for (int dateIndex = 0; dateIndex < contactBase.Dates.Count; dateIndex++)
					{
						dataRow[string.Format(RuntimeGuard.dpy(2051071762), dateIndex + 1)] = ContactExporter.EscapeCsvValue(contactBase.Dates[dateIndex].Label?.ToLowerInvariant());
						if (!string.IsNullOrEmpty(contactBase.Dates[dateIndex].Field))
						{
							// A fixed fragment is removed before the length check, so the 10-or-5
							// length test uses the shortened text, with the same patterns as the
							// birthday.
							string dateText = contactBase.Dates[dateIndex].Field.Replace(RuntimeGuard.dpy(2051070999), string.Empty);
							if (dateText.Length >= 10)
							{
								dateText = contactBase.Dates[dateIndex].Field.Substring(0, 10);
								if (Regex.IsMatch(dateText, RuntimeGuard.dpy(2051071068)))
								{
									dataRow[string.Format(RuntimeGuard.dpy(2051071211), dateIndex + 1)] = ContactExporter.EscapeCsvValue(dateText);
								}
							}
							else if (dateText.Length == 5)
							{
								dateText = contactBase.Dates[dateIndex].Field.Substring(0, 5);
								if (Regex.IsMatch(dateText, RuntimeGuard.dpy(2051071039)))
								{
									dataRow[string.Format(RuntimeGuard.dpy(2051071211), dateIndex + 1)] = ContactExporter.EscapeCsvValue(dateText);
								}
							}
						}
					}
				}
				if (contactBase.RelatedNames != null)
				{
					for (int relatedIndex = 0; relatedIndex < contactBase.RelatedNames.Count; relatedIndex++)
					{
						dataRow[string.Format(RuntimeGuard.dpy(2051071171), relatedIndex + 1)] = ContactExporter.EscapeCsvValue(contactBase.RelatedNames[relatedIndex].Label?.ToLowerInvariant());
						dataRow[string.Format(RuntimeGuard.dpy(2051071141), relatedIndex + 1)] = ContactExporter.EscapeCsvValue(contactBase.RelatedNames[relatedIndex].Field);
					}
				}
				if (contactBase.IMs != null)
				{
					for (int imIndex = 0; imIndex < contactBase.IMs.Count; imIndex++)
					{
						dataRow[string.Format(RuntimeGuard.dpy(2051071166), imIndex + 1)] = ContactExporter.EscapeCsvValue(contactBase.IMs[imIndex].Label?.ToLowerInvariant());
						// The second IM column gets a copy of the already escaped label from the
						// first, and the username is written only when the first Field entry has a
						// non-empty UserName.
						dataRow[string.Format(RuntimeGuard.dpy(2051071114), imIndex + 1)] = dataRow[string.Format(RuntimeGuard.dpy(2051071166), imIndex + 1)];
						if (contactBase.IMs[imIndex].Field != null && contactBase.IMs[imIndex].Field.Count > 0 && !string.IsNullOrEmpty(contactBase.IMs[imIndex].Field[0].UserName))
						{
							dataRow[string.Format(RuntimeGuard.dpy(2051071073), imIndex + 1)] = ContactExporter.EscapeCsvValue(contactBase.IMs[imIndex].Field[0].UserName);
						}
					}
				}
				if (contactBase.Profiles != null)
				{
					// Profiles continue numbering after the IMs. With 2 IMs and 1 profile, the
					// profile fills the IM set numbered 3, so columnCounts[6] must cover IMs plus
					// profiles.
					int profileColumn = ((contactBase.IMs == null) ? 0 : contactBase.IMs.Count);
					for (int profileIndex = 0; profileIndex < contactBase.Profiles.Count; profileIndex++)
					{
						dataRow[string.Format(RuntimeGuard.dpy(2051071166), profileColumn + 1)] = ContactExporter.EscapeCsvValue(contactBase.Profiles[profileIndex].Label?.ToLowerInvariant());
						dataRow[string.Format(RuntimeGuard.dpy(2051071114), profileColumn + 1)] = dataRow[string.Format(RuntimeGuard.dpy(2051071166), profileColumn + 1)];
						dataRow[string.Format(RuntimeGuard.dpy(2051071073), profileColumn + 1)] = ContactExporter.EscapeCsvValue(contactBase.Profiles[profileIndex].User);
						profileColumn++;
					}
				}
				dataRow[RuntimeGuard.dpy(2051071100)] = ContactExporter.EscapeCsvValue(contactBase.Notes);
			}
			// Every column name, including the last, is followed by a comma, and names are written
			// without escaping.
			foreach (DataColumn dataColumn in dataTable.Columns)
			{
				ContactExporter.builder.Append(dataColumn.ColumnName);
				ContactExporter.builder.Append(',');
			}
			ContactExporter.builder.AppendLine();
			foreach (DataRow row in dataTable.Rows)
			{
				for (int columnIndex = 0; columnIndex < dataTable.Columns.Count; columnIndex++)
				{
					// Unset cells hold DBNull, which appends as an empty string, so missing values
					// give empty fields; each row also ends with a comma.
					ContactExporter.builder.Append(row[columnIndex]);
					ContactExporter.builder.Append(',');
				}
				ContactExporter.builder.AppendLine();
			}
			File.WriteAllText(filePath, ContactExporter.builder.ToString(), UnicodeEncoding.UTF8);
			result = 0;
		}
		catch
		{
			result = -1;
		}
		finally
		{
			ContactExporter.builder.Clear();
		}
		return result;
	}

	/// <summary>
	/// Null or empty input becomes an empty string. A value containing the first marker is wrapped
	/// in it, with each inner occurrence replaced by a second fixed text. A value containing either
	/// of two other fragments is only wrapped. Any other value is returned unchanged.
	/// </summary>
	private static string EscapeCsvValue(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return string.Empty;
		}
		// This check runs before the other two, so a value that contains the marker and one of the
		// other fragments is handled once, by the replace-and-wrap branch.
		if (value.Contains(RuntimeGuard.dpy(2051021312)))
		{
			return RuntimeGuard.dpy(2051021312) + value.Replace(RuntimeGuard.dpy(2051021312), RuntimeGuard.dpy(2051016338)) + RuntimeGuard.dpy(2051021312);
		}
		if (value.Contains(RuntimeGuard.dpy(2051027607)) || value.Contains(RuntimeGuard.dpy(2051041851)))
		{
			return RuntimeGuard.dpy(2051021312) + value + RuntimeGuard.dpy(2051021312);
		}
		return value;
	}
}
