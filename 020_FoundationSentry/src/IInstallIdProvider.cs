/*
 * Declares a public contract exposing one read-only Guid; its source and lifetime are left to
 * implementers.
 */
using System;

namespace Foundation.Sentry
{
    public interface IInstallIdProvider
    {
        Guid InstallId { get; }
    }
}
