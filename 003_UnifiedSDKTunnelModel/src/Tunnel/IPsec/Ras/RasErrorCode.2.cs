// ReSharper disable InconsistentNaming
namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras
{
    internal static class RasErrorCode
    {
        private const int RASBASE = 600;

        public const int Success = 0;

        public const int ErrorInvalidHandle = 6;
        public const int ErrorBufferTooSmall = 603;
        /// <summary>
        /// Derived from RASBASE, so 600 + 68 gives 671; the other codes are literals.
        /// </summary>
        public const int ErrorNoConnection = RASBASE + 68;
    }
}
