// Stand-in for the purchase and subscription backend (billing) of the Velbelor client (014), which
// is in no file: nothing is ever paid, so the user type is Free and no plan is premium; the user is
// signed in while the device is linked (client settings), and the e-mail is the one it was linked
// with; the plans offered are the client's default products. Compiled into Velbelor.Client.Interface.
using System;
using System.Linq;
using System.Threading.Tasks;
using Foundation.Common;
using NLog;
using Vpn.Client.Services.Linking;
using Vpn.Client.Services.Settings;

namespace Vpn.Client.Services.Subscription
{
    public sealed class SubscriptionService : IUserService, ISubscriptionService
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly ISettingsService settings;
        private readonly IDefaultProductsProvider defaultProductsProvider;

        public SubscriptionService(ISettingsService settings, IDefaultProductsProvider defaultProductsProvider)
        {
            this.settings = settings;
            this.defaultProductsProvider = defaultProductsProvider;
            settings.LinkingStatus.ValueChanged += (sender, e) =>
            {
                SignedInChanged?.Invoke(this, new ValueEventArgs<bool>(SignedIn));
                SubscriptionInfoChanged?.Invoke(this, new SubscriptionChangedEventArgs(SubscriptionInfo, isUserChanged: true, isUserTypeChanged: false, isSignedInChanged: true));
            };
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
            LinkedDevices = SignedIn ? 1 : 0,
            MaxDevices = 1,
            ExpirationDate = DateTime.MinValue,
        };

        public Task UpdateSubscriptionInfo()
        {
            SubscriptionInfoChanged?.Invoke(this, new SubscriptionChangedEventArgs(SubscriptionInfo, isUserChanged: false, isUserTypeChanged: false, isSignedInChanged: false));
            return Task.CompletedTask;
        }

        public void UpdateSubscriptionConfiguration() =>
            Logger.Info("No purchase backend: the plans offered are the default products {0}.", string.Join(", ", defaultProductsProvider.DefaultProducts.Select(product => product.Id)));
    }
}
