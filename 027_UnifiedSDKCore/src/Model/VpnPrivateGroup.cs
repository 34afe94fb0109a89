/*
 * Models a private group as a VpnNode whose server representation is its settable name, which
 * stays null until set.
 */
using System;

namespace UnifiedSDK.Core.Model
{
	[Serializable]
	public class VpnPrivateGroup : VpnNode
	{
		private string name;

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public override string ServerRepresentation => Name;
	}
}
