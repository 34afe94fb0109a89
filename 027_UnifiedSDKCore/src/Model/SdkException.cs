/*
 * Exception type carrying a RootResponse, exposed read-only through Response.
 */
using UnifiedSDK.Core.RPC;
using System;

namespace UnifiedSDK.Core.Model;

[System.Serializable]
public class SdkException : Exception
{
    public RootResponse Response { get => _response; }
    private readonly RootResponse _response;
}
