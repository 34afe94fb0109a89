/*
 * Describes how the command and event pipe names are found. Fixed mode holds the names directly;
 * dynamic mode holds a registry key path and reads each name from a registry value when it is
 * requested. The static factories are the only way to build an instance, and every property is set
 * once by the private constructor. Validate checks the combination for the chosen mode, and the
 * internal provider methods hand out delegates that yield the command or event pipe name.
 */
using Microsoft.Win32;
using System;

namespace UnifiedSDK.Core.RPC
{
    public class PipeOptions
    {
        private global::UnifiedSDK.Core.RPC.PipeNamingMode _pipeNamingMode;
        private string _commandPipeName;
        private string _eventPipeName;
        private string _dynamicPipeNamesRegistryKeyPath;
        private PipeOptions(global::UnifiedSDK.Core.RPC.PipeNamingMode pipeNamingMode, string commandPipeName, string eventPipeName, string dynamicPipeNamesRegistryKeyPath)
        {
            this.PipeNamingMode = pipeNamingMode;
            CommandPipeName = commandPipeName;
            EventPipeName = eventPipeName;
            DynamicPipeNamesRegistryKeyPath = dynamicPipeNamesRegistryKeyPath;
        }

        public global::UnifiedSDK.Core.RPC.PipeNamingMode PipeNamingMode
        {
            get => _pipeNamingMode;
            private set => _pipeNamingMode = value;
        }

        public string CommandPipeName
        {
            get => _commandPipeName;
            private set => _commandPipeName = value;
        }

        public string EventPipeName
        {
            get => _eventPipeName;
            private set => _eventPipeName = value;
        }

        public string DynamicPipeNamesRegistryKeyPath
        {
            get => _dynamicPipeNamesRegistryKeyPath;
            private set => _dynamicPipeNamesRegistryKeyPath = value;
        }

        public static global::UnifiedSDK.Core.RPC.PipeOptions CreateDefault()
        {
            return CreateWithFixedNaming("FloraRP", "FloraEvents");
        }

        public static global::UnifiedSDK.Core.RPC.PipeOptions CreateWithFixedNaming(string commandPipeName, string eventPipeName)
        {
            return new global::UnifiedSDK.Core.RPC.PipeOptions(global::UnifiedSDK.Core.RPC.PipeNamingMode.Fixed, commandPipeName, eventPipeName, null);
        }

        public static global::UnifiedSDK.Core.RPC.PipeOptions CreateWithDynamicNaming(string dynamicPipeNamesRegistryKeyPath)
        {
            // In dynamic mode the two name properties hold registry value names under the key
            // path, so the command pipe name is read from the value named CommandPipeName.
            return new global::UnifiedSDK.Core.RPC.PipeOptions(global::UnifiedSDK.Core.RPC.PipeNamingMode.Dynamic, "CommandPipeName", "EventPipeName", dynamicPipeNamesRegistryKeyPath);
        }

        /// <summary>
        /// Throws for the first rule broken. In fixed mode both names must be non-blank and the
        /// registry key path blank, and a mode other than Fixed or Dynamic throws
        /// InvalidOperationException.
        /// </summary>
        public void Validate()
        {
            switch (PipeNamingMode)
            {
                case global::UnifiedSDK.Core.RPC.PipeNamingMode.Fixed:
                    if (string.IsNullOrWhiteSpace(CommandPipeName))
                        throw new ArgumentNullException("CommandPipeName", "CommandPipeName is not set.");

                    if (string.IsNullOrWhiteSpace(EventPipeName))
                        throw new ArgumentNullException("EventPipeName", "EventPipeName is not set.");

                    if (!string.IsNullOrWhiteSpace(DynamicPipeNamesRegistryKeyPath))
                        throw new InvalidOperationException("DynamicPipeNamesRegistryKeyPath should not be set in fixed mode.");
                    break;
                case global::UnifiedSDK.Core.RPC.PipeNamingMode.Dynamic:
                    if (string.IsNullOrWhiteSpace(DynamicPipeNamesRegistryKeyPath))
                        throw new ArgumentNullException("DynamicPipeNamesRegistryKeyPath", "DynamicPipeNamesRegistryKeyPath is not set.");

                    if (string.IsNullOrWhiteSpace(CommandPipeName) || string.IsNullOrWhiteSpace(EventPipeName))
                        throw new InvalidOperationException("CommandPipeName and EventPipeName should not be set in dynamic mode.");
                    break;
                default:
                    throw new InvalidOperationException(string.Format("Invalid PipeNamingMode: {0}", PipeNamingMode));
            }
        }

        internal global::UnifiedSDK.Core.RPC.PipeNameProvider CreateCommandPipeNameProvider()
        {
            return CreateProvider(CommandPipeName);
        }

        internal global::UnifiedSDK.Core.RPC.PipeNameProvider CreateEventPipeNameProvider()
        {
            return CreateProvider(EventPipeName);
        }

        /// <summary>
        /// Registry.GetValue returns null when the key is missing and, with the null default given
        /// here, also when the value is missing. Either case ends in InvalidOperationException
        /// rather than a null name. The key path must start with a root key name that
        /// Registry.GetValue accepts.
        /// </summary>
        private static string ReadRegistryValue(string keyPath, string valueName)
        {
            object obj = Registry.GetValue(keyPath, valueName, null);
            if (obj != null)
                return obj.ToString();

            throw new InvalidOperationException(string.Format("Unable to read key {0} with value '{1}'", keyPath, obj));
        }

        /// <summary>
        /// Picks the source by whether a registry key path is present, not by PipeNamingMode. Both
        /// branches capture this instance and the name in a PipeNameSource, so the registry is read
        /// again on every call of the returned provider and picks up a changed value.
        /// </summary>
        private global::UnifiedSDK.Core.RPC.PipeNameProvider CreateProvider(string pipeName)
        {
            PipeNameSource source = new PipeNameSource();
            source.Owner = this;
            source.PipeName = pipeName;
            if (!string.IsNullOrEmpty(DynamicPipeNamesRegistryKeyPath))
                return new global::UnifiedSDK.Core.RPC.PipeNameProvider(source.ReadFromRegistry);

            return new global::UnifiedSDK.Core.RPC.PipeNameProvider(source.GetFixedName);
        }

        /// <summary>
        /// Holds the state captured by a provider delegate: the owning options, whose key path is
        /// read at call time, and the pipe or registry value name.
        /// </summary>
        private sealed class PipeNameSource
        {
            public global::UnifiedSDK.Core.RPC.PipeOptions Owner;
            public string PipeName;

            internal string ReadFromRegistry()
            {
                return global::UnifiedSDK.Core.RPC.PipeOptions.ReadRegistryValue(Owner.DynamicPipeNamesRegistryKeyPath, PipeName);
            }

            internal string GetFixedName()
            {
                return PipeName;
            }
        }
    }
}
