using System.Collections.Immutable;
using System.ComponentModel;
using Veltalix.Core.Platform;
using Veltalix.Core.Security;
using Veltalix.Forms;
using Veltalix.Forms.Behaviors;
using Veltalix.Forms.Converters;
using Veltalix.Forms.Localization;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Model;
using Veltalix.Model.Core;
using Tc.Widget.Core.Services;
using TalvoTia.Api;
using TalvoTia.Security;
using TalvoTia.State.Actions;
using TalvoTia.State.Events;
using TalvoTia.State.Mutations;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Veltalix.Forms.Localization.Catalog;

namespace TalvoTia.Ux
{
    [XamlFilePath ("Ux/Presenters/Pushables/NewPasswordPresenter.xaml")]
    public partial class NewPasswordPresenter : PushablePresenter, LocalizableElement, OverlayHost
    {
        /// <summary>
        /// Binding context for the screen. PropertyChanged is declared but never raised here, so
        /// PropertyChanged.Fody is expected to weave the notifications into each auto-property
        /// setter.
        /// </summary>
        public class Context : INotifyPropertyChanged
        {
            public DisplayCustomer User { get; set; }
            public string Description { get; set; }
            public string Subtitle { get; set; }
            /// <summary>
            /// The PIN section and the entry section are separate flags, so the presenter keeps
            /// them in step with the current ChangePasswordStep.
            /// </summary>
            public bool IsPinSectionVisible { get; set; }
            public bool IsEntrySectionVisible { get; set; }
            public bool IsPinForgottenVisible { get; set; }
            public string ErrorText { get; set; }
            public bool IsErrorLabelVisible { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>
        /// The PIN is confirmed before the new password is entered, matching the ascending values.
        /// </summary>
        enum ChangePasswordStep
        {
            Pin = 0,
            Password = 1
        }
    }
}
