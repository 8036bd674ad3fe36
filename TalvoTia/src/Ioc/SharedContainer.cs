/*
 * Configures the app-wide Autofac container. BuildInternal first maps framework factories, the
 * router, and each provider and service to its abstraction, almost all as single instances.
 * API-backed providers receive "isMocked" false. It then scans the loaded assemblies and
 * registers, as singletons, every concrete Component, every Subcomponent except home
 * subcomponents, and every implementation of VuexSharp's Action<,>. The store is registered last.
 */
using Autofac;
using Veltalix.Factory;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Veltalix.Ioc;
using Veltalix.Provider;
using Veltalix.Provider.Core;
using Veltalix.Service;
using Flurl;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using System;
using System.Linq;
using System.Reflection;
using TalvoTia.Model;
using TalvoTia.Provider;
using TalvoTia.Provider.Core;
using TalvoTia.Service;
using TalvoTia.Store;
using TalvoTia.Vue;
using VueSharp;
using VuexSharp.Extension;
using Xamarin.Forms;

namespace TalvoTia.Ioc
{
    /// <summary>
    /// The singletone for the shared container of dependency injection.
    /// </summary>
    public abstract class SharedContainer : AutofacContainer
    {
        protected override void BuildInternal(ContainerBuilder builder)
        {
            // Only assemblies already loaded into the domain when the container is built are
            // scanned. A type in an assembly loaded later is not registered by convention.
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            // Dynamic assemblies are skipped because GetExportedTypes throws NotSupportedException
            // on them.
            var autoRegisterTypes = assemblies.Where(a => !a.IsDynamic).SelectMany(a => a.GetExportedTypes());

            // Manual register of special vuesharp objects.
            builder.RegisterType<AutofacComponentFactory>().As<ComponentFactory>().SingleInstance();
            // These map the VuexSharp factory abstractions to concrete factories, one shared
            // instance each.
            builder.RegisterType<VuexSharp.MutationFactoryActivator>().As<VuexSharp.MutationFactory>().SingleInstance();
            builder.RegisterType<AutofacActionFactory>().As<VuexSharp.ActionFactory>().SingleInstance();
            builder.RegisterType<AutofacStateFactory>().As<VuexSharp.StateFactory>().SingleInstance();
            builder.RegisterType<BootstrapActorFactory>().AsSelf().SingleInstance();
            builder.RegisterType<TalvoTiaRouter>().As<Router>().SingleInstance();

            // Manual register (needs params).
            builder.RegisterType<TemplateConfigurationProviderRemote>()
                .As<TemplateConfigurationProvider>()
                .As<GiftCardProvider>().AsSelf()
                .WithParameter("isMocked", false)
                .SingleInstance();
            builder.RegisterType<TalvoTiaCatalogProvider>().As<CatalogProvider>().SingleInstance();
            builder.RegisterType<TalvoTiaUtilizerProvider>().As<UtilizerProvider>().SingleInstance();
            builder.RegisterType<VeltalixConnectAuthorizationProvider>().AsSelf().SingleInstance();
            builder.RegisterType<TalvoTiaPreferencesProvider>().As<CustomerPreferencesProvider>().SingleInstance();
            // An existing object is registered, so the container hands out the plugin's current
            // instance instead of creating one.
            builder.RegisterInstance(CrossFingerprint.Current).As<IFingerprint>();
            builder.RegisterType<TalvoTiaAnalyticsProvider>().As<AnalyticsProvider>().SingleInstance();
            builder.RegisterType<TalvoTiaTrackingConfigurationProvider>().As<TrackingConfigurationProvider>().SingleInstance();
            builder.RegisterType<TalvoTiaPlacesProviderGoogle>().As<PlacesProvider>().SingleInstance();
            builder.RegisterType<BannerProviderTealium>().As<BannerProvider>().SingleInstance();
            builder.RegisterType<LocaleProviderCurrent>().As<LocaleProvider>().SingleInstance();
            builder.RegisterType<ConfigurationProviderFromState>().As<ConfigurationProvider>().SingleInstance();
            builder.RegisterType<CustomerDataProviderApi>().As<CustomerDataProvider>()
                .WithParameter("isMocked", false).SingleInstance();
            builder.RegisterType<IdentityProviderApi>().As<IdentityProvider>()
                .WithParameter("isMocked", false).SingleInstance();
            builder.RegisterType<CategoryProviderApi>().As<CategoryProvider>()
                .WithParameter("isMocked", false).SingleInstance();

            // Open generic registration: each closed RetailerProvider<T> resolves to
            // RetailerProviderApi<T>, with one singleton per closed type.
            builder.RegisterGeneric(typeof(RetailerProviderApi<>)).As(typeof(RetailerProvider<>))
                .WithParameter("isMocked", false).SingleInstance();

            builder.RegisterType<WalletProviderApi>().As<WalletProvider>()
                .WithParameter("isMocked", false).SingleInstance();
            builder.RegisterType<TransactionProviderApi>().As<TransactionProvider>()
                .WithParameter("isMocked", false).SingleInstance();

            builder.RegisterType<VoucherProviderApi>().As<VoucherProvider>()
                .WithParameter("isMocked", false).SingleInstance();
            builder.RegisterType<SigninFlow>().AsSelf().SingleInstance();
            builder.RegisterType<UxTracker>().AsSelf().SingleInstance();
            builder.RegisterType<TalvoTiaReviewHandler>().As<ReviewHandler>().SingleInstance();
            builder.RegisterType<StoreReviewer>().As<Reviewer>().SingleInstance();
            builder.RegisterType<EntityTranslatorEcho>().As<EntityTranslator>().SingleInstance();
            builder.RegisterType<TalvoTiaCustomerLocator>().As<CustomerLocator>().SingleInstance();
            builder.RegisterType<TalvoTiaTagger>().As<Tagger>().SingleInstance();
            builder.RegisterType<ForegroundService>().AsSelf().SingleInstance();
            builder.RegisterType<TealiumWebViewBridge>().AsSelf().SingleInstance();
            builder.RegisterType<TalvoTiaDeeplinker>().As<Deeplinker>().SingleInstance();
            builder.RegisterType<TalvoTiaAuthenticatedCall>().As<AuthenticatedCall>().SingleInstance();
            builder.RegisterType<OutsideOpenerEssentials>().As<OutsideOpener>().SingleInstance();
            builder.RegisterType<PinRetrieverSignoutAndReset>().As<PinRetriever>().SingleInstance();
            builder.RegisterType<PaymentHistoric>().AsSelf().SingleInstance();
            // EntityTranslator is also registered for EntityTranslatorEcho above. Autofac's last
            // registration wins, so EntityTranslator resolves to this type, while
            // IEnumerable<EntityTranslator> yields both.
            builder.RegisterType<IconographyRemote>().As<Iconography>().As<EntityTranslator>().AsSelf()
                .WithParameter("isMocked", false).SingleInstance();
            // The production bootstrapper and the production connect configuration are the ones
            // chosen here.
            builder.RegisterType<TalvoTiaBootstrapperProd>().As<Bootstrapper>().SingleInstance();
            builder.RegisterType<VeltalixConnectConfigurationProviderProd>().As<VeltalixConnectConfigurationProvider>().SingleInstance();

            TealiumCredentials tealiumCredentials = new TealiumCredentials(
                account: "<tealium-account>",
                profile: "<tealium-profile>",
                dataCenter: "it-talvotia",
                environment: "prod");

            // The credentials object is built once and handed to the constructor parameter named
            // "tealiumCredentials".
            builder.RegisterType<TealiumService>().AsSelf()
                .WithParameter("tealiumCredentials", tealiumCredentials)
                .SingleInstance();

            // Register by convention all the subcomponents and components that implements the default interface.
            var vueTypes = autoRegisterTypes.Where(t => typeof(Component).IsAssignableFrom(t));
            // Every non-abstract type assignable to Component is registered as itself and as a
            // single instance, so the same component object is returned each time.
            foreach (var t in vueTypes.Where(t => !t.IsAbstract))
            {
                builder.RegisterType(t).AsSelf().SingleInstance();
            }

            // Types assignable to HomeSubcomponent are excluded from this scan and get no
            // registration here.
            var subcomponents = autoRegisterTypes.Where(t => typeof(Subcomponent).IsAssignableFrom(t) && !typeof(Vue.HomeSubcomponents.HomeSubcomponent).IsAssignableFrom(t));
            foreach (var sc in subcomponents.Where(t => !t.IsAbstract))
            {
                builder.RegisterType(sc).AsSelf().SingleInstance();
            }

            // Register the Actions.
            Type openActionType = typeof(VuexSharp.Action<,>);

            // GetAllImplementingTypes collects, assembly by assembly, the types implementing the
            // open Action<,> type.
            var actions = assemblies.SelectMany(a => openActionType.GetAllImplementingTypes(a));
            foreach (var ac in actions)
            {
                builder.RegisterType(ac).AsSelf().SingleInstance();
            }

            // Register the store as last.
            builder.RegisterType<TalvoTiaStore>().AsSelf().SingleInstance();
        }
    }
}
