// Written for the callers in 014 (no file held it): a message of the payment page ("plan", "customer_portal",
// "manual"), read from its JSON.
namespace Velbelor.Client.Interface.Common
{
    public sealed class StripeResponse
    {
        public bool Success { get; set; }

        public string Action { get; set; }
    }
}
