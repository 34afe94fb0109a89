using System;
using System.Net.Http;
using Backend.UserApi.Attributes;
using Backend.UserApi.Extensions;

namespace Backend.UserApi.Parameters
{
	/// <summary>
	/// A diagnostic report upload. It has no response mapper, unlike the other parameter types.
	/// </summary>
	public class ReportingParams
	{
		[StringifyIncluded]
		[ParamName("request_uri")]
		public Uri RequestUri => requestUri;

		/// <summary>
		/// The caller owns the stream content. This type keeps a reference to it and never disposes
		/// it.
		/// </summary>
		[StringifyIncluded]
		[ParamName("content")]
		public StreamContent Content => content;

		private readonly Uri requestUri;
		private readonly StreamContent content;

		public ReportingParams(Uri requestUri, StreamContent content)
		{
			this.requestUri = requestUri;
			this.content = content;
		}

		public override string ToString() => this.AttributesToString();
	}
}
