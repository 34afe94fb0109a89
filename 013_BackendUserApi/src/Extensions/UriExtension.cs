/*
 * Appends URL-encoded query parameters to a URI. BuildUrlParameters filters the pairs and folds
 * them through AddParameterIfNotNull, which calls AddParameter for each non-empty value.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Backend.UserApi.Misc;

namespace Backend.UserApi.Extensions
{
	internal static class UriExtension
	{
		internal static Uri AddParameter(this Uri url, string paramName, object paramValue)
		{
			UriBuilder uriBuilder = new UriBuilder(url);
			StringBuilder stringBuilder = new StringBuilder();
			// The leading '?' is removed so it is not repeated when the query is rebuilt.
			string query = uriBuilder.Query.TrimStart('?');
			string value = paramValue?.ToString();
			if (value == null)
			{
				value = string.Empty;
			}
			string encodedValue = value;
			// Existing parameters are kept and not replaced, so a repeated name appears twice. For
			// example, "?a=1" plus b = "x y" becomes "a=1&b=x+y".
			encodedValue = WebUtility.UrlEncode(encodedValue);
			if (string.IsNullOrEmpty(query))
			{
				stringBuilder.Append(paramName);
				stringBuilder.Append('=');
				stringBuilder.Append(encodedValue);
			}
			else
			{
				stringBuilder.Append(query);
				stringBuilder.Append('&');
				stringBuilder.Append(paramName);
				stringBuilder.Append('=');
				stringBuilder.Append(encodedValue);
			}
			uriBuilder.Query = null;
			uriBuilder.Query = stringBuilder.ToString();
			return uriBuilder.Uri;
		}

		internal static Uri AddParameterIfNotNull(this Uri url, string paramName, object paramValue)
		{
			// Both null values and values whose ToString is empty are skipped, returning the URI
			// unchanged.
			if (paramValue != null && !string.IsNullOrEmpty(paramValue.ToString()))
			{
				return url.AddParameter(paramName, paramValue);
			}
			return url;
		}

		internal static Uri BuildUrlParameters(this Uri url, params QueryKeyValue[] keys)
		{
			// Null entries and entries with null keys are dropped. The rest are appended in
			// argument order.
			return keys.Where((QueryKeyValue x) => x != null && x.Key != null).Aggregate(url, (Uri current, QueryKeyValue key) => current.AddParameterIfNotNull(key.Key, key.Value));
		}
	}
}
