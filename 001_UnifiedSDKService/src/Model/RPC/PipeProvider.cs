/*
 * Bridges tunnel notifications to clients over two named pipes: a command pipe served by
 * PipeServer and an event pipe that pushes EventResponse messages. The constructor subscribes
 * handlers to the SDK's tunnel notifications and to the firewall DNS monitor. Each tunnel handler
 * checks its flag in the Events mask before sending, while the DNS handler sends without a check.
 * Start resolves the pipe names, either fixed names from the configuration or fresh random names
 * published in the registry, and then starts both pipes. Dispose reverses this: it detaches the
 * handlers, deletes the published names and disposes both pipes.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model;

namespace UnifiedSDK.Service.Model.RPC
{
    internal class PipeProvider : IDisposable
    {
        private readonly ServiceConfiguration serviceCfg;
        private readonly ILogger<PipeProvider> logger;
        #region Construction

        /// <summary>
        /// Set by Dispose(bool) after the first cleanup, so later Dispose calls skip it.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// Held so DeRegisterNotifications can detach the same handlers that were attached; null
        /// before registration and after detaching.
        /// </summary>
        private global::UnifiedSDK.Tunnel.Model.Tunnel.ITunnelNotifications? notifications = null;
        private global::UnifiedSDK.Tunnel.Model.Tunnel.Firewall.IFirewall? firewall = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="PipeProvider"/> class.
        /// </summary>
        public PipeProvider(PipeServer cmdPipe, EventPipe eventPipe,
            ServiceConfiguration serviceCfg,
            ILogger<PipeProvider> logger)
        {
            this.CommandPipe = cmdPipe;
            this.EventPipe = eventPipe;
            this.serviceCfg = serviceCfg;
            this.logger = logger;
            // Subscribing here attaches the handlers as soon as the object exists, before Start;
            // whether they send anything is then decided by Events.
            RegisterNotifications(global::UnifiedSDK.Tunnel.SdkProvider.Notifications, global::UnifiedSDK.Tunnel.SdkProvider.Firewall);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the pipe server instance
        /// </summary>
        internal PipeServer CommandPipe { get; }

        /// <summary>
        /// Gets the event pipe server instance
        /// </summary>
        internal EventPipe EventPipe { get; }
        /// <summary>
        /// Bit mask of the tunnel events forwarded to the event pipe. Each tunnel handler tests its
        /// own flag and returns when it is clear, so with the default value of zero only DNS
        /// queries are sent. For example, StateChanged | TrafficChanged forwards state and traffic
        /// updates and drops errors, exits and socket events.
        /// </summary>
        internal Core.Model.Enums.ServiceEvents Events { get; set; }
        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts command and event pipes
        /// </summary>
        internal void Start()
        {
            // Names are resolved on every Start; in dynamic mode each call generates new random
            // names and overwrites the published registry values, so names from an earlier Start
            // are no longer published.
            var p = GetPipeNames();
            CommandPipe.Start(p.CommandPipeName);
            EventPipe.Start(p.EventPipeName);
        }

        /// <summary>
        /// Stops command and event pipes
        /// </summary>
        internal void Stop()
        {
            // Only stops both servers; the handlers stay attached and the published registry names
            // stay in place until Dispose.
            CommandPipe.Stop();
            EventPipe.Stop();
        }

        /// <summary>
        /// Registers events for <paramref name="notifications"/> and keep <paramref name="firewall"/> for future
        /// </summary>
        /// <param name="notifications"></param>
        /// <param name="firewall"></param>
        internal void RegisterNotifications(global::UnifiedSDK.Tunnel.Model.Tunnel.ITunnelNotifications notifications, global::UnifiedSDK.Tunnel.Model.Tunnel.Firewall.IFirewall firewall)
        {

            // Both arguments are dereferenced at once, so a null notifications or firewall throws
            // a NullReferenceException here, and therefore also in the constructor.
            this.notifications = notifications;
            this.notifications.StateChanged += TunnelStateChanged;
            this.notifications.ErrorOccurred += TunnelErrorOccurred;
            this.notifications.Exited += TunnelProcessExited;
            this.notifications.TrafficChanged += TunnelTrafficChanged;

            this.notifications.Exiting += TunnelExiting;
            this.notifications.SocketClosed += TunnelSocketClosed;
            this.notifications.SocketCreated += TunnelSocketCreated;

            this.notifications.FireshieldDomainBlocked += TunnelFireshieldDomainBlocked;
            this.notifications.FireshieldUnsafeResourceBlocked += FireshieldUnsafeResourceBlocked;

            // Kept so the DNS handler can be detached later; DomainQueried events are forwarded
            // without any Events flag check.
            this.firewall = firewall;
            this.firewall.DnsMonitor.DomainQueried += DnsMonitorModule_DomainQueried;
        }

        /// <summary>
        /// Deregisters events
        /// </summary>
        internal void DeRegisterNotifications()
        {
            // Each block clears its field after detaching, so a second call finds null and does
            // nothing.
            if (notifications != null)
            {
                notifications.StateChanged -= TunnelStateChanged;
                notifications.ErrorOccurred -= TunnelErrorOccurred;
                notifications.Exited -= TunnelProcessExited;
                notifications.TrafficChanged -= TunnelTrafficChanged;

                notifications.Exiting -= TunnelExiting;
                notifications.SocketClosed -= TunnelSocketClosed;
                notifications.SocketCreated -= TunnelSocketCreated;

                notifications.FireshieldDomainBlocked -= TunnelFireshieldDomainBlocked;


                notifications.FireshieldUnsafeResourceBlocked -= FireshieldUnsafeResourceBlocked;
                notifications = null;
            }

            if (firewall != null)
            {
                firewall.DnsMonitor.DomainQueried -= DnsMonitorModule_DomainQueried;
                firewall = null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Order matters: handlers are detached first so no further events are sent,
                    // then the published names are removed, then both pipes are disposed
                    // concurrently. Task.WaitAll blocks until both finish and surfaces any failure
                    // as an AggregateException.
                    DeRegisterNotifications();
                    CleanUpDynamicPipeNames();
                    Task.WaitAll([Task.Run(CommandPipe.Dispose), Task.Run(EventPipe.Dispose)]);
                }
                disposedValue = true;
            }
        }

        private void TunnelStateChanged(object? sender, global::UnifiedSDK.Tunnel.Model.Common.StateChangedEventArgs e)
        {
            // The same gate appears in each tunnel handler: a cleared flag drops the event
            // silently, and nothing is queued for later.
            if ((Events & Core.Model.Enums.ServiceEvents.StateChanged) == 0)
            {
                return;
            }
            // Copies the error, message and state into the state-change payload of a fresh
            // EventResponse; no other payload is set.
            var eventData = new Core.RPC.EventResponse() { StateChanged = new() { Error = e.Error, Message = e.Message, State = e.State } };
            EventPipe.Send(eventData);
        }
        private void TunnelErrorOccurred(object? sender, global::UnifiedSDK.Tunnel.Model.Common.ErrorOccurredEventArgs e)
        {
            if ((Events & Core.Model.Enums.ServiceEvents.ErrorOccurred) == 0)
            {
                return;
            }
            var eventData = new Core.RPC.EventResponse() { ErrorOccurred = new() { Error = e.Error, Message = e.Message } };
            EventPipe.Send(eventData);
        }
        private void TunnelProcessExited(object? sender, global::UnifiedSDK.Tunnel.Model.Common.ProcessExitEventArgs e)
        {
            if ((Events & Core.Model.Enums.ServiceEvents.ProcessExited) == 0)
            {
                return;
            }
            // Only the exit code is carried to the client.
            var eventData = new Core.RPC.EventResponse() { ProcessExited = new(e.ExitCode) };
            EventPipe.Send(eventData);
        }


        private void FireshieldUnsafeResourceBlocked(object? sender, global::UnifiedSDK.Tunnel.Model.Common.ValueEventArgs<Core.RPC.Events.HydraUnsafeBlockedResource> e)
        {
            if ((Events & Core.Model.Enums.ServiceEvents.HydraUnsafeBlockedResource) == 0)
            {
                return;
            }
            // The blocked-resource value from the event is placed in the response as is, without
            // conversion.
            var eventData = new Core.RPC.EventResponse() { HydraUnsafeBlockedResource = e.Value };
            EventPipe.Send(eventData);
        }
        private void TunnelFireshieldDomainBlocked(object? sender, global::UnifiedSDK.Tunnel.Model.Common.ValueEventArgs<long> e)
        {
            if ((Events & Core.Model.Enums.ServiceEvents.HydraFireshieldDomainBlocked) == 0)
            {
                return;
            }
            // The long value from the event is wrapped as the blocked-domain payload.
            var eventData = new Core.RPC.EventResponse() { HydraFireshieldDomainBlocked = new(e.Value) };
            EventPipe.Send(eventData);
        }

        private void TunnelSocketCreated(object? sender, global::UnifiedSDK.Tunnel.Model.Common.ValueEventArgs<global::UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Common.SocketInfo> e)
        {
            if ((Events & Core.Model.Enums.ServiceEvents.HydraSocketCreated) == 0)
            {
                return;
            }
            // Addresses are sent as their ToString text, so the response holds plain strings; the
            // protocol type is copied unchanged.
            var socket = e.Value;
            var eventData = new Core.RPC.EventResponse()
            {
                HydraSocketCreated = new()
                {
                    LocalAddress = socket.LocalAddress.ToString(),
                    RemoteAddress = socket.RemoteAddress.ToString(),
                    ProtocolType = socket.ProtocolType
                }
            };
            EventPipe.Send(eventData);
        }
        private void TunnelSocketClosed(object? sender, global::UnifiedSDK.Tunnel.Model.Common.ValueEventArgs<global::UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Common.SocketInfo> e)
        {
            if ((Events & Core.Model.Enums.ServiceEvents.HydraSocketClosed) == 0)
            {
                return;
            }
            var socket = e.Value;
            // Built the same way as the socket-created payload, but into the socket-closed field.
            var eventData = new Core.RPC.EventResponse()
            {
                HydraSocketClosed = new()
                {
                    LocalAddress = socket.LocalAddress.ToString(),
                    RemoteAddress = socket.RemoteAddress.ToString(),
                    ProtocolType = socket.ProtocolType
                }
            };
            EventPipe.Send(eventData);
        }

        private void TunnelExiting(object? sender, global::UnifiedSDK.Tunnel.Model.Common.ProcessExitEventArgs e)
        {
            if ((Events & Core.Model.Enums.ServiceEvents.HydraProcessExiting) == 0)
            {
                return;
            }
            // Reported separately from ProcessExited: this one comes from the Exiting notification
            // and is gated by its own flag.
            var eventData = new Core.RPC.EventResponse() { HydraProcessExiting = new(e.ExitCode) };
            EventPipe.Send(eventData);
        }

        private void TunnelTrafficChanged(object? sender, global::UnifiedSDK.Tunnel.Model.Common.TrafficCountersEventArgs e)
        {
            if ((Events & Core.Model.Enums.ServiceEvents.TrafficChanged) == 0)
            {
                return;
            }
            // Received and transmitted counters are copied as given; no deltas are computed here.
            var eventData = new Core.RPC.EventResponse() { TrafficChanged = new() { Rx = e.Rx, Tx = e.Tx } };
            EventPipe.Send(eventData);
        }

        private void DnsMonitorModule_DomainQueried(object? sender, global::UnifiedSDK.Tunnel.Model.Common.ValueEventArgs<System.Collections.Generic.List<string>> e)
        {
            // Forwards every DNS query batch with no Events check; the list from the event is
            // assigned into the response.
            var eventData = new Core.RPC.EventResponse() { DomainQueried = new() { DomainList = e.Value } };
            EventPipe.Send(eventData);
        }

        private static string GenerateDynamicPipeName(string prefix)
        {
            // Format N gives 32 hex digits without hyphens, so prefix Command yields a name ending
            // in _Command_ followed by those 32 digits, new on each call.
            var guid = Guid.NewGuid().ToString("N");
            return $"UnifiedSDK_{prefix}_{guid}";
        }
        private PipeNames GenerateDynamicPipeNames()
        {
            // Reached only through GetPipeNames after the path was found non-empty, which the
            // null-forgiving operator relies on.
            var regKeyPath = serviceCfg.DynamicPipeNamesRegistryKeyPath!;
            // Old values are deleted first, so a failure later on leaves no stale names published.
            CleanUpDynamicPipeNames();

            // The registry exists only on Windows: elsewhere the names are used without being published.
            if (!OperatingSystem.IsWindows())
            {
                // Outside Windows the names are still random, but clients have no registry to read
                // them from; only this log line records them.
                var names = new PipeNames(GenerateDynamicPipeName("Command"), GenerateDynamicPipeName("Event"));
                logger.LogWarning($"No registry on this platform, dynamic pipe names not published: {names}");
                return names;
            }

            // ParseRegistryPath splits the configured path into a root registry key and the subkey
            // path beneath it.
            var (rootKey, subKeyName) = global::UnifiedSDK.Tunnel.Model.Common.RegistryHelper.ParseRegistryPath(regKeyPath);
            var commandPipeName = GenerateDynamicPipeName("Command");
            var eventPipeName = GenerateDynamicPipeName("Event");

            // Opened writable and created when missing; a null result means it could be neither
            // opened nor created, and the throw ends Start before either pipe is started.
            using (var key = rootKey.CreateSubKey(subKeyName, true))
            {
                if (key != null)
                {
                    key.SetValue("CommandPipeName", commandPipeName);
                    key.SetValue("EventPipeName", eventPipeName);
                }
                else
                {
                    throw new InvalidOperationException($"Failed to open or create the registry key: {regKeyPath}");
                }
                // The returned names are exactly the values just written, so the pipes listen on
                // the names the registry shows.
                return new PipeNames(commandPipeName, eventPipeName);
            }
        }
        private void CleanUpDynamicPipeNames()
        {
            var regKeyPath = serviceCfg.DynamicPipeNamesRegistryKeyPath;
            // No configured path, or no registry, means nothing was published, so there is nothing
            // to remove.
            if (string.IsNullOrEmpty(regKeyPath) || !OperatingSystem.IsWindows())
            {
                return;
            }
            var (rootKey, subKeyName) = global::UnifiedSDK.Tunnel.Model.Common.RegistryHelper.ParseRegistryPath(regKeyPath);
            using var key = rootKey.OpenSubKey(subKeyName, true);
            if (key != null)
            {
                // Only the two pipe-name values are deleted; other values and the key itself stay,
                // and a missing key is skipped.
                foreach (var valueName in key.GetValueNames())
                {
                    if (valueName == "CommandPipeName" || valueName == "EventPipeName")
                    {
                        key.DeleteValue(valueName);
                    }
                }
            }
        }
        private PipeNames GetPipeNames()
        {
            // A non-empty registry path selects dynamic names; otherwise the fixed CommandPipeName
            // and EventPipeName from the configuration are used.
            var useDynamicPipeNames = !string.IsNullOrEmpty(serviceCfg.DynamicPipeNamesRegistryKeyPath);
            if (useDynamicPipeNames)
            {
                return GenerateDynamicPipeNames();
            }
            else
            {
                return new(serviceCfg.CommandPipeName, serviceCfg.EventPipeName);
            }
        }
        /// <summary>
        /// Record value equality and a generated ToString that prints both names; that text is what
        /// the warning log above shows.
        /// </summary>
        private record PipeNames(string CommandPipeName, string EventPipeName) : IEquatable<PipeNames>;

        #endregion
    }
}
