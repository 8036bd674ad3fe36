/*
 * Fetches a named configuration file from the API and caches its content and ETag in Preferences.
 * The first fetch does a full GET. Later fetches send a HEAD with If-None-Match holding the cached
 * ETag, then do a full GET only when the version changed. Every request goes through
 * AuthenticatedCall.ExecuteCanRefresh with the name "GetConfiguration".
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Veltalix.Forms.Dto;
using Veltalix.Forms.Model;
using Veltalix.Forms.Service;
using Xamarin.Essentials;
using static Flurl.GeneratedExtensions;
using static Flurl.Http.GeneratedExtensions;
using static Flurl.Http.HeaderExtensions;

namespace Veltalix.Forms.Extensions
{
    public static class RemoteFileExtension
    {
        /// <summary>
        /// Pairs the decoded file content with the ETag that came with it. Version is null when the
        /// response had no ETag.
        /// </summary>
        private readonly struct VersionedConfiguration
        {
            public string Version { get; }

            public string Configuration { get; }

            public VersionedConfiguration(string version, string configuration)
            {
                Version = version;
                Configuration = configuration;
            }
        }

        private const string ConfigurationVersionKeyPrefix = "ConfigurationVersion";
        private const string ConfigurationKeyPrefix = "Configuration";

        /// <summary>
        /// Two Preferences entries per filename hold the cached version and the cached content.
        /// Both must be present for the cache to be used.
        /// </summary>
        public static async Task<string> GetRemoteFileContent(this string filename, AuthenticatedCall authenticatedCall, AuthenticatedCallContext context)
        {
            var versionKey = GetVersionKey(filename);
            var configurationKey = GetConfigurationKey(filename);

            string lastKnownVersion = Preferences.Get(versionKey, null);
            string lastKnownConfiguration = Preferences.Get(configurationKey, null);

            string result = null;

            if (lastKnownVersion is null || lastKnownConfiguration is null)
            {
                // The configuration was either not found locally or was not being versioned
                // In this situation we download the full configuration and the new version, if any
                result = await ExecuteAuthenticatedCall(() => 
                        GetFullConfiguration(filename, "*", context), 
                    authenticatedCall, context);
            }
            else
            {
                // Returns the cached version on 304 and the response ETag on 200. Any other status
                // throws.
                string currentVersion = await ExecuteAuthenticatedCall(() =>
                    TryAndGetConfigurationVersion(filename, lastKnownVersion, context), 
                    authenticatedCall, context);

                if (currentVersion != lastKnownVersion)
                {
                    // The configuration was changed remotely because the version doesn't
                    // match, we must download it and set the new version
                    result = await ExecuteAuthenticatedCall(() => 
                        GetFullConfiguration(filename, currentVersion, context), 
                        authenticatedCall, context);
                }
                else
                {
                    // Nothing has changed remotely compared to our local configuration
                    result = lastKnownConfiguration;
                }
            }

            return result;
        }

        /// <summary>
        /// Example: app name "App" and file "home.json" give "App|ConfigurationVersion|home.json".
        /// The "|" separators keep this key distinct from the content key, even though one prefix
        /// begins with the other.
        /// </summary>
        private static string GetVersionKey(string filename)
        {
            return $"{AppInfo.Name}|{ConfigurationVersionKeyPrefix}|{filename}";
        }

        private static string GetConfigurationKey(string filename)
        {
            return $"{AppInfo.Name}|{ConfigurationKeyPrefix}|{filename}";
        }

        /// <summary>
        /// Runs func through ExecuteCanRefresh and returns only the Data of the CallResult.
        /// </summary>
        private static async Task<T> ExecuteAuthenticatedCall<T>(Func<Task<T>> func, AuthenticatedCall authenticatedCall, AuthenticatedCallContext context)
        {
            var callResult = await authenticatedCall.ExecuteCanRefresh(func, "GetConfiguration");
            return callResult.Data;
        }

        /// <summary>
        /// Stores the version and content only when an ETag came back. Otherwise nothing is written
        /// and earlier cached values stay as they were.
        /// </summary>
        private static async Task<string> GetFullConfiguration(string filename, string ifMatch, AuthenticatedCallContext context)
        {
            var configuration = await TryAndGetConfiguration(filename, ifMatch, context);
            if (configuration.Version != null)
            {
                var versionKey = GetVersionKey(filename);
                var configurationKey = GetConfigurationKey(filename);

                Preferences.Set(versionKey, configuration.Version);
                Preferences.Set(configurationKey, configuration.Configuration);
            }

            return configuration.Configuration;
        }

        private static async Task<VersionedConfiguration> TryAndGetConfiguration(string filename, string ifMatch, AuthenticatedCallContext context)
        {
            string eTag = null;

            // GET on {ApiRoot}/configurations/file/{filename} with the same headers as
            // WithAuthenticatedHeaders, plus If-Match.
            var response = await context.ApiRoot.AppendPathSegment("configurations")
                .AppendPathSegment("file")
                .AppendPathSegment(filename)
                .WithOAuthBearerToken(context.AccessToken).WithHeader("x-client-id", context.ClientId).WithHeader("x-client-secret", context.ClientSecret).WithHeader("Accept", "*/*").WithHeader("If-Match", ifMatch)
                .GetAsync();

            if (response.Headers.Contains("ETag"))
            {
                // Casting to a nullable tuple makes FirstOrDefault return null, not a default
                // tuple, when no header matches. The first ETag found wins.
                var eTagResult = response.Headers.Where(h => h.Item1 == "ETag").Cast<(string, string)?>().FirstOrDefault();
                if (eTagResult is {} et)
                {
                    eTag = et.Item2;
                }
            }

            var responseJson = await response.GetJsonAsync<DtoConfigurationFileRoot>();

            string configuration;

            // The JSON data field holds Base64 text. It is turned into bytes and read back as
            // UTF-8. Convert.FromBase64String throws on malformed input.
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(responseJson.data)))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                configuration = reader.ReadToEnd();
            }

            return new VersionedConfiguration(eTag, configuration);
        }

        private static async Task<string> TryAndGetConfigurationVersion(string filename, string ifNoneMatch, AuthenticatedCallContext context)
        {
            string eTag = null;
            string version = ifNoneMatch;
            // HEAD request to the same path as the full download, so only headers and status come
            // back.
            var response = await  context.ApiRoot.AppendPathSegment("configurations")
                .AppendPathSegment("file")
                .AppendPathSegment(filename)
                .WithOAuthBearerToken(context.AccessToken).WithHeader("x-client-id", context.ClientId)
                .WithHeader("x-client-secret", context.ClientSecret)
                .WithHeader("Accept", "*/*")
                .WithHeader("If-None-Match", ifNoneMatch).HeadAsync();

            if (response.Headers.Contains("ETag"))
            {
                var eTagResult = response.Headers.Where(h => h.Item1 == "ETag").Cast<(string, string)?>().FirstOrDefault();
                if (eTagResult is {} et)
                {
                    eTag = et.Item2;
                }
            }

            // 200 means the server version differs from ifNoneMatch and takes the new ETag, which
            // may be null. 304 means unchanged and returns the version passed in.
            switch (response.StatusCode)
            {
                case 200:
                    version = eTag;
                    break;
                case 304:
                    return version;
                default:
                    throw new Exception();
            }

            return version;
        }
    }
}
