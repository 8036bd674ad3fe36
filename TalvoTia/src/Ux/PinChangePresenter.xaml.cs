/*
 * Code-behind for a PIN-change screen built from a keypad, a PIN display and a call-to-action
 * button. Screen text and visibility live in a nested Context object that the layout binds to, and
 * UpdateContent copies a PinChangeContentConfiguration into it field by field. ShowError switches
 * the same Context into an error state. ApplyLocalization has to run before ShowError, because
 * ShowError takes its button title from the retry text that ApplyLocalization stores.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Veltalix.Forms;
using Veltalix.Forms.Controls;
using Veltalix.Forms.Model.Core;
using Veltalix.Model.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux
{
	public partial class PinChangePresenter :
		PushablePresenter,
		LocalizableElement,
		OverlayHost
	{
		/// <summary>
		/// Bindable state for the layout. Each setter returns early when the value is unchanged, so
		/// PropertyChanged is raised only on a real change.
		/// </summary>
		public class Context : INotifyPropertyChanged
		{
			public event PropertyChangedEventHandler PropertyChanged;

			private string subtitle;
			public string Subtitle
			{
				get => subtitle;
				set
				{
					if (subtitle == value) { return; }
					subtitle = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Subtitle"));
				}
			}

			private int stepNumber;
			public int StepNumber
			{
				get => stepNumber;
				set
				{
					if (stepNumber == value) { return; }
					stepNumber = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StepNumber"));
				}
			}
			
			/// <summary>
			/// Starts true, so the forgotten-PIN link shows before any configuration is applied.
			/// </summary>
			private bool isPinForgottenVisible = true;
			public bool IsPinForgottenVisible
			{
				get => isPinForgottenVisible;
				set
				{
					if (isPinForgottenVisible == value) { return; }
					isPinForgottenVisible = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPinForgottenVisible"));
				}
			}
			
			private bool isErrorLabelVisible;
			public bool IsErrorLabelVisible
			{
				get => isErrorLabelVisible;
				set
				{
					if (isErrorLabelVisible == value) { return; }
					isErrorLabelVisible = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsErrorLabelVisible"));
				}
			}
			
			private string errorText;
			public string ErrorText
			{
				get => errorText;
				set
				{
					if (errorText == value) { return; }
					errorText = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ErrorText"));
				}
			}
			
			private string ctaTitle;
			public string CtaTitle
			{
				get => ctaTitle;
				set
				{
					if (ctaTitle == value) { return; }
					ctaTitle = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CtaTitle"));
				}
			}
		}
		
		/// <summary>
		/// Carries the values that UpdateContent copies into Context. It has no ErrorText, so an
		/// error message set by ShowError stays in Context until ShowError is called again. Its
		/// IsPinForgottenVisible defaults to false, unlike Context.
		/// </summary>
		public class PinChangeContentConfiguration : INotifyPropertyChanged
		{
			public event PropertyChangedEventHandler PropertyChanged;

			private string subtitle;
			public string Subtitle
			{
				get => subtitle;
				set
				{
					if (subtitle == value) { return; }
					subtitle = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Subtitle"));
				}
			}

			private int stepNumber;
			public int StepNumber
			{
				get => stepNumber;
				set
				{
					if (stepNumber == value) { return; }
					stepNumber = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StepNumber"));
				}
			}
			
			private bool isPinForgottenVisible;
			public bool IsPinForgottenVisible
			{
				get => isPinForgottenVisible;
				set
				{
					if (isPinForgottenVisible == value) { return; }
					isPinForgottenVisible = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPinForgottenVisible"));
				}
			}
			
			private bool isErrorLabelVisible;
			public bool IsErrorLabelVisible
			{
				get => isErrorLabelVisible;
				set
				{
					if (isErrorLabelVisible == value) { return; }
					isErrorLabelVisible = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsErrorLabelVisible"));
				}
			}
			
			private string ctaTitle;
			public string CtaTitle
			{
				get => ctaTitle;
				set
				{
					if (ctaTitle == value) { return; }
					ctaTitle = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CtaTitle"));
				}
			}
		}
		
		private Context ownContext;
		public Context OwnContext
		{
			get => ownContext;
			set
			{
				if (Equals(ownContext, value)) { return; }
				ownContext = value;
				OnPropertyChanged();
			}
		}
		
		private VoidDelegate onCtaPressed;
		public VoidDelegate OnCtaPressed
		{
			get => onCtaPressed;
			set
			{
				if (Equals(onCtaPressed, value)) { return; }
				onCtaPressed = value;
				OnPropertyChanged();
			}
		}
		
		private Action onPinForgottenPressed;
		/// <summary>
		/// Set only through Configure and invoked when the forgotten-PIN label is tapped.
		/// </summary>
		private Action OnPinForgottenPressed
		{
			get => onPinForgottenPressed;
			set
			{
				if (Equals(onPinForgottenPressed, value)) { return; }
				onPinForgottenPressed = value;
				OnPropertyChanged();
			}
		}

		public PinKeypad Keypad => PinKeypad;
		public PinKeypadDisplay Display => PinDisplay;
		
		public VeltalixKeypadCta Cta => CTAButton;

		/// <summary>
		/// The presenter itself acts as the layout that overlays are added to.
		/// </summary>
		public AbsoluteLayout OverlayContainer => this;

		public PinChangePresenter()
		{
			// Must run first, because LayoutContainer and the other named elements used below are
			// created here.
			InitializeComponent();

			OwnContext = new Context();
			// The inner layout binds to the Context, while the presenter binds to itself, so
			// bindings outside LayoutContainer resolve against the presenter's own properties.
			LayoutContainer.BindingContext = OwnContext;
			BindingContext = this;
		}

		public void Configure(Action onPinForgottenPressed)
		{
			OnPinForgottenPressed = onPinForgottenPressed;
		}

		/// <summary>
		/// A configuration with IsErrorLabelVisible false hides a message shown earlier by
		/// ShowError.
		/// </summary>
		public void UpdateContent(PinChangeContentConfiguration contentConfiguration)
		{
			OwnContext.Subtitle = contentConfiguration.Subtitle;
			OwnContext.StepNumber = contentConfiguration.StepNumber;
			OwnContext.IsPinForgottenVisible = contentConfiguration.IsPinForgottenVisible;
			OwnContext.IsErrorLabelVisible = contentConfiguration.IsErrorLabelVisible;
			OwnContext.CtaTitle = contentConfiguration.CtaTitle;
		}
		
		/// <summary>
		/// Filled by ApplyLocalization. Until then it is null, and ShowError would set a null
		/// button title.
		/// </summary>
		private string CtaRetryText;
		/// <summary>
		/// Replaces the button title with the retry text and hides the forgotten-PIN link. These
		/// changes persist until UpdateContent supplies new values.
		/// </summary>
		public void ShowError(string errorText)
		{
			OwnContext.CtaTitle = CtaRetryText;
			OwnContext.IsPinForgottenVisible = false;
			OwnContext.ErrorText = errorText;
			OwnContext.IsErrorLabelVisible = true;
		}

		public void CleanPinDisplay()
		{
			PinDisplay.Clean();
		}

		private void PinForgotten_Tapped(object sender, EventArgs e)
		{
			// Does nothing if Configure was never called.
			OnPinForgottenPressed?.Invoke();
		}

		public void ApplyLocalization(NGettext.ICatalog catalog)
		{
			NavBar.Title = catalog.GetString("Modifica PIN");
			TitleLabel.Text = catalog.GetString("Modifica PIN dispositivo");
			PinForgottenLabel.Text = catalog.GetString("PIN dimenticato?");
			// Upper-cased with the current culture after translation.
			CtaRetryText = catalog.GetString("Riprova").ToUpper();
		}
	}
}
