/*
 * Resolves the partner API endpoint list from local configuration. A quirked section is tried
 * first, then the embedded one. When either exists, it is converted to the partner API section and
 * its Domains are returned; when neither exists, the built-in default domains are used.
 */
using System;
using System.Collections.Generic;
using Foundation.Annotations;
using Foundation.ServiceDiscovery;
using NLog;
using Foundation.ServiceDiscovery.Configuration.Partner;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace Foundation.Backend.Partner
{
	internal sealed class LocalConfigurationLoader : ILocalConfigurationLoader
	{
		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		private readonly IEmbeddedConfiguration _embeddedConfiguration;
		private readonly IQuirkedConfiguration  _quirkedConfiguration;

		public LocalConfigurationLoader(IEmbeddedConfiguration embeddedConfiguration, IQuirkedConfiguration quirkedConfiguration)
		{
			Check.NotNull(embeddedConfiguration, nameof(embeddedConfiguration));
			Check.NotNull(quirkedConfiguration, nameof(quirkedConfiguration));

			_embeddedConfiguration = embeddedConfiguration;
			_quirkedConfiguration  = quirkedConfiguration;
		}

		/// <summary>
		/// Returns true with the section found, preferring a quirked override over the embedded
		/// copy. False leaves the caller to fall back on defaults.
		/// </summary>
		private bool TryGetConfigurationSection(SectionKey sectionKey, [NotNullWhen(true)] out IRawSection? rawSection)
		{
			if(_quirkedConfiguration.TryGetQuirkedSection(sectionKey, out rawSection))
			{
				Logger.Trace("A quirked section is used for partner-api");
				return true;
			}

			// The out value left by the failed quirk lookup is passed on by ref to the embedded
			// lookup.
			if(_embeddedConfiguration.TryGetEmbeddedSection(SectionKeys.PartnerApi, ref rawSection))
			{
				Logger.Trace("An embedded section is used for partner-api");
				return true;
			}

			return false;
		}

		public ICollection<Uri> LoadEndpoints()
		{
			ICollection<Uri> endpoints;

			if(TryGetConfigurationSection(SectionKeys.PartnerApi, out var rawSection))
			{
				endpoints = rawSection.ToSection<ServiceDiscovery.Configuration.Partner.PartnerApi>().Value.Domains;
			}
			else
			{
				endpoints = ServiceDiscovery.Configuration.Partner.PartnerApi.Default.Domains;
				Logger.Trace("Building-in secure dns");
			}
			// The resolved endpoints are traced whichever source supplied them.
			Logger.Trace("Configuration domains: " + string.Join(", ", endpoints.Select(x => x.ToString())));
			return endpoints;
		}
	}
}
