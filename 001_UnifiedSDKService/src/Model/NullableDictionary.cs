/*
 * Dictionary whose indexer returns default(TValue) for a missing key instead of throwing.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace UnifiedSDK.Service.Model;

internal class NullableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
    /// <summary>
    /// Hides the base indexer rather than overriding it, so code holding this as Dictionary or
    /// IDictionary still gets KeyNotFoundException.
    /// </summary>
    public new TValue this[TKey key]
    {
        get
        {
            this.TryGetValue(key, out var ret);
            return ret ?? default;
        }
        set
        {
            if (base.ContainsKey(key))
            {
                base[key] = value;
            }
            else
            {
                base.Add(key, value);
            }
        }
    }
}
