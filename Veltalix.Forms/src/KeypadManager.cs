/*
 * Turns single key presses from an on-screen keypad into either a money amount or a PIN of at most
 * five characters. The constructor registers HandleKeyPressed with the keypad presenter, and each
 * press then goes through it. For money input, a three-state machine sends the key to the
 * first-digit, integer-digit or decimal-digit handler. Every accepted change refreshes the display
 * through UpdateAmount and re-evaluates the call-to-action button through CanExecuteCta. Configure
 * (or Reset) must run before any key arrives, because Pin stays null until Reset sets it.
 */
using System;
using System.Threading.Tasks;
using System.Linq;

namespace Veltalix.Forms
{
    public class KeypadManager
    {
        /// <summary>
        /// Amount has the same underlying value as Money, so every Type == KeypadType.Money check
        /// also covers Amount.
        /// </summary>
        public enum KeypadType
        {
            Money,
            Pin,
            Amount = Money
        }
        
        /// <summary>
        /// Selects which money handler receives the next key. It moves from first input to integer
        /// digits on a digit, and to decimal digits on the separator.
        /// </summary>
        protected enum KeypadInputState
        {
            WaitingForFirstInput,
            WaitingForIntegerDigitInput,
            WaitingForDecimalDigitInput
        }

        protected KeypadInputState CurrentKeypadInputState { get; set; }
        private string DecimalSeparator { get; set; }
        private int InputIntegerDigits { get; set; }
        private bool IsDecimalSeparatorActive { get; set; }
        /// <summary>
        /// Decimal part in hundredths: null before the separator is typed, 0 right after it, and
        /// for example 50 after typing "5" or 53 after typing "53".
        /// </summary>
        private int? InputDecimalDigits { get; set; }
        private string InputDecimalSeparator { get; set; }
        /// <summary>
        /// The decimal digits exactly as typed, at most two characters. They are kept apart from
        /// the numeric value so that the display can show "5" rather than "50", and so that
        /// backspace knows how many digits to drop.
        /// </summary>
        private string UserInputDecimalDigits { get; set; }
        public decimal Amount { get; set; }
        public string Pin { get; set; }

        private KeypadPresenter KeypadPresenter { get; set; }
        private KeypadDisplayPresenter KeypadDisplayPresenter { get; set; }
        private KeypadCtaPresenter KeypadCtaPresenter { get; set; }
        /// <summary>
        /// Upper bound that no accepted key may push the amount beyond. Keys that would exceed it
        /// are ignored without any message.
        /// </summary>
        private decimal MaxAmount { get; set; }
        private Func<Task> HandleCtaPressed { get; set; }
        private BoolReturnDelegate CanExecuteCta { get; set; }
        private Action<string> DidTapOnKey { get; set; }
        public KeypadType Type { get; private set; }
        /// <summary>
        /// True once a non-zero integer part or the separator has been entered, so "0," counts as
        /// having digits.
        /// </summary>
        public bool HasDigits => InputIntegerDigits > 0 || InputDecimalSeparator != null;

        /// <summary>
        /// Wires the presenters but does not call Reset. Display and button state stay unset until
        /// Configure or Reset runs. The default residual amount of decimal.MaxValue leaves input
        /// effectively uncapped.
        /// </summary>
        public KeypadManager(
            KeypadType keypadType,
            KeypadPresenter keypad,
            KeypadDisplayPresenter display,
            KeypadCtaPresenter cta,
            Func<Task> ctaFunction,
            BoolReturnDelegate ctaFunctionCondition,
            Action<string> errorPresentationHandler = null,
            decimal residualAmount = decimal.MaxValue
            )
        {

            KeypadPresenter = keypad;
            KeypadDisplayPresenter = display;
            KeypadCtaPresenter = cta;
            MaxAmount = residualAmount;
            HandleCtaPressed = ctaFunction;
            CanExecuteCta = ctaFunctionCondition;
            DidTapOnKey = errorPresentationHandler;
            Type = keypadType;
            // The keypad must send exactly this comma string for the separator key to be
            // recognised.
            DecimalSeparator = ",";

            KeypadPresenter.Configure(HandleKeyPressed);
            KeypadCtaPresenter?.Configure(HandleCtaPressed, true);
        }

        public Task Configure()
        {
            Reset();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Clears both the money parts and the PIN and returns to the first-input state. It then
        /// pushes the zero amount or empty PIN to the display, and CanExecuteCta is invoked, so it
        /// must be non-null.
        /// </summary>
        public void Reset()
        {
            Pin = "";
            InputIntegerDigits = 0;
            InputDecimalDigits = null;
            InputDecimalSeparator = null;
            UserInputDecimalDigits = null;
            IsDecimalSeparatorActive = false;
            CurrentKeypadInputState = KeypadInputState.WaitingForFirstInput;

            UpdateAmount();
            KeypadCtaPresenter?.Update(CanExecuteCta());
        }

        /// <summary>
        /// In the first state a backspace ("X", either case) has nothing to delete and falls
        /// through both branches unhandled.
        /// </summary>
        private void HandleFirstDigit(string key)
        {
            if (key != DecimalSeparator && key.ToUpper() != "X")
            {
                var value = int.Parse(key);
                // Checks the candidate amount before committing it, so a first digit above
                // MaxAmount, for example 7 with a cap of 5, leaves the state unchanged.
                if (GetTemporaryAmount((InputIntegerDigits * 10) + value, InputDecimalDigits) > MaxAmount)
                    return;
                InputIntegerDigits = (InputIntegerDigits * 10) + value;
                IsDecimalSeparatorActive = true;
                CurrentKeypadInputState = KeypadInputState.WaitingForIntegerDigitInput;

                UpdateAmount();
                KeypadCtaPresenter?.Update(CanExecuteCta());
            }
            else if (key == DecimalSeparator)
            {
                // A separator pressed first starts the decimal part with an integer part of 0,
                // giving "0,".
                HandleIntegerDigit(key);
            }
        }

        /// <summary>
        /// Handles keys after the first integer digit. A key that is not a digit, the separator or
        /// X makes int.Parse throw.
        /// </summary>
        private void HandleIntegerDigit(string key)
        {
            if (key == DecimalSeparator)
            {
                // Separador decimal
                InputDecimalDigits = 0;
                InputDecimalSeparator = DecimalSeparator;
                IsDecimalSeparatorActive = false;
                CurrentKeypadInputState = KeypadInputState.WaitingForDecimalDigitInput;
                UpdateAmount();
            }
            else if (key.ToUpper() == "X")
            {
                // Backspace
                InputIntegerDigits = InputIntegerDigits / 10;
                if (InputIntegerDigits == 0)
                {
                    IsDecimalSeparatorActive = false;
                    CurrentKeypadInputState = KeypadInputState.WaitingForFirstInput;
                }

                UpdateAmount();
                KeypadCtaPresenter?.Update(CanExecuteCta());
            }
            else
            {
                // Número
                var newIntegerDigits = (InputIntegerDigits * 10) + int.Parse(key);
                // The new value is accepted only if it stays within MaxAmount. For example, with a
                // cap of 150, typing 2 after 12 (giving 122) is accepted, while typing 2 after 15
                // (giving 152) is ignored.
                if (GetTemporaryAmount(newIntegerDigits, InputDecimalDigits) <= MaxAmount)
                {
                    InputIntegerDigits = newIntegerDigits;
                    UpdateAmount();
                    KeypadCtaPresenter?.Update(CanExecuteCta());
                }
            }
        }

        private void HandleDecimalDigit(string key)
        {
            // A second separator is ignored.
            if (key == DecimalSeparator)
            {
                return;
            }

            if(key.ToUpper() == "X")
            {
                // Backspace removes one level at a time: the second decimal, then the first, then
                // the separator itself. The last step returns to integer input.
                if (string.IsNullOrEmpty(UserInputDecimalDigits))
                {
                    InputDecimalDigits = null;
                    UserInputDecimalDigits = null;
                    InputDecimalSeparator = null;
                    IsDecimalSeparatorActive = true;
                    CurrentKeypadInputState = KeypadInputState.WaitingForIntegerDigitInput;
                    UpdateAmount();
                }
                else if (UserInputDecimalDigits.Length == 1)
                {
                    InputDecimalDigits = 0;
                    UserInputDecimalDigits = null;
                    UpdateAmount();
                    KeypadCtaPresenter?.Update(CanExecuteCta());
                }
                else
                {
                    // Drops the second digit's contribution, so 53 becomes 50. For "07" the value
                    // 7 becomes 0. A trailing '0' added nothing, so the value is left as it is.
                    if (UserInputDecimalDigits.Last() != '0')
                        InputDecimalDigits = InputDecimalDigits / 10 * 10;

                    UserInputDecimalDigits = UserInputDecimalDigits.First().ToString();
                    UpdateAmount();
                    KeypadCtaPresenter?.Update(CanExecuteCta());
                }
            }
            else if ((UserInputDecimalDigits == null || UserInputDecimalDigits.Length < 2))
            {
                // Número
                int digitValue = int.Parse(key);
                var decimals = InputDecimalDigits;

                // A first decimal digit d is worth d*10, so "5" gives 50 (0.50). After a first
                // digit of 0 the value is still 0, so the second digit e is taken as e, and "07"
                // gives 7. Otherwise e is added, so "53" gives 50 + 3 = 53.
                if (InputDecimalDigits == 0)
                    decimals = UserInputDecimalDigits == null ? digitValue * 10 : digitValue;
                else
                    decimals += digitValue;

                if (GetTemporaryAmount(InputIntegerDigits, decimals) <= MaxAmount)
                {
                    InputDecimalDigits = decimals;
                    // Appending to null yields just the key, so the first digit needs no special
                    // case.
                    UserInputDecimalDigits += key;
                    UpdateAmount();
                    KeypadCtaPresenter?.Update(CanExecuteCta());
                }
            }
        }

        /// <summary>
        /// Handles PIN entry. The delete check compares exactly with "X".
        /// </summary>
        private void HandlePinKey(string key)
        {
            var displayDigitIndex = Pin.Length;

            if (key == "X")
            {
                Pin = displayDigitIndex > 0 ? Pin.Substring(0, Pin.Length - 1) : string.Empty;
            }
            else
            {
                // Further keys are dropped once five characters are stored.
                Pin = displayDigitIndex < 5 ? Pin + key : Pin;
            }

            UpdateAmount();
            KeypadCtaPresenter?.Update(CanExecuteCta());
        }

        /// <summary>
        /// Combines the parts as integer + hundredths / 100, for example 12 and 53 give 12.53, and
        /// 12 with null gives 12. It is used to test a candidate value against MaxAmount before
        /// committing it.
        /// </summary>
        private static decimal GetTemporaryAmount(int inputIntegerDigits, int? inputDecimalDigits)
        {
            var amount = inputDecimalDigits == null ? 0m : (decimal)inputDecimalDigits / 100;
            return inputIntegerDigits + amount;
        }

        /// <summary>
        /// For money, Amount is recomputed with the same formula as GetTemporaryAmount. The display
        /// receives the raw parts rather than Amount, so it can render a trailing separator or a
        /// single typed decimal.
        /// </summary>
        private void UpdateAmount()
        {
            if (Type == KeypadType.Money)
            {
                var amount = InputDecimalDigits == null ? 0m : (decimal)InputDecimalDigits / 100;
                Amount = InputIntegerDigits + amount;
                KeypadDisplayPresenter?.Update(InputIntegerDigits, InputDecimalSeparator, UserInputDecimalDigits);
            }
            else if (Type == KeypadType.Pin)
            {
                KeypadDisplayPresenter?.Update(Pin);
            }
        }

        private void HandleKeyPressed(string key)
        {
            if (Type == KeypadType.Money)
            {
                switch (CurrentKeypadInputState)
                {
                    case KeypadInputState.WaitingForFirstInput:
                        HandleFirstDigit(key);
                        break;
                    case KeypadInputState.WaitingForIntegerDigitInput:
                        HandleIntegerDigit(key);
                        break;
                    case KeypadInputState.WaitingForDecimalDigitInput:
                        HandleDecimalDigit(key);
                        break;
                }
            }
            else if (Type == KeypadType.Pin)
            {
                HandlePinKey(key);
            }

            // Runs after every key, whether or not the key changed any state.
            DidTapOnKey?.Invoke(key);
        }

    }
}
