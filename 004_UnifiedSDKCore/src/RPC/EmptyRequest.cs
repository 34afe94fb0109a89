/*
 * Request with no fields; the Empty property returns a new instance on every read.
 */
using System;

namespace UnifiedSDK.Core.RPC
{
    [Serializable]
    public class EmptyRequest
    {
        public static EmptyRequest Empty
        {
            get
            {
                return new EmptyRequest();
            }
        }
    }
}
