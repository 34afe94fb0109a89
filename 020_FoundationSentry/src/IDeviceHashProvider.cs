/*
 * Declares a contract exposing one read-only string value, which implementers supply.
 */
namespace Foundation.Sentry
{
    interface IDeviceHashProvider
    {
        string Value { get; }
    }
}
