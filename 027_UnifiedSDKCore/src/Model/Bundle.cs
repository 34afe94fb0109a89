/*
 * Serializable data holder for a bundle's identifier, name, and its device and session limit
 * counts.
 */
using System;

namespace UnifiedSDK.Core.Model
{
    [Serializable()]
    public class Bundle
    {
        public Bundle()
        {
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public int DeviceLimit { get; set; }

        public int SessionLimit { get; set; }
    }
}
