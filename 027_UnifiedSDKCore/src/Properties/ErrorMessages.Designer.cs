using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace UnifiedSDK.Core.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    public class ErrorMessages
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal ErrorMessages()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("UnifiedSDK.Core.Properties.ErrorMessages", typeof(ErrorMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string AddressFamilyIsNotSupported => ResourceManager.GetString("AddressFamilyIsNotSupported", resourceCulture);

        public static string AddressFamilyMustBeInterNetwork => ResourceManager.GetString("AddressFamilyMustBeInterNetwork", resourceCulture);

        public static string AddressFamilyMustBeInterNetworkV6 => ResourceManager.GetString("AddressFamilyMustBeInterNetworkV6", resourceCulture);

        public static string ArraySizeShouldBeExactly16bytes => ResourceManager.GetString("ArraySizeShouldBeExactly16bytes", resourceCulture);

        public static string NumberOfConditionsMustBeGreaterThanZero => ResourceManager.GetString("NumberOfConditionsMustBeGreaterThanZero", resourceCulture);

        public static string OnlyPrimitiveTypesAreSupportedByThisMethod => ResourceManager.GetString("OnlyPrimitiveTypesAreSupportedByThisMethod", resourceCulture);

        public static string ProtocolTypeMustBeValidKnownProtocolType => ResourceManager.GetString("ProtocolTypeMustBeValidKnownProtocolType", resourceCulture);

        public static string SubnetPrefixMustBeInRange32 => ResourceManager.GetString("SubnetPrefixMustBeInRange32", resourceCulture);

        public static string WeightMustBeInTheRange15 => ResourceManager.GetString("WeightMustBeInTheRange15", resourceCulture);

        public static string YouCantModifyFilterKeyAfterItHasBeenAdded => ResourceManager.GetString("YouCantModifyFilterKeyAfterItHasBeenAdded", resourceCulture);

        public static string YouCantModifyProviderKeyAfterItHasBeenRegistered => ResourceManager.GetString("YouCantModifyProviderKeyAfterItHasBeenRegistered", resourceCulture);

        public static string YouCantModifySessionKeyAfterItHasBeenOpened => ResourceManager.GetString("YouCantModifySessionKeyAfterItHasBeenOpened", resourceCulture);

        public static string YouCantModifySubLayerKeyAfterItHasBeenAdded => ResourceManager.GetString("YouCantModifySubLayerKeyAfterItHasBeenAdded", resourceCulture);
    }
}
