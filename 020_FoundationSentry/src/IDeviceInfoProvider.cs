/*
 * Declares a contract exposing one read-only Device model object, which implementers supply.
 */
using Foundation.Sentry.Model;

namespace Foundation.Sentry
{
    interface IDeviceInfoProvider
    {
        Device DeviceInfo { get; }
    }
}
