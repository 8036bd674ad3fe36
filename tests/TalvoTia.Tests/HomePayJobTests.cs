/*
 * End-to-end checks of the home, store and pay screens, driven through an AppSession by text
 * commands such as "tap X" and "resume", with Sees used to wait for and check what the screen
 * shows. The SignIn helper stores the location-permission answer in a process-wide environment
 * variable before the session starts. Tests that set that variable clear it in finally, so later
 * tests in the same collection do not inherit it. ConsolePrints collects what the app prints when
 * it leaves its own screens, such as browser lines and tracking events, and the tests check that
 * text.
 */
using System;
using Xunit;

namespace TalvoTia.Tests
{
    [Collection("Xamarin.Forms application")]
    public class HomePayJobTests
    {
        /// <summary>
        /// A null permissions value removes the variable, so the session runs without any forced
        /// permission answer.
        /// </summary>
        static AppSession SignIn(string permissions)
        {
            Environment.SetEnvironmentVariable("TALVOTIA_PERMISSIONS", permissions);
            var app = new AppSession();
            app.SignIn();
            // Waiting for the greeting means every caller starts from a fully loaded home.
            app.Sees("Ciao Mario");
            return app;
        }

        [Fact]
        public void HomeShowsTheCurrentAccountItsSectionsAndSwitchesAccount()
        {
            // Created before the session so that it also captures what is printed during sign-in
            // and the first home load.
            using var phone = new ConsolePrints();
            try
            {
                using var app = SignIn("granted");
                app.Sees("143,50 €\nBuoni pasto");
                app.Sees("Paga con il tuo saldo direttamente dall'app.");
                app.Do("tap X");
                // Until is used rather than a single check because the close event may be printed
                // after the tap returns; the printed text becomes the failure message.
                Assert.True(app.Until(() => phone.ToString().Contains("event_section=home, event_label=close")), phone.ToString());
                app.Sees("Spesa Online");
                // "#2" picks the second "Vedi tutti" on the screen, not the first.
                app.Do("tap Vedi tutti #2");
                app.Sees("Non ci sono altri Servizi online da mostrare");
                // The Store tab stays as it is left: its first "Vedi tutti" opens it as it is.
                app.Do("tap Vicino a te");
                app.Do("tap Home");
                app.Sees("[giftcard-1]");
                app.Do("tap giftcard-1");
                // The expected prefix is built from the test server's own address with any
                // trailing slash trimmed; the token value after tokenWebView= is left unchecked.
                Assert.Contains("[browser] " + app.Server.Address.TrimEnd('/') + "/web/giftcards?card=G1&tokenWebView=", phone.ToString());
                app.Do("tap Novità");
                app.Sees("Offerte della settimana");
                app.Do("tap Chiudi");
                app.Sees("Cambia conto");
                // Switching account should change the sections shown below, as the next checks
                // show.
                app.Do("tap Cambia conto");
                app.Sees("Natale 2025");
                app.Do("tap Carta regalo");
                app.Sees("100,00 €\nCarta regalo");
                // The sections follow the account: the gift card only goes to some restaurants.
                app.Sees("[Vedi tutti]\n- Ristoranti | Osteria Centrale | 1,10 km\nCarte regalo");
                app.Do("tap Vedi tutti");
                app.Sees("MOSTRA ELENCO STORE");
                // The "Negozi" banner opens the app's own address: the Store tab with its list open,
                // where the map's MOSTRA ELENCO STORE was.
                app.Do("tap Home");
                app.Sees("- Negozi | Trova dove spendere i tuoi buoni.");
                app.Do("tap Negozi");
                app.Sees("- Supermercati\nHome");
                // A store of the carousel opens on its panel in the Store tab; the Home tab closes it.
                app.Do("tap Home");
                app.Sees("- Ristoranti | Osteria Centrale | 1,10 km");
                app.Do("tap Osteria Centrale");
                app.Sees("Osteria Centrale\nVia del Corso 112, Roma\n1,1 km\n[PAGA]");
                app.Do("tap Home");
                app.Sees("Ciao Mario");
                // Waiting one second for a text that is not expected to appear acts as a pause,
                // giving a closed panel time to reappear before the screen is checked.
                app.Runner.WaitFor("\0", TimeSpan.FromSeconds(1));
                Assert.DoesNotContain("Via del Corso", app.Runner.ScreenText);
                // The whole session output is checked once, at the end of the walk, for lines
                // marked "! System".
                Assert.DoesNotContain("! System", app.Output.ToString());
            }
            finally
            {
                // Runs even if an assertion fails, so a "granted" answer does not leak into other
                // tests.
                Environment.SetEnvironmentVariable("TALVOTIA_PERMISSIONS", null);
            }
        }

        [Fact]
        public void StoreCarouselWithoutLocationShowsRetryAndLoadsOnceAllowed()
        {
            try
            {
                // With the permission denied, the carousel shows its error and the Abilita button
                // instead of stores.
                using var app = SignIn("denied");
                app.Sees("Ristoranti vicino a te\n[Vedi tutti]\nPermesso negato\nAbilita");
                app.Do("tap Abilita");
                // The answer is switched after tapping Abilita and before "resume", so the app
                // finds the permission granted when it comes back and loads the carousel.
                Environment.SetEnvironmentVariable("TALVOTIA_PERMISSIONS", "granted");
                app.Do("resume");
                app.Sees("Trattoria da Enzo");
            }
            finally
            {
                Environment.SetEnvironmentVariable("TALVOTIA_PERMISSIONS", null);
            }
        }

        [Fact]
        public void PayCreatesAVoucherWithinTheBalanceAndClosingDeletesIt()
        {
            // Passing null clears the variable, so this test uses whatever permission behaviour
            // the app has without it.
            using var app = SignIn(null);
            app.Do("tap PAGA");
            app.Sees("[GENERA] (disabled)");
            app.Do("tap 1");
            app.Sees("1\n€");
            app.Do("tap 4");
            app.Sees("14\n€");
            // 144 is above the balance of 143,50: the digit is not taken.
            app.Do("tap 4");
            app.Sees("Puoi ancora spendere\n143,50€\n14\n€");
            // Backspace removes only the last digit, 14 becoming 1; typing 4 again gives 14, so
            // the limit refuses only the digit that would exceed the balance.
            app.Do("tap backspace");
            app.Sees("143,50€\n1\n€");
            app.Do("tap 4");
            app.Sees("143,50€\n14\n€");
            // With a non-zero amount within the balance, GENERA is no longer disabled.
            Assert.DoesNotContain("(disabled)", app.Runner.ScreenText);
            app.Do("tap GENERA");
            app.Sees("TITOLARE\nMario Rossi\n14,00 €");
            app.Do("tap TORNA ALLA HOME");
            app.Sees("Vuoi eliminare il Voucher?");
            app.Do("tap ELIMINA");
            // Waits up to ten seconds for the home's gift card section after the deletion; the
            // screen text becomes the failure message.
            Assert.True(app.Runner.WaitFor("Carte regalo\n[Scopri]\nRegala un'esperienza\n[giftcard-1]\nHome", TimeSpan.FromSeconds(10)), app.Runner.ScreenText);
            // The server holds no voucher any more: a new one is made at once.
            app.Do("tap PAGA");
            app.Sees("Puoi ancora spendere\n143,50€");
            app.Do("tap 5");
            app.Sees("5\n€");
            app.Do("tap GENERA");
            app.Sees("TITOLARE\nMario Rossi\n5,00 €");
            // A leftover voucher on the server would have shown this message instead of the new
            // voucher.
            Assert.DoesNotContain("Voucher già esistente", app.Runner.ScreenText);
        }
    }
}
