/*
 * Abstract keypad display base that holds a bindable display colour and two refresh hooks, one for
 * numeric input parts and one for a PIN, both empty until a subclass overrides them. Initialize is
 * simply the first call to the numeric Update.
 */
using System;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public abstract class KeypadDisplayPresenter : AbsoluteLayout
    {
        /// <summary>
        /// Registered under the DisplayColor name with a black default and two-way binding; the
        /// change callback does nothing, so only DisplayColor's setter raises a change
        /// notification.
        /// </summary>
        public static BindableProperty KeypadColorProperty =
            BindableProperty.Create(nameof(DisplayColor), typeof(Color), typeof(KeypadDisplayPresenter), Color.Black, BindingMode.TwoWay,
                propertyChanged: (bindable, oldVal, newVal) => { });

        private Action<string> actOnKeyPressed;

        public Color DisplayColor
        {
            get => (Color) GetValue(KeypadColorProperty);
            set
            {
                if (DisplayColor == value) return;
                SetValue(KeypadColorProperty, value);
                OnPropertyChanged(nameof(DisplayColor));
            }
        }

        private Action<string> ActOnKeyPressed
        {
            get => actOnKeyPressed;
            set
            {
                if (Equals(ActOnKeyPressed, value)) return;
                actOnKeyPressed = value;
                OnPropertyChanged(nameof(ActOnKeyPressed));
            }
        }

        public void Initialize(int inputIntegerDigits, string inputDecimalSeparator, string userInputDecimalDigits)
        {
            Update(inputIntegerDigits, inputDecimalSeparator, userInputDecimalDigits);
        }

        public virtual void Update(int inputIntegerDigits, string inputDecimalSeparator, string userInputDecimalDigits)
        {
        }

        public virtual void Update(string pin)
        {
        }
    }
}
