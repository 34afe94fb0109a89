/*
 * Serializable data holder for a place's city, country and subdivision strings, used by Location.
 */
using System;

namespace UnifiedSDK.Core.Model
{
    [Serializable()]
    public class Label
    {
        public Label()
        {
        }

        public string City { get; set; }

        public string Country { get; set; }

        public string Subdivision { get; set; }
    }
}
