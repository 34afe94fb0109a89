// Written for the callers in 014 (no file held it): the navigation key under which the reconnect dialog receives the
// action to run when the user confirms (ProtocolsViewModel hands it under this name).
namespace Vpn.Client.Services.Linking
{
    public partial class LinkingService
    {
        public const string DefaultDisconnectCallbackKey = "TrackReconnectDialogUIClick";
    }
}
