/*
 * Sends a user's profile to a remote REST service and turns the outcome into a CallStatus.
 * ToMappJson uses reflection to collect the properties marked with MappFieldNameAttribute as
 * name/value text pairs and serializes them through MappFields. UpdateUserProfile posts that JSON
 * to "user/updateProfileByEmail" under ApiRoot, with the profile's email as a query parameter.
 * Each request carries Basic authorization built from two environment variables and a Host header
 * taken from the API root's authority. Failures are caught and mapped to a status, so the caller
 * never sees the exception.
 */
using Veltalix.Forms.Model;
using Veltalix.Forms.Extensions;
using Flurl;
using Flurl.Http;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using TalvoTia.Model;
using TalvoTia.Store;
using TalvoTia.Vue;
using VueSharp;
using Xamarin.Forms;
using static Veltalix.Forms.Extensions.CallExceptionExtension;
using System.Net.Http;

namespace TalvoTia.Extension
{
	public static class MappUtilities
	{
        /// <summary>
        /// Rebuilt on every read, so the current environment values are used for each request. For
        /// example, user "a" and password "b" give Base64 of UTF-8 "a:b", which is "Basic YTpi". An
        /// unset variable joins as empty text.
        /// </summary>
        private static string AuthorizationHeader
        {
            get
            {
                var authInfo = Username + ":" + Password;
                var basicAuthEncode = Convert.ToBase64String(Encoding.UTF8.GetBytes(authInfo));
                return "Basic " + basicAuthEncode;
            }
        }

        /// <summary>
        /// Uri.Authority is the host, plus the port only when it is not the scheme's default one.
        /// </summary>
        private static string HostHeader => Host;

        // The service account is read from the device's settings, not kept in the code.
        private static string Username => Environment.GetEnvironmentVariable("TALVOTIA_MAPP_USERNAME");
        private static string Password => Environment.GetEnvironmentVariable("TALVOTIA_MAPP_PASSWORD");
        private static string Host => new Uri(ApiRoot).Authority;
        /// <summary>
        /// Read once, when the type is first used. The trailing slash lets AppendPathSegment add
        /// "user" and the following segments straight after the version segment.
        /// </summary>
        private static readonly string ApiRoot = (Environment.GetEnvironmentVariable("TALVOTIA_SERVER") ?? "https://mapp.example") + "/api/rest/v13/";

        public class MappResponse
        {
            public string errorActor { get; set; }
            public string errorCode { get; set; }
            public string message { get; set; }
            public string objectType { get; set; }
            public string propertyName { get; set; }
            public string propertyValue { get; set; }
        }

        /// <summary>
        /// Only public properties marked with MappFieldNameAttribute are sent, each under the
        /// attribute's field name. A property whose value is null is skipped.
        /// </summary>
        public static string ToMappJson(this object entity) 
        {
            List<MappField> fields = new List<MappField>();

            PropertyInfo[] properties = entity.GetType().GetProperties();

            foreach (PropertyInfo propertyInfo in properties)
            {
                // Passing true also returns attributes inherited from base declarations.
                foreach (var attribute in propertyInfo.GetCustomAttributes(true))
                {
                    if (attribute is MappFieldNameAttribute) 
                    {
                        var field = ((MappFieldNameAttribute)attribute).FieldName;
                        var value = propertyInfo.GetValue(entity);
                        if (value == null)
                            continue;
                        // Values go out as ToString text, so dates and decimals follow the current
                        // culture. A nested object sends whatever its ToString returns.
                        var valueText = value.ToString();

                        fields.Add(new MappField(field, valueText));
                    }
                }
            }

            return new MappFields(fields).ToJson();
        }

        public static async Task<CallStatus> UpdateUserProfile(MappUserProfile profile)
        {
            CallStatus callStatus = CallStatus.Error;
            try
            {
                var json = ToMappJson(profile);
                // Flurl starts the request from the ApiRoot string. NullValueHandling.Remove drops
                // the email parameter entirely when Email is null, instead of sending it empty.
                var result = await ApiRoot.WithHeader("Authorization", AuthorizationHeader)
                            .WithHeader("Host", HostHeader)
                            .WithHeader("Accept", "application/json")
                            .WithHeader("Content-Type", "application/json")
                            .AppendPathSegment("user")
                            .AppendPathSegment("updateProfileByEmail")
                            .SetQueryParam("email", profile.Email, NullValueHandling.Remove)
                            .PostStringAsync(json);

                // Reached only when the POST completes without throwing. Flurl throws on a
                // non-success HTTP status by default, so error responses end in the catch block.
                callStatus = CallStatus.Success;
            }
            catch (Exception ex)
            {
                string response = await ex.GetErrorResponse();

                // The static import of CallExceptionExtension supplies ToCallStatus, which maps
                // the exception to the status that is returned.
                callStatus = ex.ToCallStatus();
            }

            return callStatus;
        }
    }
}
