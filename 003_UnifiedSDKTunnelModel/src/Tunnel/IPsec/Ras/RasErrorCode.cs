namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras;

/// <summary>
/// Defines RAS error codes.
/// </summary>
/// <remarks>
/// Reference :<see href="https://msdn.microsoft.com/en-us/library/windows/desktop/aa377519(v=vs.85).aspx"/>
/// </remarks>
internal static class RasErrorCode
{
    /// <summary>
    /// RAS errors are offsets from this base, so ErrorNoConnection is 600 + 68 = 668, while
    /// ErrorInvalidHandle (6) is a general system code outside that range.
    /// </summary>
    private const int RASBASE = 600;

    /// <summary>
    /// The function does not have an error code to return.
    /// </summary>
    public const int Success = 0;

    /// <summary>
    /// The handle is not valid.
    /// </summary>
    public const int ErrorInvalidHandle = 6;

    /// <summary>
    /// The buffer provided is too small to hold valid return data.
    /// </summary>
    public const int ErrorBufferTooSmall = 603;

    /// <summary>
    /// No connection exists corresponding to the specified hConnection.
    /// </summary>
    public const int ErrorNoConnection = RASBASE + 68;
}
