/*
 * Wraps each SDK settings operation (log level, analytics and reconnection switches) as one remote
 * call over the shared provider. Every method builds a RootRequest whose SdkSettings section has
 * exactly one field set, awaits the provider's SendMessageAsync, and returns the field of the
 * reply's SdkSettings section with the same name. Queries send an EmptyRequest, while setters
 * carry their argument. The only state is the provider and the optional logger, so calls need no
 * set order.
 */
namespace UnifiedSDK.Core.RPC.Providers
{
    using UnifiedSDK.Core.Model.Enums;
    using Microsoft.Extensions.Logging;
    using UnifiedSDK.Core.RPC.SdkSettings;
    using System;
    using System.Threading.Tasks;
    using LogLevel = UnifiedSDK.Core.Model.Enums.LogLevel;

    internal class SdkSettingsControllerProvider
    {
        /// <summary>
        /// Channel for every request; the constructor stores it as given without checking it.
        /// </summary>
        private readonly ControllerProvider provider;
        /// <summary>
        /// Optional: every method logs through the null-conditional operator, so passing null just
        /// turns off the debug trace of method names.
        /// </summary>
        private readonly ILogger logger;

        internal SdkSettingsControllerProvider(ControllerProvider provider, ILogger logger)
        {
            this.provider = provider;
            this.logger = logger;
        }

        internal async Task<MethodResponse> ConfigureLogLevelAsync(LogLevel logLevel)
        {
            this.logger?.LogDebug(nameof(ConfigureLogLevelAsync));
            // ConfigureAwait(false) lets the rest of the method resume on any thread rather than
            // the caller's context.
            var response = await this.provider.SendMessageAsync(new RootRequest
            {
                SdkSettings = new SdkSettingsRequest
                {
                    ConfigureLogLevel = new ConfigureLogLevelRequest
                    {
                        LogLevel = logLevel
                    }
                }
            }).ConfigureAwait(false);

            // Reads the reply slot named like the request field set above, for example
            // ConfigureLogLevel for ConfigureLogLevel.
            return response.SdkSettings.ConfigureLogLevel;
        }

        internal async Task<GetCurrentLogLevelResponse> GetCurrentLogLevelAsync()
        {
            this.logger?.LogDebug(nameof(GetCurrentLogLevelAsync));
            var response = await this.provider.SendMessageAsync(new RootRequest
            {
                SdkSettings = new SdkSettingsRequest
                {
                    GetCurrentLogLevel = new EmptyRequest()
                }
            }).ConfigureAwait(false);

            return response.SdkSettings.GetCurrentLogLevel;
        }

        internal async Task<MethodResponse> SetAnalyticsEnabled(bool isEnabled)
        {
            this.logger?.LogDebug(nameof(SetAnalyticsEnabled));
            var response = await this.provider.SendMessageAsync(new RootRequest
            {
                SdkSettings = new SdkSettingsRequest
                {
                    SetAnalyticsEnabled = new SetAnalyticsEnabledRequest
                    {
                        IsAnalyticsEnabled = isEnabled
                    }
                }
            }).ConfigureAwait(false);

            return response.SdkSettings.SetAnalyticsEnabled;
        }

        internal async Task<MethodResponse> SetReconnectionEnabled(bool isEnabled)
        {
            this.logger?.LogDebug(nameof(SetReconnectionEnabled));
            // Same pattern as SetAnalyticsEnabled, but it fills the reconnection slot of the
            // request and of the reply.
            var response = await this.provider.SendMessageAsync(new RootRequest
            {
                SdkSettings = new SdkSettingsRequest
                {
                    SetReconnectionEnabled = new SetReconnectionEnabledRequest
                    {
                        IsReconnectionEnabled = isEnabled
                    }
                }
            }).ConfigureAwait(false);

            return response.SdkSettings.SetReconnectionEnabled;
        }

        /// <summary>
        /// Read-side partner of SetReconnectionEnabled, returning the reply's IsReconnectionEnabled
        /// slot.
        /// </summary>
        internal async Task<IsReconnectionEnabledResponse> IsReconnectionEnabled()
        {
            this.logger?.LogDebug(nameof(IsReconnectionEnabled));
            var response = await this.provider.SendMessageAsync(new RootRequest
            {
                SdkSettings = new SdkSettingsRequest
                {
                    IsReconnectionEnabled = new EmptyRequest()
                }
            }).ConfigureAwait(false);

            return response.SdkSettings.IsReconnectionEnabled;
        }
    }
}
