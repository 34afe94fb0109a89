namespace UnifiedSDK.Core
{
    /// <summary>
    /// This class provides common constants shared between services and clients.
    /// </summary>
    public static class SDKEnvironment
    {
        // RPC named pipes
        public const string DefaultFixedCommandPipeName = "UnifiedSDKVPNCommandPipe";
        /// <summary>
        /// These names are shared by the service and its clients, so renaming either one breaks
        /// communication until both sides are rebuilt.
        /// </summary>
        public const string DefaultFixedEventPipeName = "UnifiedSDKVPNEventPipe";

        // Registry Keys used on Windows RPC
        public const string DynamicCommandPipeResitryValueName = @"CommandPipeName";
        /// <summary>
        /// Registry value names read when pipe names are resolved dynamically rather than taken
        /// from the fixed constants.
        /// </summary>
        public const string DynamicEventPipeResitryValueName = @"EventPipeName";
    }
}
