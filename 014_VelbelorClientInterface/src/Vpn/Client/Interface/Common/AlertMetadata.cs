// Written for the callers in 014 (no file held it): an alert's message and where it came from.
using Vpn.Client.Services.Dialogs;

namespace Vpn.Client.Interface.Common
{
    public class AlertMetadata
    {
        public AlertMetadata(string message, string placement)
        {
            Message = message;
            Placement = placement;
        }

        public string Message { get; }

        public string Placement { get; }
    }

    public static class AlertServiceExtensions
    {
        public static void ShowError(this IAlertService alertService, AlertMetadata metadata) =>
            alertService.ShowError(metadata.Message, metadata.Placement);
    }
}
