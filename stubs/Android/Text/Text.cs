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

    /// <summary>
    /// Empty in this stub, unlike Android's Editable, which declares editing methods.
    /// </summary>
    public interface IEditable : Java.Lang.ICharSequence { }
}
