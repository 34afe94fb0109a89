/*
 * Serializable data holder for a location's name, description and status text, plus a Label with
 * its geographic parts.
 */
using System;

namespace UnifiedSDK.Core.Model
{
    [Serializable()]
    public class Location
    {
        public Location()
        {
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Status { get; set; }

        public Label Labels { get; set; }
    }
}
