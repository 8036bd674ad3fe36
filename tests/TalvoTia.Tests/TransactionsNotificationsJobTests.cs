/*
 * Drives the whole app through an AppSession, which signs in, performs screen commands given as
 * text, waits for expected text, and exposes the test server. Both tests sign in the same way and
 * then walk one flow end to end. The collection attribute puts these tests in the same xUnit
 * collection as the router tests, so they never run in parallel with code that replaces the static
 * Xamarin.Forms platform and application.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using TalvoTia.ViewModel;
using Xunit;

namespace TalvoTia.Tests
{
    [Collection("Xamarin.Forms application")]
    public class TransactionsNotificationsJobTests
    {
        static void SignIn(AppSession app)
        {
            app.SignIn();
            // Sign-in counts as finished once the balance appears on screen.
            app.Sees("143,50 €");
        }

        [Fact]
        public void TransactionsTabPagesTheListAndShowsAnAccountWithoutAny()
        {
            using var app = new AppSession();
            SignIn(app);
            app.Do("tap Movimenti");
            app.Sees("Mercato Fresco | 2,00 € | 18 Mar, 19:00");
            // Only the first page of movements is loaded, so the older entry is missing until the
            // list is scrolled.
            Assert.DoesNotContain("3 Mar, 12:40", app.Runner.ScreenText);

            app.Do("scroll");
            app.Sees("Trattoria da Enzo | 8,00 € | 3 Mar, 12:40");
            app.Sees("Non hai altri movimenti da visualizzare");

            app.Do("tap PAGA");
            app.Sees("Puoi ancora spendere");
            app.Do("tap 5");
            app.Do("tap GENERA");
            app.Sees("TITOLARE");
            // The server redeems the generated voucher, and after cancelling, the redemption shows
            // up as a new movement in the list.
            app.Server.RedeemVouchers();
            app.Do("tap Annulla");
            app.Sees("- Buono generato in app | 5,00 €");

            app.Do("tap Cambia conto");
            app.Sees("Natale 2025");
            app.Do("tap Carta regalo");
            app.Sees("100,00 €");
            // Until polls the condition, and the screen text is passed as the failure message so a
            // timeout shows what was on screen.
            Assert.True(app.Until(() => !app.Runner.ScreenText.Contains("Mercato Fresco")), app.Runner.ScreenText);
            app.Sees("Non hai altri movimenti da visualizzare");
        }

        [Fact]
        public void NotificationsShowTheInboxByDayAndMarkTheOpenedOneRead()
        {
            // Set before the session starts, so the app sees permissions as granted. The finally
            // block clears it so later tests do not inherit the setting.
            Environment.SetEnvironmentVariable("TALVOTIA_PERMISSIONS", "granted");
            try
            {
                using var app = new AppSession();
                SignIn(app);
                app.Do("tap icon_notification");
                app.Sees("== 15/03/2025\n- Nuovi negozi | Ci sono nuovi negozi vicino a te");
                Assert.Contains("Notifiche\n== In primo piano\n- Benvenuto", app.Runner.ScreenText);
                // The row is looked up again on every call and found by its Id, so each check
                // reads the cell currently bound on screen.
                DisplayNotificationCell Row() => app.Runner.Screen.Lines.Select(l => l.Element?.BindingContext).OfType<DisplayNotificationCell>().FirstOrDefault(c => c.Id == "M3");
                Assert.False(Row().HasBeenRead);

                app.Do("tap Nuovi negozi");
                app.Sees("Tre nuovi negozi accettano i tuoi buoni.");
                app.Do("back");
                // The null-conditional tolerates the row being briefly absent while the list is
                // rebuilt.
                Assert.True(app.Until(() => Row()?.HasBeenRead == true));

                using var http = new HttpClient();
                // Reads the inbox straight from the test server to check that the read flag was
                // stored there and not only on screen. .Result blocks because Until takes a
                // synchronous predicate.
                bool ReadOnServer() => JsonNode.Parse(http.GetStringAsync(app.Server.Address.TrimEnd('/') + "/api/rest/v13/inbox/messages?email=mario.rossi@example.com").Result)
                    .AsArray().Single(m => (string)m["id"] == "M3")["isRead"].GetValue<bool>();
                Assert.True(app.Until(ReadOnServer));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TALVOTIA_PERMISSIONS", null);
            }
        }
    }
}
