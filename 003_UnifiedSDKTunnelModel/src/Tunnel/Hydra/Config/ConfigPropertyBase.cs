/*
 * Base for configuration objects backed by a JObject. Typed getters read named properties straight
 * from Source. Nested objects and arrays come back as wrappers that share the same tokens, so
 * changes made through them write into this object's JSON.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config
{
    public abstract class ConfigPropertyBase
    {
        protected ConfigPropertyBase()
        {
            Source = new JObject();
        }

        protected ConfigPropertyBase(JObject source)
        {
            Source = source;
        }

        protected ConfigPropertyBase(string source)
        {
            Source = JObject.Parse(source);
        }

        internal JObject Source { get; }

        /// <summary>
        /// A ConfigArray hands back its own JArray; any other sequence is serialized item by item
        /// into a new JArray, with null items kept as null entries.
        /// </summary>
        [return: NotNullIfNotNull("source")]
        public static JArray? ToJson<T>(IEnumerable<T>? source)
        {
            if (source == null)
            {
                return null;
            }

            if (source is ConfigArray target)
            {
                return target.Source;
            }

            var items = source.Select(p => (p == null) ? null : Newtonsoft.Json.Linq.JToken.FromObject(p)).ToArray();
            return new JArray(items);
        }

        [return: NotNullIfNotNull("source")]
        protected T? GetObject<T>(string name)
            where T : ConfigPropertyBase
        {
            // A missing property returns null; a JObject is wrapped in place.
            var token = Source[name];
            if (token == null)
            {
                return null;
            }
            if (token is JObject)
            {
                return Activator.CreateInstance(typeof(T), token) as T;
            }
            else
            {
                // Any other token, such as a string or number, is replaced in Source by an empty
                // JObject, so this getter can change the stored JSON and the old value is lost.
                var item = new JObject();
                Source[name] = item;
                return Activator.CreateInstance(typeof(T), item) as T;
            }
        }

        [return: NotNullIfNotNull("source")]
        protected IConfigArray<T>? GetArray<T>(string name)
            where T : ConfigPropertyBase
        {
            // A missing property gives null, a JArray gives a live ConfigArray over it, and any
            // other token type throws FormatException naming the property and the type found.
            var source = Source[name];
            if (source == null)
            {
                return null;
            }

            if (source is JArray target)
            {
                return new ConfigArray<T>(target);
            }
            else
            {
                throw new FormatException($"Property '{name}' is not array but {source.Type}.");
            }
        }

        [return: NotNullIfNotNull("source")]
        protected IConfigArray<string>? GetStringArray(string name) => GetArrayCore<string>(name);

        [return: NotNullIfNotNull("source")]
        protected IConfigArray<int>? GetIntArray(string name) => GetArrayCore<int>(name);

        [return: MaybeNull]
        protected T GetValue<T>(string name)
        {
            // A missing property gives default(T), e.g. 0 for int; a present one goes through
            // Newtonsoft's Value<T> conversion.
            var source = Source[name];
            if (source == null)
            {
                return default;
            }

            return source.Value<T>();
        }

        [return: NotNullIfNotNull("source")]
        private ConfigArray<T>? GetArrayCore<T>(string name)
        {
            var source = Source[name];
            if (source == null)
            {
                return null;
            }

            if (source is not JArray target)
            {
                throw new FormatException($"Property '{name}' is not array but {source.Type}.");
            }

            return new ConfigArray<T>(target);
        }
    }
}
