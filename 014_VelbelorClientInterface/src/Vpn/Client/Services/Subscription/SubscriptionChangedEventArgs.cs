// Written for the callers in 014 (no file held it): the new subscription and what changed from the previous one.
using Foundation.Common;

namespace Vpn.Client.Services.Subscription
{
    public class SubscriptionChangedEventArgs : ValueEventArgs<SubscriptionInfo>
    {
        public SubscriptionChangedEventArgs(SubscriptionInfo value, bool isUserChanged, bool isUserTypeChanged, bool isSignedInChanged)
            : base(value)
        {
            IsUserChanged = isUserChanged;
            IsUserTypeChanged = isUserTypeChanged;
            IsSignedInChanged = isSignedInChanged;
        }

        public bool IsUserChanged { get; }

        public bool IsUserTypeChanged { get; }

        public bool IsSignedInChanged { get; }
    }
}
