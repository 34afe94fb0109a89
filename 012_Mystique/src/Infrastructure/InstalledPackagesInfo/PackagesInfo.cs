using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Win32;

namespace Mystique.Infrastructure.InstalledPackagesInfo
{
	/// <summary>
	/// The applications installed for the user: desktop applications from the uninstall entries
	/// of the registry (machine and user, 64- and 32-bit), UWP packages from the user's package
	/// repository and their manifests.
	/// </summary>
	public static class PackagesInfo
	{
		private const string UninstallKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

		private const string PackagesKeyPath = @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages";

		/// <summary>
		/// Desktop applications whose uninstall entry names an executable as its icon, except the
		/// one whose file name is excludedModuleName (the calling application), each path once.
		/// </summary>
		public static IEnumerable<ApplicationInfo> EnumerateUserApplications(string excludedModuleName)
		{
			var excluded = Path.GetFileNameWithoutExtension(excludedModuleName ?? string.Empty);
			var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			var hives = new[]
			{
				RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64),
				RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32),
				RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default)
			};

			foreach (var hive in hives)
			{
				using (hive)
				using (var uninstall = hive.OpenSubKey(UninstallKeyPath))
				{
					if (uninstall == null)
					{
						continue;
					}

					foreach (var entryName in uninstall.GetSubKeyNames())
					{
						using (var entry = uninstall.OpenSubKey(entryName))
						{
							var name = entry?.GetValue("DisplayName") as string;
							var icon = entry?.GetValue("DisplayIcon") as string;
							if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(icon) || entry.GetValue("SystemComponent") is int system && system == 1)
							{
								continue;
							}

							var filePath = FileIcon.SplitIconSource(icon, out _);
							if (!filePath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) || !File.Exists(filePath)
								|| string.Equals(Path.GetFileNameWithoutExtension(filePath), excluded, StringComparison.OrdinalIgnoreCase)
								|| !seen.Add(filePath))
							{
								continue;
							}

							yield return new ApplicationInfo { Name = name, FilePath = filePath, IconSource = icon };
						}
					}
				}
			}
		}

		/// <summary>
		/// The user's UWP applications that have an entry in the app list and a logo file; packages
		/// installed under the Windows folder (system apps) only when includeSystemApps is set.
		/// Framework and resource packages are left out.
		/// </summary>
		public static Task<IEnumerable<ApplicationInfo>> EnumerateUwpApplicationsAsync(bool includeSystemApps)
		{
			return Task.Run(() => (IEnumerable<ApplicationInfo>)EnumerateUwpApplications(includeSystemApps).ToList());
		}

		private static IEnumerable<ApplicationInfo> EnumerateUwpApplications(bool includeSystemApps)
		{
			var windowsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
			using (var packages = Registry.CurrentUser.OpenSubKey(PackagesKeyPath))
			{
				if (packages == null)
				{
					yield break;
				}

				foreach (var packageFullName in packages.GetSubKeyNames())
				{
					string root;
					using (var package = packages.OpenSubKey(packageFullName))
					{
						root = package?.GetValue("PackageRootFolder") as string;
					}

					var manifestPath = root == null ? null : Path.Combine(root, "AppxManifest.xml");
					if (manifestPath == null || !File.Exists(manifestPath))
					{
						continue;
					}

					if (!includeSystemApps && root.StartsWith(windowsFolder, StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}

					foreach (var app in ReadManifest(packageFullName, root, manifestPath))
					{
						yield return app;
					}
				}
			}
		}

		private static IEnumerable<ApplicationInfo> ReadManifest(string packageFullName, string root, string manifestPath)
		{
			XDocument manifest;
			try
			{
				manifest = XDocument.Load(manifestPath);
			}
			catch (Exception)
			{
				yield break;
			}

			var properties = manifest.Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "Properties");
			if (properties == null || properties.Elements().Any(e => (e.Name.LocalName == "Framework" || e.Name.LocalName == "ResourcePackage") && e.Value == "true"))
			{
				yield break;
			}

			var identityName = manifest.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "Identity")?.Attribute("Name")?.Value;
			var applications = manifest.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "Applications");
			foreach (var application in applications?.Elements().Where(e => e.Name.LocalName == "Application") ?? Enumerable.Empty<XElement>())
			{
				var executable = application.Attribute("Executable")?.Value;
				var visual = application.Elements().FirstOrDefault(e => e.Name.LocalName == "VisualElements");
				if (string.IsNullOrEmpty(executable) || visual == null || string.Equals(visual.Attribute("AppListEntry")?.Value, "none", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}

				var name = ResolveName(packageFullName, identityName, visual.Attribute("DisplayName")?.Value);
				var logo = FindLogo(root, visual.Attribute("Square44x44Logo")?.Value ?? visual.Attribute("Square150x150Logo")?.Value);
				if (string.IsNullOrEmpty(name) || logo == null)
				{
					continue;
				}

				yield return new ApplicationInfo { Name = name, FilePath = Path.Combine(root, executable), IconSource = logo };
			}
		}

		/// <summary>
		/// A display name, with an "ms-resource:" reference looked up in the package's resources.
		/// </summary>
		private static string ResolveName(string packageFullName, string identityName, string displayName)
		{
			if (displayName == null || !displayName.StartsWith("ms-resource:", StringComparison.OrdinalIgnoreCase))
			{
				return displayName;
			}

			var resource = displayName.Substring("ms-resource:".Length);
			if (!resource.StartsWith("//", StringComparison.Ordinal))
			{
				resource = resource.StartsWith("/", StringComparison.Ordinal)
					? "//" + identityName + resource
					: "//" + identityName + "/Resources/" + resource;
			}

			var text = new StringBuilder(1024);
			var indirect = "@{" + packageFullName + "?ms-resource:" + resource + "}";
			return SHLoadIndirectString(indirect, text, text.Capacity, IntPtr.Zero) == 0 ? text.ToString() : null;
		}

		/// <summary>
		/// The logo file; packages ship it in scaled variants ("Logo.scale-100.png"), so the first
		/// variant is taken when the plain name does not exist.
		/// </summary>
		private static string FindLogo(string root, string logo)
		{
			if (string.IsNullOrEmpty(logo))
			{
				return null;
			}

			var path = Path.Combine(root, logo);
			if (File.Exists(path))
			{
				return path;
			}

			var folder = Path.GetDirectoryName(path);
			if (folder == null || !Directory.Exists(folder))
			{
				return null;
			}

			return Directory.EnumerateFiles(folder, Path.GetFileNameWithoutExtension(path) + ".*" + Path.GetExtension(path)).FirstOrDefault();
		}

		[DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
		private static extern int SHLoadIndirectString(string pszSource, StringBuilder pszOutBuf, int cchOutBuf, IntPtr ppvReserved);
	}
}
