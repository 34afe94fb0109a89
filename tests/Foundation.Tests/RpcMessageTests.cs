/*
 * Round-trips query, response and callback messages through DataContractSerializer, declared as
 * their base types and given the known types that KnownTypesHelper finds for the command-query and
 * callback channels. Each test checks that the concrete type survives and that its key values come
 * back unchanged.
 */
using System.Runtime.Serialization;
using Foundation.Common.Location;
using Foundation.Rpc;
using Foundation.Vpn;
using Vpn.Common.Rpc.Callbacks;
using Vpn.Common.Rpc.Queries;
using Xunit;

namespace Foundation.Tests;

public class RpcMessageTests
{
    [Fact]
    public void QueryAndResponsePassTheSerializerWithTheFoundKnownTypes()
    {
        var installed = new DateTimeOffset(2024, 5, 1, 12, 0, 0, TimeSpan.FromHours(2));
        Query query = new VirtualLocationQuery();
        Response installation = new InstallationTimeResponse { InstalledTimed = installed };
        Response locations = new VirtualLocationResponse { Locations = [new SDKVpnLocation(), new SDKVpnLocation()] };
        // The serializer is built for the base type. A derived message that is missing from these
        // known types would fail to serialize.
        var knownTypes = KnownTypesHelper.EnumerateCommandQueryKnownTypes(typeof(ICommandQueryChannel));

        Assert.IsType<VirtualLocationQuery>(RoundTrip(query, knownTypes));
        var installationBack = Assert.IsType<InstallationTimeResponse>(RoundTrip(installation, knownTypes));
        // The offset is checked on its own, because DateTimeOffset equality compares only the
        // instant and would pass even if the +02:00 offset were lost.
        Assert.Equal(installed.Offset, installationBack.InstalledTimed.Offset);
        Assert.Equal(installed, installationBack.InstalledTimed);
        Assert.Equal(2, Assert.IsType<VirtualLocationResponse>(RoundTrip(locations, knownTypes)).Locations.Count());
        Callback changed = new VirtualLocationChangedCallback { VpnLocation = new VpnLocation("us", ["usny", "usca"]) };
        // Callbacks take their known types from the callback channel, not from the command-query
        // list.
        var changedBack = Assert.IsType<VirtualLocationChangedCallback>(RoundTrip(changed, KnownTypesHelper.EnumerateCallbackKnownTypes(typeof(ICallbackChannel))));
        Assert.Equal(["usny", "usca"], changedBack.VpnLocation.SubLocations.Select(location => location.Code));
    }

    private static T RoundTrip<T>(T message, IEnumerable<Type> knownTypes)
    {
        // T is the static type at each call site (Query, Response or Callback), so the known types
        // are what let the derived message through.
        var serializer = new DataContractSerializer(typeof(T), knownTypes);
        using var stream = new MemoryStream();
        serializer.WriteObject(stream, message);
        stream.Position = 0;
        return (T)serializer.ReadObject(stream)!;
    }
}
