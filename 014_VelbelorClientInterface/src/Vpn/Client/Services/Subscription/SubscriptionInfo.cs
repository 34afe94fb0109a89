// Written for the callers in 014 (no file held it).
using System;

namespace Vpn.Client.Services.Subscription
{
    public class SubscriptionInfo
    {
        public UserType UserType { get; init; }

        public bool IsPremium { get; init; }

        public string Email { get; init; }

        public int LinkedDevices { get; init; }

        public int MaxDevices { get; init; }

        public DateTime ExpirationDate { get; init; }
    }
}
