/*
 * Loads a JSON arguments file into a new configuration object of type TConfiguration.
 * LoadFromJsonFile sets up serializer options holding two converters: one that reads enums from
 * their string names, and one for the configuration type itself. That second converter builds a
 * case-insensitive map from the name and aliases of each property marked with
 * CommandLineKeyAttribute. It then fills a fresh instance by looking up each JSON key in that map.
 * Keys not in the map assign nothing, so properties without the attribute cannot be set from the
 * file.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnifiedSDK.Service.CommandLine
{
    static class ArgumentsFileLoader
    {
        public static TConfiguration LoadFromJsonFile<TConfiguration>(string filePath) where TConfiguration : new()
        {
            // Checking up front gives a FileNotFoundException that names the path.
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("Arguments file not found: " + filePath);
            }

            string json = File.ReadAllText(filePath);

            // The converter for TConfiguration is created here, and its constructor builds the key
            // map, so a duplicate key throws InvalidOperationException before any JSON is parsed.
            // Property values are later read with these same options, so enum properties accept
            // names as well as numbers.
            JsonSerializerOptions options = new()
            {
                Converters =
                {
                    new JsonStringEnumConverter(),
                    new CommandLineConfigurationJsonConverter<TConfiguration>()
                },
                PropertyNameCaseInsensitive = true,
                AllowTrailingCommas = true,
                PropertyNamingPolicy = new CommandLineConfigurationNamingPolicy(),
            };
            TConfiguration? deserialized = JsonSerializer.Deserialize<TConfiguration>(json, options);
            // A null result, such as a document that is only the JSON literal null, becomes a
            // JsonException, so callers never receive null.
            return deserialized ?? throw new JsonException("Failed to deserialize arguments file.");
        }

        /// <summary>
        /// Keeps CLR property names unchanged instead of applying a casing policy.
        /// </summary>
        class CommandLineConfigurationNamingPolicy : JsonNamingPolicy
        {
            public override string ConvertName(string name) => name;
        }

        class CommandLineConfigurationJsonConverter<T> : JsonConverter<T> where T : new()
        {
            /// <summary>
            /// Case-insensitive keys make "Port", "port" and "PORT" resolve to the same property.
            /// </summary>
            private readonly Dictionary<string, PropertyInfo> propertiesLookup = new(StringComparer.OrdinalIgnoreCase);

            public CommandLineConfigurationJsonConverter()
            {
                BuildPropertiesLookup();
            }

            /// <summary>
            /// Expects one JSON object. It reads key/value pairs until the matching EndObject and
            /// returns the filled instance.
            /// </summary>
            public override T Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException();
                }

                T target = new();

                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType.EndObject)
                    {
                        return target;
                    }

                    if (reader.TokenType != JsonTokenType.PropertyName)
                    {
                        throw new JsonException();
                    }

                    string? propertyName = reader.GetString();
                    // Moves from the property-name token onto its value, so the nested Deserialize
                    // call starts at the value.
                    reader.Read();

                    if (propertiesLookup.TryGetValue(propertyName, out PropertyInfo? property))
                    {
                        object? deserialized;
                        try
                        {
                            // Any failure is rethrown as a JsonException that names the offending
                            // key and keeps the cause as the inner exception.
                            deserialized = JsonSerializer.Deserialize(ref reader, property.PropertyType, options);
                        }
                        catch (Exception exception)
                        {
                            throw new JsonException("Could not deserialize property: " + propertyName, exception);
                        }
                        property.SetValue(target, deserialized);
                    }
                }

                // Reached only when the input ends before the object's closing brace.
                throw new JsonException();
            }

            public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
            {
                JsonSerializer.Serialize(writer, value, options);
            }

            private void BuildPropertiesLookup()
            {
                // Rejects a second registration of the same key, compared case-insensitively.
                // Example: two properties that both use alias "v" make construction throw.
                void AddKey(string key, PropertyInfo value)
                {
                    if (propertiesLookup.ContainsKey(key))
                    {
                        throw new InvalidOperationException($"Command line switch '{key}' is already used by other property of {typeof(T).Name} class.");
                    }

                    propertiesLookup.Add(key, value);
                }

                foreach (PropertyInfo property in typeof(T).GetProperties())
                {
                    CommandLineKeyAttribute? commandLineKey = property.GetCustomAttribute<CommandLineKeyAttribute>();
                    if (commandLineKey is not null)
                    {
                        // Each attributed property is reachable by its own name and by every
                        // alias. For example, a property Port with alias "p" gets the keys "Port"
                        // and "p".
                        AddKey(property.Name, property);
                        foreach (string alias in commandLineKey.Aliases)
                        {
                            AddKey(alias, property);
                        }
                    }
                }
            }
        }
    }
}
