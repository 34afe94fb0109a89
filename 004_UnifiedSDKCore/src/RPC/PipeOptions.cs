/*
 * Holds how the command and event pipe names are found and turns that choice into PipeNameProvider
 * delegates. In fixed mode the names are used as given. In dynamic mode they are registry value
 * names under a key path, looked up each time a provider is called. Instances come only from the
 * static factories, and Validate checks that the members fit the chosen mode.
 */
using Microsoft.Win32;
using System;

namespace UnifiedSDK.Core.RPC
{
    public class PipeOptions
    {
        private PipeOptions(
            PipeNamingMode pipeNamingMode,
            string commandPipeName,
            string eventPipeName,
            string dynamicPipeNamesRegistryKeyPath)
        {
            this.PipeNamingMode = pipeNamingMode;
            this.CommandPipeName = commandPipeName;
            this.EventPipeName = eventPipeName;
            this.DynamicPipeNamesRegistryKeyPath = dynamicPipeNamesRegistryKeyPath;
        }

        public PipeNamingMode PipeNamingMode { get; private set; }

        public string CommandPipeName { get; private set; }

        public string EventPipeName { get; private set; }

        public string DynamicPipeNamesRegistryKeyPath { get; private set; }

        /// <summary>
        /// Uses fixed names for both pipes, so no registry lookup takes place.
        /// </summary>
        public static PipeOptions CreateDefault()
        {
            return PipeOptions.CreateWithFixedNaming("UnifiedSDKVPNCommandPipe", "UnifiedSDKVPNEventPipe");
        }

        public static PipeOptions CreateWithFixedNaming(string commandPipeName, string eventPipeName)
        {
            return new PipeOptions(PipeNamingMode.Fixed, commandPipeName, eventPipeName, dynamicPipeNamesRegistryKeyPath: null);
        }

        /// <summary>
        /// The pipe names here are registry value names, "CommandPipeName" and "EventPipeName",
        /// read under the given key.
        /// </summary>
        public static PipeOptions CreateWithDynamicNaming(string dynamicPipeNamesRegistryKeyPath)
        {
            return new PipeOptions(
                PipeNamingMode.Dynamic,
                "CommandPipeName",
                "EventPipeName",
                dynamicPipeNamesRegistryKeyPath);
        }

        /// <summary>
        /// Fixed mode needs both names and no key path; dynamic mode needs a key path and both
        /// value names. Whitespace-only text counts as missing, and any other mode value throws.
        /// </summary>
        public void Validate()
        {
            switch (this.PipeNamingMode)
            {
                case PipeNamingMode.Fixed:
                    if (string.IsNullOrWhiteSpace(this.CommandPipeName))
                    {
                        throw new ArgumentNullException(
                            nameof(this.CommandPipeName),
                            "Command pipe name must be specified when using fixed naming mode.");
                    }

                    if (string.IsNullOrWhiteSpace(this.EventPipeName))
                    {
                        throw new ArgumentNullException(
                            nameof(this.EventPipeName),
                            "Event pipe name must be specified when using fixed naming mode.");
                    }

                    if (!string.IsNullOrWhiteSpace(this.DynamicPipeNamesRegistryKeyPath))
                    {
                        throw new InvalidOperationException(
                            "Registry key path should not be specified when using fixed naming mode.");
                    }

                    return;

                case PipeNamingMode.Dynamic:
                    if (string.IsNullOrWhiteSpace(this.DynamicPipeNamesRegistryKeyPath))
                    {
                        throw new ArgumentNullException(
                            nameof(this.DynamicPipeNamesRegistryKeyPath),
                            "Registry key path must be specified when using dynamic naming mode.");
                    }

                    if (string.IsNullOrWhiteSpace(this.CommandPipeName) || string.IsNullOrWhiteSpace(this.EventPipeName))
                    {
                        throw new InvalidOperationException("Registry value name should be specified.");
                    }

                    return;

                default:
                    throw new InvalidOperationException(
                        string.Format("Unsupported PipeNamingMode: {0}", this.PipeNamingMode));
            }
        }

        internal PipeNameProvider CreateCommandPipeNameProvider()
        {
            return this.CreateProvider(this.CommandPipeName);
        }

        internal PipeNameProvider CreateEventPipeNameProvider()
        {
            return this.CreateProvider(this.EventPipeName);
        }

        private static string GetDynamicPipeName(string registryPath, string valueName)
        {
            // Off Windows no lookup takes place and the method throws. Registry.GetValue expects a
            // full key path that starts with a root such as HKEY_LOCAL_MACHINE. With the null
            // default it returns null when the key or value is missing, which also ends in the
            // exception below.
            var value = OperatingSystem.IsWindows() ? Registry.GetValue(registryPath, valueName, null) : null;
            if (value != null)
            {
                return value.ToString();
            }

            throw new InvalidOperationException(
                string.Format(
                    "Failed to read a registry value from {0} {1}",
                    registryPath,
                    valueName));
        }

        private PipeNameProvider CreateProvider(string name)
        {
            // The choice rests on whether a key path is set, not on PipeNamingMode; Validate keeps
            // the two in step. The dynamic lambda reads the registry on each call, so a changed
            // value is seen the next time a caller asks for the name.
            if (!string.IsNullOrEmpty(this.DynamicPipeNamesRegistryKeyPath))
            {
                return () => PipeOptions.GetDynamicPipeName(this.DynamicPipeNamesRegistryKeyPath, name);
            }
            else
            {
                return () => name;
            }
        }
    }
}
