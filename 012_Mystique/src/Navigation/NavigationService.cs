using System;
using System.Windows;
using Prism.Regions;

namespace Mystique.Navigation
{
	/// <summary>
	/// Navigates the Prism regions named ShellRegionName and MainRegionName to the view registered
	/// under the type's name; the view's INavigationAware members get the parameters. Callers may
	/// come from any thread (after awaits); the regions are changed on the UI thread.
	/// </summary>
	public class NavigationService : INavigationService
	{
		public const string ShellRegionName = "ShellRegion";

		public const string MainRegionName = "MainRegion";

		private readonly IRegionManager regionManager;

		public NavigationService(IRegionManager regionManager)
		{
			this.regionManager = regionManager;
		}

		public void NavigateShellRegion<T>()
		{
			OnUiThread(() => regionManager.RequestNavigate(ShellRegionName, typeof(T).Name));
		}

		public void NavigateMainRegion<T>()
		{
			OnUiThread(() => regionManager.RequestNavigate(MainRegionName, typeof(T).Name));
		}

		public void NavigateMainRegion<T>(NavigationParameters parameters)
		{
			OnUiThread(() => regionManager.RequestNavigate(MainRegionName, typeof(T).Name, parameters));
		}

		private static void OnUiThread(Action navigate)
		{
			var dispatcher = Application.Current?.Dispatcher;
			if (dispatcher == null || dispatcher.CheckAccess())
			{
				navigate();
			}
			else
			{
				dispatcher.Invoke(navigate);
			}
		}
	}
}
