using System;
using System.Threading.Tasks;
using Microsoft.Win32;
using Mystique.Shared;

namespace Mystique.Infrastructure.Startup
{
	/// <summary>
	/// Starts the application at sign-in through a value in the current user's Run key that holds
	/// the quoted path of its executable.
	/// </summary>
	public class RegistryStartupProvider : IStartupProvider
	{
		private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

		private readonly string valueName;
		private readonly string command;

		public RegistryStartupProvider(string valueName, string executablePath)
		{
			Check.IsNullOrWhiteSpace(valueName, nameof(valueName));
			Check.IsNullOrWhiteSpace(executablePath, nameof(executablePath));
			this.valueName = valueName;
			command = "\"" + executablePath + "\"";
		}

		/// <summary>True when the Run value exists and starts this executable.</summary>
		public bool ReadStartupSetting()
		{
			using (var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, false))
			{
				return string.Equals(key?.GetValue(valueName) as string, command, StringComparison.OrdinalIgnoreCase);
			}
		}

		public Task AddToStartupAsync()
		{
			return Task.Run(() =>
			{
				using (var key = Registry.CurrentUser.CreateSubKey(RunKeyPath, true))
				{
					key.SetValue(valueName, command, RegistryValueKind.String);
				}
			});
		}

		public Task RemoveFromStartupAsync()
		{
			return Task.Run(() =>
			{
				using (var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, true))
				{
					key?.DeleteValue(valueName, false);
				}
			});
		}
	}
}
