/*
 * A settings read or write failure, wrapping the underlying I/O, access or JSON exception.
 */
using System;

namespace Mystique.Infrastructure.MystiqueSettings
{
	public class MystiqueSettingsException : Exception
	{
		public MystiqueSettingsException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
