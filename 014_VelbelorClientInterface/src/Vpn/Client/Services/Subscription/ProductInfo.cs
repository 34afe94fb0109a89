// Written for the callers in 014 (no file held it): a purchasable plan.
namespace Vpn.Client.Services.Subscription
{
    public class ProductInfo
    {
        public string Id { get; init; }

        public int BatchId { get; init; }

        public int DurationMonths { get; init; }

        public string PricePerMonth { get; init; }

        public string PriceTotal { get; init; }

        public bool IsOptionTrial { get; init; }

        public int OptionTrialDurationDays { get; init; }

        public string SavePercent { get; init; }
    }
}
