// The other part of the partial class (no file held it): the feature-manager handler that the
// main part subscribes while the view is shown.
namespace Velbelor.Client.Interface.ViewModels.Settings
{
	using Foundation.Common;
	using Foundation.Sdk.Features;

	internal sealed partial class AdvancedSettingsViewModel
	{
		/// <summary>
		/// A feature switched on or off: the toggles it gates are shown or hidden again.
		/// </summary>
		private void FeatureChanged(object sender, ValueEventArgs<FeatureKey> e)
		{
			this.RaisePropertyChanged(nameof(this.PreventIPLeakAvailable));
			this.RaisePropertyChanged(nameof(this.KillSwitchAvailable));
		}
	}
}
