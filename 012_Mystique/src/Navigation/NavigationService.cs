using Prism.Regions;

namespace Mystique.Navigation
{
	/// <summary>
	/// Navigates the Prism regions named ShellRegionName and MainRegionName to the view registered
	/// under the type's name; the view's INavigationAware members get the parameters.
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
			regionManager.RequestNavigate(ShellRegionName, typeof(T).Name);
		}

		public void NavigateMainRegion<T>()
		{
			regionManager.RequestNavigate(MainRegionName, typeof(T).Name);
		}

		public void NavigateMainRegion<T>(NavigationParameters parameters)
		{
			regionManager.RequestNavigate(MainRegionName, typeof(T).Name, parameters);
		}
	}
}
