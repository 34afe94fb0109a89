/*
 * Result of a config fetch: a MethodResponse that also carries the fetched Config list.
 */
using System;
using System.Collections.Generic;
using UnifiedSDK.Core.Model.Configuration;

namespace UnifiedSDK.Core.RPC.Configuration
{
    [Serializable]
    public class FetchConfigsResponse : MethodResponse
    {
        public FetchConfigsResponse()
        {
        }

        public FetchConfigsResponse(MethodResponse response) : base(response)
        {
        }

        /// <summary>
        /// Starts as null, so check it before iterating.
        /// </summary>
        public List<Config> Configs { get; set; } = null;
    }
}
