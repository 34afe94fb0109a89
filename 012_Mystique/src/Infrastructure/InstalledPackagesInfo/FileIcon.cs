using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Mystique.Infrastructure.InstalledPackagesInfo
{
	public static class FileIcon
	{
		/// <summary>
		/// The large icon of an icon resource "path[,index]" (an executable, a DLL or an .ico file)
		/// as PNG bytes; null when the file has no such icon.
		/// </summary>
		public static byte[] ExtractIcon(string iconSource)
		{
			var path = SplitIconSource(iconSource, out int index);
			var icons = new IntPtr[1];
			if (ExtractIconEx(path, index, icons, null, 1) == 0 || icons[0] == IntPtr.Zero)
			{
				return null;
			}

			try
			{
				var image = Imaging.CreateBitmapSourceFromHIcon(icons[0], Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
				var encoder = new PngBitmapEncoder();
				encoder.Frames.Add(BitmapFrame.Create(image));
				using (var stream = new MemoryStream())
				{
					encoder.Save(stream);
					return stream.ToArray();
				}
			}
			finally
			{
				DestroyIcon(icons[0]);
			}
		}

		/// <summary>
		/// Splits "path,index" (quotes and environment variables allowed) into the path and the
		/// icon index (0 when none is given).
		/// </summary>
		internal static string SplitIconSource(string iconSource, out int index)
		{
			index = 0;
			var source = Environment.ExpandEnvironmentVariables(iconSource ?? string.Empty).Trim();
			var comma = source.LastIndexOf(',');
			if (comma > 0 && int.TryParse(source.Substring(comma + 1).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed))
			{
				index = parsed;
				source = source.Substring(0, comma).Trim();
			}

			return source.Trim('"');
		}

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		private static extern uint ExtractIconEx(string lpszFile, int nIconIndex, IntPtr[] phiconLarge, IntPtr[] phiconSmall, uint nIcons);

		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hIcon);
	}
}
