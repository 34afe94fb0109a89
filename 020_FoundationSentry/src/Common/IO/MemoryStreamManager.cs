using System.IO;

namespace Foundation.Common.IO
{
	internal static class MemoryStreamManager
	{
		/// <summary>
		/// A new in-memory stream with room for <paramref name="capacity"/> bytes.
		/// </summary>
		public static MemoryStream GetStream(int capacity)
		{
			return new MemoryStream(capacity);
		}
	}
}
