/*
 * Runs the Store tab as a signed-in user, with location permission granted and the phone's
 * position given through environment variables. xUnit builds a new instance for each test, so the
 * constructor sets the variables before each test and Dispose clears them after it. Each test
 * signs in through SignInToStore, reads the results panel with Stores and waits with Until. Calls
 * out to maps, the browser and tagging are checked in the console output captured by phone.
 */
using System;
using System.Linq;
using Xamarin.Forms.GoogleMaps;
using Xunit;

namespace TalvoTia.Tests
{
    /// <summary>
    /// The Store tab from a device in central Rome that lets the app locate it.
    /// </summary>
    [Collection("Xamarin.Forms application")]
    public class StoreJobTests : IDisposable
    {
        /// <summary>
        /// Captures the phone's console output, where the "[maps]", "[browser]" and tagging lines
        /// appear; it is disposed with the test.
        /// </summary>
        readonly ConsolePrints phone = new ConsolePrints();

        public StoreJobTests()
        {
            Environment.SetEnvironmentVariable("TALVOTIA_PERMISSIONS", "granted");
            // The phone's position as latitude,longitude, in central Rome; the distances and store
            // order below depend on it.
            Environment.SetEnvironmentVariable("TALVOTIA_LOCATION", "41.8986,12.4769");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TALVOTIA_PERMISSIONS", null);
            Environment.SetEnvironmentVariable("TALVOTIA_LOCATION", null);
            phone.Dispose();
        }

        /// <param name="retailersPerPage">The size of a page of stores, set on the server before the sign-in.</param>
        static AppSession SignInToStore(int? retailersPerPage = null)
        {
            var app = new AppSession();
            // The app reads its config at sign-in, so the page size must reach the server first;
            // for example, 1 gives one service per page.
            if (retailersPerPage is int size) app.Server.SetAppConfig("max_number_of_retailers", size);
            app.SignIn();
            // Waits for the home screen's available credit before moving to the Store tab.
            app.Sees("143,50 €");
            app.Do("tap Store");
            return app;
        }

        /// <summary>The names in the results panel, top to bottom.</summary>
        static string[] Stores(AppSession app) =>
            app.Runner.Screen.Lines.Where(l => l.Inner?.Count == 3 && l.Inner[2].Text.Contains(" | ")).Select(l => l.Inner[1].Text).ToArray();

        /// <summary>
        /// Fails with the whole screen text as the message, so a timeout shows what was on screen.
        /// </summary>
        static void Until(AppSession app, Func<bool> done) => Assert.True(app.Until(done), app.Runner.ScreenText);

        [Fact]
        public void NearbyStoresShowAsPinsAndByDistanceNarrowByCategoryAndOpenTheirPanelWithDirectionsAndPay()
        {
            using var app = SignInToStore();
            app.Sees("(pin) Mercato Fresco");
            // Nearest first, from the phone's position.
            Assert.Equal(new[] { "Osteria Centrale", "Pizzeria al Forno", "Trattoria da Enzo", "Supermercato Centro", "Mercato Fresco" }, Stores(app));
            app.Do("tap Supermercati");
            // The category narrows both the list and the pins.
            Until(app, () => Stores(app).SequenceEqual(new[] { "Supermercato Centro", "Mercato Fresco" }));
            Assert.DoesNotContain("(pin) Osteria Centrale", app.Runner.ScreenText);
            app.Do("tap Supermercato Centro");
            Until(app, () => app.Runner.Screen.Lines.Any(l => l.Text == "Via Nazionale 200, Roma"));
            // Tapping another row in the panel switches to that store's details.
            app.Do("tap Mercato Fresco Via");
            Until(app, () => app.Runner.Screen.Lines.Any(l => l.Text == "Via Nomentana 45, Roma"));
            // The distance opens the maps app on the store's coordinates.
            app.Do("tap 2,29 km");
            Assert.Contains("[maps] Mercato Fresco at 41.91,12.5", phone.ToString());
            app.Do("tap PAGA");
            app.Sees("Puoi ancora spendere");
        }

        [Fact]
        public void ASearchedPlaceMovesTheMapAndOnlineServicesFilterByNameAndOpenInTheBrowser()
        {
            using var app = SignInToStore();
            app.Sees("{Cerca");
            app.Do("tap Cerca");
            app.Sees("Cerca un indirizzo");
            app.Do("type indirizzo Navona");
            app.Sees("Piazza Navona, Roma");
            app.Do("tap Piazza Navona");
            // Results are ordered again around the searched place, so a different store comes
            // first.
            Until(app, () => Stores(app).FirstOrDefault() == "Pizzeria al Forno");
            var map = app.Runner.Screen.Lines.Select(l => l.Element).OfType<Map>().First();
            Assert.Equal(41.8992, map.CameraPosition.Target.Latitude, 4);
            Assert.Equal(12.4731, map.CameraPosition.Target.Longitude, 4);
            // Locate brings the map back to the phone's position.
            app.Do("tap icon_localize");
            // Exact equality: the camera returns to the very position set in the constructor.
            Until(app, () => Stores(app).FirstOrDefault() == "Osteria Centrale" && map.CameraPosition.Target.Latitude == 41.8986);
            // A drag far from the last search offers a search there.
            app.Do("pan 45.4642,9.19");
            app.Sees("[Cerca in quest'area]");
            app.Do("tap Cerca in quest'area");
            Until(app, () => Stores(app).SequenceEqual(new[] { "Supermercato Duomo" }));

            app.Do("tap Servizi online");
            app.Sees("Spesa Online");
            app.Sees("Cena a Casa");
            // The tagging event lists the shown service names, joined by ';'.
            Until(app, () => phone.ToString().Contains("TaggingMerchantListName=Cena a Casa;Spesa Online"));
            app.Do("type servizi Spesa");
            Until(app, () => !app.Runner.ScreenText.Contains("Cena a Casa"));
            // An empty query brings back every service.
            app.Do("type servizi");
            app.Sees("Cena a Casa");
            // The search is debounced: the list settles before its row is tapped.
            app.Runner.WaitFor("\0", TimeSpan.FromSeconds(1));
            app.Do("tap Spesa Online");
            // The store's web address is built on the fake server's address, without its trailing
            // slash.
            var opened = "[browser] " + app.Server.Address.TrimEnd('/') + "/web/store/O1";
            Until(app, () => phone.ToString().Contains(opened));
            Assert.Contains(opened, phone.ToString());
        }

        [Fact]
        public void OnlineServicesLoadMorePagesAndANewSearchStartsFromTheFirst()
        {
            using var app = SignInToStore(retailersPerPage: 1);
            app.Sees("{Cerca");
            app.Do("tap Servizi online");
            // A page holds one service: the list shows its last row, so it asks for the next pages.
            app.Sees("Cena a Casa");
            app.Sees("Spesa Online");
            // After the last page the list shows its end message.
            app.Sees("Non ci sono altri Servizi online da mostrare");
            app.Do("type servizi Spesa");
            Until(app, () => !app.Runner.ScreenText.Contains("Cena a Casa") && app.Runner.ScreenText.Contains("Spesa Online"));
        }

        [Fact]
        public void NoStoreInRangeShowsTheEmptyState()
        {
            // Overrides the constructor's position with one where no store is in range; Dispose
            // still clears it.
            Environment.SetEnvironmentVariable("TALVOTIA_LOCATION", "40.8518,14.2681");
            using var app = SignInToStore();
            app.Sees("Nessun risultato trovato");
            Assert.DoesNotContain("(pin)", app.Runner.ScreenText);
        }
    }
}
