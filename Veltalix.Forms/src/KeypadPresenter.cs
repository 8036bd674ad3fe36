/*
 * Abstract keypad base that holds a bindable keypad colour and a key-press callback. Configure
 * stores the callback, and subclasses read ActOnKeyPressed to report a pressed key as a string.
 */
using System;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public abstract class KeypadPresenter : AbsoluteLayout
    {
        public static BindableProperty KeypadColorProperty =
            BindableProperty.Create(nameof(KeypadColor), typeof(Color), typeof(KeypadPresenter), Color.Black, BindingMode.TwoWay,
                propertyChanged: (bindable, oldVal, newVal) => { });

        private Action<string> actOnKeyPressed;

        public Color KeypadColor
        {
            get => (Color) GetValue(KeypadColorProperty);
            set
            {
                // An equal colour returns early, which skips a redundant SetValue and
                // notification.
                if (KeypadColor == value) return;
                SetValue(KeypadColorProperty, value);
                OnPropertyChanged(nameof(KeypadColor));
            }
        }

        protected Action<string> ActOnKeyPressed
        {
            get => actOnKeyPressed;
            set
            {
                // Assigning the same delegate again returns early, so a repeated Configure with it
                // raises no second change notification.
                if (Equals(ActOnKeyPressed, value)) return;
                actOnKeyPressed = value;
                OnPropertyChanged(nameof(ActOnKeyPressed));
            }
        }

        public void Configure(Action<string> actOnKeyPressed)
        {
            ActOnKeyPressed = actOnKeyPressed;
        }
    }
}
