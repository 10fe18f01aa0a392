// Stand-in of Android.Widget: the framework widgets the app's layouts and code use; each keeps what is set on it.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
    }

    public class Space : View
    {
        public Space(Context context) : base(context) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class TextView : View
    {
        private string iText = string.Empty;

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1
        }

        public interface IOnEditorActionListener
        {
            bool OnEditorAction(TextView v, ImeAction actionId, KeyEvent e);
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        private readonly List<ITextWatcher> iWatchers = new List<ITextWatcher>();
        private IOnEditorActionListener iEditorActionListener;

        public virtual string Text
        {
            get => iText;
            set
            {
                var old = iText;
                iText = value ?? string.Empty;
                if (old == iText) return;
                foreach (var watcher in iWatchers.ToArray()) watcher.OnTextChanged(new Java.Lang.String(iText), 0, old.Length, iText.Length);
                TextChanged?.Invoke(this, new TextChangedEventArgs(iText));
                foreach (var watcher in iWatchers.ToArray()) watcher.AfterTextChanged(null);
            }
        }

        public string Hint { get; set; }
        public GravityFlags Gravity { get; set; }
        public string Error { get; set; }
        public InputTypes InputType { get; set; }
        public int CurrentTextColor { get; private set; }
        public float TextSize { get; private set; }

        public void SetText(int resid) => Text = Context.GetString(resid);
        public void SetText(string text, BufferType type) => Text = text;
        public void SetHint(int resid) => Hint = Context.GetString(resid);
        public void SetTextColor(Color color) => CurrentTextColor = color.ToArgb();
        public void SetTextColor(ColorStateList colors) => CurrentTextColor = colors.DefaultColor;
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public void SetSingleLine(bool singleLine) { }
        public void AddTextChangedListener(ITextWatcher watcher) => iWatchers.Add(watcher);
        public void SetOnEditorActionListener(IOnEditorActionListener l) => iEditorActionListener = l;

        internal bool OnEditorAction(ImeAction aAction) => iEditorActionListener?.OnEditorAction(this, aAction, null) ?? false;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
    }

    public class CompoundButton : Button
    {
        private IOnCheckedChangeListener iListener;
        private bool iChecked;

        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public interface IOnCheckedChangeListener
        {
            void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
        }

        public bool Checked
        {
            get => iChecked;
            set
            {
                if (iChecked == value) return;
                iChecked = value;
                iListener?.OnCheckedChanged(this, value);
            }
        }

        public void SetChecked(bool @checked) => Checked = @checked;
        public void Toggle() => Checked = !Checked;
        public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener) => iListener = listener;

        internal override bool OnClickInternal()
        {
            Toggle();
            return true;
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }

        public sealed class ScaleType : Java.Lang.Object
        {
            private ScaleType() { }
            public static ScaleType CenterInside { get; } = new ScaleType();
            public static ScaleType FitCenter { get; } = new ScaleType();
            public static ScaleType FitXy { get; } = new ScaleType();
        }

        public Drawable Drawable { get; private set; }
        public ColorStateList ImageTintList { get; set; }
        public ScaleType CurrentScaleType { get; private set; }

        public void SetImageResource(int resId) => Drawable = resId == 0 ? null : Context.GetDrawable(resId);
        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
        public void SetImageBitmap(Bitmap bm) => Drawable = new BitmapDrawable(bm);
        public void SetImageTintList(ColorStateList tint) => ImageTintList = tint;
        public void SetScaleType(ScaleType scaleType) => CurrentScaleType = scaleType;
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }

        public virtual int Progress { get; set; }
        public int Max { get; set; } = 100;
        public int Min { get; set; }
        public bool Indeterminate { get; set; }

        public void SetProgress(int progress, bool animate) => Progress = progress;
        public void IncrementProgressBy(int diff) => Progress = Math.Clamp(Progress + diff, Min, Max);
    }

    public class SeekBar : ProgressBar
    {
        private IOnSeekBarChangeListener iListener;

        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public interface IOnSeekBarChangeListener
        {
            void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser);
            void OnStartTrackingTouch(SeekBar seekBar);
            void OnStopTrackingTouch(SeekBar seekBar);
        }

        public override int Progress
        {
            get => base.Progress;
            set
            {
                base.Progress = value;
                iListener?.OnProgressChanged(this, value, false);
            }
        }

        public void SetOnSeekBarChangeListener(IOnSeekBarChangeListener l) => iListener = l;
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public interface IOnItemSelectedListener
        {
            void OnItemSelected(AdapterView parent, View view, int position, long id);
            void OnNothingSelected(AdapterView parent);
        }

        public IOnItemSelectedListener OnItemSelectedListener { get; set; }
        public ArrayAdapter Adapter { get; set; }
        public string Prompt { get; set; }

        public void SetSelection(int position, bool animate)
        {
            OnItemSelectedListener?.OnItemSelected(this, null, position, position);
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ArrayAdapter : Java.Lang.Object
    {
        private readonly System.Collections.IList iItems;
        public ArrayAdapter(Context context, int resource, int textViewResourceId, System.Collections.IList objects) { iItems = objects; }
        public int Count => iItems.Count;
    }

    // The query is typed into its text field, shown while the view is expanded: each change goes to the query listener,
    // the keyboard's action submits it. Expanding focuses the field and tells the search-click listener; collapsing
    // clears the text if there is any, else asks the close listener, which may keep the view open.
    public class SearchView : LinearLayout
    {
        private readonly EditText iField;
        private IOnQueryTextListener iListener;
        private IOnCloseListener iCloseListener;
        private Android.Views.View.IOnClickListener iSearchClickListener;
        private View.IOnFocusChangeListener iFocusListener;
        private bool iIconified = true;
        private bool iFocused;

        public SearchView(Context context) : this(context, null) { }

        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            iField = new EditText(context) { Visibility = ViewStates.Gone };
            iField.TextChanged += (sender, e) => iListener?.OnQueryTextChange(iField.Text);
            iField.SetOnEditorActionListener(new Submit(this));
            AddView(iField);
        }

        public interface IOnQueryTextListener
        {
            bool OnQueryTextChange(string newText);
            bool OnQueryTextSubmit(string query);
        }

        public interface IOnCloseListener
        {
            bool OnClose();
        }

        public string Query => iField.Text;

        public bool Iconified
        {
            get => iIconified;
            set
            {
                if (!value && iIconified)
                {
                    iIconified = false;
                    iField.Visibility = ViewStates.Visible;
                    Focus(true);
                    iSearchClickListener?.OnClick(this);
                }
                else if (value && !iIconified)
                {
                    if (Query.Length > 0) iField.Text = string.Empty;
                    else if (iCloseListener == null || !iCloseListener.OnClose())
                    {
                        ClearFocus();
                        iIconified = true;
                        iField.Visibility = ViewStates.Gone;
                    }
                }
            }
        }

        public void SetOnQueryTextListener(IOnQueryTextListener listener) => iListener = listener;
        public void SetOnCloseListener(IOnCloseListener listener) => iCloseListener = listener;
        public void SetOnSearchClickListener(Android.Views.View.IOnClickListener listener) => iSearchClickListener = listener;
        public void SetOnQueryTextFocusChangeListener(View.IOnFocusChangeListener listener) => iFocusListener = listener;

        public void SetQuery(string query, bool submit)
        {
            iField.Text = query;
            if (submit) SubmitQuery();
        }

        public override void ClearFocus() => Focus(false);

        private void Focus(bool aFocused)
        {
            if (iFocused == aFocused) return;
            iFocused = aFocused;
            iFocusListener?.OnFocusChange(this, aFocused);
        }

        private bool SubmitQuery()
        {
            if (Query.Trim().Length > 0) iListener?.OnQueryTextSubmit(Query);
            return true;
        }

        private sealed class Submit : Java.Lang.Object, TextView.IOnEditorActionListener
        {
            private readonly SearchView iView;
            public Submit(SearchView aView) { iView = aView; }
            public bool OnEditorAction(TextView v, ImeAction actionId, KeyEvent e) => iView.SubmitQuery();
        }
    }
}
