/*
 * Handles SDK-wide settings over RPC. Reading and changing the log level go through Helpers, using
 * the log file path from the injected ServiceConfiguration. Analytics is toggled on
 * SdkProvider.Configuration. None of these procedures checks SdkProvider.IsInitialized.
 */
using Microsoft.Extensions.Logging;
using System.Reflection;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.SdkSettings;
using UnifiedSDK.Core.RPC.Throttling;
using UnifiedSDK.Service.Model;
using UnifiedSDK.Tunnel;
using MethodResponse = UnifiedSDK.Core.RPC.MethodResponse;

namespace UnifiedSDK.Service.Model.RPC.Controllers;

[Obfuscation(Exclude = true, ApplyToMembers = true)]
[Controller]
internal class SdkSettingsController : ControllerBase
{
    private readonly ILogger logger;
    /// <summary>
    /// Supplies LogFilePath, the one value both log-level procedures pass to Helpers.
    /// </summary>
    private readonly ServiceConfiguration serviceConfiguration;

    public SdkSettingsController(ILogger<SdkSettingsController> logger, ServiceConfiguration serviceConfiguration) : base(logger)
    {
        this.logger = logger;
        this.serviceConfiguration = serviceConfiguration;
    }

    [Procedure]
    public GetCurrentLogLevelResponse GetCurrentLogLevel()
    {
        // Helpers derives the level from the configured log file path; this controller keeps no
        // copy of it.
        var logLevel = Helpers.GetCurrentLogLevel(serviceConfiguration.LogFilePath);

        logger.LogDebug($"Get current log level: {logLevel}");
        return new GetCurrentLogLevelResponse
        {
            Result = Core.Model.Enums.ResponseResult.Ok,
            LogLevel = logLevel,
        };
    }

    [Procedure]
    public MethodResponse ConfigureLogLevel(ConfigureLogLevelRequest request)
    {
        Helpers.ConfigureLogLevel(serviceConfiguration.LogFilePath, request.LogLevel);

        logger.LogDebug($"Configure log level: {request.LogLevel}");
        return new MethodResponse(MethodResponse.OK);
    }

    [Procedure]
    public MethodResponse SetAnalyticsEnabled(SetAnalyticsEnabledRequest request)
    {
        // Writes straight to SdkProvider.Configuration, and no initialization check guards this
        // assignment.
        SdkProvider.Configuration.IsAnalyticsEnabled = request.IsAnalyticsEnabled;

        logger.LogDebug($"Set SDK analytics enabled: {request.IsAnalyticsEnabled}");
        return new MethodResponse(MethodResponse.OK);
    }

    public override IItem CreateResponseItem() => new SdkSettingsResponse();
}
