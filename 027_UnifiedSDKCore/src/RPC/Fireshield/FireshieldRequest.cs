/*
 * Gathers the Fireshield actions into one request, with one property for each action and the
 * caller filling the one it wants. Enable, Disable, GetCurrentFireshieldConfig and
 * DeleteFireshieldConfig take only an EmptyRequest. The other properties carry their own request
 * bodies, defined alongside this class. IItem.Assign sets a property from an action name and a
 * body, so a request can be built from a name that is only known at run time.
 */
using System;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.RPC.Fireshield
{
    [Serializable]
    public sealed class FireshieldRequest : IItem
    {
        /// <summary>
        /// Json.NET skips this property when it is null, so an action left unset adds no key to the
        /// written JSON.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public EmptyRequest Enable { get; set; }

        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public EmptyRequest Disable { get; set; }

        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public BuildFireshieldConfigRequest BuildFireshieldConfig { get; set; }

        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ApplyCustomFireshieldConfigRequest ApplyCustomFireshieldConfig { get; set; }

        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public CreateCategoriesFileRequest CreateCategoriesFile { get; set; }

        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public CreateCategoryRulesFileRequest CreateCategoryRulesFile { get; set; }

        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public EmptyRequest GetCurrentFireshieldConfig { get; set; }

        public EmptyRequest DeleteFireshieldConfig { get; set; }

        /// <summary>
        /// Maps an action name to its property by exact, case-sensitive match, so "enable" falls to
        /// the default branch and throws.
        /// </summary>
        void IItem.Assign(string name, object value)
        {
            switch (name)
            {
                case "Enable":
                    // The as cast gives null for a body of another type, so Assign("Enable", "x")
                    // leaves Enable null without raising an error.
                    Enable = value as EmptyRequest;
                    break;
                case "Disable":
                    Disable = value as EmptyRequest;
                    break;
                case "BuildFireshieldConfig":
                    BuildFireshieldConfig = value as BuildFireshieldConfigRequest;
                    break;
                case "ApplyCustomFireshieldConfig":
                    ApplyCustomFireshieldConfig = value as ApplyCustomFireshieldConfigRequest;
                    break;
                case "CreateCategoriesFile":
                    CreateCategoriesFile = value as CreateCategoriesFileRequest;
                    break;
                case "CreateCategoryRulesFile":
                    CreateCategoryRulesFile = value as CreateCategoryRulesFileRequest;
                    break;
                case "GetCurrentFireshieldConfig":
                    GetCurrentFireshieldConfig = value as EmptyRequest;
                    break;
                case "DeleteFireshieldConfig":
                    DeleteFireshieldConfig = value as EmptyRequest;
                    break;
                default:
                    // Any name outside the eight cases throws, and the received name is also
                    // passed as the parameter name of the exception.
                    throw new ArgumentException("Invalid action type. Received: " + name, name);
            }
        }

    }
}
