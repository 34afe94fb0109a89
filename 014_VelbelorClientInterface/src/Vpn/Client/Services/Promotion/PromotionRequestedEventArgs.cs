// Written for the callers in 014 (no file held it).
using System;

namespace Vpn.Client.Services.Promotion
{
    public class PromotionRequestedEventArgs
    {
        public Promotion Promotion { get; init; }

        public DateTimeOffset TriggerDate { get; init; }
    }
}
