/*
 * Holds the replies to the Fireshield namespace's methods, one property per method name. A caller
 * fills it through IItem.Assign, which sends each named value to its property. With
 * Newtonsoft.Json, the NullValueHandling.Ignore attributes leave properties that were never
 * assigned out of the JSON.
 */
using System;
using Newtonsoft.Json;
using UnifiedSDK.Core.RPC;

namespace UnifiedSDK.Core.RPC.Fireshield;

/// <summary>
/// Represents the data structure of a response from any of the Wrapper's methods under the Fireshield namespace.
/// </summary>
[Serializable]
public sealed class FireshieldResponse : IItem
{
    /// <summary>Response of a "Fireshield.Enable" method.</summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public MethodResponse Enable { get; set; }

    /// <summary>Response of a "Fireshield.Disable" method.</summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public MethodResponse Disable { get; set; }

    /// <summary>Response of a "Fireshield.BuildFireshieldConfig" method.</summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public MethodResponse BuildFireshieldConfig { get; set; }

    /// <summary>Response of a "Fireshield.ApplyCustomFireshieldConfig" method.</summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public MethodResponse ApplyCustomFireshieldConfig { get; set; }

    /// <summary>Response of a "Fireshield.CreateCategoriesFile" method.</summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public MethodResponse CreateCategoriesFile { get; set; }

    /// <summary>Response of a "Fireshield.CreateCategoryRulesFile" method.</summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public MethodResponse CreateCategoryRulesFile { get; set; }

    /// <summary>Response of a "Fireshield.DeleteFireshieldConfig" method.</summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public MethodResponse DeleteFireshieldConfig { get; set; }

    /// <summary>Response of a "Fireshield.GetCurrentFireshieldConfig" method.</summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public GetCurrentFireshieldConfigResponse GetCurrentFireshieldConfig { get; set; }

    /// <summary>
    /// Implemented explicitly, so it can be called only through an IItem reference, not on a
    /// FireshieldResponse variable.
    /// </summary>
    void IItem.Assign(string name, object value)
    {
        // The string switch is case-sensitive and ordinal: "Enable" sets Enable, but "enable"
        // falls to default and throws.
        switch(name)
        {
            case nameof(Enable):
                // The as-cast yields null when the value is not a MethodResponse, so a wrong type
                // clears the property instead of throwing. A GetCurrentFireshieldConfigResponse is
                // itself a MethodResponse, so it is accepted here as well.
                Enable = value as MethodResponse;
                break;

            case nameof(Disable):
                Disable = value as MethodResponse;
                break;

            case nameof(BuildFireshieldConfig):
                BuildFireshieldConfig = value as MethodResponse;
                break;

            case nameof(ApplyCustomFireshieldConfig):
                ApplyCustomFireshieldConfig = value as MethodResponse;
                break;

            case nameof(CreateCategoriesFile):
                CreateCategoriesFile = value as MethodResponse;
                break;

            case nameof(CreateCategoryRulesFile):
                CreateCategoryRulesFile = value as MethodResponse;
                break;

            case nameof(GetCurrentFireshieldConfig):
                // This case needs the derived type: a plain MethodResponse fails the cast and
                // leaves this property null.
                GetCurrentFireshieldConfig = value as GetCurrentFireshieldConfigResponse;
                break;

            case nameof(DeleteFireshieldConfig):
                DeleteFireshieldConfig = value as MethodResponse;
                break;

            default:
                // Any name outside the eight cases throws, with "name" as the ParamName of the
                // ArgumentException.
                throw new ArgumentException($"Method {name} not valid for Fireshield namspace", "name");
        }
    }
}
