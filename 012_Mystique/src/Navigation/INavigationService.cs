using Prism.Regions;

namespace Mystique.Navigation
{
	/// <summary>
	/// Shows screens in the application's two regions: the shell region of the main window, and
	/// the main region inside the screen the shell shows.
	/// </summary>
	public interface INavigationService
	{
		void NavigateShellRegion<T>();

		void NavigateMainRegion<T>();

		void NavigateMainRegion<T>(NavigationParameters parameters);
	}
}
