// Stand-in for the maker's UI control library (Nfx.UXLibrary: message box buttons and options); not the real library.
using System;

namespace Ellemex.Framework.UXLibrary.Dialogs
{
    /// <summary>
    /// The buttons a message box can show; the one the user clicked is its result.
    /// </summary>
    public enum PredefinedButtonId
    {
        OkButton,
        CancelButton,
        YesButton,
        NoButton,
        Cancel = CancelButton,
        Yes = YesButton
    }

    /// <summary>
    /// The "never show this again" check box of a message box, read from and written to the caller's callbacks.
    /// </summary>
    public sealed class NeverShowThisAgain
    {
        private readonly Func<bool> _getter;
        private readonly Action<bool> _setter;

        private NeverShowThisAgain(Func<bool> getter, Action<bool> setter)
        {
            _getter = getter;
            _setter = setter;
        }

        public static NeverShowThisAgain FromCallbacks(Func<bool> getter, Action<bool> setter)
        {
            return new NeverShowThisAgain(getter, setter);
        }

        internal bool Value
        {
            get { return _getter != null && _getter(); }
            set { _setter?.Invoke(value); }
        }
    }
}
