/*
 * Serializable holder for proxy authorization, type and protocol strings.
 */
using Newtonsoft.Json;

namespace UnifiedSDK.Core.Model;

[System.Serializable]
public class ProxyServerHeaders
{
    public string ProxyAuthorization { get; set; }
    public string Type { get; set; }
    public string Protocol { get; set; }
}
