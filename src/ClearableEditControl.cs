/*
 * Wraps an edit field and a clear button that appears only while the field holds text. Typing
 * raises OnTextChanged with the new text. Clearing, by tap or by Clear, empties the field, hides
 * the soft keyboard, and raises OnTextChanged and then OnDismissed. Any editor action from the
 * keyboard only hides the keyboard.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Elvevik
{
    public class ClearableEditControl: FrameLayout, TextView.IOnEditorActionListener
    {
        EditText _editCtrl;
        Button _btnClear;

        public event EventHandler<string> OnTextChanged;
        public event EventHandler OnDismissed;

        public ClearableEditControl(Context context): this(context, null)
        {
        }

        public ClearableEditControl(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public ClearableEditControl(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        public string Hint
        {
            get
            {
                return _editCtrl.Hint;
            }

            set
            {
                _editCtrl.Hint = value;
            }
        }

        public string Text
        {
            get { return _editCtrl.Text; }
        }

        /// <summary>
        /// Focus is requested first so the soft keyboard opens for this field.
        /// </summary>
        public void Activate()
        {
            _editCtrl.RequestFocus();
            ((InputMethodManager)Context.GetSystemService(Context.InputMethodService)).ShowSoftInput(_editCtrl, ShowFlags.Implicit);
        }

        /// <summary>
        /// Clicking the button in code reuses the tap path, so both raise the same events.
        /// </summary>
        public void Clear()
        {
            _btnClear.PerformClick();
        }

        /// <summary>
        /// Returning true marks every editor action as handled, so the field takes no default
        /// action after the keyboard is hidden.
        /// </summary>
        public bool OnEditorAction(TextView v, ImeAction actionId, KeyEvent e)
        {
            HideKeyboard();
            return true;
        }

        void _editCtrl_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Hides the clear button when the text is empty, so it shows only when there is
            // something to clear.
            _btnClear.Visibility = string.IsNullOrEmpty(_editCtrl.Text) ? ViewStates.Gone : ViewStates.Visible;

            OnTextChanged?.Invoke(this, _editCtrl.Text);
        }

        void _btnClear_Click(object sender, EventArgs e)
        {
            _editCtrl.Text = string.Empty;
            HideKeyboard();

            OnTextChanged?.Invoke(this, _editCtrl.Text);
            OnDismissed?.Invoke(this, null);
        }

        private void Initialize()
        {
            Inflate(Context, Resource.Layout.CtrlClearableEdit, this);
            _editCtrl = FindViewById<EditText>(Resource.Id.editCtrl);
            _editCtrl.TextChanged += _editCtrl_TextChanged;
            _editCtrl.SetOnEditorActionListener(this);
            _btnClear = FindViewById<Button>(Resource.Id.btnClear);
            _btnClear.Click += _btnClear_Click;
        }

        /// <summary>
        /// Casts Context to an Activity, so the control must be hosted with an Activity context.
        /// When nothing has focus, a new View stands in so the call still has a view to take a
        /// window token from.
        /// </summary>
        private void HideKeyboard()
        {
            InputMethodManager imm = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
            View view = ((Android.App.Activity)Context).CurrentFocus;
            if (view == null)
            {
                view = new View(Context);
            }
            imm.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
        }
    }
}
