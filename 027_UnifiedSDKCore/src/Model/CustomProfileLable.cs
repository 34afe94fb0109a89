/*
 * Serializable holder for one description string, used as CustomProfile's label.
 */
using System;

namespace UnifiedSDK.Core.Model
{
    [Serializable()]
    public class CustomProfileLable
    {
        public CustomProfileLable()
        {
        }

        public string Description { get; set; }
    }
}
