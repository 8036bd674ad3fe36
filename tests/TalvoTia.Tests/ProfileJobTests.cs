/*
 * Checks the profile area: its details, the biometric switch, the assistance and legal pages,
 * sign-out, and the PIN, email and password changes. SignInToProfile walks a new session through
 * choosing the customer, setting PIN 12345, an optional fingerprint offer, and the location and
 * notification prompts, then opens Profilo. Pin taps each digit, waits for five masked dots and
 * taps the given button. The tests then read Xamarin.Essentials Preferences to check what the app
 * stored, under keys ending in "|1001".
 */
using System;
using Xamarin.Essentials;
using Xunit;

namespace TalvoTia.Tests
{
    [Collection("Xamarin.Forms application")]
    public class ProfileJobTests
    {
        /// <summary>
        /// Pass fingerprint: true only when TALVOTIA_FINGERPRINT is set, because only then is the
        /// extra offer page awaited and skipped with MAGARI PIÙ TARDI.
        /// </summary>
        static AppSession SignInToProfile(bool fingerprint = false)
        {
            var app = new AppSession();
            app.Sees("Mario Rossi");
            app.Do("tap Mario Rossi");
            app.Sees("Imposta il tuo Pin");
            Pin(app, "12345", "CONFERMA");
            if (fingerprint)
            {
                app.Sees("MAGARI PIÙ TARDI");
                app.Do("tap MAGARI PIÙ TARDI");
            }
            app.Sees("Accesso alla tua posizione");
            app.Do("tap CONTINUA");
            app.Sees("Attivazione notifiche");
            app.Do("tap CONTINUA");
            app.Sees("143,50 €");
            app.Do("tap Profilo");
            app.Sees("Modifica PIN");
            return app;
        }

        static void Pin(AppSession app, string pin, string cta)
        {
            foreach (var key in pin) app.Do("tap " + key);
            // Expects exactly five dots, so every caller passes a five-digit PIN.
            app.Sees("●●●●●");
            app.Do("tap " + cta);
        }

        [Fact]
        public void ProfileShowsTheCustomerKeepsBiometricsOpensAssistanceAndPagesAndSignsOut()
        {
            using var phone = new ConsolePrints();
            // The fingerprint answer must be set before sign-in so the offer page shows and the
            // profile's biometric switch can be turned on.
            Environment.SetEnvironmentVariable("TALVOTIA_FINGERPRINT", "Succeeded");
            try
            {
                using var app = SignInToProfile(fingerprint: true);
                app.Sees("mario.rossi@example.com");
                app.Do("tap (off)");
                app.Sees("(on)");
                app.Do("tap Assistenza");
                app.Sees("800 123 123");
                // The switch is stored as JSON in the customer's preferences entry, which is
                // checked here after it is turned on.
                Assert.Contains("\"ShouldUseBiometricLogin\":true", Preferences.Get("CustomerPreferences|1001", null));
                app.Do("tap 800 123 123");
                app.Do("tap assistenza@example.com");
                app.Do("tap Compila il form");
                app.Do("tap <");
                app.Do("tap Termini e condizioni");
                app.Do("tap Informativa Privacy");
                app.Do("tap Credits");
                app.Sees("Xamarin.Forms");
                // "back" leaves the Credits page, which is identified by its Xamarin.Forms
                // mention.
                app.Do("back");
                app.Sees("Esci");
                app.Do("tap Esci");
                app.Sees("Rifiuta");
                // Signing out removes the stored credentials and returns to the full sign-in page.
                Assert.Null(Preferences.Get("CustomerCredentials", null));
                // Every page opened outside the app is checked at once after the walk; the web
                // pages are matched by path only.
                var opened = phone.ToString();
                foreach (var target in new[] { "[phone] 800 123 123", "[launcher] mailto:assistenza@example.com", "/web/assistance", "/web/terms", "/web/privacy" })
                    Assert.Contains(target, opened);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TALVOTIA_FINGERPRINT", null);
            }
        }

        [Fact]
        public void ChangePinRefusesAWrongCurrentPinAndAMismatch()
        {
            using var app = SignInToProfile();
            app.Do("tap Modifica PIN");
            app.Sees("Inserisci il tuo PIN attuale");
            Pin(app, "99999", "CONTINUA");
            app.Sees("Pin errato");
            // After RIPROVA the entry starts empty, so CONTINUA is disabled again.
            app.Do("tap RIPROVA");
            app.Sees("[CONTINUA] (disabled)");
            Pin(app, "12345", "CONTINUA");
            app.Sees("Inserisci il nuovo PIN");
            Pin(app, "54321", "CONTINUA");
            app.Sees("Conferma il nuovo PIN");
            Pin(app, "11111", "CONTINUA");
            app.Sees("I PIN devono corrispondere");
            // After a mismatch the new PIN is asked again before a fresh confirmation.
            Pin(app, "54321", "CONTINUA");
            app.Sees("Conferma il nuovo PIN");
            Pin(app, "54321", "CONTINUA");
            app.Sees("Procedura completata");
            // Only the confirmed PIN, 54321, replaces 12345 in the stored preferences.
            Assert.Equal("54321", Preferences.Get("CustomerPin|1001", null));
        }

        [Fact]
        public void ChangeEmailOpensOnlyAfterTheRightPinAndTheServerKeepsIt()
        {
            using var app = SignInToProfile();
            app.Do("tap Modifica email");
            app.Sees("Inserisci PIN");
            Pin(app, "99999", "CONTINUA");
            app.Sees("Pin errato");
            // After a wrong PIN, the right one can be typed at once, without a retry button.
            Pin(app, "12345", "CONTINUA");
            app.Sees("La tua email attuale");
            // The first word after "type" names the field; the rest is the text typed into it.
            app.Do("type Nuova mario.nuovo@example.com");
            app.Do("tap CONFERMA");
            app.Sees("Email modificata con successo");
            app.Do("tap ACCEDI");
            // After signing in again, the new email shown next to the name comes back from the
            // server.
            app.Sees("Mario Rossi (mario.nuovo@example.com)");
        }

        /// <summary>
        /// Both fields always get the same value, so the tests exercise only the password rule, not
        /// a mismatch.
        /// </summary>
        static void Passwords(AppSession app, string password)
        {
            app.Do("type NewPasswordEntry " + password);
            app.Do("type ConfirmedNewPasswordEntry " + password);
        }

        [Fact]
        public void NewPasswordNeedsTheRuleAndEndsWithSigningInAgain()
        {
            using var app = SignInToProfile();
            app.Do("tap Modifica password");
            app.Sees("Inserisci PIN");
            Pin(app, "12345", "CONTINUA");
            app.Sees("Scegli la nuova password");
            Passwords(app, "Nuova.Pass1");
            // The valid password enables CONFERMA, while the rule text still shows below it.
            app.Sees("[CONFERMA]\nLa Password deve");
            Passwords(app, "debole");
            app.Sees("[CONFERMA] (disabled)");
            Passwords(app, "Nuova.Pass1");
            app.Do("tap CONFERMA");
            app.Sees("Password modificata con successo");
            app.Do("tap ACCEDI");
            // A changed password ends on the full sign-in page rather than the home.
            app.Sees("Rifiuta");
        }
    }
}
