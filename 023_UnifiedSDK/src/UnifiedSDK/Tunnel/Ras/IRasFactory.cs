/*
 * Declares one factory that creates RAS monitors, dialers, connection providers and phonebooks, so
 * callers get each part without naming a concrete type.
 */
namespace UnifiedSDK.Tunnel.Ras
{
    using System.Collections.Concurrent;
    using System.Collections.Immutable;
    using System.Runtime.CompilerServices;

    using UnifiedSDK;
    using UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras;

    internal interface IRasFactory
    {
        IRasConnectionMonitor CreateConnectionMonitor();

        IRasDialer CreateDialer();

        IRasConnectionProvider CreateConnectionProvider();

        IRasPhonebook CreatePhonebook(string folderName);
    }
}
