/*
 * Bundles a request URI and HTTP content, with an optional event id, behind read-only properties.
 * Unlike the other parameter classes here, it exposes no ResponseMapper.
 */
using System;
using System.Net.Http;
using Backend.UserApi.Attributes;
using Backend.UserApi.Extensions;

namespace Backend.UserApi.Parameters
{
	public class ReportingParams
	{
		[StringifyIncluded]
		[ParamName("event_id")]
		public string EventId => eventId;

		[StringifyIncluded]
		[ParamName("request_uri")]
		public Uri RequestUri => requestUri;

		[StringifyIncluded]
		[ParamName("content")]
		public HttpContent Content => content;

		private readonly string eventId;
		private readonly Uri requestUri;
		private readonly HttpContent content;

		/// <summary>
		/// Leaves eventId null; the three-argument overload chains here first and then sets it.
		/// </summary>
		public ReportingParams(Uri requestUri, HttpContent content)
		{
			this.requestUri = requestUri;
			this.content = content;
		}

		public ReportingParams(string eventId, Uri requestUri, HttpContent content)
			: this(requestUri, content)
		{
			this.eventId = eventId;
		}

		public override string ToString() => this.AttributesToString();
	}
}
