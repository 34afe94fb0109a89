/*
 * Carries the configuration commands: fetching named configs with an access token and parameters,
 * and resetting them. Requests go out as JSON with null commands left out. FetchConfigsRequest
 * also carries XmlSerializer attributes that name its root FetchConfigs and leave out null
 * members. A reply sets InitializeConfigs, FetchConfigs or ResetConfigs, and the fetch reply
 * extends MethodResponse with the returned Config list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnifiedSDK.Core.Model.Configuration;

namespace UnifiedSDK.Core.RPC.Configuration
{
	/// <summary>
	/// Unlike the response, this type does not implement IItem, so it cannot be filled through
	/// Assign by name.
	/// </summary>
	[Serializable]
	public class ConfigurationRequest
	{

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public FetchConfigsRequest FetchConfigs { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public EmptyRequest ResetConfigs { get; set; }
	}

	[Serializable]
	public sealed class ConfigurationResponse : IItem
	{
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MethodResponse InitializeConfigs { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public FetchConfigsResponse FetchConfigs { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MethodResponse ResetConfigs { get; set; }

		void IItem.Assign(string name, object value)
		{
			switch (name)
			{
				case nameof(InitializeConfigs):
					InitializeConfigs = value as MethodResponse;
					break;
				case nameof(FetchConfigs):
					FetchConfigs = value as FetchConfigsResponse;
					break;
				case nameof(ResetConfigs):
					ResetConfigs = value as MethodResponse;
					break;
				default: throw new ArgumentException("Unknown property name " + name, nameof(name));
			}
		}
	}

	[Serializable]
	[System.Xml.Serialization.XmlRoot("FetchConfigs")]
	public class FetchConfigsRequest
	{
		/// <summary>
		/// IsNullable = false makes XmlSerializer leave the element out when the value is null
		/// rather than write an xsi:nil element.
		/// </summary>
		[System.Xml.Serialization.XmlElement(IsNullable = false)]
		public string AccessToken { get; set; }

		[System.Xml.Serialization.XmlElement(IsNullable = false)]
		public List<string> ConfigNames { get; set; }

		[System.Xml.Serialization.XmlElement(IsNullable = false)]
		public List<ConfigRequestParameter> Parameters { get; set; }
	}

	[Serializable]
	public class FetchConfigsResponse : MethodResponse
	{
		public FetchConfigsResponse() { }
		public FetchConfigsResponse(MethodResponse response) : base(response) { }

		public List<Config> Configs { get; set; }
	}
}
