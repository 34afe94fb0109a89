/*
 * Carries a single process path string for a Firewall request.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Firewall
{
    [Serializable]
    public class ProcessRequest
    {
        public string ProcessPath { get; set; }

        public ProcessRequest() { }
    }
}
