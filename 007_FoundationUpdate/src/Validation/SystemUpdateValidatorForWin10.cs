/*
 * Treats an OS as supported when its major version is at least 10 and its build number is at least
 * 14393. It checks either the running system or an OperatingSystem passed in.
 */
using System;

namespace Foundation.Update.Validation
{
    internal class SystemUpdateValidatorForWin10 : ISystemUpdateValidator
    {
        private readonly OperatingSystem _destinationOs;

        /// <summary>
        ///     Use destination operating system from env
        /// </summary>
        public SystemUpdateValidatorForWin10()
        {
            _destinationOs = Environment.OSVersion;
        }

        /// <summary>
        /// A null argument falls back to Environment.OSVersion.
        /// </summary>
        public SystemUpdateValidatorForWin10(OperatingSystem? destOperatingSystem = null)
        {
            _destinationOs = Environment.OSVersion;
            if (destOperatingSystem != null) _destinationOs = destOperatingSystem;
        }

        public bool IsOsSupported()
        {
            if (_destinationOs == null) return false;
            // For example, 10.0.19045 passes, 10.0.10586 fails on the build number, and 6.3.9600
            // fails on the major version.
            return _destinationOs.Version.Major >= 10 && _destinationOs.Version.Build >= 14_393;
        }
    }
}
