/*
 * Drives the whole app through an AppSession (the screen runner, the fake server and the captured
 * output) to check deep links, resume after the settings, web views with their sign-in token, and
 * screens the router presents directly. The collection attribute puts these tests in the same
 * xUnit collection as the others that share the one Forms application, so they never run in
 * parallel with them. The router and the deep linker are taken from the running app's own
 * container, found by reflection on Application.Current, so they are the same instances the
 * screens use.
 */
using System;
using System.Linq;
using System.Reflection;
using TalvoTia.Vue;
using Veltalix.Forms;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Service.Core;
using Xamarin.Forms;
using Xunit;

namespace TalvoTia.Tests
{
    /// <summary>
    /// Deep links, resume, web views and the router as callers use it.
    /// </summary>
    [Collection("Xamarin.Forms application")]
    public class LinksResumeWebViewJobTests
    {
        /// <summary>
        /// Polls through AppSession.Until, with a limit of 5, until the text leaves the screen, and
        /// returns whether it did.
        /// </summary>
        static bool Gone(AppSession app, string text) => app.Until(() => !app.Runner.ScreenText.Contains(text), 5);

        /// <summary>
        /// Finds the grid column that holds the button whose screen line carries this name.
        /// </summary>
        static int Column(AppSession app, string button)
        {
            // Takes the first screen line with that name; the label's element sits inside the
            // button, hence the walk up its parents.
            Element element = app.Runner.Screen.Lines.First(l => l.Name == button).Element;
            while (!(element is MaterialButton)) element = element.Parent;
            return Grid.GetColumn(element);
        }

        /// <summary>
        /// What the phone project holds: the app's container, for a caller of the router.
        /// </summary>
        static T Resolve<T>() =>
            ((Veltalix.Ioc.Core.Container)typeof(App).GetProperty("Container", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Application.Current)).Resolve<T>();

        [Fact]
        public void DeepLinksWaitForSigninThenOpenTheScreenTheyName()
        {
            using var app = new AppSession();
            app.Sees("Mario Rossi");
            // The link arrives before the sign-in; its screen appears only once the sign-in ends.
            app.Do("link talvotia://transactions");
            app.SignIn();
            app.Sees("18 Mar, 19:00");

            app.Do("link talvotia://profile");
            app.Sees("Modifica PIN");
            app.Do("link talvotia://payment");
            app.Sees("Puoi ancora spendere");
            app.Do("link talvotia://notifications");
            app.Sees("[<]\nNotifiche\n");
            // Checks that the payment screen's text is no longer on screen once the notifications
            // screen opens.
            Assert.DoesNotContain("Puoi ancora spendere", app.Runner.ScreenText);
            // A bare value in the query, with no name, is left out of the link's parameters.
            app.Do("link talvotia://transactions?promo");
            app.Sees("18 Mar, 19:00");

            // A store link without its id is not followed.
            Assert.False(Resolve<Deeplinker>().Resolve(new Uri("talvotia://storedetail").ToDeepLinkObject()));
        }

        [Fact]
        public void ResumeAfterTheSettingsReloadsTheNearbyStores()
        {
            // Denied permission makes the Store tab show its denied state; the finally block
            // clears the variable so later tests in the collection start without it.
            Environment.SetEnvironmentVariable("TALVOTIA_PERMISSIONS", "denied");
            try
            {
                using var app = new AppSession();
                app.SignIn();
                app.Sees("Permesso negato");
                app.Do("tap Abilita");
                // The grant changes while the app is away in the settings, and is read again on
                // resume.
                Environment.SetEnvironmentVariable("TALVOTIA_PERMISSIONS", "granted");
                app.Do("resume");
                app.Sees("Osteria Centrale");
            }
            finally
            {
                Environment.SetEnvironmentVariable("TALVOTIA_PERMISSIONS", null);
            }
        }

        [Fact]
        public void WebViewsOpenWithTheTokenAndAnExpiredOneIsRefreshed()
        {
            using var app = new AppSession();
            app.SignIn();
            app.Sees("Novità");
            app.Do("tap Novità");
            app.Sees("Accesso come Mario Rossi");
            app.Do("tap Chiudi");
            app.Sees("CREDITO DISPONIBILE");

            // With expired tokens and pages that fail, the first load shows the error; once pages
            // are back, retry opens the page with a renewed token.
            app.Server.ExpireTokens();
            app.Server.PagesDown = true;
            app.Do("tap Profilo");
            app.Sees("Dati personali e consensi privacy");
            app.Do("tap Dati personali e consensi privacy");
            app.Sees("Qualcosa non ha funzionato");
            app.Server.PagesDown = false;
            app.Do("tap RIPROVA");
            app.Sees("Accesso come Mario Rossi");
        }

        [Fact]
        public void AWebViewWhoseTokenCannotBeRenewedGoesBackToSignin()
        {
            using var app = new AppSession();
            app.SignIn();
            app.Sees("Novità");
            // Forgotten tokens cannot be renewed, so the app returns to the sign-in flow and never
            // logs a signed-in page.
            app.Server.ForgetTokens();
            app.Do("tap Novità");
            app.Sees("Rifiuta");
            Assert.DoesNotContain("Accesso come", app.Output.ToString());
        }

        [Fact]
        public void TheRouterShowsNoticesPopupsAndTheTestScreens()
        {
            using var app = new AppSession();
            app.SignIn();
            var router = Resolve<VueSharp.Router>();

            // A snackbar with a bool result: tapping it closes it and completes its task.
            var notice = router.PresentComponent<TalvoTiaSnackbarComponent, SnackbarConfiguration, bool>(new SnackbarConfiguration("Avviso di prova"));
            app.Sees("Avviso di prova");
            app.Do("tap Avviso di prova");
            Assert.True(Gone(app, "Avviso di prova") && notice.IsCompleted);

            var popup = router.PresentComponent<TalvoTiaWebViewErrorPopupComponent, VeltalixPopupConfiguration, VeltalixWebViewErrorPopupResult>(
                new VeltalixPopupConfiguration(true, "icon_popup_failure", "Qualcosa non ha funzionato", message: "Prova", hasCancel: true, cancelTitle: "RIPROVA", hasDismiss: true, dismissTitle: "ANNULLA"));
            app.Sees("RIPROVA");
            // Side by side, the primary button stands on the left, as the default disposition says.
            Assert.Equal((0, 1), (Column(app, "RIPROVA"), Column(app, "ANNULLA")));
            app.Do("tap RIPROVA");
            Assert.True(Gone(app, "RIPROVA") && popup.IsCompleted);
            // The button given as the cancel title is the one that yields Retry.
            Assert.Equal(VeltalixWebViewErrorPopupResult.Retry, popup.Result);

            // The results are discarded; only the screens' appearance is checked.
            _ = router.PresentComponent<UiKitComponent, bool, bool>(true);
            app.Sees("Test push");
            _ = router.PresentComponent<ApiTestComponent, bool, bool>(true);
            app.Sees("(ApiTestPage)");
        }
    }
}
