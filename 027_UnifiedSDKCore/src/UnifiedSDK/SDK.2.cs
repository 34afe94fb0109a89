/*
 * Adapts the SDK's public request types into the message objects its overloads take, then awaits
 * those overloads. Each operation has an async method that builds the message and a synchronous
 * twin that blocks on it through GetAwaiter().GetResult(). The two VPN start methods read
 * _settings to decide whether firewall and throttling parts are built at all. The configure
 * methods either build their message unconditionally or reject the input locally. Some setters go
 * through AsyncInvokeWithFlogs with a success and a failure text, and Dispose(bool) checks a flag
 * so that a repeated call returns early.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Core.Helpers;
using UnifiedSDK.Core.Logger;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.Bypass;
using UnifiedSDK.Core.RPC.Fireshield;
using UnifiedSDK.Core.RPC.Firewall;
using UnifiedSDK.Core.RPC.RouteViaVpn;
using UnifiedSDK.Core.RPC.SdkSettings;
using UnifiedSDK.Core.RPC.Throttling;
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Core.RPC.Providers;
using LogLevel = UnifiedSDK.Core.Model.Enums.LogLevel;

namespace UnifiedSDK;

public partial class SDK : IDisposable
{
    /// <summary>
    /// Runs once, before the type is first used. It stores a wrapper over seven protocols, the same
    /// seven that StartVpnAsync and StartVpnSessionAsync test before building a VPN.
    /// </summary>
    static SDK()
    {
        // AsReadOnly returns a wrapper, so callers holding this field cannot add or remove
        // protocols through it.
        KPDLDALDGADHOKHEEAOGFCHALMJAIJBEGDFE = new List<Protocol>
        {
            Protocol.Hydra,
            Protocol.HydraTcp,
            Protocol.OpenVpn,
            Protocol.OpenVpnUdp,
            Protocol.OpenVpnTcp,
            Protocol.IPsec,
            Protocol.Wireguard
        }.AsReadOnly();
    }

    /// <summary>
    /// Turns the three public requests into a VPN, a Firewall and a Throttling message, any of
    /// which may stay null, and hands them to the overload. Example: with firewall settings
    /// enabled, suppose a firewallRequest has a null ApplicationPath but two entries in
    /// PublicIpAddresses. It still produces a Firewall, because the null-conditional test on the
    /// first list yields false and the next list decides.
    /// </summary>
    public async Task<RootResponse> StartVpnAsync(StartVpnRequest request, FirewallRequest? firewallRequest,
        ThrottlingRequest? throttlingRequest)
    {
        // All three start null and each is filled only when its own condition below holds, so the
        // overload may receive any mix of null parts.
        VPN? vpn = null;
        Firewall? firewall = null;
        Throttling? throttling = null;
        // A protocol outside this set does not throw; it leaves vpn null, and that null is passed
        // on to the overload as is.
        if (request.Protocol is Protocol.Hydra or Protocol.HydraTcp or Protocol.OpenVpn or Protocol.OpenVpnUdp
            or Protocol.OpenVpnTcp or Protocol.Wireguard or Protocol.IPsec)
        {
            vpn = new VPN(
                request.Protocol,
                request.Username,
                request.Password,
                request.Server,
                request.Port,
                request.DnsList
            );
        }

        // Both parts must hold: firewall settings enabled and at least one non-empty list. A null
        // firewallRequest or a null list makes the `?.Count > 0` test false, so an all-null or
        // all-empty request yields no Firewall even when the settings are enabled.
        if (_settings.FirewallSettings.IsEnabled && (firewallRequest?.ApplicationPath?.Count > 0 ||
                                                     firewallRequest?.PublicIpAddresses?.Count > 0 ||
                                                     firewallRequest?.PublicIpAddressesV6?.Count > 0))
        {
            // The message is given the request's own list references and metadata; any list that
            // was null stays null here.
            firewall = new Firewall
            {
                FirewallPermittedProcesses = new FirewallPermittedProcesses
                {
                    ApplicationPath = firewallRequest?.ApplicationPath,
                    Metadata = firewallRequest?.Metadata
                },
                FirewallPermittedDomains = new FirewallPermittedDomains
                {
                    PublicIpAddresses = firewallRequest?.PublicIpAddresses,
                    PublicIpAddressesV6 = firewallRequest?.PublicIpAddressesV6
                }
            };
        }

        // Needs both a supplied request and enabled throttling settings. With the settings
        // disabled, a supplied request is dropped and null goes on to the overload.
        if (throttlingRequest != null && _settings.ThrottlingSettings.IsEnabled)
        {
            // Speeds are cast to uint and ports to int to match the message field types.
            throttling = new Throttling
            {
                Target = new ThrottlingTarget
                {
                    Url = throttlingRequest.Url,
                    IsUrl = throttlingRequest.IsUrl
                },
                Restrictions = new ThrottlingRestrictions
                {
                    DownloadSpeed = (uint)throttlingRequest.DownloadSpeed,
                    UploadSpeed = (uint)throttlingRequest.UploadSpeed,
                    Ports = new ThrottlingPorts
                    {
                        HttpPort = (int)throttlingRequest.HttpPort,
                        HttpsPort = (int)throttlingRequest.HttpsPort
                    }
                }
            };
        }
        return await StartVpnAsync(vpn, firewall, throttling);
    }
    /// <summary>
    /// Blocks the calling thread until the async version completes. GetResult rethrows the task's
    /// exception directly instead of wrapping it in an AggregateException.
    /// </summary>
    public StartVpnSessionResponse StartVpnSession(StartVpnSessionRequest request)
    {
        return StartVpnSessionAsync(request).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Works like StartVpnAsync, except that the firewall and throttling requests travel inside the
    /// session request, and an optional VpnSession is built and attached to the VPN.
    /// </summary>
    public async Task<StartVpnSessionResponse> StartVpnSessionAsync(StartVpnSessionRequest request)
    {
        VPN? vpn = null;
        Firewall? firewall = null;
        Throttling? throttling = null;
        // Stays null when request.Session is null; in that case the VPN constructor receives null
        // as its session argument.
        VpnSession? session = null;
        // ServerId is cast to ulong to fit the VpnSession field.
        if (request.Session != null)
            session = new VpnSession
            {
                Username = request.Session.Username,
                ServerId = (ulong)request.Session.ServerId
            };
        // Same protocol set as StartVpnAsync. Outside this set the built session goes unused,
        // because it only reaches the overload through the VPN constructor.
        if (request.Protocol is Protocol.Hydra or Protocol.HydraTcp or Protocol.OpenVpn or Protocol.OpenVpnUdp
            or Protocol.OpenVpnTcp or Protocol.Wireguard or Protocol.IPsec)
        {
            vpn = new VPN(
                request.Protocol,
                request.Username,
                request.Password,
                request.Server,
                request.Port,
                request.DnsList,
                session
            );
        }

        // Same gate as in StartVpnAsync, but the lists are read from request.FirewallRequest; a
        // null FirewallRequest makes every test false.
        if (_settings.FirewallSettings.IsEnabled && (request?.FirewallRequest?.ApplicationPath?.Count > 0 ||
                                                     request?.FirewallRequest?.PublicIpAddresses?.Count > 0 ||
                                                     request?.FirewallRequest?.PublicIpAddressesV6?.Count > 0))
        {
            firewall = new Firewall
            {
                FirewallPermittedProcesses = new FirewallPermittedProcesses
                {
                    ApplicationPath = request?.FirewallRequest?.ApplicationPath,
                    Metadata = request?.FirewallRequest?.Metadata
                },
                FirewallPermittedDomains = new FirewallPermittedDomains
                {
                    PublicIpAddresses = request?.FirewallRequest?.PublicIpAddresses,
                    PublicIpAddressesV6 = request?.FirewallRequest?.PublicIpAddressesV6
                }
            };
        }

        // Requires both a nested ThrottlingRequest and enabled throttling settings.
        if (request?.ThrottlingRequest != null && _settings.ThrottlingSettings.IsEnabled)
        {
            throttling = new Throttling
            {
                Target = new ThrottlingTarget
                {
                    Url = request.ThrottlingRequest.Url,
                    IsUrl = request.ThrottlingRequest.IsUrl
                },
                Restrictions = new ThrottlingRestrictions
                {
                    DownloadSpeed = (uint)request.ThrottlingRequest.DownloadSpeed,
                    UploadSpeed = (uint)request.ThrottlingRequest.UploadSpeed,
                    Ports = new ThrottlingPorts
                    {
                        HttpPort = (int)request.ThrottlingRequest.HttpPort,
                        HttpsPort = (int)request.ThrottlingRequest.HttpsPort
                    }
                }
            };
        }
        return await StartVpnSessionAsync(vpn, firewall, throttling);
    }

    /// <summary>
    /// Synchronous form of StopVpnAsync; it blocks until the async call finishes.
    /// </summary>
    public StopVpnResponse StopVpn(StopVpnRequest request)
    {
        return StopVpnAsync(request).GetAwaiter().GetResult();
    }
    /// <summary>
    /// Forwards only request.Session to the overload.
    /// </summary>
    public async Task<StopVpnResponse> StopVpnAsync(StopVpnRequest request)
    {
        return await StopVpnAsync(request.Session);
    }

    /// <summary>
    /// Blocks on ConfigureFirewallAsync, so the empty-request rejection below applies here too.
    /// </summary>
    public FirewallResponse ConfigureFirewall(FirewallRequest request)
    {
        return ConfigureFirewallAsync(request).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Does not consult _settings.FirewallSettings; it only checks that the request has something
    /// to permit.
    /// </summary>
    public async Task<FirewallResponse> ConfigureFirewallAsync(FirewallRequest request)
    {
        // The request is rejected when all three lists are null or empty.
        if ((request.PublicIpAddresses?.Count ?? 0) == 0 && (request.PublicIpAddressesV6?.Count ?? 0) == 0 &&
            (request.ApplicationPath?.Count ?? 0) == 0)
        {
            // Logs a warning and answers with State false without calling the overload, so nothing
            // is sent for an empty request.
            ENJCICDNNIPANEIOCOOOCPAHJIKEFNAHJGGK.LogWarning(
                "It's not possible to configure the firewall without any application path or a public IP address");
            return new FirewallResponse { State = false, Message = "Invalid application path or public IP address" };
        }

        // Reached when at least one list has entries; the other lists may be null and are passed
        // on unchanged.
        var firewall = new Firewall
        {
            FirewallPermittedProcesses = new FirewallPermittedProcesses 
            { 
                ApplicationPath = request.ApplicationPath, 
                Metadata = request.Metadata 
            },
            FirewallPermittedDomains = new FirewallPermittedDomains
            {
                PublicIpAddresses = request.PublicIpAddresses,
                PublicIpAddressesV6 =  request.PublicIpAddressesV6,
            },
        };
        return await ConfigureFirewallAsync(firewall);
    }

    public BypassDomainsResponse ConfigureBypassDomains(BypassDomainsRequest request)
    {
        return ConfigureBypassDomainsAsync(request).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Replaces null inputs with defaults before building the message: Resolver becomes false and
    /// missing address lists become empty collections. Example: a request with only
    /// PublicIpAddresses set yields Resolver false and an empty V6 list.
    /// </summary>
    public async Task<BypassDomainsResponse> ConfigureBypassDomainsAsync(BypassDomainsRequest request)
    {
        var domains = new BypassDomains
        {
            Resolver = request.Resolver ?? false,
            PublicIpAddresses = request.PublicIpAddresses ?? [],
            PublicIpAddressesV6 = request.PublicIpAddressesV6 ?? []
        };
        return await ConfigureBypassDomainsAsync(domains);
    }

    public BypassProcessesResponse ConfigureBypassProcesses(BypassProcessesRequest request)
    {
        return ConfigureBypassProcessesAsync(request).GetAwaiter().GetResult();
    }

    public async Task<BypassProcessesResponse> ConfigureBypassProcessesAsync(BypassProcessesRequest request)
    {
        // ApplicationPath is passed as given; no null or empty check is made here, so a null value
        // reaches the overload.
        var processes = new BypassProcesses
        {
            ApplicationPath = request.ApplicationPath
        };
        return await ConfigureBypassProcessesAsync(processes);
    }

    public ThrottlingResponse ConfigureThrottling(ThrottlingRequest request)
    {
        return ConfigureThrottlingAsync(request).GetAwaiter().GetResult();
    }

    public async Task<ThrottlingResponse> ConfigureThrottlingAsync(ThrottlingRequest request)
    {
        // Built unconditionally, since this path does not look at _settings.ThrottlingSettings.
        var throttling = new Throttling
        {
            Target = new ThrottlingTarget()
            {
                Url = request.Url,
                IsUrl = request.IsUrl
            },
            Restrictions = new ThrottlingRestrictions
            {
                DownloadSpeed = (uint)request.DownloadSpeed,
                UploadSpeed = (uint)request.UploadSpeed,
                Ports = new ThrottlingPorts()
                {
                    HttpPort = (int)request.HttpPort,
                    HttpsPort = (int)request.HttpsPort
                }
            }
        };
        return await ConfigureThrottlingAsync(throttling);
    }

    public RouteViaVpnDomainsResponse ConfigureRouteViaVpnDomains(RouteViaVpnDomainsRequest request)
    {
        return ConfigureRouteViaVpnDomainsAsync(request).GetAwaiter().GetResult();
    }

    public async Task<RouteViaVpnDomainsResponse> ConfigureRouteViaVpnDomainsAsync(RouteViaVpnDomainsRequest request)
    {
        // Domains is set to an empty collection first because the loop below calls Add on it;
        // without this step the Add calls would hit a null collection.
        var routeViaVpnDomains = new RouteViaVpnDomains
        {
            Domains = []
        };
        // A null request.Domains is treated as empty, and the message then carries no rules. Each
        // entry is copied field by field into a new RouteViaVpnRule, appended in iteration order.
        foreach (var domain in request.Domains ?? [])
            routeViaVpnDomains.Domains.Add(new RouteViaVpnRule()
            {
                Domain = domain.Domain,
                PublicIpAddresses = domain.PublicIpAddresses,
                PublicIpAddressesV6 = domain.PublicIpAddressesV6
            });
        // A missing Resolver defaults to false.
        routeViaVpnDomains.Resolver = request.Resolver ?? false;
        return await ConfigureRouteViaVpnDomainsAsync(routeViaVpnDomains);
    }

    public RouteViaVpnProcessesResponse ConfigureRouteViaVpnProcesses(RouteViaVpnProcessesRequest request)
    {
        return ConfigureRouteViaVpnProcessesAsync(request).GetAwaiter().GetResult();
    }

    public async Task<RouteViaVpnProcessesResponse> ConfigureRouteViaVpnProcessesAsync(RouteViaVpnProcessesRequest request)
    {
        // Paths is passed through without a null check.
        var processes = new RouteViaVpnProcesses
        {
            Paths = request.Paths
        };
        return await ConfigureRouteViaVpnProcessesAsync(processes);
    }

    public UseProxyResponse UseProxy(bool useProxy)
    {
        return UseProxyAsync(useProxy).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Wraps the flag in a UseProxy message for the overload.
    /// </summary>
    public async Task<UseProxyResponse> UseProxyAsync(bool useProxy)
    {
        return await UseProxyAsync(new UseProxy() { UseProxy_ = useProxy });
    }

    public MethodResponse EnableKillSwitch()
    {
        return EnableKillSwitchAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// The enable and disable methods each send a KillSwitch message with a fixed IsEnabled value
    /// to their own overload.
    /// </summary>
    public async Task<MethodResponse> EnableKillSwitchAsync()
    {
        return await EnableKillSwitchAsync(new KillSwitch
        {
            IsEnabled = true
        });
    }

    public MethodResponse DisableKillSwitch()
    {
        return DisableKillSwitchAsync().GetAwaiter().GetResult();
    }

    public async Task<MethodResponse> DisableKillSwitchAsync()
    {
        // Sends IsEnabled false through the disable overload rather than the enable one.
        return await DisableKillSwitchAsync(new KillSwitch
        {
            IsEnabled = false
        });
    }
    public GetConnectionStateResponse GetConnectionState()
    {
        return GetConnectionStateAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Queries that take no input pass a fresh EmptyMessage to their overload.
    /// </summary>
    public async Task<GetConnectionStateResponse> GetConnectionStateAsync()
    {
        return await GetConnectionStateAsync(new EmptyMessage());
    }

    public GetConnectedServerInfoResponse GetConnectedServerInfo()
    {
        return GetConnectedServerInfoAsync().GetAwaiter().GetResult();
    }

    public async Task<GetConnectedServerInfoResponse> GetConnectedServerInfoAsync()
    {
        return await GetConnectedServerInfoAsync(new EmptyMessage());
    }

    public MethodResponse EnablePreventIpLeak()
    {
        return EnablePreventIpLeakAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Same pattern as the kill switch: a PreventIpLeak message with IsEnabled fixed to true.
    /// </summary>
    public async Task<MethodResponse> EnablePreventIpLeakAsync()
    {
        return await EnablePreventIpLeakAsync(new PreventIpLeak
        {
            IsEnabled = true
        });
    }

    public MethodResponse DisablePreventIpLeak()
    {
        return DisablePreventIpLeakAsync().GetAwaiter().GetResult();
    }

    public async Task<MethodResponse> DisablePreventIpLeakAsync()
    {
        return await DisablePreventIpLeakAsync(new PreventIpLeak
        {
            IsEnabled = false
        });
    }

    public PermitProcessResponse PermitProcess(ProcessRequest request)
    {
        return PermitProcessAsync(request).GetAwaiter().GetResult();
    }

    /// <summary>
    /// A null or empty path returns State false with a message, and the overload is never called.
    /// </summary>
    public async Task<PermitProcessResponse> PermitProcessAsync(ProcessRequest request)
    {
        if (string.IsNullOrEmpty(request.Path))
            return new PermitProcessResponse { State = false, Message = "Missing parameter: App Path" };
        // Both the path and the metadata are forwarded.
        return await PermitProcessAsync(new FirewallPermittedProcess
        {
            ApplicationPath = request.Path,
            Metadata = request.Metadata
        });
    }
    
    public MethodResponse RemoveProcessPermit(ProcessRequest request)
    {
        return RemoveProcessPermitAsync(request).GetAwaiter().GetResult();
    }
    
    public async Task<MethodResponse> RemoveProcessPermitAsync(ProcessRequest request)
    {
        if (string.IsNullOrEmpty(request.Path))
            return new MethodResponse { State = false, Message = "Missing parameter: App Path" };
        // Only the path is forwarded; the request's Metadata is not included in the removal
        // message.
        return await RemoveProcessPermitAsync(new FirewallPermittedProcess() { ApplicationPath = request.Path });
    }

    public MethodResponse EnableDnsMonitor()
    {
        return EnableDnsMonitorAsync().GetAwaiter().GetResult();
    }

    public async Task<MethodResponse> EnableDnsMonitorAsync()
    {
        return await EnableDnsMonitorAsync(new EmptyMessage());
    }

    public MethodResponse DisableDnsMonitor()
    {
        return DisableDnsMonitorAsync().GetAwaiter().GetResult();
    }
    
    public async Task<MethodResponse> DisableDnsMonitorAsync()
    {
        return await DisableDnsMonitorAsync(new EmptyMessage());
    }

    /// <summary>
    /// Returns a plain bool rather than a response object, blocking on GetKillSwitchStateAsync.
    /// </summary>
    public bool GetKillSwitchState()
    {
        return GetKillSwitchStateAsync().GetAwaiter().GetResult();
    }
    
    public async Task<bool> GetKillSwitchStateAsync()
    {
        return await GetKillSwitchStateAsync(new EmptyMessage());
    }

    public MethodResponse EnableFireshield()
    {
        return EnableFireshieldAsync().GetAwaiter().GetResult();
    }
    
    /// <summary>
    /// Enabling and disabling Fireshield carry no settings; each passes an EmptyMessage to its
    /// overload.
    /// </summary>
    public async Task<MethodResponse> EnableFireshieldAsync()
    {
        return await EnableFireshieldAsync(new EmptyMessage());
    }

    public MethodResponse DisableFireshield()
    {
        return DisableFireshieldAsync().GetAwaiter().GetResult();
    }
    
    public async Task<MethodResponse> DisableFireshieldAsync()
    {
        return await DisableFireshieldAsync(new EmptyMessage());
    }
    public GetCurrentFireshieldConfigResponse GetCurrentFireshieldConfig()
    {
        return GetCurrentFireshieldConfigAsync().GetAwaiter().GetResult();
    }
    
    public async Task<GetCurrentFireshieldConfigResponse> GetCurrentFireshieldConfigAsync()
    {
        return await GetCurrentFireshieldConfigAsync(new EmptyMessage());
    }

    public MethodResponse ApplyCustomFireshieldConfig(ApplyCustomFireshieldConfigRequest request)
    {
        return ApplyCustomFireshieldConfigAsync(request).GetAwaiter().GetResult();
    }
    
    /// <summary>
    /// Places the request's Categories and Rules into the message without checking them.
    /// </summary>
    public async Task<MethodResponse> ApplyCustomFireshieldConfigAsync(ApplyCustomFireshieldConfigRequest request)
    {
        return await ApplyCustomFireshieldConfigAsync(new ApplyCustomFireshieldConfig
        {
            Categories = request.Categories,
            Rules = request.Rules
        });
    }

    public MethodResponse BuildFireshieldConfig(BuildFireshieldConfigRequest request)
    {
        return BuildFireshieldConfigAsync(request).GetAwaiter().GetResult();
    }
    
    /// <summary>
    /// This method and the two file-creation methods below forward only FileContent, with no
    /// validation at this level.
    /// </summary>
    public async Task<MethodResponse> BuildFireshieldConfigAsync(BuildFireshieldConfigRequest request)
    {
        return await BuildFireshieldConfigAsync(new BuildFireshieldConfig
        {
            FileContent = request.FileContent
        });
    }
    
    public MethodResponse CreateCategoriesFile(CreateCategoriesFileRequest request)
    {
        return CreateCategoriesFileAsync(request).GetAwaiter().GetResult();
    }
    
    public async Task<MethodResponse> CreateCategoriesFileAsync(CreateCategoriesFileRequest request)
    {
        return await CreateCategoriesFileAsync(new CreateCategoriesFile
        {
            FileContent = request.FileContent
        });
    }

    public MethodResponse CreateCategoryRulesFile(CreateCategoryRulesFileRequest request)
    {
        return CreateCategoryRulesFileAsync(request).GetAwaiter().GetResult();
    }
    
    public async Task<MethodResponse> CreateCategoryRulesFileAsync(CreateCategoryRulesFileRequest request)
    {
        return await CreateCategoryRulesFileAsync(new CreateCategoryRulesFile
        {
            FileContent = request.FileContent
        });
    }
    public MethodResponse DeleteFireshieldConfig()
    {
        return DeleteFireshieldConfigAsync().GetAwaiter().GetResult();
    }
    
    public async Task<MethodResponse> DeleteFireshieldConfigAsync()
    {
        return await DeleteFireshieldConfigAsync(new EmptyMessage());
    }

    public GetCurrentLogLevelResponse GetCurrentLogLevel()
    {
        return GetCurrentLogLevelAsync().GetAwaiter().GetResult();
    }
    
    public async Task<GetCurrentLogLevelResponse> GetCurrentLogLevelAsync()
    {
        return await GetCurrentLogLevelAsync(new EmptyMessage());
    }

    public MethodResponse ConfigureLogLevel(LogLevel logLevel)
    {
        return ConfigureLogLevelAsync(logLevel).GetAwaiter().GetResult();
    }
    
    /// <summary>
    /// Passes the overload call as a lambda to AsyncInvokeWithFlogs, together with a success text
    /// and a failure text, instead of awaiting it directly.
    /// </summary>
    public async Task<MethodResponse> ConfigureLogLevelAsync(LogLevel logLevel)
    {
        return await AsyncInvokeWithFlogs(async () => await ConfigureLogLevelAsync(new LogLevelMessage { Level = logLevel }),
            "The log level configuration successfully applied",
            "Failed to configure the log level");
    }
    
    public MethodResponse SetAnalyticsEnabled(bool isEnabled)
    {
        return SetAnalyticsEnabledAsync(isEnabled).GetAwaiter().GetResult();
    }
    
    /// <summary>
    /// Wraps the flag in a Bool message and goes through AsyncInvokeWithFlogs in the same way as
    /// ConfigureLogLevelAsync.
    /// </summary>
    public async Task<MethodResponse> SetAnalyticsEnabledAsync(bool isEnabled)
    {
        return await AsyncInvokeWithFlogs(async () => await SetAnalyticsEnabledAsync(new Bool { Value = isEnabled }),
            "The Analytics configuration successfully applied",
            "Failed to configure the Analytics");
    }

    /// <summary>
    /// Passes an EmptyMessage straight to the overload, without AsyncInvokeWithFlogs.
    /// </summary>
    public async Task<IsReconnectionEnabledResponse> IsReconnectionEnabledAsync()
    {
        return await IsReconnectionEnabledAsync(new EmptyMessage());
    }
    
    public IsReconnectionEnabledResponse IsReconnectionEnabled()
    {
        return IsReconnectionEnabledAsync().GetAwaiter().GetResult();
    }
    
    public MethodResponse SetReconnectionEnabled(bool isEnabled)
    {
        return SetReconnectionEnabledAsync(isEnabled).GetAwaiter().GetResult();
    }
    
    /// <summary>
    /// Same wrapping as SetAnalyticsEnabledAsync, with its own success and failure texts.
    /// </summary>
    public async Task<MethodResponse> SetReconnectionEnabledAsync(bool isEnabled)
    {
        return await AsyncInvokeWithFlogs(async () => await SetReconnectionEnabledAsync(new Bool { Value = isEnabled }),
            "The Reconnection configuration successfully applied",
            "Failed to configure the Reconnection");
    }

    /// <summary>
    /// Standard dispose pattern: cleanup runs through Dispose(true), then SuppressFinalize tells
    /// the runtime not to run a finalizer for this object.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Once the flag is set, later calls return at once, so the disposal below does not run a
        // second time.
        if (POMCKFJEJJDBNEGNCHEKPPLKDEELDEFIIINJ)
            return;
        // Only an explicit Dispose call (disposing true) disposes
        // PHFJAGEGNDLMHFADBLCOGCKFDMDHOFOJLFFK; a call with false only sets the flag.
        if (disposing)
        {
            // An exception from that Dispose is caught and passed to LogError with an empty
            // message. Dispose itself therefore does not throw from here, and the flag below is
            // still set.
            try
            {
                PHFJAGEGNDLMHFADBLCOGCKFDMDHOFOJLFFK.Dispose();
            }
            catch (Exception ex)
            {
                ENJCICDNNIPANEIOCOOOCPAHJIKEFNAHJGGK?.LogError(ex, "");
            }
        }
        // Set after the work whether or not it threw, which is what makes the early return above
        // effective.
        POMCKFJEJJDBNEGNCHEKPPLKDEELDEFIIINJ = true;
    }
}
