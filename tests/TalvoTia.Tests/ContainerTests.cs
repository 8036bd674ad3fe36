using System.IO;
using System.Linq;
using Autofac;
using Autofac.Core;
using TalvoTia.Host;
using TalvoTia.Model;
using Veltalix.Forms.Provider.Core;
using Xunit;

namespace TalvoTia.Tests
{
    [Collection("Xamarin.Forms application")]
    public class ContainerTests
    {
        /// <summary>
        /// The phone's container, keeping the scope it builds so that the test can list its
        /// registrations.
        /// </summary>
        private class InspectedContainer : PhoneContainer
        {
            public ILifetimeScope Scope { get; private set; }

            protected override void BuildInternal(ContainerBuilder builder)
            {
                base.BuildInternal(builder);
                builder.RegisterBuildCallback(scope => Scope = scope);
            }
        }

        [Fact]
        public void EveryRegisteredServiceAndComponentResolves()
        {
            new HostRunner(TextWriter.Null);
            new App();
            var scope = new InspectedContainer().Scope;

            // The convention scans take in every loaded assembly, this test's own included; only
            // the app's registrations are checked.
            var services = scope.ComponentRegistry.Registrations
                .Where(r => r.Activator.LimitType.Assembly != typeof(ContainerTests).Assembly)
                .SelectMany(r => r.Services)
                .OfType<IServiceWithType>()
                .Where(s => !s.ServiceType.IsGenericTypeDefinition)
                .Cast<Autofac.Core.Service>()
                .ToList();

            Assert.Contains(services, s => ((IServiceWithType)s).ServiceType == typeof(TalvoTia.Service.SigninFlow));
            foreach (var service in services)
            {
                Assert.NotNull(scope.ResolveService(service));
            }

            // The open generic registration resolves once closed with the app's filters.
            Assert.NotNull(scope.Resolve<RetailerProvider<TalvoTiaRetailerSearchFilters>>());
        }
    }
}
