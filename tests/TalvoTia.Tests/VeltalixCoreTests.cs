/*
 * Tests the Veltalix sign-in and refresh flow against fake HTTP responses, the retry of an
 * authenticated call after a 401, and a VuexSharp store wired through an Autofac container.
 * Flurl's HttpTest captures every Flurl call in the test and answers each one with the next queued
 * response, so the order of the RespondWith calls must match the order of the requests.
 * Credentials are immutable values: a refresh returns a new instance, which AuthenticatedCall
 * hands to the setter it was given.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Autofac;
using Flurl.Http;
using Flurl.Http.Testing;
using Veltalix.Factory;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Service;
using Veltalix.Ioc;
using Veltalix.Model;
using VuexSharp;
using Xunit;

namespace TalvoTia.Tests
{
    public class VeltalixCoreTests
    {
        private class SsoConfiguration : VeltalixConnectConfigurationProvider
        {
            public Task<VeltalixConnectConfiguration> GetVeltalixConnectConfiguration() => Task.FromResult(
                new VeltalixConnectConfiguration("https://sso.test/connect", "code", "app", "openid", "app://callback", "app://logout", "s", "n", null, "it"));

            /// <summary>
            /// The remaining members are not used by these tests and throw, so any unexpected call
            /// fails the test.
            /// </summary>
            public Task<string> GetSignoutUri() => throw new NotSupportedException();

            public Task<VeltalixAutoconnectConfiguration> GetVeltalixAutoconnectConfiguration(string targetName) => throw new NotSupportedException();

            public IEnumerable<AutoconnectTarget> GetAutoconnectTargets() => throw new NotSupportedException();
        }

        /// <summary>
        /// Builds a token with three dot-separated parts. The middle part is the JSON
        /// {"sub":subject} in base64url form: padding is trimmed, and + and / are replaced by - and
        /// _. The provider takes the customer id from that claim.
        /// </summary>
        private static string IdToken(string subject) =>
            "e30." + Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"sub\":\"" + subject + "\"}")).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".sig";

        private static VeltalixConnectAuthorizationProvider Authorization() => new VeltalixConnectAuthorizationProvider(new SsoConfiguration());

        [Fact]
        public async Task TheCodeIsExchangedWithItsVerifierAndTheRefreshKeepsTheCustomer()
        {
            using var http = new HttpTest();
            // The queue is consumed in order: the code exchange, then the first refresh, then a
            // refused refresh.
            http.RespondWithJson(new { id_token = IdToken("customer-7"), access_token = "a1", refresh_token = "r1", expires_in = 3600 });
            http.RespondWithJson(new { access_token = "a2", expires_in = 60 });
            http.RespondWith("invalid_grant", 400);

            var signedIn = await Authorization().GetCustomerCredentials("code-1", "verifier-1");
            // The web view token "w" is added before refreshing. The refresh reply has no
            // refresh_token, yet the result keeps r1 and w.
            var refreshed = await Authorization().RefreshCustomerCredentials(signedIn.Data.WithWebViewToken("w"));
            // A 400 invalid_grant reply is reported as TokenExpired rather than thrown.
            var refused = await Authorization().RefreshCustomerCredentials(refreshed.Data);

            // The body is form-encoded, which is why the redirect URI appears percent-encoded.
            http.ShouldHaveCalled("https://sso.test/connect/token").WithVerb(System.Net.Http.HttpMethod.Post)
                .WithRequestBody("grant_type=authorization_code&code=code-1&redirect_uri=app%3A%2F%2Fcallback&client_id=app&code_verifier=verifier-1");
            http.ShouldHaveCalled("https://sso.test/connect/token").WithRequestBody("grant_type=refresh_token&refresh_token=r1&client_id=app");
            Assert.Equal(CallStatus.Success, signedIn.CallStatus);
            Assert.Equal(("customer-7", "a1"), (signedIn.Data.CustomerId, signedIn.Data.AccessToken));
            // expires_in of 3600 seconds puts the expiry about an hour ahead, so it must be later
            // than 59 minutes from now.
            Assert.True(signedIn.Data.AccessTokenExpiryDate > DateTimeOffset.Now.AddMinutes(59));
            Assert.Equal(("customer-7", "a2", "r1", "w"), (refreshed.Data.CustomerId, refreshed.Data.AccessToken, refreshed.Data.RefreshToken, refreshed.Data.WebViewToken));
            Assert.Equal(CallStatus.TokenExpired, refused.CallStatus);
        }

        [Fact]
        public async Task ACallThatMeetsAnExpiredTokenIsMadeAgainWithTheRefreshedOne()
        {
            using var http = new HttpTest();
            // The expiry is set to now, and the nullable variable lets the setter below replace
            // the whole value.
            CustomerCredentials? stored = new CustomerCredentials("c", IdToken("c"), "old", "r1", DateTimeOffset.Now);
            // The getter and setter closures let the test see which credentials the call saves
            // after a refresh.
            var call = new AuthenticatedCall(Authorization(), () => stored, c => { stored = c; return Task.CompletedTask; });
            // The bearer token is read each time the lambda runs, so the retry sends the refreshed
            // token.
            Func<Task<string>> balance = () => "https://api.test/balance".WithOAuthBearerToken(call.AccessToken).GetStringAsync();

            // The queued replies are: a 401 on the first balance request, a refresh that returns
            // "new", and then 42 on the retried request.
            http.RespondWith("", 401).RespondWithJson(new { access_token = "new", expires_in = 60 }).RespondWith("42");
            var renewed = await call.ExecuteCanRefresh(balance);

            // This time the refresh itself gets a 400, so the call ends as TokenExpired and the
            // stored token stays "new".
            http.RespondWith("", 401).RespondWith("", 400);
            var expired = await call.ExecuteCanRefresh(balance);

            Assert.Equal((CallStatus.Success, "42"), (renewed.CallStatus, renewed.Data));
            http.ShouldHaveCalled("https://api.test/balance").WithOAuthBearerToken("new");
            Assert.Equal(CallStatus.TokenExpired, expired.CallStatus);
            Assert.Equal("new", stored.Value.AccessToken);
        }

        public class Notes : State
        {
            public List<string> Items { get; } = new List<string>();
        }

        public class NotesRoot : RootState
        {
        }

        public class Journal
        {
            public List<string> Lines { get; } = new List<string>();
        }

        /// <summary>
        /// Notes is a class, so the mutation adds to the existing list and returns the same
        /// instance.
        /// </summary>
        public class AddNote : Mutation<Notes, string>
        {
            public Notes Apply(Notes state, string note)
            {
                state.Items.Add(note);
                return state;
            }
        }

        /// <summary>
        /// Its only constructor needs a Journal, so it can only be built by something that supplies
        /// one, here the Autofac action factory.
        /// </summary>
        public class WriteNote : VuexSharp.Action<Notes, NotesRoot>
        {
            private Journal Journal { get; }

            public WriteNote(Journal journal) => Journal = journal;

            public Task Execute(ActionContext<Notes, NotesRoot> context, object payload)
            {
                Journal.Lines.Add((string)payload);
                context.Commit(nameof(AddNote), payload);
                return Task.CompletedTask;
            }
        }

        public class NotesModule : ModuleBase<Notes, NotesRoot>
        {
            public NotesModule(NotesStore store, MutationFactory mutationFactory, ActionFactory actionFactory) : base(store, mutationFactory, actionFactory)
            {
            }

            public override void CreateState() => State = new Notes();

            public override void DisposeState()
            {
            }
        }

        public class NotesStore : Store<NotesRoot>
        {
            /// <summary>
            /// Autofac supplies this Func from the NotesModule registration and passes the store in
            /// as the constructor argument.
            /// </summary>
            private Func<NotesStore, NotesModule> CreateModule { get; }

            public NotesModule Module { get; private set; }

            public NotesStore(Func<NotesStore, NotesModule> createModule) => CreateModule = createModule;

            public override void InitializeStore()
            {
                BindModules();
                BootstrapModules();
            }

            protected override void BindModules()
            {
                Module = CreateModule(this);
                Modules = new List<VuexSharp.Core.Module> { Module };
            }

            public override void InitState() => Module.CreateState();
        }

        private class NotesContainer : AutofacContainer
        {
            protected override void BuildInternal(ContainerBuilder builder)
            {
                // Every registration is a single instance. That makes the Journal resolved in the
                // test the same one the action wrote to, and the store resolved here the same one
                // the module was given.
                builder.RegisterType<MutationFactoryActivator>().As<MutationFactory>().SingleInstance();
                builder.RegisterType<AutofacActionFactory>().As<ActionFactory>().SingleInstance();
                builder.RegisterType<Journal>().AsSelf().SingleInstance();
                builder.RegisterType<WriteNote>().AsSelf().SingleInstance();
                builder.RegisterType<NotesModule>().AsSelf().SingleInstance();
                builder.RegisterType<NotesStore>().AsSelf().SingleInstance();
            }
        }

        [Fact]
        public async Task AnActionDispatchedThroughTheContainerGetsItsServicesFromIt()
        {
            var container = new NotesContainer();
            var store = container.Resolve<NotesStore>();
            store.InitializeStore();

            await store.Dispatch(nameof(WriteNote), "hello");

            Assert.Equal(new[] { "hello" }, container.Resolve<Journal>().Lines);
            Assert.Equal(new[] { "hello" }, store.Module.State.Items);
            // The container is expected to resolve itself as the core Container.
            Assert.Same(container, container.Resolve<Veltalix.Ioc.Core.Container>());
        }
    }
}
