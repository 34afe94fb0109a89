/*
 * Provides a fixed fallback list of four subscription products, monthly and yearly plans each in a
 * plain and a trial variant, exposed read-only.
 */
using System.Collections.Generic;
using Vpn.Client.Services.Subscription;

namespace Velbelor.Client.Interface.Services
{
    public class VelbelorDefaultProductsProvider : IDefaultProductsProvider
    {
        /// <summary>
        /// The array is built once per provider instance, and every read of DefaultProducts returns
        /// that same object.
        /// </summary>
        readonly IReadOnlyCollection<ProductInfo> defaultProducts = new[]
        {
            new ProductInfo
            {
                // Prices and savings are strings, not numbers; for example, the yearly plan's
                // 14.99 over 12 months is about 1.249, stored as 1.25, and 1 - 1.25/9.99 is about
                // 0.875, stored as 87. Monthly entries leave SavePercent empty, and non-trial
                // entries set zero trial days.
                Id = "app.vpn.client.plans.6m.week",
                BatchId = 2398,
                DurationMonths = 1,
                PricePerMonth = "9.99",
                PriceTotal = "9.99",
                IsOptionTrial = false,
                OptionTrialDurationDays = 0,
                SavePercent = string.Empty
            },
            new ProductInfo
            {
                Id = "app.vpn.client.plans.12m.year",
                BatchId = 2396,
                DurationMonths = 12,
                PricePerMonth = "1.25",
                PriceTotal = "14.99",
                IsOptionTrial = false,
                OptionTrialDurationDays = 0,
                SavePercent = "87"
            },
            new ProductInfo
            {
                Id = "app.vpn.client.plans.6m.trial_week_7",
                BatchId = 2397,
                DurationMonths = 1,
                PricePerMonth = "9.99",
                PriceTotal = "9.99",
                IsOptionTrial = true,
                OptionTrialDurationDays = 7,
                SavePercent = string.Empty
            },
            new ProductInfo
            {
                Id = "app.vpn.client.plans.12m.trial_week_14",
                BatchId = 2396,
                DurationMonths = 12,
                PricePerMonth = "1.25",
                PriceTotal = "14.99",
                IsOptionTrial = true,
                OptionTrialDurationDays = 14,
                SavePercent = "87"
            }
        };

        public IReadOnlyCollection<ProductInfo> DefaultProducts { get => defaultProducts; }
    }
}
