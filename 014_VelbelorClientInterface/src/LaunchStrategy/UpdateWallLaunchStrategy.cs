/*
 * This is one step in a chain of launch strategies. When the update wall service reports that an
 * update wall is requested, Execute shows LocalUpdateWallView in the popup region and does not go
 * on to the next strategy. Otherwise, control passes straight to the next strategy.
 */
namespace Velbelor.Client.Interface.LaunchStrategy
{
    using Foundation.Annotations;
    using Vpn.Client.Infrastructure.Navigation;
    using Vpn.Client.Interface.Views;
    using Vpn.Client.Services.UpdateWall;
    using Foundation.Common.Data.Persistence.Registry;
    using Foundation.Common.Settings;

    /// <summary>Update wall launch strategy.</summary>
    public sealed class UpdateWallLaunchStrategy : IApplicationLaunchStrategy
    {
        private static readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>Constructor.</summary>
        /// <param name="nextStrategy">Next strategy.</param>
        /// <param name="navigationService">Navigation service.</param>
        /// <param name="registryDataContainerFactory">Registry data container factory.</param>
        /// <param name="updateWallService">Update wall service.</param>
        public UpdateWallLaunchStrategy(
            IApplicationLaunchStrategy nextStrategy,
            INavigationService navigationService,
            IRegistryDataContainerFactory registryDataContainerFactory,
            IUpdateWallService updateWallService)
        {
            NextStrategy = Check.NotNull(nextStrategy, nameof(nextStrategy));
            NavigationService = Check.NotNull(navigationService, nameof(navigationService));
            RegistryDataContainerFactory = Check.NotNull(registryDataContainerFactory, nameof(registryDataContainerFactory));
            UpdateWallService = Check.NotNull(updateWallService, nameof(updateWallService));
        }

        private IApplicationLaunchStrategy NextStrategy { get; }

        private INavigationService NavigationService { get; }

        private IRegistryDataContainerFactory RegistryDataContainerFactory { get; }

        private IUpdateWallService UpdateWallService { get; }

        /// <summary>Executes the strategy.</summary>
        public void Execute()
        {
            // The trace records on every call that this step ran.
            Logger.Trace(nameof(Execute));

            // The flag is read once per call, and it alone decides whether the chain continues
            // from here.
            if (UpdateWallService.IsUpdateWallRequested)
            {
                // No navigation parameters are passed, and nothing in this class resumes the chain
                // after the view is shown.
                NavigationService.Navigate(RegionName.Popup, nameof(LocalUpdateWallView), parameters: null);
            }
            else
            {
                ExecuteNextStrategy();
            }
        }

        /// <summary>
        /// This hands control to the next strategy in the chain and is called only when no update
        /// wall is requested.
        /// </summary>
        private void ExecuteNextStrategy()
        {
            NextStrategy.Execute();
        }
    }
}
