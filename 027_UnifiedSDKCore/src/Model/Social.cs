/*
 * Serializable wrapper holding a Firebase object, referenced by Subscriber.Social.
 */
using Newtonsoft.Json;

namespace UnifiedSDK.Core.Model;

[System.Serializable]
public class Social
{
    public Firebase Firebase { get; set; }
}
