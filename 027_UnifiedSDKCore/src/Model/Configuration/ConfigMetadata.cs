/*
 * Serializable metadata attached to a Config entry, holding a version string and a list of IDs.
 */
using System.Collections.Generic;

namespace UnifiedSDK.Core.Model.Configuration
{
    [System.Serializable]
    public class ConfigMetadata
    {
        private string _version;
        private List<string> _ids;

        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
            }
        }

        public List<string> IDs
        {
            get
            {
                return _ids;
            }
            // Stores the caller's list reference itself, so later changes the caller makes to that
            // list show through this property. The list is null until set.
            set
            {
                _ids = value;
            }
        }
    }
}
