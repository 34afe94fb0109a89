/*
 * Exposes the installation time and the last update time as offset-aware timestamps.
 */
using System;

namespace Foundation.Update;

public interface IInstallationInfo
{
    DateTimeOffset InstallationTime { get; }

    DateTimeOffset LastUpdateTime { get; }
}
