// Stand-in for the purchase and subscription backend (billing) of the Velbelor client (014), which
// is in no file: nothing is ever paid, so the user type is Free and no plan is premium; the user is
// signed in while the device is linked (client settings), and the e-mail is the one it was linked
// with; the linked devices and their limit are the backend user's (SDK GetUserInfo, read at start and
// on each update); the plans offered are the client's default products. Compiled into
// Velbelor.Client.Interface.
using System;
using System.Linq;
using System.Threading.Tasks;
using Foundation.Common;
using NLog;
using Vpn.Client.Services.Linking;
using Vpn.Client.Services.Sdk;
using Vpn.Client.Services.Settings;

namespace Vpn.Client.Services.Subscription
{
    public sealed class SubscriptionService : IUserService, ISubscriptionService
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly ISettingsService settings;
        private readonly IDefaultProductsProvider defaultProductsProvider;
        private readonly VpnSession session;
        private int activatedDevices;
        private int devicesLimit;

        public SubscriptionService(ISettingsService settings, IDefaultProductsProvider defaultProductsProvider, VpnSession session)
        {
            this.settings = settings;
            this.defaultProductsProvider = defaultProductsProvider;
            this.session = session;
            settings.LinkingStatus.ValueChanged += (sender, e) =>
            {
                SignedInChanged?.Invoke(this, new ValueEventArgs<bool>(SignedIn));
                SubscriptionInfoChanged?.Invoke(this, new SubscriptionChangedEventArgs(SubscriptionInfo, isUserChanged: true, isUserTypeChanged: false, isSignedInChanged: true));
            };
            Task.Run(UpdateSubscriptionInfo);
        }

        // The user type never changes: nothing is ever paid.
#pragma warning disable CS0067
        public event EventHandler<ValueEventArgs<UserType>> UserTypeChanged;
#pragma warning restore CS0067

        public event EventHandler<ValueEventArgs<bool>> SignedInChanged;

        public event EventHandler<SubscriptionChangedEventArgs> SubscriptionInfoChanged;

        public UserType UserType => UserType.Free;

        public bool SignedIn => settings.LinkingStatus.Value == DeviceLinkingStatus.Linked;

        public SubscriptionInfo SubscriptionInfo => new SubscriptionInfo
        {
            UserType = UserType,
            IsPremium = false,
            Email = settings.UserEmailAddress.Value,
            LinkedDevices = activatedDevices,
            MaxDevices = devicesLimit,
            ExpirationDate = DateTime.MinValue,
        };

        public async Task UpdateSubscriptionInfo()
        {
            try
            {
                var token = await session.GetAccessTokenAsync().ConfigureAwait(false);
                var user = await session.CallAsync(() => session.Sdk.GetUserInfoAsync(token)).ConfigureAwait(false);
                activatedDevices = user.ActivatedDevices;
                devicesLimit = user.DevicesLimit;
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Cannot read the user.");
            }

            SubscriptionInfoChanged?.Invoke(this, new SubscriptionChangedEventArgs(SubscriptionInfo, isUserChanged: false, isUserTypeChanged: false, isSignedInChanged: false));
        }

        public void UpdateSubscriptionConfiguration() =>
            Logger.Info("No purchase backend: the plans offered are the default products {0}.", string.Join(", ", defaultProductsProvider.DefaultProducts.Select(product => product.Id)));
    }
}
