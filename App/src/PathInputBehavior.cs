/*
 * Attaches to a TextBox and keeps invalid path characters, backslash and slash out of it. Typed
 * input that contains any of them is rejected as a whole, while pasted text has each of them
 * stripped before insertion. Focusing the box selects all of its text. OnAttached builds the
 * character set and subscribes the focus, typing and paste handlers, and OnDetaching removes them
 * again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TS.MvvmLight.Interactivity;

/// <summary>
/// 路径文本框行为类
/// </summary>
public sealed partial class PathInputBehavior : Behavior<TextBox>
{
    /// <summary>
    /// Filled in OnAttached, so the handlers rely on attachment having run first.
    /// </summary>
    private char[] invalidChars;

    protected override void OnAttached()
    {
        List<char> invalidFilenameChars = new List<char>();
        invalidFilenameChars.AddRange(Path.GetInvalidPathChars());
        // With both separators banned, the box accepts a single name segment and never a nested
        // path.
        invalidFilenameChars.Add('\\');
        invalidFilenameChars.Add('/');
        invalidChars = invalidFilenameChars.ToArray();
        base.AssociatedObject.GotFocus += OnGotFocus;
        base.AssociatedObject.PreviewTextInput += new TextCompositionEventHandler(OnPreviewTextInput);
        DataObject.AddPastingHandler(base.AssociatedObject, new DataObjectPastingEventHandler(OnPasting));
    }

    protected override void OnDetaching()
    {
        base.AssociatedObject.GotFocus -= OnGotFocus;
        // A new delegate over the same instance method compares equal to the one added, so the
        // removal still matches.
        base.AssociatedObject.PreviewTextInput -= new TextCompositionEventHandler(OnPreviewTextInput);
        DataObject.RemovePastingHandler(base.AssociatedObject, new DataObjectPastingEventHandler(OnPasting));
    }

    private void OnGotFocus(object sender, RoutedEventArgs e)
    {
        // The caret is moved to the end before SelectAll highlights the whole text.
        base.AssociatedObject.CaretIndex = base.AssociatedObject.Text.Length;
        base.AssociatedObject.SelectAll();
    }

    private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // The whole input chunk is discarded if any one character is invalid, not just the
        // offending character.
        if (e.Text.IndexOfAny(invalidChars) >= 0)
        {
            e.Handled = true;
        }
    }

    private void OnPasting(object sender, DataObjectPastingEventArgs e)
    {
        if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
        {
            string text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
            DataObject dataObject = new DataObject();
            // Aggregate folds over each invalid character and removes every occurrence of it, so
            // the pasted text "a/b\c" becomes "abc".
            string str = this.invalidChars.Aggregate<char, string>(text, DelegateCache.stripInvalidCharsFunc ?? (DelegateCache.stripInvalidCharsFunc = new Func<string, char, string>(DelegateCache.Instance.StripFromUnicodeText)));
            // The cleaned text is stored as plain Text and replaces the original data object for
            // this paste.
            dataObject.SetData(DataFormats.Text, str);
            e.DataObject = dataObject;
        }
        else if (e.SourceDataObject.GetDataPresent(DataFormats.Text, true))
        {
            string plainText = e.SourceDataObject.GetData(DataFormats.Text) as string;
            DataObject plainDataObject = new DataObject();
            plainText = this.invalidChars.Aggregate(plainText, DelegateCache.pasteStripFunc ?? (DelegateCache.pasteStripFunc = new Func<string, char, string>(DelegateCache.Instance.StripFromText)));
            plainDataObject.SetData(DataFormats.Text, plainText);
            e.DataObject = plainDataObject;
        }
    }

    [Serializable]
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Created lazily on the first paste and reused by later pastes.
        /// </summary>
        public static Func<string, char, string> stripInvalidCharsFunc;
        public static Func<string, char, string> pasteStripFunc;
        public static readonly PathInputBehavior.DelegateCache Instance = new PathInputBehavior.DelegateCache();

        /// <summary>
        /// Removes every occurrence of invalid from text; StripFromText below does the same.
        /// </summary>
        internal string StripFromUnicodeText(string text, char invalid) => text.Replace(invalid.ToString(), string.Empty);

        internal string StripFromText(string text, char invalid) => text.Replace(invalid.ToString(), string.Empty);
    }
}
