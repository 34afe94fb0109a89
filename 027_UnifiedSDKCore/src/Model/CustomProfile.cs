/*
 * Serializable holder pairing a profile name with one CustomProfileLable label object.
 */
using System;

namespace UnifiedSDK.Core.Model
{
    [Serializable()]
    public class CustomProfile
    {
        public CustomProfile()
        {
        }

        public string Name { get; set; }

        public CustomProfileLable Labels { get; set; }
    }
}
