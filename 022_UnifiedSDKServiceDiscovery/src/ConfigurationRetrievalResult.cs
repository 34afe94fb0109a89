/*
 * Carries the outcome of one configuration fetch: the sections, a time-to-live and a revision
 * string, all set once by the constructor and read-only afterwards.
 */
using System;
using System.Collections.Generic;

namespace UnifiedSDK.ServiceDiscovery {

	public class ConfigurationRetrievalResult
	{
		
		TimeSpan _ttl;
		IReadOnlyList<ConfigurationSection> _sections;
		string _revision;
		
		/// <summary>
		/// No argument is validated, so Sections is null if null is passed in.
		/// </summary>
		public ConfigurationRetrievalResult(IReadOnlyList<ConfigurationSection> sections, TimeSpan ttl, string revision) {
			Sections = sections;
			Ttl = ttl;
			Revision = revision;
		}
		
		public TimeSpan Ttl
		{
			get { return _ttl ; }
			
			private set { _ttl = value; }
		}
		
		public IReadOnlyList<ConfigurationSection> Sections
		{
			get { return _sections ; }
			
			private set { _sections = value; }
		}
		
		public string Revision
		{
			get { return _revision ; }
			
			private set { _revision = value; }
		}
		
	}
}
