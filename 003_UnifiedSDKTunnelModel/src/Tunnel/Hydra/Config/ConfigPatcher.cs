/*
 * Applies changes to a HydraConfiguration by editing its underlying JObject in place and returning
 * the same instance. Text patches go through PatchObject, either as plain JSON (PatchConfig) or
 * after base64 and UTF-8 decoding (PatchBase64Config). FindConfigPatch can first pull such a patch
 * out of a larger JSON response by key. PatchMultiHopConfig points the first backend pool and each
 * default route section at the given proxy servers, and PatchFireshieldConfig rebuilds viper's
 * categorization and plugin chain from the fireshield service's settings. The patch methods log
 * and rethrow errors, and return the config unchanged when their input or target section is
 * missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.ExceptionServices;
using System.IO;
using System.ComponentModel;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Configuration;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Fireshield;
using UnifiedSDK.Core.Model;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config
{
    internal static class ConfigPatcher
    {
        /// <summary>
        /// Mutates config.Source and returns the same object, so callers can chain the call or
        /// ignore the return value.
        /// </summary>
        internal static HydraConfiguration PatchConfig(HydraConfiguration config, string patch, ILogger logger)
        {
            PatchObject(config.Source, patch, logger);
            return config;
        }

        /// <summary>
        /// Deep-merges the JSON object in patch into obj. Objects are merged key by key, and a
        /// patch value replaces the value under the same key. With Replace, an array in the patch
        /// replaces the whole array instead of being merged index by index. For example, obj
        /// {"a":[1,2,3],"b":{"x":1}} with patch {"a":[9],"b":{"y":2}} becomes
        /// {"a":[9],"b":{"x":1,"y":2}}. Under Json.NET's default null handling, null values in the
        /// patch are ignored, so a patch cannot delete a key this way.
        /// </summary>
        internal static JObject PatchObject(JObject obj, string patch, ILogger logger)
        {
            try
            {
                // A null or empty patch leaves obj untouched.
                if (string.IsNullOrEmpty(patch)) return obj;

                // Throws if the text is not valid JSON or its root is not an object; the catch
                // below logs and rethrows.
                JObject ob = JObject.Parse(patch);
                obj.Merge(ob, new JsonMergeSettings
                {
                    MergeArrayHandling = MergeArrayHandling.Replace
                });

                return obj;
            }
            catch (Exception e)
            {
                logger?.LogError(e, "An error occurred during Config patching.");
                // Rethrows with the original stack trace kept, so callers see where parsing or
                // merging failed.
                ExceptionDispatchInfo.Capture(e).Throw();
                throw;
            }
        }

        internal static HydraConfiguration PatchMultiHopConfig(HydraConfiguration config, IEnumerable<ProxyServer> proxyServers, ILogger logger)
        {
            try
            {
                // Only the first server is given credentials; it becomes the backend pool's proxy
                // below.
                var backupProxyServer = proxyServers.FirstOrDefault();

                if (backupProxyServer == null)
                {
                    return config;
                }

                // Removes every case-insensitive "Basic " occurrence from the header value,
                // leaving the credential part that is stored as "auth".
                var information = backupProxyServer.Headers.ProxyAuthorization.Replace("Basic ", string.Empty, StringComparison.OrdinalIgnoreCase);

                // The port is converted with the invariant culture; a value that cannot be
                // converted throws into the catch below.
                var prox = new JObject
                {
                    new JProperty("addr", backupProxyServer.Ipv4),
                    new JProperty("port", Convert.ToInt32(backupProxyServer.Port, System.Globalization.CultureInfo.InvariantCulture)),
                    new JProperty("sni", backupProxyServer.Sni),
                    new JProperty("auth", information)
                };

                var pools = config.Modules?.Tranceport?.Backend?.Pools;
                if (pools == null)
                {
                    return config;
                }

                // Only the first backend pool is changed: it receives the proxy object, and its
                // link switches to "evssl_proxy".
                var pool = pools.FirstOrDefault()?.Source;
                if (pool != null)
                {
                    // An existing "proxy" entry is overwritten, so a config that already has a
                    // proxy is accepted. The indexer on the next line then sets the real value.
                    pool["proxy"] = string.Empty;
                    pool["proxy"] = prox;
                    pool["link"] = "evssl_proxy";
                }

                // Returning here still keeps the pool change made above, because the JSON was
                // already edited in place.
                var routes = config.Sd?.Routes?.Default?.Sections;
                if (routes == null)
                {
                    return config;
                }

                // Each non-null default route section gets the same list of all proxy servers,
                // without auth, in the order proxyServers yields them. proxyServers is enumerated
                // again for each section.
                foreach (var se in routes.Select(p => p.Source))
                {
                    if(se == null)
                    {
                        continue;
                    }

                    var proxies = new JArray();
                    foreach (var proxyServer in proxyServers)
                    {
                        var proxy = new JObject
                        {
                            new JProperty("addr", proxyServer.Ipv4),
                            new JProperty("port", Convert.ToInt32(proxyServer.Port, System.Globalization.CultureInfo.InvariantCulture)),
                            new JProperty("sni", proxyServer.Sni)
                        };

                        proxies.Add(proxy);
                    }

                    // As above, an existing "proxies" entry in a section is overwritten.
                    se["proxies"] = string.Empty;
                    se["proxies"] = proxies;
                }

                return config;
            }
            catch (Exception e)
            {
                logger?.LogError(e, "An error occurred during multi hop Config patching.");
                ExceptionDispatchInfo.Capture(e).Throw();
                throw;
            }
        }

        /// <summary>
        /// Decodes patch from base64, reads the bytes as UTF-8 JSON and applies it through
        /// PatchConfig. Invalid base64 throws FormatException, which is logged and rethrown. An
        /// error inside PatchObject is logged both there and here.
        /// </summary>
        internal static HydraConfiguration PatchBase64Config(HydraConfiguration config, string patch, ILogger logger)
        {
            try
            {
                if (string.IsNullOrEmpty(patch)) return config;
                byte[] patchBinary = Convert.FromBase64String(patch);
                var patchString = System.Text.Encoding.UTF8.GetString(patchBinary);
                
                return PatchConfig(config, patchString, logger);
            }
            catch (Exception e)
            {
                logger?.LogError(e, "An error occurred during Config patching.");
                ExceptionDispatchInfo.Capture(e).Throw();
                throw;
            }     
        }

        /// <summary>
        /// Turns the fireshield service's settings into viper's categorization node and a two-step
        /// plugin chain. Nothing changes unless all of these hold: the service returns text, the
        /// viper generic proxy exists, the settings are enabled, the alert page has a domain and
        /// path, there is at least one category, and there is a services list.
        /// </summary>
        internal static HydraConfiguration PatchFireshieldConfig(HydraConfiguration config, FireshieldService fireshield, string fireshieldDataPath, ILogger logger)
        {
            try
            {
                var fireshieldConfiguration = fireshield.GetFireshieldConfig(fillConfig: true);
                if(string.IsNullOrEmpty(fireshieldConfiguration))
                {
                    return config;
                }

                var viperSection = config.Modules?.Viper;
                // GenericProxy is required because its PluginChain is replaced below.
                if (viperSection?.GenericProxy == null)
                {
                    return config;
                }

                var fireshieldConfigModel = new FireshieldConfiguration(fireshieldConfiguration);

                // A null Categories is treated like an empty list, so
                // GenerateCategorizationNode always receives a categories list.
                if (fireshieldConfigModel?.Enabled == false
                    || fireshieldConfigModel?.AlertPage == null
                    || string.IsNullOrEmpty(fireshieldConfigModel?.AlertPage?.Domain)
                    || string.IsNullOrEmpty(fireshieldConfigModel?.AlertPage?.Path)
                    || (fireshieldConfigModel?.Categories?.Count ?? 0) == 0
                    || fireshieldConfigModel?.Services == null)
                {
                    return config;
                }

                // Enabled is true once the checks above pass, so the categorization's
                // ServiceEnabled always comes out as 1 on this path.
                var categorization = GenerateCategorizationNode(fireshieldConfigModel, fireshieldDataPath, fireshield.Type);
                // A null result means a category rule had no file path; the config is then left as
                // it was.
                if (categorization == null)
                {
                    return config;
                }

                // The categorization JSON is written straight into viper's Source under
                // "categorization", replacing any existing node.
                viperSection.Source["categorization"] = categorization.Source;
                // This replaces the default chain, which CreateHydraConfiguration sets to "gnrprx"
                // alone.
                viperSection.GenericProxy.PluginChain = GeneratePluginChainNode(fireshieldConfigModel);

                return config;
            }
            catch (Exception e)
            {
                logger?.LogError("An error occurred during Fireshield patching.");
                ExceptionDispatchInfo.Capture(e).Throw();
                throw;
            }
        }

        /// <summary>
        /// Searches JSON text for the first property named key and returns its value re-serialized
        /// as JSON. Empty data gives string.Empty, and a key that is not found gives null. Errors
        /// of the caught argument and invalid-operation types are logged and give string.Empty.
        /// Malformed JSON raises JsonReaderException, which is none of these types, so it reaches
        /// the caller. For data {"a":{"cfg":{"x":1}}} and key "cfg", the result is {"x":1}.
        /// </summary>
        internal static string FindConfigPatch(string data, string key, ILogger logger)
        {
            try
            {
                if (string.IsNullOrEmpty(data))
                {
                    return string.Empty;
                }

                // Newtonsoft turns nested objects into JObject, which implements
                // IDictionary<string, JToken>. FindNode converts such children to
                // IDictionary<string, object> before descending into them.
                var dataDictionary = JsonConvert.DeserializeObject<IDictionary<string, object>>(data);
                var patchObject = FindNode(dataDictionary, key);
                // A found string value is serialized too, so the string abc comes back as "abc"
                // with the quotes included.
                var patch = patchObject != null
                    ? JsonConvert.SerializeObject(patchObject)
                    : null;

                return patch;
            }
            catch (ArgumentNullException anEx)
            {
                logger?.LogError(anEx, "An error occurred during response json deserialization.");
                return string.Empty;
            }
            catch (InvalidOperationException ioEx)
            {
                logger?.LogError(ioEx, "An error occurred during response json deserialization.");
                return string.Empty;
            }
            catch (ArgumentException argEx)
            {
                logger?.LogError(argEx, "An error occurred during response json deserialization.");
                return string.Empty;
            }
        }

        /// <summary>
        /// Starts from CreateDefaultSection and overwrites categories, services and the enabled
        /// flag with the fireshield model's values.
        /// </summary>
        private static CategorizationSection GenerateCategorizationNode(FireshieldConfiguration fireshieldPatchModel,
            string fireshieldDataPath, FireshieldConfigurationType type)
        {
            var categorization = CategorizationSection.CreateDefaultSection();
            categorization.Categories = fireshieldPatchModel.Categories;
            categorization.Services = fireshieldPatchModel.Services;
            categorization.ServiceEnabled = fireshieldPatchModel.Enabled == false ? 0 : 1;
            
            // A "safe" category must exist. If no category matches that name case-insensitively,
            // one typed with the Vpn category type's description is added at the front of the
            // list.
            var safeCategory = categorization.Categories.FirstOrDefault(x => x.Category.Equals("safe", StringComparison.OrdinalIgnoreCase));
            if (safeCategory == null)
            {
                var safeCategoryEntry = new FireshieldCategoriesSection()
                {
                    Category = "safe",
                    Type = FireshieldCategoryType.Vpn.GetAttributeOfType<DescriptionAttribute>()?.Description
                };

                categorization.Categories.Insert(0, safeCategoryEntry);
            }

            foreach (var category in categorization.Categories)
            {
                if (category.Type?.Equals(FireshieldCategoryType.BlockAlertPage.GetDescription(), StringComparison.Ordinal) == true)
                {
                    category.DstIp = "127.0.0.1";
                }
            }

            // Each domains entry becomes a rule for the category named by its key. The rule points
            // at a file in fireshieldDataPath, named from the type's lowercase name, an underscore
            // and the key with illegal characters removed. For a key "ads", the file is
            // Path.Combine(fireshieldDataPath, lowercase name + "_ads"). Without domains,
            // CategoryRules keeps whatever CreateDefaultSection gave it.
            if (fireshieldPatchModel.Domains != null)
            {
                var categoryRules = new ConfigArray<FireshieldCategoryRulesSection>();
                foreach (var value in fireshieldPatchModel.Domains.Source)
                {
                    categoryRules.Add(new FireshieldCategoryRulesSection()
                    {
                        Category = value.Key,
                        File = Path.Combine(fireshieldDataPath, $"{type.GetLowerName()}_{value.Key.RemoveIllegalCharacters()}" ) 
                    });
                }
                // Any rule without a file makes the whole node null, which the caller treats as
                // "leave the config unchanged".
                if (categoryRules.Any(x => string.IsNullOrEmpty(x.File)))
                    return null;
                categorization.CategoryRules = categoryRules;
            }

            return categorization;
        }

        /// <summary>
        /// Builds the chain "vpr-rules" (id 1, carrying the alert page domain and path) followed by
        /// "gnrprx" (id 2), in that order.
        /// </summary>
        private static ConfigArray<PluginChainSection> GeneratePluginChainNode(FireshieldConfiguration fireshieldConfig)
        {
            var pluginChain = new ConfigArray<PluginChainSection>()
            {
                new PluginChainSection()
                {
                    Name = "vpr-rules",
                    Id = 1,
                    AlertPage = new Section.AlertPage()
                    {
                        Domain = fireshieldConfig.AlertPage?.Domain,
                        Path = fireshieldConfig.AlertPage?.Path
                    }
                },
                new PluginChainSection()
                {
                    Name = "gnrprx",
                    Id = 2
                }
            };

            return pluginChain;
        }

        private static void MergeNode(IDictionary<string, object> configDictionary, IDictionary<string, object> patchConfigDictionary)
        {
            if (patchConfigDictionary == null || configDictionary == null)
            {
                return;
            }

            foreach (var patchConfigNode in patchConfigDictionary)
            {
                var configNode = configDictionary.FirstOrDefault(x => x.Key.Equals(patchConfigNode.Key, StringComparison.OrdinalIgnoreCase));
                if (configNode.Key == null)
                {
                    configDictionary.Add(patchConfigNode.Key, patchConfigNode.Value);
                    continue;
                }

                if (configNode.Value is JObject)
                {
                    var configObject = JObject.FromObject(configNode.Value).ToObject<IDictionary<string, object>>();
                    var patchObject = JObject.FromObject(patchConfigNode.Value).ToObject<IDictionary<string, object>>();

                    MergeNode(configObject, patchObject);
                    configDictionary[configNode.Key] = configObject;

                    continue;
                }

                configDictionary[patchConfigNode.Key] = patchConfigNode.Value;
            }
        }

        /// <summary>
        /// Depth-first search. An exact key match at this level wins before any child is visited.
        /// Otherwise child objects are searched in enumeration order, and the first non-null hit is
        /// returned. Arrays are not searched. If the matching value is null, this level returns
        /// null, which the caller treats as not found.
        /// </summary>
        private static object FindNode(IDictionary<string, object> dataDictionary, string key)
        {
            var containsKey = dataDictionary.ContainsKey(key);
            if (containsKey)
            {
                return dataDictionary[key];
            }

            foreach (var kvPair in dataDictionary.Where(x => x.Value is System.Collections.IDictionary || x.Value is JObject))
            {
                // Child JObjects are converted to dictionaries so the recursion always sees the
                // same type; other dictionary values are cast directly.
                var childDictionary = kvPair.Value is JObject jObject
                    ? jObject.ToObject<IDictionary<string, object>>()
                    : (IDictionary<string, object>)kvPair.Value;
                var result = FindNode(childDictionary, key);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }
    }
}
