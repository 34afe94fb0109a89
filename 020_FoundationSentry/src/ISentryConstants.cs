/*
 * Declares a public contract supplying three read-only strings: a DSN public key, a project id and
 * an address.
 */
namespace Foundation.Sentry
{
    public interface ISentryConstants
    {
        string DsnPublicKey { get; }
        string ProjectId { get; }
        string Address { get; }
    }
}
