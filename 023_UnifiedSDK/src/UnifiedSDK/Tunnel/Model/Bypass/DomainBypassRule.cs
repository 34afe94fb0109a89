/*
 * Data contract for one domain bypass entry, serialized with the member names domain and path.
 */
using System.Runtime.Serialization;
using UnifiedSDK.Tunnel.Runtime;
namespace UnifiedSDK.Tunnel.Model.Bypass
{
	[DataContract]
	internal class DomainBypassRule
	{
		private string domain;
		private string path;
		[DataMember(Name = "domain")]
		internal string Domain
		{
			get
			{
				return domain;
			}
			set
			{
				domain = value;
			}
		}
		[DataMember(Name = "path")]
		internal string Path
		{
			get
			{
				return path;
			}
			set
			{
				path = value;
			}
		}
		/// <summary>
		/// DataContractSerializer skips constructors when deserializing, so this runs only for
		/// instances created with new.
		/// </summary>
		public DomainBypassRule()
		{
			ModuleInitializer.EnsureInitialized();
		}
	}
}
