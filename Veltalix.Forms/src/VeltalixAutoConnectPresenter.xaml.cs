/*
 * Hosts a web view (WebPage) whose page navigations can be passed through a caller-supplied async
 * check. Configure attaches the Navigating handler and stores the check, and Initialize then
 * points the view at a root URL. When a check has been set, each navigation is handed to a
 * WebNavigationHold together with the view, its event args and the stored check.
 */
using System;
using System.Threading.Tasks;
using VueSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Veltalix.Forms
{
    #region Definitions
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VeltalixAutoConnectPresenter : ContentView,
        Presenter, IDisposable
    {
        #region Properties And Indexers
        #region On

        /// <summary>
        /// Holds the navigation check. The setter skips the property-changed notice when the same
        /// delegate is assigned again, since object.Equals compares delegates by target and method.
        /// </summary>
        private Func<string, Task<bool>> ActOnNavigating
        {
            get => _actOnNavigating;
            set
            {
                if (object.Equals(ActOnNavigating, value))
                {
                    return;
                }

                _actOnNavigating = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Public

        #endregion

        #region Protected

        #endregion

        #region Internal And Protected

        #endregion

        #region Internal

        #endregion

        #region Fileds
        #region On
        private Func<string, Task<bool>> _actOnNavigating;
        private readonly WebNavigationHold _navigationHold = new WebNavigationHold();
        #endregion
        #region Public
        #endregion

        #region Protected
        #endregion

        #region Internal And Protected

        #endregion

        #region Internal

        #endregion
        #endregion
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public VeltalixAutoConnectPresenter()
        {
            InitializeComponent();
        }

        #endregion

        #region Private And Protected Methods

        /// <summary>
        /// Must run before Initialize for the first navigation to reach HandleNavigating, and each
        /// call adds one more subscription to Navigating.
        /// </summary>
        public void Configure(Func<string, Task<bool>> actOnNavigating)
        {
            WebPage.Navigating += HandleNavigating;
            ActOnNavigating = actOnNavigating;
        }

        public void Initialize(string rootUrl)
        {
            WebPage.Source = rootUrl;
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// With no check set, the navigation goes on untouched.
        /// </summary>
        private async void HandleNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (ActOnNavigating != null)
            {
                await _navigationHold.Decide(WebPage, e, ActOnNavigating);
            }
        }
        #endregion

        public void Dispose()
        {
        }
    }
    #endregion
}
