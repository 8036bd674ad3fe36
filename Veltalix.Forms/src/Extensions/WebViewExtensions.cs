/*
 * Adds token and bridge query parameters to a web view root URL, and reads the mustOpenOutside
 * flag from a URL.
 */
using Flurl;

namespace Veltalix.Forms.Extensions
{
    public static class WebViewExtensions
    {
		public static string ComposeWebViewRootUri
			(this string rootUrl, bool isAuthenticationRequired, string tokenWebView, string tealiumWebViewBridge)
		{
			var result = rootUrl;

			// The token is added only when authentication is required and the token is non-empty.
			if (isAuthenticationRequired && !string.IsNullOrEmpty(tokenWebView))
			{
				// SetQueryParam returns a Flurl Url, which is turned back into a string when
				// assigned to result.
				result = result.SetQueryParam("tokenWebView", tokenWebView);
			}

			if (!string.IsNullOrEmpty(tealiumWebViewBridge))
			{
				result = result.SetQueryParam("teap", tealiumWebViewBridge);
			}

			return result;
		}

		// Returns true only when mustOpenOutside can be parsed as the boolean true
		public static bool MustOpenOutside(this Flurl.Url url)
		{
			string paramName = "mustOpenOutside";

			// FirstOrDefault gives null when the parameter is absent.
			object objValue = url.QueryParams.FirstOrDefault(paramName);

			// bool.TryParse ignores case, so "True" and "true" both count, while "yes" or "1" give
			// false.
			return objValue != null && bool.TryParse(objValue.ToString(), out bool queryParameterValue) ? queryParameterValue : false;
		}
	}
}
