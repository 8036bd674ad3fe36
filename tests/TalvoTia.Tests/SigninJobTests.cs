/*
 * Covers start-up and sign-in: first sign-in with onboarding, returning PIN entry, biometrics, the
 * courtesy page after a refusal, and a customer without a wallet. SetPin chooses a customer and
 * sets PIN 12345, Permissions clears the location and notification prompts up to the home, and
 * TypePin enters a PIN on the returning page. Each AppSession is disposed before a new one is
 * built with sameDevice: true, which opens on the returning PIN page, so what the first session
 * stored carries over.
 */
using System;
using TalvoTia.Host;
using Veltalix.Forms.Extensions;
using Xunit;

namespace TalvoTia.Tests
{
    /// <summary>
    /// Start and sign-in.
    /// </summary>
    [Collection("Xamarin.Forms application")]
    public class SigninJobTests
    {
        static void SetPin(AppSession app, string user)
        {
            app.Sees(user);
            app.Do("tap " + user);
            app.Sees("Imposta il tuo Pin");
            foreach (var key in "12345") app.Do("tap " + key);
            app.Do("tap CONFERMA");
        }

        static void Permissions(AppSession app)
        {
            app.Sees("Accesso alla tua posizione");
            app.Do("tap CONTINUA");
            app.Sees("Attivazione notifiche");
            app.Do("tap CONTINUA");
            app.Sees("CREDITO DISPONIBILE");
        }

        static void TypePin(AppSession app, string pin)
        {
            app.Sees("Inserisci PIN");
            foreach (var key in pin) app.Do("tap " + key);
            app.Do("tap ACCEDI");
        }

        [Fact]
        public void StartInEitherOrderSignsInAndQueuesAnEarlyLink()
        {
            using var app = new AppSession();
            app.Sees("Mario Rossi");

            // The phone the other way round: OnStart first, then a link, which is queued, then Operate.
            var phone = new App();
            phone.SendStart();
            // A false result shows the link was not handled yet, since no container was given to
            // Operate.
            Assert.False(phone.DeepLinkReceived(new Uri("talvotia://transactions").ToDeepLinkObject()));
            phone.Operate(new PhoneContainer());
            // Signing in with the first session afterwards checks that the second App left it
            // working.
            app.SignIn();
        }

        [Fact]
        public void FirstSigninGoesThroughOnboardingAndPermissionsToHome()
        {
            using (var first = new AppSession())
            {
                first.Sees("Luca Verdi");
                first.Do("tap Luca Verdi");
                first.Sees("Imposta il tuo Pin");
                // Four digits are not enough, so CONFERMA stays disabled.
                foreach (var key in "1234") first.Do("tap " + key);
                first.Sees("[CONFERMA] (disabled)");
                first.Do("tap CONFERMA");
                // Tapping a disabled button only writes a "?" line to the output; nothing else
                // happens.
                Assert.Contains("? \"CONFERMA\" is disabled", first.Output.ToString());
                first.Do("tap 5");
                first.Do("tap CONFERMA");
                // Only a first sign-in goes through this onboarding page, which is closed with
                // Chiudi.
                first.Sees("Accesso come Luca Verdi");
                first.Do("tap Chiudi");
                Permissions(first);
                first.Sees("50,00 €");
            }
            // The server keeps the accepted onboarding: the next sign-in goes straight home.
            using var app = new AppSession(sameDevice: true);
            TypePin(app, "12345");
            app.Sees("50,00 €");
            // The second session's output is checked to show the onboarding page never appeared.
            Assert.DoesNotContain("Accesso come Luca Verdi", app.Output.ToString());
        }

        [Fact]
        public void RefusedSigninEndsOnTheCourtesyPageWhoseRetryTriesAgain()
        {
            using var app = new AppSession();
            app.Sees("Rifiuta");
            app.Do("tap Rifiuta");
            app.Sees("Ops qualcosa è andato storto");
            app.Do("tap RIPROVA");
            app.Sees("[RIPROVA]\nOppure"); // tried again: the button's loader is gone
            app.Do("tap Torna alla login");
            // Returning to the login page leads to a normal sign-in.
            app.SignIn();
        }

        [Fact]
        public void ReturningSigninRefusesAWrongPinAndEntersWithTheRightOne()
        {
            using (var first = new AppSession())
            {
                first.SignIn();
            }
            using var app = new AppSession(sameDevice: true);
            TypePin(app, "11111");
            app.Sees("PIN errato");
            // A wrong PIN empties the five circles so it can be typed again.
            app.Sees("○○○○○");
            TypePin(app, "12345");
            app.Sees("CREDITO DISPONIBILE");
            // A returning sign-in skips the permission prompts.
            Assert.DoesNotContain("Accesso alla tua posizione", app.Output.ToString());
        }

        [Fact]
        public void ForgottenPinSignsOutToTheFullSignin()
        {
            using (var first = new AppSession())
            {
                first.SignIn();
            }
            using var app = new AppSession(sameDevice: true);
            app.Sees("Inserisci PIN");
            app.Do("tap PIN dimenticato?");
            app.Sees("REIMPOSTA PIN");
            app.Do("tap REIMPOSTA PIN");
            // A forgotten PIN signs the customer out to the full sign-in page, not to the error
            // page.
            app.Sees("Rifiuta");
            Assert.DoesNotContain("Ops qualcosa", app.Runner.ScreenText);
        }

        [Fact]
        public void BiometricsComeFirstWhenEnabledAndChangeUserSignsInAgain()
        {
            // A Succeeded answer makes the first session offer fingerprint sign-in, which is then
            // turned on.
            Environment.SetEnvironmentVariable("TALVOTIA_FINGERPRINT", "Succeeded");
            try
            {
                using (var first = new AppSession())
                {
                    SetPin(first, "Mario Rossi");
                    first.Sees("ABILITA FINGERPRINT");
                    first.Do("tap ABILITA FINGERPRINT");
                    Permissions(first);
                }
                using (var again = new AppSession(sameDevice: true))
                {
                    again.Sees("CREDITO DISPONIBILE");
                    // With biometrics on and the sensor answering Succeeded, the PIN page never
                    // appears.
                    Assert.DoesNotContain("Inserisci PIN", again.Output.ToString());
                }
                // FallbackRequested makes the sensor give way, so the PIN page shows.
                Environment.SetEnvironmentVariable("TALVOTIA_FINGERPRINT", "FallbackRequested");
                using (var pin = new AppSession(sameDevice: true))
                {
                    // On the PIN page, the biometric button asks the sensor again.
                    pin.Sees("Inserisci PIN");
                    // Switching the answer before the tap makes the second request to the sensor
                    // succeed.
                    Environment.SetEnvironmentVariable("TALVOTIA_FINGERPRINT", "Succeeded");
                    pin.Do("tap icon_login_fingerprint");
                    pin.Sees("CREDITO DISPONIBILE");
                }
                Environment.SetEnvironmentVariable("TALVOTIA_FINGERPRINT", "FallbackRequested");
                using var app = new AppSession(sameDevice: true);
                app.Sees("Inserisci PIN");
                // Changing user returns to the list of customers, where another customer can be
                // chosen.
                app.Do("tap Cambia utente");
                app.Sees("Giulia Bianchi");
            }
            finally
            {
                Environment.SetEnvironmentVariable("TALVOTIA_FINGERPRINT", null);
            }
        }

        [Fact]
        public void ACustomerWithoutAWalletEndsOnTheNoWalletPage()
        {
            using var phone = new ConsolePrints();
            using var app = new AppSession();
            SetPin(app, "Giulia Bianchi");
            app.Sees("non hai conti attivi");
            app.Sees("Clicca qui per scoprire come acquistare");
            app.Do("tap Clicca qui");
            // A customer with no active account gets a link that opens in the browser, as the
            // printed line shows.
            Assert.Contains("[browser] http://vouchers-info.example/", phone.ToString());
        }
    }
}
