/*
 * Serializes as the XML element BlockProcess, reusing the permit-removal request's fields, which
 * the constructor sets to empty strings.
 */
using System;

namespace UnifiedSDK.Core.RPC.Firewall
{
    [System.Xml.Serialization.XmlRoot("BlockProcess")]
    [Serializable]
    public class BlockProcessRequest : RemoveProcessPermitRequest
    {
        public BlockProcessRequest()
        {
            this.ProcessPath = "";
            this.ProcName = "";
        }
    }

}
