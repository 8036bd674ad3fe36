using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Flurl;
using Flurl.Http;
using TalvoTia.Ioc;
using TalvoTia.Service.Messaging;
using TalvoTia.Store;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Veltalix.Provider.Core;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TalvoTia.Host
{
    /// <summary>
    /// The phone project's container: the shared registrations and the device's own services.
    /// </summary>
    public class PhoneContainer : SharedContainer
    {
        protected override void BuildInternal(ContainerBuilder builder)
        {
            base.BuildInternal(builder);
            builder.RegisterType<BiometricAgentXPlatform>().As<BiometricAgent>().SingleInstance();
            builder.RegisterType<PhonePusher>().As<Pusher>().SingleInstance();
            builder.RegisterType<PhoneInbox>().As<InboxProvider>().SingleInstance();
            builder.RegisterType<PhonePermissions>().As<PermissionProvider>().SingleInstance();
            builder.RegisterType<PhoneDevice>().As<TamperGuardian>().As<Surveyor>().As<SystemAppLevelSettings>().As<SafeAreaInsetsInfo>().SingleInstance();
        }
    }

    /// <summary>
    /// The notification permission, answered like the device's other permissions.
    /// </summary>
    public class NotificationsPermission : Permissions.BasePermission
    {
    }

    /// <summary>
    /// App tracking, answered like the device's other permissions.
    /// </summary>
    public class TrackingPermission : Permissions.BasePermission
    {
    }

    /// <summary>
    /// The push messaging SDK's part: the device alias is kept in the device's preferences, and
    /// pushes are on when the notification permission is granted.
    /// </summary>
    public class PhonePusher : AbstractPusherMapp
    {
        public const string AliasKey = "host.push.alias";

        public PhonePusher(TalvoTiaStore store, ConfigurationProvider configurationProvider) : base(store, configurationProvider)
        {
        }

        public override async Task<bool> TryEngage()
        {
            var permission = new NotificationsPermission();
            var status = await permission.CheckStatusAsync();
            if (status == PermissionStatus.Unknown) status = await permission.RequestAsync();
            return status == PermissionStatus.Granted;
        }

        protected override Task<bool> SetDeviceAlias(string alias)
        {
            Preferences.Set(AliasKey, alias);
            return Task.FromResult(true);
        }

        protected override Task<string> GetDeviceAlias() => Task.FromResult(Preferences.Get(AliasKey, (string)null));

        protected override bool AreNotificationsEnabled => new NotificationsPermission().CheckStatusAsync().Result == PermissionStatus.Granted;

        protected override void SyncNotificationStatus() => Console.WriteLine($"[push] notifications {(AreNotificationsEnabled ? "on" : "off")} for {Preferences.Get(AliasKey, (string)null)}");
    }

    /// <summary>
    /// The push SDK's inbox: the device alias's messages on the marketing service.
    /// </summary>
    public class PhoneInbox : InboxProvider
    {
        /// <summary>
        /// The marketing service: TALVOTIA_SERVER when set, else the service's own address.
        /// </summary>
        static readonly string Root = Environment.GetEnvironmentVariable("TALVOTIA_SERVER") ?? "https://mapp.example";

        static string Alias => Preferences.Get(PhonePusher.AliasKey, (string)null);

        static Url Api(params string[] segments) => Root.AppendPathSegments("api", "rest", "v13").AppendPathSegments(segments).SetQueryParam("email", Alias);

        public async Task<IEnumerable<InboxItem>> GetInboxContent()
        {
            if (Alias == null) return Enumerable.Empty<InboxItem>();
            var messages = await Api("inbox", "messages").GetJsonAsync<List<Message>>();
            return messages.Select(m => new InboxItem(m.Id, m.Subject, m.Summary, m.HtmlContent, m.SentDate, m.IsRead)).ToList();
        }

        public Task MarkInboxItemAsRead(InboxItem inboxItem) => Api("inbox", "messages", inboxItem.Id, "read").PostAsync();

        public Task TriggerEvent(string eventName) => Alias == null ? Task.CompletedTask : Api("event", "trigger").SetQueryParam("name", eventName).PostAsync();

        class Message
        {
            public string Id { get; set; }
            public string Subject { get; set; }
            public string Summary { get; set; }
            public string HtmlContent { get; set; }
            public DateTime? SentDate { get; set; }
            public bool IsRead { get; set; }
        }
    }

    /// <summary>
    /// The app tracking permission: asked like the device's other permissions.
    /// </summary>
    public class PhonePermissions : PermissionProvider
    {
        public Task<PermissionStatus> CheckTrackingPermission() => new TrackingPermission().CheckStatusAsync();

        public Task<PermissionStatus> RequestTrackingPermission() => new TrackingPermission().RequestAsync();
    }

    /// <summary>
    /// The phone itself: not rooted, no notch, its settings page and the survey SDK print what they
    /// would show.
    /// </summary>
    public class PhoneDevice : TamperGuardian, Surveyor, SystemAppLevelSettings, SafeAreaInsetsInfo
    {
        public bool WasTampered() => false;

        public void Init(string token) => Console.WriteLine("[survey] started");

        public void SetCustomParameter(string name, object value) => Console.WriteLine($"[survey] {name} = {value}");

        public void Open() => Console.WriteLine("[settings] the app's system settings");

        public Thickness GetSafeAreaInsetsInfo() => new Thickness(0);
    }
}
