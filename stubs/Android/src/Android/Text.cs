// Stand-in of Android.Text and Android.Text.Method: text watchers, input types and text change events.
using System;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        TextVariationEmailAddress = 32,
        TextVariationPersonName = 96,
        TextVariationPostalAddress = 112
    }

    public interface IEditable : Java.Lang.ICharSequence
    {
    }

    public interface ITextWatcher
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string aText) { Text = aText; }
        public System.Collections.Generic.IEnumerable<char> Text { get; }
    }
}

namespace Android.Text.Method
{
    /// <summary>
    /// Empty here; Android's class handles taps on links.
    /// </summary>
    public class LinkMovementMethod : Java.Lang.Object
    {
    }
}
