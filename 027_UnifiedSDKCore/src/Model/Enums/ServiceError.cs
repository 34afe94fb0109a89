/*
 * Names failure kinds for service operations; None, as zero, means no error and is the default
 * value.
 */
namespace UnifiedSDK.Core.Model.Enums
{
    public enum ServiceError
    {
        None,
        UnknownProblem,
        ServiceCannotBeStarted,
        ServiceTcpClientNotConnected,
        GuiApplicationError,
        BackendApiException,
        NotAuthorized,
        OptimalLocationDisabled,
        PreviousConnectionNotFinished,
        AlreadyConnected,
        NotSupported,
        ServiceNotInitialized,
        Timeout,
        BadRequest
    }
}
