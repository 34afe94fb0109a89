/*
 * Holds two public string constants, each equal to its own name, so callers can share them as
 * compile-time keys.
 */
namespace Foundation.Sentry
{
    public static class WellKnownProperties
    {
        public const string ProcessName = "ProcessName";

        public const string AppLaunchTimestamp = "AppLaunchTimestamp";
    }
}
