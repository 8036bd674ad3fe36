// Stands in for Xamarin.Essentials' Permissions: the person's answer comes from TALVOTIA_PERMISSIONS (granted or denied; unset = not asked yet, then denied).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            static string Answer => Environment.GetEnvironmentVariable("TALVOTIA_PERMISSIONS")?.Trim().ToLowerInvariant();

            // Once asked, the device remembers the answer (in its preferences) across starts.
            public virtual Task<PermissionStatus> CheckStatusAsync() =>
                Task.FromResult(Answer == "granted" ? PermissionStatus.Granted : Answer == "denied" || Preferences.Get("Permission|" + GetType().Name, false) ? PermissionStatus.Denied : PermissionStatus.Unknown);

            public virtual Task<PermissionStatus> RequestAsync()
            {
                var status = Answer == "granted" ? PermissionStatus.Granted : PermissionStatus.Denied;
                Console.WriteLine($"[permission] {GetType().Name}: {status}");
                Preferences.Set("Permission|" + GetType().Name, true);
                return Task.FromResult(status);
            }
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();
    }
}
