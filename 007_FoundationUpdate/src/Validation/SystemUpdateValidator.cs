/*
 * Reports the OS as supported exactly when FrameworkSupportProvider.IsNet48Supported returns true.
 */
using Foundation.Common.FrameworkSupport;

namespace Foundation.Update.Validation
{
    internal class SystemUpdateValidator : ISystemUpdateValidator
    {
        public bool IsOsSupported() => FrameworkSupportProvider.IsNet48Supported();
    }
}
