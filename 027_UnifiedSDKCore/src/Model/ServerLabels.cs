/*
 * Serializable location labels for a server: city, country and state.
 */
using Newtonsoft.Json;

namespace UnifiedSDK.Core.Model;

[System.Serializable]
public class ServerLabels
{
    public string City { get; set; }
    public string Country { get; set; }
    public string State { get; set; }
}
