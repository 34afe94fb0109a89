/*
 * Sends SDK setting queries and changes to the controller, each as one field of an
 * SdkSettingsRequest inside a RootRequest, through the shared ControllerProvider. Each method logs
 * a debug line, awaits ControllerProvider.SendMessageAsync and returns the same-named field of the
 * reply's SdkSettings section. Errors arrive as SdkException from the provider.
 */
namespace UnifiedSDK.Core.RPC.Providers
{
    using Microsoft.Extensions.Logging;
    using System.Threading.Tasks;
    using UnifiedSDK.Core.Model;
    using UnifiedSDK.Core.Model.Enums;
    using UnifiedSDK.Core.RPC.SdkSettings;

    using ILogger = Microsoft.Extensions.Logging.ILogger;
    using LogLevel = UnifiedSDK.Core.Model.Enums.LogLevel;

    /// <summary>
    /// Provides SDK settings related controller methods.
    /// </summary>
    internal class SdkSettingsControllerProvider
    {
        private readonly ControllerProvider provider;
        private readonly ILogger logger;

        /// <summary>
        /// Stores the shared provider and an optional logger; every log call uses the
        /// null-conditional operator, so null is accepted.
        /// </summary>
        internal SdkSettingsControllerProvider(ControllerProvider provider, ILogger logger)
        {
            this.provider = provider;
            this.logger = logger;
        }

        /// <summary>
        /// Queries put an EmptyRequest marker in the request field, while setters carry their value
        /// in a dedicated request object.
        /// </summary>
        internal async Task<GetCurrentLogLevelResponse> GetCurrentLogLevelAsync()
        {
            this.logger?.LogDebug($"{nameof(this.GetCurrentLogLevelAsync)} called.");

            return (await this.provider.SendMessageAsync(new RootRequest() { SdkSettings = new SdkSettingsRequest() { GetCurrentLogLevel = new EmptyRequest() } }).ConfigureAwait(false)).SdkSettings.GetCurrentLogLevel;
        }

        /// <summary>
        /// The level is the SDK's own LogLevel enum, aliased above, not the
        /// Microsoft.Extensions.Logging one.
        /// </summary>
        internal async Task<MethodResponse> ConfigureLogLevelAsync(LogLevel logLevel)
        {
            this.logger?.LogDebug($"{nameof(this.ConfigureLogLevelAsync)} called.");

            return (await this.provider.SendMessageAsync(new RootRequest() { SdkSettings = new SdkSettingsRequest() { ConfigureLogLevel = new ConfigureLogLevelRequest() { LogLevel = logLevel } } }).ConfigureAwait(false)).SdkSettings.ConfigureLogLevel;
        }

        /// <summary>
        /// Both setters wrap the flag in their own request type and return the controller's
        /// MethodResponse for that field.
        /// </summary>
        internal async Task<MethodResponse> SetAnalyticsEnabled(bool isEnabled)
        {
            this.logger?.LogDebug($"{nameof(this.SetAnalyticsEnabled)} called.");

            return (await this.provider.SendMessageAsync(new RootRequest() { SdkSettings = new SdkSettingsRequest() { SetAnalyticsEnabled = new SetAnalyticsEnabledRequest() { IsAnalyticsEnabled = isEnabled } } }).ConfigureAwait(false)).SdkSettings.SetAnalyticsEnabled;
        }

        internal async Task<MethodResponse> SetReconnectionEnabled(bool isEnabled)
        {
            this.logger?.LogDebug($"{nameof(this.SetReconnectionEnabled)} called.");

            return (await this.provider.SendMessageAsync(new RootRequest() { SdkSettings = new SdkSettingsRequest() { SetReconnectionEnabled = new SetReconnectionEnabledRequest() { IsReconnectionEnabled = isEnabled } } }).ConfigureAwait(false)).SdkSettings.SetReconnectionEnabled;
        }

        /// <summary>
        /// Returns the whole IsReconnectionEnabledResponse rather than unwrapping a bool.
        /// </summary>
        internal async Task<IsReconnectionEnabledResponse> IsReconnectionEnabled()
        {
            this.logger?.LogDebug($"{nameof(this.IsReconnectionEnabled)} called.");

            return (await this.provider.SendMessageAsync(new RootRequest() { SdkSettings = new SdkSettingsRequest() { IsReconnectionEnabled = new EmptyRequest() } }).ConfigureAwait(false)).SdkSettings.IsReconnectionEnabled;
        }
    }
}
