/*
 * Base for typed views over a Newtonsoft JObject. Derived classes read named properties through
 * these helpers, and arrays come back as ConfigArray views over the same JArray inside Source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnifiedSDK.Tunnel.Model.Configuration;

public abstract class ConfigPropertyBase
{
    protected ConfigPropertyBase()
    {
        this.Source = new JObject();
    }

    protected ConfigPropertyBase(JObject source)
    {
        this.Source = source;
    }

    protected ConfigPropertyBase(string source)
    {
        this.Source = JObject.Parse(source);
    }

    internal JObject Source { get; }

    /// <summary>
    /// A ConfigArray gives back its own Source array; any other sequence becomes a new JArray in
    /// which each item goes through JToken.FromObject and null items stay as null entries.
    /// </summary>
    public static JArray ToJson<T>(IEnumerable<T> source)
    {
        if (source == null)
        {
            return null;
        }

        if (source is ConfigArray configArray)
        {
            return configArray.Source;
        }

        object[] items = source.Select(p => p != null ? JToken.FromObject(p) : null).ToArray();
        return new JArray(items);
    }

    protected T GetObject<T>(string name)
        where T : ConfigPropertyBase
    {
        var token = this.Source[name];
        if (token == null)
        {
            return default;
        }

        // Any other token, a JSON null or a number included, is replaced in Source by an empty
        // JObject, so this getter can change the document.
        if (token is JObject)
        {
            return Activator.CreateInstance(typeof(T), token) as T;
        }

        var value = new JObject();
        this.Source[name] = value;
        return Activator.CreateInstance(typeof(T), value) as T;
    }

    protected IConfigArray<T> GetArray<T>(string name)
        where T : ConfigPropertyBase
    {
        var token = this.Source[name];
        if (token == null)
        {
            return null;
        }

        // A value such as "x": 5 throws FormatException with the message Property 'x' is not array
        // but Integer.
        var array = token as JArray ?? throw new FormatException($"Property '{name}' is not array but {token.Type}.");
        return new ConfigArray<T>(array);
    }

    protected IConfigArray<string> GetStringArray(string name)
    {
        return this.GetArrayCore<string>(name);
    }

    protected IConfigArray<int> GetIntArray(string name)
    {
        return this.GetArrayCore<int>(name);
    }

    /// <summary>
    /// A missing property gives default, for example 0 for int; a property that is present is
    /// converted by JToken.Value&lt;T&gt;.
    /// </summary>
    protected T GetValue<T>(string name)
    {
        var token = this.Source[name];
        if (token == null)
        {
            return default;
        }

        return token.Value<T>();
    }

    private ConfigArray<T> GetArrayCore<T>(string name)
    {
        var token = this.Source[name];
        if (token == null)
        {
            return null;
        }

        var array = token as JArray ?? throw new FormatException($"Property '{name}' is not array but {token.Type}.");
        return new ConfigArray<T>(array);
    }
}
