/*
 * Converts between the backend user API's response and model types, the SDK core model, logging
 * level enums and the tunnel's filter and state types, mostly through extension methods named
 * ToCore and FromCore. Each backend response conversion builds the core response from the source
 * fields and maps its result by member name through the ResponseResult overload. It then ends with
 * PopulateMeta, which copies request metadata and replaces any Metadata set earlier, so that step
 * has to come last. Nested items such as locations, servers and proxy servers are converted by
 * their own ToCore overloads, called from the parent conversion. The class also validates tunnel
 * start parameters against their protocol and tests enum flags, and it holds no state beyond one
 * constant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Backend.UserApi.Responses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Configuration;
using UnifiedSDK.Tunnel.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Tunnel;
using UnifiedSDK.Tunnel.Model.WfpInterop;
using BaseResponse = Backend.UserApi.Responses.BaseResponse;
using CoreCredentials = UnifiedSDK.Core.Model.Credentials;
using CoreModel = UnifiedSDK.Core.Model;
using CoreModelDnsServer = UnifiedSDK.Core.Model.DnsServer;
using CoreProtocol = UnifiedSDK.Core.Model.Enums.Protocol;
using CoreResult = UnifiedSDK.Core.Model.Enums.ResponseResult;
using CoreVpnNode = UnifiedSDK.Core.Model.VpnNode;
using DnsServer = Backend.UserApi.Model.Locations.DnsServer;
using LoginResponse = UnifiedSDK.Core.RPC.Vpn.LoginResponse;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using LogoutResponse = UnifiedSDK.Core.RPC.Vpn.LogoutResponse;
using NLogLevel = NLog.LogLevel;
using OperationalState = Foundation.ExtProc.Hydra.ComTypes.TunnelState;
using OperationalError = Foundation.ExtProc.Hydra.ComTypes.TunnelError;
using ProtocolType = Backend.UserApi.Misc.ProtocolType;
using ProvidedServer = Backend.UserApi.Model.Provide.ProvidedServer;
using ProvideResponse = Backend.UserApi.Responses.ProvideResponse;
using ProxyServer = Backend.UserApi.Model.Provide.ProxyServer;
using ProxyServerHeaders = Backend.UserApi.Model.Provide.ProxyServerHeaders;
using RemainingTrafficResponse = Backend.UserApi.Responses.RemainingTrafficResponse;
using ResponseResult = Backend.UserApi.Model.Enums.ResponseResult;
using ServerLabels = UnifiedSDK.Core.Model.ServerLabels;
using UserApiSubscriber = UnifiedSDK.Core.Model.Subscriber;
using VpnNode = Backend.UserApi.Model.Nodes.VpnNode;

namespace UnifiedSDK.Tunnel.Model.Extensions;

public static class SdkExtensions
{
    /// <summary>
    /// Matches exactly 32 hexadecimal digits in either case and nothing else, which is an IPv6
    /// address written without colons; the ProvidedServer conversion uses it to decide whether the
    /// digits can be regrouped.
    /// </summary>
    internal const string IpV6AsBase16Regex = "^[0-9a-fA-F]{32}$";

    /// <summary>
    /// Replaces target's Metadata with a new BackendMetadata built from source and returns the same
    /// target, so conversions can end with it in one expression. A null source, or null Metadata on
    /// it, still yields a metadata object: RequestId and RequestUri become empty strings, and
    /// StatusCode and Duration stay null.
    /// </summary>
    public static T PopulateMeta<T>(this T target, BaseResponse? source)
        where T : BackendResponse
    {
        var backendMeta = new BackendMetadata
        {
            RequestId = source?.Metadata?.RequestId ?? string.Empty,
            StatusCode = source?.Metadata?.StatusCode,
            RequestUri = source?.Metadata?.RequestUri?.ToString() ?? string.Empty,
            Duration = source?.Metadata?.Duration,
        };
        target.Metadata = backendMeta;
        return target;
    }

    /// <summary>
    /// Maps each named SDK level to the Microsoft.Extensions.Logging level of the same name; any
    /// other value is cast by number, so an undefined level keeps its numeric value instead of
    /// failing.
    /// </summary>
    public static LogLevel ToMS(this UnifiedSDK.Core.Model.Enums.LogLevel logLevel)
    {
        return logLevel switch
        {
            UnifiedSDK.Core.Model.Enums.LogLevel.Error => Microsoft.Extensions.Logging.LogLevel.Error,
            UnifiedSDK.Core.Model.Enums.LogLevel.Trace => Microsoft.Extensions.Logging.LogLevel.Trace,
            UnifiedSDK.Core.Model.Enums.LogLevel.Debug => Microsoft.Extensions.Logging.LogLevel.Debug,
            UnifiedSDK.Core.Model.Enums.LogLevel.Information => Microsoft.Extensions.Logging.LogLevel.Information,
            UnifiedSDK.Core.Model.Enums.LogLevel.Warning => Microsoft.Extensions.Logging.LogLevel.Warning,
            UnifiedSDK.Core.Model.Enums.LogLevel.Critical => Microsoft.Extensions.Logging.LogLevel.Critical,
            UnifiedSDK.Core.Model.Enums.LogLevel.None => Microsoft.Extensions.Logging.LogLevel.None,
            _ => (Microsoft.Extensions.Logging.LogLevel)logLevel
        };
    }

    /// <summary>
    /// Information, Warning and Critical become NLog's Info, Warn and Fatal, and None becomes Off;
    /// any unnamed value also falls back to Off, which turns logging off rather than throwing.
    /// </summary>
    public static NLogLevel ToNlog(this UnifiedSDK.Core.Model.Enums.LogLevel logLevel)
    {
        return logLevel switch
        {
            UnifiedSDK.Core.Model.Enums.LogLevel.Error => NLog.LogLevel.Error,
            UnifiedSDK.Core.Model.Enums.LogLevel.Trace => NLog.LogLevel.Trace,
            UnifiedSDK.Core.Model.Enums.LogLevel.Debug => NLog.LogLevel.Debug,
            UnifiedSDK.Core.Model.Enums.LogLevel.Information => NLog.LogLevel.Info,
            UnifiedSDK.Core.Model.Enums.LogLevel.Warning => NLog.LogLevel.Warn,
            UnifiedSDK.Core.Model.Enums.LogLevel.Critical => NLog.LogLevel.Fatal,
            UnifiedSDK.Core.Model.Enums.LogLevel.None => NLog.LogLevel.Off,
            _ => NLog.LogLevel.Off
        };
    }

    /// <summary>
    /// Same mapping as the SDK-level overload but from Microsoft.Extensions.Logging levels, again
    /// with Off as the fallback for any value not listed.
    /// </summary>
    public static NLogLevel ToNlog(this LogLevel logLevel)
    {
        return logLevel switch
        {
            Microsoft.Extensions.Logging.LogLevel.Error => NLog.LogLevel.Error,
            Microsoft.Extensions.Logging.LogLevel.Trace => NLog.LogLevel.Trace,
            Microsoft.Extensions.Logging.LogLevel.Debug => NLog.LogLevel.Debug,
            Microsoft.Extensions.Logging.LogLevel.Information => NLog.LogLevel.Info,
            Microsoft.Extensions.Logging.LogLevel.Warning => NLog.LogLevel.Warn,
            Microsoft.Extensions.Logging.LogLevel.Critical => NLog.LogLevel.Fatal,
            Microsoft.Extensions.Logging.LogLevel.None => NLog.LogLevel.Off,
            _ => NLog.LogLevel.Off
        };
    }

    /// <summary>
    /// Unknown is rejected in its own arm so the caller gets an "Unknown protocol" message instead
    /// of the generic one; values matched by no arm also throw ArgumentException.
    /// </summary>
    public static ProtocolType FromCore(this CoreProtocol protocol)
    {
        return protocol switch
        {
            CoreProtocol.Unknown =>
                throw new ArgumentException("Unknown protocol", nameof(protocol)),

            CoreProtocol.Hydra =>
                ProtocolType.Hydra,
            CoreProtocol.HydraTcp =>
                ProtocolType.HydraTcp,

            CoreProtocol.OpenVpn =>
                ProtocolType.OpenVpn,
            CoreProtocol.OpenVpnTcp =>
                ProtocolType.OpenVpnTcp,
            CoreProtocol.OpenVpnUdp =>
                ProtocolType.OpenVpnUdp,

            CoreProtocol.IPsec =>
                ProtocolType.IPsec,
            CoreProtocol.Wireguard =>
                ProtocolType.Wireguard,

            // The protocols the service fetches through the remote configuration are Hydra's:
            // those that can use UDP ask for Hydra over dtls, the others for Hydra over TCP.
            CoreProtocol.ChameleonAutomatic or CoreProtocol.ChameleonUdp or CoreProtocol.Quic or CoreProtocol.UdpTunnel =>
                ProtocolType.Hydra,
            CoreProtocol.ChameleonTcp or CoreProtocol.Obfsproxy or CoreProtocol.TcpTunnel80 or CoreProtocol.TcpTunnel443 =>
                ProtocolType.HydraTcp,
            _ =>
                throw new ArgumentException($"Unsupported protocol {protocol}", nameof(protocol))
        };
    }

    /// <summary>
    /// Wraps the sequence in a ConfigArray and exposes it through the IConfigArray interface.
    /// </summary>
    public static IConfigArray<T> ToConfigArray<T>(this IEnumerable<T> source)
    {
        return new ConfigArray<T>(source);
    }

    internal static FilterAction ToFilterAction(this RuleAction action)
    {
        // Block and Permit map one to one; any other action falls back to Block, so an
        // unrecognized rule action blocks traffic rather than permitting it.
        return action switch
        {
            RuleAction.Block => FilterAction.Block,
            RuleAction.Permit => FilterAction.Permit,
            _ => FilterAction.Block
        };
    }

    /// <summary>
    /// Copies the login fields one to one; Message prefers the backend Error text and falls back to
    /// RawResult when Error is null, and Result is mapped by member name through the ResponseResult
    /// overload.
    /// </summary>
    internal static LoginResponse ToCore(this Backend.UserApi.Responses.LoginResponse response)
    {
        var coreResponse = new LoginResponse
        {
            AccessToken = response.AccessToken,
            ActivatedDevices = response.ActivatedDevices,
            ActiveSessions = response.ActiveSessions,
            CarrierId = response.CarrierId,
            CarrierName = response.CarrierName,
            Result = response.Result.ToCore(),
            DevicesLimit = response.DevicesLimit,
            Message = response.Error ?? response.RawResult,
            Name = response.Name,
            SessionsLimit = response.SessionsLimit,
            UserId = response.UserId
        };

        return coreResponse.PopulateMeta(response);
    }

    /// <summary>
    /// Only Result and Message are carried over, with the same Error-then-RawResult choice for
    /// Message as the login conversion.
    /// </summary>
    internal static LogoutResponse ToCore(this Backend.UserApi.Responses.LogoutResponse response)
    {
        var coreResponse = new LogoutResponse
        {
            Result = response.Result.ToCore(),
            Message = response.Error ?? response.RawResult
        };

        return coreResponse.PopulateMeta(response);
    }

    /// <summary>
    /// Subscriber properties that the backend names in JSON form are read from a parsed copy, while
    /// the rest come from the typed object; Message is not set on this response.
    /// </summary>
    internal static GetCurrentUserResponse ToCore(this CurrentResponse response)
    {
        // The subscriber is round-tripped through JSON so its serialized property names, such as
        // "bundle" and "activated_devices", can be read directly; with no subscriber there is none.
        var json = response.Subscriber == null ? null : JObject.Parse(JsonConvert.SerializeObject(response.Subscriber, Formatting.Indented));
        // bundle is null both when there is no subscriber and when the JSON has no "bundle" key;
        // in the latter case the Bundle built below holds zero limits and a null id and name.
        var bundle = json?["bundle"];

        // Fields read from json fall back to 0 or null when their key is absent, while the rest
        // are copied from the typed subscriber; Subscriber stays null when the backend sent none.
        var coreResponse = new GetCurrentUserResponse
        {
            ActivatedDevices = response.ActivatedDevices,
            ActiveSessions = response.ActiveSessions,
            CarrierId = response.CarrierId,
            CarrierName = response.CarrierName,
            Result = response.Result.ToCore(),
            DevicesLimit = response.DevicesLimit,
            Name = response.Name,
            SessionsLimit = response.SessionsLimit,
            Subscriber = response.Subscriber != null
                ? new UserApiSubscriber()
                {
                    // Root level properties from JSON
                    ActivatedDevices = json?["activated_devices"]?.ToObject<int>() ?? 0,
                    ActiveSessions = json?["active_sessions"]?.ToObject<int>() ?? 0,
                    AuthenticationMethod = response.Subscriber.AuthenticationMethod?.Method,
                    Bundle = new Bundle
                    {
                        DeviceLimit = bundle?["devices_limit"]?.ToObject<int>() ?? 0,
                        Id = bundle?["id"]?.ToString(),
                        Name = bundle?["name"]?.ToString(),
                        SessionLimit = bundle?["sessions_limit"]?.ToObject<int>() ?? 0
                    },
                    CarrierId = response.Subscriber.CarrierId,
                    CarrierName = response.Subscriber.CarrierName,
                    Condition = response.Subscriber.Condition,
                    ConnectionTime = response.Subscriber.ConnectionTime,
                    ExtRef = response.Subscriber.ExtRef,
                    GivenName = response.Subscriber.GivenName,
                    Id = json?["id"]?.ToObject<long>() ?? 0,
                    Locale = response.Subscriber.Locale,
                    Name = json?["name"]?.ToString(),
                    Purchases = response.Subscriber.Purchases.Select(p=>new Purchase()
                    {
                        ActivePurchase = p.ActivePurchase,
                        CheckTime = p.CheckTime,
                        Id = p.Id,
                        Type = p.Type,
                    }).ToList(),
                    RegistrationTime = response.Subscriber.RegistrationTime,
                    Social = response.Subscriber.Social != null
                        ? new Social
                        {
                            Firebase = response.Subscriber.Social.Firebase != null
                                ? new Firebase
                                {
                                    DisplayName = response.Subscriber.Social.Firebase.DisplayName,
                                    Email = response.Subscriber.Social.Firebase.Email,
                                    LocalId = response.Subscriber.Social.Firebase.LocalId,
                                    PhotoUrl = response.Subscriber.Social.Firebase.PhotoUrl?.ToString() ?? string.Empty,
                                }
                                : null
                        }
                        : null
                }
                : null,
            UserId = response.UserId
        };
        
        return coreResponse.PopulateMeta(response);
    }

    /// <summary>
    /// Sequences are copied into new lists with ToList, so a null source list stays null rather
    /// than becoming empty; Message is not set here, unlike the login and locations conversions.
    /// </summary>
    internal static GetRemoteConfigResponse ToCore(this RemoteConfigResponse response)
    {
        var coreResponse = new GetRemoteConfigResponse
        {
            ClientNetworksListHash = response.ClientNetworksListHash,
            CurrentVersion = response.CurrentVersion,
            CurrentVersionDebug = response.CurrentVersionDebug,
            DisableOptimalLocation = response.DisableOptimalLocation,
            DownloadAddress = response.DownloadAddress,
            DownloadAddressDebug = response.DownloadAddressDebug,
            PatchData = response.PatchData,
            PurchasePageAddress = response.PurchasePageAddress,
            SupportEmails = response.SupportEmails?.ToList(),
            TorrentIpAddresses = response.TorrentIpAddresses?.ToList(),
            BackendAdresses = response.BackendAddresses?.ToList(),
            Result = response.Result.ToCore(),
        };

        return coreResponse.PopulateMeta(response);
    }

    internal static GetLocationsResponse ToCore(this LocationsResponse response)
    {
        var coreResponse = new GetLocationsResponse
        {
            Message = response.Error ?? response.RawResult,
            Result = response.Result.ToCore(),
        };

        // Each collection is appended only when the backend sent it, so a null collection leaves
        // the core response's collection as constructed instead of failing in Select; items are
        // converted by the matching ToCore overloads.
        if (response.DnsServers != null)
        {
            coreResponse.DnsServers.AddRange(response.DnsServers.Select(p => p.ToCore()));
        }

        if (response.Locations != null)
        {
            coreResponse.Locations.AddRange(response.Locations.Select(p => p.ToCore()));
        }

        if (response.VpnCustomLocations != null)
        {
            coreResponse.VpnCustomLocations.AddRange(response.VpnCustomLocations.Select(p => p.ToCore()));
        }

        if (response.Profiles != null)
        {
            coreResponse.Profiles.AddRange(response.Profiles.Select(p => p.ToCore()));
        }

        return coreResponse.PopulateMeta(response);
    }

    /// <summary>
    /// Only Name and Label are carried into the core DNS server.
    /// </summary>
    internal static CoreModelDnsServer ToCore(this DnsServer server)
    {
        return new CoreModelDnsServer
        {
            Name = server.Name,
            Label = server.Label,
        };
    }

    /// <summary>
    /// Carries the location, proxy location and proxy-optimal flag unchanged; FromCore on
    /// CoreVpnNode rebuilds the backend node from the same three values.
    /// </summary>
    internal static VpnCustomLocation ToCore(this Backend.UserApi.Model.Nodes.VpnCustomLocation item)
    {
        return new VpnCustomLocation
        {
            Location = item.Location,
            ProxyLocation = item.ProxyLocation,
            ProxyOptimal = item.ProxyOptimal,
        };
    }

    /// <summary>
    /// Labels are converted through the CustomProfileLable overload, which keeps only Description.
    /// </summary>
    internal static CustomProfile ToCore(this Backend.UserApi.Model.Locations.CustomProfile item)
    {
        return new CustomProfile
        {
            Name = item.Name,
            Labels = item.Labels.ToCore()
        };
    }

    internal static CustomProfileLable ToCore(this Backend.UserApi.Model.Locations.CustomProfileLable item)
    {
        return new CustomProfileLable
        {
            Description = item.Description
        };
    }

    /// <summary>
    /// Labels go through the Label overload, which keeps City, Country and Subdivision.
    /// </summary>
    internal static Core.Model.Location ToCore(this Backend.UserApi.Model.Locations.Location item)
    {
        return new Core.Model.Location
        {
            Description = item.Description,
            Labels = item.Labels.ToCore(),
            Name = item.Name,
            Status = item.Status,
        };
    }

    internal static Label ToCore(this Backend.UserApi.Model.Locations.Label item)
    {
        return new Label
        {
            City = item.City,
            Country = item.Country,
            Subdivision = item.Subdivision
        };
    }

    /// <summary>
    /// Only the two node kinds with a backend counterpart are supported. A custom location keeps
    /// its location, proxy location and proxy-optimal flag, an optimal-location node becomes a new
    /// empty backend node, and any other node type throws ArgumentException naming that type.
    /// </summary>
    internal static VpnNode FromCore(this CoreVpnNode node)
    {
        switch (node)

        {
            case VpnCustomLocation vpnCustomLocation:
                return new Backend.UserApi.Model.Nodes.VpnCustomLocation(vpnCustomLocation.Location,
                    vpnCustomLocation.ProxyLocation, vpnCustomLocation.ProxyOptimal);
            case OptimalLocationNode:
                return new Backend.UserApi.Model.Nodes.OptimalLocationNode();
            default:
                throw new ArgumentException($"Unsupported VpnNode {node.GetType().Name}", nameof(node));
        }
    }


    /// <summary>
    /// Builds the credentials first and then wraps them in the response, with Message again Error
    /// or else RawResult. Protocol goes through the ProtocolType overload, so a protocol type it
    /// does not recognize arrives as Unknown rather than failing here.
    /// </summary>
    internal static GetCredentialsResponse ToCore(this ProvideResponse response)
    {
        var credentials = new CoreCredentials()
        {
            ClientIp = response.ClientIp,
            Country = response.UserCountry,
            CreateTime = response.CreateTime,
            ExpireTime = response.ExpireTime,
            HydraCertificate = response.HydraCertificate,
            OpenVpnCertificate = response.OpenVpnCertificate,
            UserPassword = response.Password,
            Protocol = response.ProtocolType.ToCore(),
            UserName = response.UserName
        };
        // HydraRoutesJson is set only when present, so a null from the backend keeps the
        // credentials' own initial value.
        if (response.HydraRoutesJson != null)
        {
            credentials.HydraRoutesJson = response.HydraRoutesJson;
        }

        // Servers and proxy servers are appended only when sent; each item is converted by its
        // ToCore overload, and for servers that conversion also normalizes IPv6.
        if (response.ProvidedServers != null)
        {
            credentials.Servers.AddRange(response.ProvidedServers.Select(p => p.ToCore()));
        }

        if (response.ProxyServers != null)
        {
            credentials.ProxyServers.AddRange(response.ProxyServers.Select(p => p.ToCore()));
        }

        var responseObject = new GetCredentialsResponse()
        {
            Credentials = credentials,
            Message = response.Error ?? response.RawResult,
            Result = response.Result.ToCore(),
        };

        return responseObject.PopulateMeta(response);
    }

    /// <summary>
    /// Message takes only Error here, with no RawResult fallback, so it is null whenever Error is.
    /// </summary>
    internal static GetRemainingTrafficResponse ToCore(this RemainingTrafficResponse response)
    {
        var @object = new GetRemainingTrafficResponse()
        {
            IsUnlimited = response.IsUnlimited,
            Result = response.Result.ToCore(),
            TrafficLimit = response.TrafficLimit,
            TrafficRemaining = response.TrafficRemaining,
            TrafficStart = response.TrafficStart,
            TrafficUsed = response.TrafficUsed,
            Message = response.Error,
        };
        return @object.PopulateMeta(response);
    }

    internal static Core.Model.ProvidedServer ToCore(this ProvidedServer server)
    {
        var core = new Core.Model.ProvidedServer()
        {
            Address = server.Address,
            IPv4 = server.IPv4,
            Country = server.Country,
            Name = server.Name,
            Port = server.Port,
        };
        
        // A null or empty IPv6 leaves core.IPv6 unset; text that IPAddress.TryParse accepts is
        // kept exactly as written.
        if (!string.IsNullOrEmpty(server.IPv6))
        {
            if (IPAddress.TryParse(server.IPv6, out _))
            {
                core.IPv6 = server.IPv6;
            }
            else if(Regex.IsMatch(server.IPv6, IpV6AsBase16Regex))
            {
                // A 32-digit hex string is cut into eight 4-character groups joined by seven
                // colons, from characters 0–3 and 4–7 up to 28–31, giving a 39-character colon
                // form that is parsed again before it is kept.
                core.IPv6 = server.IPv6.Substring(0, 4) + ':' +
                                        server.IPv6.Substring(4, 4) + ':' +
                                        server.IPv6.Substring(8, 4) + ':' +
                                        server.IPv6.Substring(12, 4) + ':' +
                                        server.IPv6.Substring(16, 4) + ':' +
                                        server.IPv6.Substring(20, 4) + ':' +
                                        server.IPv6.Substring(24, 4) + ':' +
                                        server.IPv6.Substring(28, 4);
                // If the regrouped text still fails to parse, IPv6 is cleared rather than passing
                // an invalid address on.
                if (IPAddress.TryParse(core.IPv6, out _) == false)
                {
                    core.IPv6 = null;
                }
            }
            else
            {
                // Text that is neither a parseable address nor 32 hex digits is dropped, so IPv6
                // ends up null.
                core.IPv6 = null;
            }
        }
        // Labels are copied only when present, mapping City, Country and State by name; otherwise
        // core.Labels keeps its initial value.
        if (server.Labels != null)
        {
            core.Labels = new ServerLabels
            {
                City = server.Labels.City,
                Country = server.Labels.Country,
                State = server.Labels.State
            };
        }

        return core;
    }

    /// <summary>
    /// Headers are converted through the ProxyServerHeaders overload, which copies Protocol,
    /// ProxyAuthorization and Type.
    /// </summary>
    internal static UnifiedSDK.Core.Model.ProxyServer ToCore(this ProxyServer server)
    {
        return new UnifiedSDK.Core.Model.ProxyServer()
        {
            Ipv4 = server.Ipv4,
            Ipv6 = server.Ipv6,
            Port = server.Port,
            Sni = server.Sni,
            Headers = server.Headers.ToCore()
        };
    }

    internal static UnifiedSDK.Core.Model.ProxyServerHeaders ToCore(this ProxyServerHeaders header)
    {
        return new UnifiedSDK.Core.Model.ProxyServerHeaders()
        {
            Protocol = header.Protocol,
            ProxyAuthorization = header.ProxyAuthorization,
            Type = header.Type
        };
    }

    /// <summary>
    /// Only address, IPv4, IPv6, country, name and port go to the backend constructor, in that
    /// order. Labels are not carried back, and IPv6 is passed as the core object holds it, already
    /// in colon form if it came through ToCore.
    /// </summary>
    internal static ProvidedServer FromCore(this UnifiedSDK.Core.Model.ProvidedServer server)
    {
        return new ProvidedServer(server.Address, server.IPv4, server.IPv6, server.Country, server.Name,
            server.Port);
    }


    /// <summary>
    /// Tells whether item has every bit of every target set. Integral types up to Int64, including
    /// UInt32, go through signed 64-bit arithmetic, which holds all their values. UInt64 has its
    /// own unsigned branch because values above long.MaxValue would overflow Convert.ToInt64.
    /// </summary>
    internal static bool HasAllFlags<T>(this T item, params T[] targets) where T : Enum
    {
        switch (item.GetTypeCode())
        {
            case TypeCode.SByte:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Int64:
                // Every target is ORed into one mask, so the result is true when every bit of
                // every target is set in the item. With no targets it is true.
                var mask = 0L;
                foreach (var target in targets)
                {
                    mask |= Convert.ToInt64(target);
                }

                // For item 0b0101 with targets 0b0001 and 0b0100, the mask is 0b0101 and item AND
                // mask equals it, so the result is true. Adding target 0b0010 makes the mask
                // 0b0111 while the AND still gives 0b0101, so the result is false. A zero-valued
                // target adds no bits and never changes the result.
                return (Convert.ToInt64(item) & mask) == mask;
            case TypeCode.UInt64:
                var unsignedMask = 0UL;
                foreach (var target in targets)
                {
                    unsignedMask |= Convert.ToUInt64(target);
                }

                return (Convert.ToUInt64(item) & unsignedMask) == unsignedMask;
            default:
                // Other type codes fall back to equality: every target must equal item, so two
                // different targets give false and an empty targets array gives true.
                return targets.All(p => p.Equals(item));
        }
    }

    /// <summary>
    /// True as soon as one target shares at least one set bit with item, so a zero-valued target
    /// never matches and an empty targets array gives false; the branches split by type code for
    /// the same overflow reason as in HasAllFlags.
    /// </summary>
    internal static bool HasAnyFlag<T>(this T item, params T[] targets) where T : Enum
    {
        switch (item.GetTypeCode())
        {
            case TypeCode.SByte:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Int64:
                foreach (var target in targets)
                {
                    if ((Convert.ToInt64(item) & Convert.ToInt64(target)) != 0)
                        return true;
                }

                return false;
            case TypeCode.UInt64:
                foreach (var target in targets)
                {
                    if ((Convert.ToUInt64(item) & Convert.ToUInt64(target)) != 0)
                        return true;
                }

                return false;
            default:
                // Other type codes fall back to equality: the result is true when any target
                // equals item.
                return targets.Any(p => p.Equals(item));
        }
    }

    /// <summary>
    /// Compares the Type of the given value with the Type of each known static ProtocolType
    /// instance, so distinct instances with the same Type map alike. A Type matching none of them
    /// gives Unknown, which FromCore on CoreProtocol then rejects with ArgumentException.
    /// </summary>
    internal static CoreProtocol ToCore(this ProtocolType protocol)
    {
        return protocol switch
        {
            { Type: var type } when type == ProtocolType.Hydra.Type => CoreProtocol.Hydra,
            { Type: var type } when type == ProtocolType.HydraTcp.Type => CoreProtocol.HydraTcp,
            { Type: var type } when type == ProtocolType.IPsec.Type => CoreProtocol.IPsec,
            { Type: var type } when type == ProtocolType.OpenVpn.Type => CoreProtocol.OpenVpn,
            { Type: var type } when type == ProtocolType.OpenVpnTcp.Type => CoreProtocol.OpenVpnTcp,
            { Type: var type } when type == ProtocolType.OpenVpnUdp.Type => CoreProtocol.OpenVpnUdp,
            { Type: var type } when type == ProtocolType.Wireguard.Type => CoreProtocol.Wireguard,
            _ => CoreProtocol.Unknown
        };
    }

    /// <summary>
    /// Maps by member name through ToString and Enum.Parse, so the two state enums must share names
    /// while their numeric values may differ; a name missing from the target enum throws
    /// ArgumentException.
    /// </summary>
    internal static CoreModel.Enums.OperationalState ToCore(this OperationalState state)
    {
        return (CoreModel.Enums.OperationalState)Enum.Parse(typeof(CoreModel.Enums.OperationalState), state.ToString());
    }

    /// <summary>
    /// Reverse of the name-based mapping above, with the same requirement that each name exists in
    /// the target enum.
    /// </summary>
    internal static OperationalState FromCore(this CoreModel.Enums.OperationalState state)
    {
        return (OperationalState)Enum.Parse(typeof(OperationalState), state.ToString());
    }

    /// <summary>
    /// Unlike the state mapping, errors are converted by plain numeric cast, so the two enums must
    /// agree on values; no check is made, and a value without a named member passes through
    /// unchanged.
    /// </summary>
    internal static CoreModel.Enums.OperationalError ToCore(this OperationalError state)
    {
        return (CoreModel.Enums.OperationalError)state;
    }

    /// <summary>
    /// Same numeric cast in the other direction, with no check on the value.
    /// </summary>
    internal static OperationalError FromCore(this CoreModel.Enums.OperationalError state)
    {
        return (OperationalError)state;
    }

    /// <summary>
    /// Maps the backend result to the core result by member name, as the state conversion does; a
    /// name the core enum lacks throws ArgumentException. Every response conversion in this class
    /// relies on this for its Result.
    /// </summary>
    internal static CoreResult ToCore(this ResponseResult result)
    {
        return (CoreResult)Enum.Parse(typeof(CoreResult), result.ToString());
    }

    /// <summary>
    /// Checks that the parameters' runtime interface fits its Protocol and carries what that tunnel
    /// needs, throwing InvalidStartVpnParametersException on the first failed check and returning
    /// nothing on success. Cases are tried in order, so an object implementing several of these
    /// interfaces is validated only as the first one matched: Hydra, then OpenVPN, IPsec and
    /// WireGuard.
    /// </summary>
    internal static void Validate(this UnifiedSDK.Tunnel.Model.Tunnel.IStartTunnelParameters parameters)
    {
        switch (parameters)
        {
            case IStartHydraTunnelParameters:
                if (parameters.Protocol is not (CoreProtocol.HydraTcp or CoreProtocol.Hydra))
                {
                    throw new InvalidStartVpnParametersException(
                        $"Protocol '{parameters.Protocol}' is not compatible with configuration '{nameof(IStartHydraTunnelParameters)}'");
                }

                // Hydra is the only kind that may start with an empty server list, and only when
                // HydraRoutesJson is set; with neither it fails.
                if (parameters.Credentials.Servers.Count == 0 && parameters.Credentials.HydraRoutesJson == null)
                {
                    throw new InvalidStartVpnParametersException(
                        "No server provided");
                }

                break;
            case IStartOpenVpnTunnelParameters openVpnParameters:
                if (parameters.Protocol is not (CoreProtocol.OpenVpn
                                               or CoreProtocol.OpenVpnTcp
                                               or CoreProtocol.OpenVpnUdp))
                {
                    throw new InvalidStartVpnParametersException(
                        $"Protocol '{parameters.Protocol}' is not compatible with configuration '{nameof(IStartOpenVpnTunnelParameters)}'");
                }

                if (parameters.Credentials.Servers.Count == 0)
                {
                    throw new InvalidStartVpnParametersException(
                        "No server provided");
                }

                // OpenVPN also needs a non-empty certificate on its own parameters, checked after
                // the protocol and server checks have passed.
                if (string.IsNullOrEmpty(openVpnParameters.Certificate))
                {
                    throw new InvalidStartVpnParametersException(
                        "Certificate is null or empty.");
                }

                break;
            // IPsec accepts exactly one protocol value and needs at least one server, with no
            // other requirement.
            case IStartIPsecTunnelParameters:
                if (parameters.Protocol != CoreProtocol.IPsec)
                {
                    throw new InvalidStartVpnParametersException(
                        $"Protocol '{parameters.Protocol}' is not compatible with configuration '{nameof(IStartIPsecTunnelParameters)}'");
                }

                if (parameters.Credentials.Servers.Count == 0)
                {
                    throw new InvalidStartVpnParametersException(
                        "No server provided");
                }

                break;
            // WireGuard, like IPsec, accepts one protocol value and needs at least one server.
            case IStartWireguardTunnelParameters:
                if (parameters.Protocol != CoreProtocol.Wireguard)
                {
                    throw new InvalidStartVpnParametersException(
                        $"Protocol '{parameters.Protocol}' is not compatible with configuration '{nameof(IStartWireguardTunnelParameters)}'");
                }

                if (parameters.Credentials.Servers.Count == 0)
                {
                    throw new InvalidStartVpnParametersException(
                        "No server provided");
                }

                break;
            default:
                // A parameters type that implements none of the four interfaces throws
                // ArgumentException instead of the parameters exception, and the message names the
                // interfaces it should implement.
                throw new ArgumentException(
                    $"Unsupported parameters of type {parameters.GetType().Name}. {parameters.GetType().Name} should implement one of the next interfaces: {nameof(IStartHydraTunnelParameters)}, {nameof(IStartIPsecTunnelParameters)}, {nameof(IStartOpenVpnTunnelParameters)}, {nameof(IStartWireguardTunnelParameters)}");
        }
    }

    /// <summary>
    /// Indented JSON of a request or response, for the debug log.
    /// </summary>
    internal static string SerializeObjectIndented<T>(this T data)
    {
        return JsonHelper.SerializeObjectIndented(data);
    }
}
