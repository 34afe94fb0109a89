namespace Mystique.Infrastructure.InstalledPackagesInfo
{
	/// <summary>
	/// An installed application: its name, the path of its executable, and where its icon is (for
	/// a desktop application the icon resource as "path[,index]", for a UWP package its logo file).
	/// </summary>
	public class ApplicationInfo
	{
		public string Name { get; set; }

		public string FilePath { get; set; }

		public string IconSource { get; set; }
	}
}
