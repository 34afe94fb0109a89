using System.IO;
using System.IO.Abstractions;

namespace Foundation.Common.IO
{
	internal static class FileInfoExtensions
	{
		/// <summary>
		/// Opens the file for asynchronous reading; others may read it meanwhile.
		/// </summary>
		public static Stream OpenAsyncRead(this IFileInfo file)
		{
			return file.FileSystem.FileStream.New(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.Asynchronous);
		}
	}
}
