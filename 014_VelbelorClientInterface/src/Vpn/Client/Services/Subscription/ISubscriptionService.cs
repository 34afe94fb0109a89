// Written for the callers in 014 (no file held it): the user's subscription; UpdateSubscriptionInfo asks the backend again,
// UpdateSubscriptionConfiguration reloads the plans offered.
using System;
using System.Threading.Tasks;

namespace Vpn.Client.Services.Subscription
{
    public interface ISubscriptionService
    {
        SubscriptionInfo SubscriptionInfo { get; }

        event EventHandler<SubscriptionChangedEventArgs> SubscriptionInfoChanged;

        Task UpdateSubscriptionInfo();

        void UpdateSubscriptionConfiguration();
    }
}
