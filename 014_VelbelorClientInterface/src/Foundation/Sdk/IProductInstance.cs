// Written for the callers in 014 (no file held it): the installed product: its name, version,
// release label and this device's hash.
using System;

namespace Foundation.Sdk
{
    public interface IProductInstance
    {
        string DisplayName { get; }

        Version Version { get; }

        string Release { get; }

        Lazy<string> DeviceHash { get; }
    }
}
