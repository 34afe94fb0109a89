/*
 * Bit flags choosing which service events apply; combine them with bitwise OR.
 */
using System;

namespace UnifiedSDK.Core.Model.Enums
{
    [Flags]
    public enum ServiceEvents
    {
        None = 0,

        /// <summary>
        /// Equals 15, the four basic flags.
        /// </summary>
        Default = StateChanged | ErrorOccurred | TrafficChanged | ProcessExited,

        /// <summary>
        /// Totals 511, so it holds all nine single flags.
        /// </summary>
        HydraEvents = HydraProcessExiting | HydraUnsafeBlockedResource | HydraFireshieldDomainBlocked | HydraSocketCreated | HydraSocketClosed | Default,

        /// <summary>
        /// Same value as Default.
        /// </summary>
        OpenVpnEvents = Default,

        StateChanged = 1,

        ErrorOccurred = 2,

        TrafficChanged = 4,

        ProcessExited = 8,

        HydraProcessExiting = 16,

        HydraUnsafeBlockedResource = 32,

        HydraFireshieldDomainBlocked = 64,

        HydraSocketCreated = 128,

        HydraSocketClosed = 256
    }
}
