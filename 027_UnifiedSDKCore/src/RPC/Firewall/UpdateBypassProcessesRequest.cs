/*
 * Carries the process list for a bypass update, serialized under the XML root
 * UpdateBypassProcesses.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Firewall
{
    [Serializable]
    [XmlRoot("UpdateBypassProcesses")]
    public class UpdateBypassProcessesRequest
    {
        public List<string> Processes { get; set; }

        public UpdateBypassProcessesRequest() 
        {
            // Starts empty, so entries can be added right after construction.
            Processes = new List<string>();
        }
    }

}
