// Stand-in for the Android host's Android.Text: plain text values (spans and HTML kept as their text), the
// text-change event arguments and input types.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Android.Runtime;

namespace Android.Text
{
    [Flags] public enum InputTypes { Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4, NumberFlagSigned = 4096, NumberFlagDecimal = 8192, TextFlagCapSentences = 16384, TextFlagCapWords = 8192, TextFlagCapCharacters = 4096, TextFlagMultiLine = 131072, TextFlagNoSuggestions = 524288, TextVariationPassword = 128, TextVariationVisiblePassword = 144, TextVariationEmailAddress = 32, TextVariationUri = 16, TextVariationPersonName = 96, NumberVariationPassword = 16, TextFlagAutoCorrect = 32768, NumberVariationNormal = 0 }
    [Flags] public enum FromHtmlOptions { ModeLegacy = 0, ModeCompact = 63, OptionUseCssColors = 256 }
    public enum SpanTypes { ExclusiveExclusive = 33, InclusiveExclusive = 17, ExclusiveInclusive = 34, InclusiveInclusive = 18 }

    public interface ISpanned : Java.Lang.ICharSequence { }
    public interface ISpannable : ISpanned
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
        Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type);
        int GetSpanStart(Java.Lang.Object span);
        int GetSpanEnd(Java.Lang.Object span);
        Java.Lang.ICharSequence SubSequenceFormatted(int start, int end);
    }

    /// <summary>Text layout: one line per text line, one character per horizontal unit.</summary>
    public class Layout : Java.Lang.Object
    {
        readonly string[] _lines;
        public Layout(string text) { _lines = (text ?? "").Split('\n'); }
        public int LineCount => _lines.Length;
        public int GetLineForVertical(int vertical) => System.Math.Max(0, System.Math.Min(_lines.Length - 1, vertical / 20));
        public int GetOffsetForHorizontal(int line, float horiz) { int off = 0; for (int i = 0; i < line; i++) off += _lines[i].Length + 1; return off + System.Math.Max(0, System.Math.Min(_lines[line].Length, (int)(horiz / 10))); }
    }
    public interface IEditable : ISpannable { IEditable Append(string text); void Clear(); }
    public interface ITextWatcher : IJavaObject { void AfterTextChanged(IEditable s); void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after); void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count); }
    public interface IInputFilter : IJavaObject { Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend); }

    public class SpannableString : Java.Lang.Object, ISpannable
    {
        protected string S;
        public SpannableString(string s) { S = s ?? ""; }
        public SpannableString(Java.Lang.ICharSequence s) : this(s?.ToString()) { }
        public readonly List<(Java.Lang.Object span, int start, int end)> Spans = new();
        /// <summary>
        /// The flags are dropped, and setting a span again adds a second entry, while the platform
        /// class moves the existing span.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => Spans.Add((what, start, end));
        public Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type) => Spans.FindAll(s => s.start < end && s.end > start && (type == null || type.IsAssignableFrom(s.span.Class))).ConvertAll(s => s.span).ToArray();
        public int GetSpanStart(Java.Lang.Object span) => Spans.Find(s => s.span == span).span == null ? -1 : Spans.Find(s => s.span == span).start;
        public int GetSpanEnd(Java.Lang.Object span) => Spans.Find(s => s.span == span).span == null ? -1 : Spans.Find(s => s.span == span).end;
        /// <summary>
        /// The result carries no spans, unlike the platform class, which keeps the spans inside the
        /// range.
        /// </summary>
        public Java.Lang.ICharSequence SubSequenceFormatted(int start, int end) => new SpannableString(S.Substring(start, end - start));
        public int Length() => S.Length;
        public char CharAt(int i) => S[i];
        public IEnumerator<char> GetEnumerator() => S.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => S.GetEnumerator();
        public override string ToString() => S;
    }
    public class SpannableStringBuilder : SpannableString, IEditable
    {
        public SpannableStringBuilder() : base("") { }
        public SpannableStringBuilder(string s) : base(s) { }
        public IEditable Append(string text) { S += text; return this; }
        public SpannableStringBuilder Append(Java.Lang.ICharSequence text) { S += text?.ToString(); return this; }
        public void Clear() => S = "";
    }
    sealed class Editable : SpannableStringBuilder { public Editable(string s) : base(s) { } }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(Java.Lang.ICharSequence text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
    public class AfterTextChangedEventArgs : EventArgs { public AfterTextChangedEventArgs(IEditable e) { Editable = e; } public IEditable Editable { get; } }

    /// <summary>HTML is reduced to its text: tags dropped, entities decoded.</summary>
    public static class Html
    {
        public static ISpanned FromHtml(string source) => new SpannedText(System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(source ?? "", @"<br\s*/?>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", "")));
        public static ISpanned FromHtml(string source, FromHtmlOptions flags) => FromHtml(source);
        public static string ToHtml(ISpanned text) => System.Net.WebUtility.HtmlEncode(text?.ToString());
        sealed class SpannedText : SpannableString { public SpannedText(string s) : base(s) { } }
    }

    public static class TextUtils
    {
        public static bool IsEmpty(string s) => string.IsNullOrEmpty(s);
        public static bool IsEmpty(Java.Lang.ICharSequence s) => s == null || s.Length() == 0;
        public static string Join(string sep, IEnumerable<object> items) => string.Join(sep, items);
        public enum TruncateAt { Start, Middle, End, Marquee }
    }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { Max = max; }
        public int Max { get; }
        /// <summary>
        /// Returning null accepts every edit, so Max is never enforced, unlike the platform length
        /// filter, which cuts input to Max characters.
        /// </summary>
        public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend) => null;
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod : IJavaObject { }
    public interface ITransformationMethod : IJavaObject { }
    public interface IKeyListener : IJavaObject { }
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod { public static IMovementMethod Instance { get; } = new LinkMovementMethod(); }
    public class ScrollingMovementMethod : Java.Lang.Object, IMovementMethod { }
    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod { public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod(); }
    public class HideReturnsTransformationMethod : Java.Lang.Object, ITransformationMethod { public static HideReturnsTransformationMethod Instance { get; } = new HideReturnsTransformationMethod(); }
    public class DigitsKeyListener : Java.Lang.Object, IKeyListener { public static DigitsKeyListener GetInstance(string accepted) => new DigitsKeyListener(); }
}

namespace Android.Text.Style
{
    public class ForegroundColorSpan : Java.Lang.Object { public ForegroundColorSpan(Android.Graphics.Color c) { } public ForegroundColorSpan(int c) { } }
    public class BackgroundColorSpan : Java.Lang.Object { public BackgroundColorSpan(Android.Graphics.Color c) { } }
    public class StyleSpan : Java.Lang.Object { public StyleSpan(Android.Graphics.TypefaceStyle s) { } }
    public class UnderlineSpan : Java.Lang.Object { }
    public class RelativeSizeSpan : Java.Lang.Object { public RelativeSizeSpan(float f) { } }
    public class AbsoluteSizeSpan : Java.Lang.Object { public AbsoluteSizeSpan(int size, bool dip) { } }
    public class ImageSpan : Java.Lang.Object { public ImageSpan(Android.Graphics.Drawables.Drawable d) { } public ImageSpan(Android.Content.Context c, int id) { } }
    public class URLSpan : Java.Lang.Object { public URLSpan(string url) { URL = url; } public string URL { get; } }
    public abstract class ClickableSpan : Java.Lang.Object { public abstract void OnClick(Android.Views.View widget); }
    public class LeadingMarginSpanStandard : Java.Lang.Object { public LeadingMarginSpanStandard(int first, int rest) { First = first; Rest = rest; } public LeadingMarginSpanStandard(int every) : this(every, every) { } public int First { get; } public int Rest { get; } }
    public class TextAppearanceSpan : Java.Lang.Object { public TextAppearanceSpan(Android.Content.Context c, int id) { } }
}
