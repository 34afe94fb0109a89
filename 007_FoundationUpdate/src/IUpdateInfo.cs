/*
 * Describes one published update: its version, criticality and force flags, expected size and
 * hash, download URLs and timing spans, with equality between instances.
 */
using System;
using System.Collections.Generic;

namespace Foundation.Update;

public interface IUpdateInfo : IEquatable<IUpdateInfo>
{
    bool IsCritical { get; }

    bool IsForce { get; }

    Version Version { get; }

    int Size { get; }

    string Hash { get; }

    IReadOnlyCollection<Uri> Urls { get; }

    TimeSpan InstallTimeAbstinence { get; }

    TimeSpan UpdateTimeAbstinence { get; }
}
