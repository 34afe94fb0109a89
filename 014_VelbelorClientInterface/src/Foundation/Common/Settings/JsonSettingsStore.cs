// Written for the client's settings (no file held a store): named values kept in one JSON file (the
// client's settings.json under the user's local application data), written on each change.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Foundation.Common.Settings
{
    public sealed class JsonSettingsStore
    {
        private readonly string path;
        /// <summary>
        /// The lock serializes reads of the JSON object with updates and file writes.
        /// </summary>
        private readonly object gate = new object();
        private readonly JObject values;

        public JsonSettingsStore(string path)
        {
            this.path = path;
            // The file is read only once, here; JObject.Parse throws on text that is not a JSON
            // object. A missing file starts empty and is created by the first Set.
            values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        public bool TryGet<T>(string key, out T value)
        {
            lock (gate)
            {
                // A key stored as JSON null counts as absent, so the setting falls back to its
                // default.
                if (values.TryGetValue(key, out JToken token) && token.Type != JTokenType.Null)
                {
                    value = token.ToObject<T>();
                    return true;
                }
            }

            value = default;
            return false;
        }

        public void Set<T>(string key, T value)
        {
            lock (gate)
            {
                // Every Set rewrites the whole file, creating its folder first in case it does not
                // exist yet.
                values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, values.ToString(Formatting.Indented));
            }
        }

        /// <summary>A setting kept under the key, with the value it has before it is first set.</summary>
        public ISetting<T> Setting<T>(string key, T defaultValue = default) => new StoredSetting<T>(this, key, defaultValue);

        private sealed class StoredSetting<T> : ISetting<T>
        {
            private readonly JsonSettingsStore store;
            private readonly string key;
            private readonly T defaultValue;

            public StoredSetting(JsonSettingsStore store, string key, T defaultValue)
            {
                this.store = store;
                this.key = key;
                this.defaultValue = defaultValue;
            }

            public event EventHandler<ValueEventArgs<T>> ValueChanged;

            public T Value
            {
                get => store.TryGet(key, out T value) ? value : defaultValue;
                set
                {
                    // The comparison is against the effective value, including the default. For
                    // example, with the key unset and a default of false, setting false writes
                    // nothing and raises no event.
                    if (Equals(Value, value))
                    {
                        return;
                    }

                    store.Set(key, value);
                    // The event is raised after the value is stored and outside the store's lock.
                    ValueChanged?.Invoke(this, new ValueEventArgs<T>(value));
                }
            }
        }
    }
}
