// Stand-in for Android.Text of Mono.Android: text change events, editables and HTML text.
namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(Java.Lang.ICharSequence? text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        public IEnumerable<char>? Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable? editable) => Editable = editable;
        public IEditable? Editable { get; }
    }

    public interface IEditable : Java.Lang.ICharSequence { }

    public class Editable : Java.Lang.Object, IEditable
    {
        private readonly string _text;
        public Editable(string text) => _text = text;
        public int Length() => _text.Length;
        public override string ToString() => _text;
        public IEnumerator<char> GetEnumerator() => _text.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [Flags] public enum InputTypes { Null = 0, ClassText = 1, ClassNumber = 2, TextVariationEmailAddress = 32, TextFlagMultiLine = 131072 }

    public static class TextUtils
    {
        public static bool IsEmpty(string? s) => string.IsNullOrEmpty(s);
        public enum TruncateAt { End, Middle, Start, Marquee }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod { }
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}
