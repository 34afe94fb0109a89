/*
 * Pairs a section key with either its string value or an error code; the value can be read only
 * when the error is None.
 */
using System;

namespace UnifiedSDK.ServiceDiscovery {

	public class ConfigurationSection
	{
		
		string _value;
		SectionKey _key;
		ConfigurationSectionError _error;
		
		public ConfigurationSection(SectionKey key, string value, ConfigurationSectionError error) {
			Key = key;
			Value = value;
			Error = error;
		}
		
		public SectionKey Key
		{
			get { return _key ; }
			
			private set { _key = value; }
		}
		
		public string Value
		{
			// Any Error other than None makes this getter throw InvalidOperationException, so
			// check Error before reading Value.
			get {
				if(Error != ConfigurationSectionError.None) {
					throw new InvalidOperationException ("Error != Error.None");
				}
				
				return _value ;
			}
			
			private set { _value = value; }
		}
		
		public ConfigurationSectionError Error
		{
			get { return _error ; }
			
			private set { _error = value; }
		}
	}
}
