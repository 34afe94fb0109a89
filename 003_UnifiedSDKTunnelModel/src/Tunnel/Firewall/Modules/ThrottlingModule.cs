/*
 * Throttles network traffic per process through the NetFilter driver's flow-control objects. Each
 * speed limit is registered with the driver to get a handle, and each throttled process name (or
 * "*" for every process) is paired with a control-flow filtering rule. When the module is enabled,
 * TCP connect and UDP create events resolve the owning process's image name. They look it up in
 * the process map and attach the connection to the matching limit's handle. Two dictionaries hold
 * the state, a limit-to-names map and a name-to-(limit, rule) map, guarded by one
 * ReaderWriterLock; public calls throw when NetFilter is disabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;
using System.Threading;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    sealed class ThrottlingModule : FirewallModuleBase, IThrottlingModule
    {
        /// <summary>
        /// Name passed to the context when building every filtering rule this module creates.
        /// </summary>
        const string MODULENAME = "ThrottlingModule";
        /// <summary>
        /// Timeout in milliseconds for every lock acquire and upgrade; ReaderWriterLock throws
        /// ApplicationException when it expires rather than waiting forever.
        /// </summary>
        const int DeadLockSafeTimeout = 1000;

        readonly NetFilterSdkService netfilter;
        readonly ReaderWriterLock readWriteLock = new ReaderWriterLock();
        /// <summary>
        /// Each registered limit mapped to the upper-cased process names (or "*") currently bound
        /// to it; a limit with an empty set stays registered with the driver until deleted.
        /// </summary>
        readonly Dictionary<SpeedLimit, HashSet<String>> speedLimitList = new Dictionary<SpeedLimit, HashSet<string>>();
        /// <summary>
        /// Process name (upper-cased, or "*") to its limit and the control-flow rule added for it;
        /// case-insensitive so names from any lookup path still match.
        /// </summary>
        readonly Dictionary<string, (SpeedLimit speedLimit, FilteringRule rule)>
            processesLimitList = new Dictionary<string, (SpeedLimit, FilteringRule)>(
                StringComparer.OrdinalIgnoreCase);
        readonly IServiceProvider serviceProvider;
        /// <summary>
        /// Executable path of the tunnel itself, which is never throttled; cleared when the tunnel
        /// goes idle or disconnects.
        /// </summary>
        string tunnelProcess;

        public ThrottlingModule(NetFilterSdkService netfilter, IFirewallModuleContext context, IServiceProvider serviceProvider)
            : base(context)
        {
            this.netfilter = netfilter;
            this.serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Event sources taken from the context on first enable and released on disable or dispose;
        /// null whenever no handlers are attached.
        /// </summary>
        ITcpEvents tcpEvents;
        IUdpEvents udpEvents;

        internal override bool IsNetFilterModule => true;

        /// <summary>
        /// Resolves the limit by its client ID among registered limits and binds the process to it,
        /// throwing KeyNotFoundException for an ID never registered.
        /// </summary>
        public void AddProcess(string processName, int speedLimitId)
        {
            SdkProvider.NetFilterSdkProvider.ThrowIfNetFilterDisabled();

            var speedLimit = speedLimitList.Keys.FirstOrDefault(p => p.ClientId == speedLimitId) ??
                             throw new KeyNotFoundException($"Unknown limit ID {speedLimitId}");

            AddProcess(processName, speedLimit);
        }

        /// <summary>
        /// Unbinds every process from every limit and drops their rules, but keeps the limits
        /// themselves and their driver handles so processes can be bound again without
        /// re-registering.
        /// </summary>
        public void ClearAllLimits()
        {
            SdkProvider.NetFilterSdkProvider.ThrowIfNetFilterDisabled();
            readWriteLock.AcquireWriterLock(DeadLockSafeTimeout);
            try
            {
                foreach(var entry in processesLimitList.Values)
                {
                    if(entry.rule != null)
                        this.FilteringRules.Remove(entry.rule);
                }
                processesLimitList.Clear();
                OnRulesChanged();

                // Empties each limit's process set; the later ClearFlowControlLimit calls take the
                // writer lock again, which ReaderWriterLock allows recursively on the same thread.
                speedLimitList.Values.AsParallel().ForAll(p => p.Clear());
                foreach (var limit in speedLimitList.Keys)
                {
                    ClearFlowControlLimit(limit);
                }
            }
            finally
            {
                readWriteLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Unbinds all processes from one limit while keeping the limit registered; an unknown
        /// client ID does nothing.
        /// </summary>
        public void ClearSpeedLimit(int clientId)
        {
            SdkProvider.NetFilterSdkProvider.ThrowIfNetFilterDisabled();
            readWriteLock.AcquireReaderLock(DeadLockSafeTimeout);
            SpeedLimit limit;
            try
            {
                limit = speedLimitList.Keys.FirstOrDefault(p => p.ClientId == clientId);
            }
            finally
            {
                // The reader lock is released before ClearFlowControlLimit asks for the writer
                // lock, since a thread holding only a reader lock that requests the writer lock
                // would wait on itself until the timeout.
                readWriteLock.ReleaseReaderLock();
            }
            if (limit != null)
            {
                ClearFlowControlLimit(limit);
            }
        }

        /// <summary>
        /// Replaces the whole configuration: disables, deletes every limit and rule, rebuilds from
        /// the config under the writer lock, and only afterwards enables or disables to match
        /// config.IsEnabled.
        /// </summary>
        public void Configure(Core.Model.ThrottlingConfiguration config)
        {
            SdkProvider.NetFilterSdkProvider.ThrowIfNetFilterDisabled();
            Disable();
            readWriteLock.AcquireWriterLock(DeadLockSafeTimeout);
            try
            {
                DeleteAll();
                // A global limit is bound to the "*" key with a rule that has no process name, so
                // it covers processes that match no named entry; an unlimited global limit adds
                // nothing.
                if (config.GlobalSpeedLimit != null && !config.GlobalSpeedLimit.IsUnlimited)
                {
                    var speedLimit = speedLimitList.Keys.FirstOrDefault(p => p.ClientId == config.GlobalSpeedLimit.ClientId);
                    if (speedLimit != null)
                    {
                        speedLimit.Update(config.GlobalSpeedLimit);
                        UpdateFlowLimit(speedLimit);
                    }
                    else
                    {
                        speedLimit = new SpeedLimit(config.GlobalSpeedLimit);
                        RegisterFlowLimit(speedLimit);
                        speedLimitList.Add(speedLimit, new HashSet<string> { "*" });
                    }
                    var anyRule = this.Context.CreateFilteringRule(MODULENAME, "Control flow ")
                                           .WithFilteringFlags(FilteringFlags.ControlFlow)
                                           .Build(1001);
                    processesLimitList.Add("*", (speedLimit, anyRule));
                    this.FilteringRules.Add(anyRule);
                }
                foreach (var item in config.SpeedLimits)
                {
                    // Because DeleteAll just emptied the list, every limit here is normally new
                    // and registered with the driver; the update branch covers client IDs repeated
                    // within one config.
                    var speedLimit = speedLimitList.Keys.FirstOrDefault(p => p.ClientId == item.ClientId);
                    if (speedLimit == null)
                    {
                        speedLimit = new SpeedLimit(item);
                        RegisterFlowLimit(speedLimit);
                        speedLimitList.Add(speedLimit, new HashSet<string>());
                    }
                    else
                    {
                        speedLimit.Update(item);
                        UpdateFlowLimit(speedLimit);
                    }
                    // The limit's process set is reset before its processes are added again below.
                    speedLimitList[speedLimit] = new HashSet<string>();
                    // Adding new rules
                    foreach (var processName in item.ProcessesList.Select(p => p.ProcessName))
                    {
                        var sp = processName.ToUpperInvariant();
                        // The tunnel process is skipped, and a name already mapped keeps its first
                        // limit: if "APP.EXE" appears under limits 1 and 2, only limit 1 gets it.
                        if (!(tunnelProcess?.Equals(sp, StringComparison.OrdinalIgnoreCase) ?? false) &&
                            !processesLimitList.ContainsKey(sp))
                        {
                            var control = this.Context.CreateFilteringRule(MODULENAME, $"Control process flow for {sp}")
                                              .WithProcessName(sp)
                                              .WithFilteringFlags(FilteringFlags.ControlFlow)
                                              .Build(1001);
                            processesLimitList.Add(sp, (speedLimit, control));
                            speedLimitList[speedLimit].Add(sp);
                            this.FilteringRules.Add(control);
                        }
                    }
                }
                this.OnRulesChanged();
            }
            finally
            {
                readWriteLock.ReleaseWriterLock();
            }
            // IsEnabled is compared after the rebuild, so Enable here registers the new limits
            // with the driver and attaches the event handlers.
            if (config.IsEnabled != IsEnabled)
            {
                if (config.IsEnabled)
                {
                    Enable();
                }
                else
                {
                    Disable();
                }
            }
        }

        /// <summary>
        /// Removes one limit completely: its process rules, its entry in the list and its driver
        /// flow-control object; an unknown client ID does nothing.
        /// </summary>
        public void DeleteSpeedLimit(int clientId)
        {
            SdkProvider.NetFilterSdkProvider.ThrowIfNetFilterDisabled();
            readWriteLock.AcquireReaderLock(DeadLockSafeTimeout);
            var speedLimit = speedLimitList.Keys.FirstOrDefault(p => p.ClientId == clientId);
            readWriteLock.ReleaseReaderLock();
            if (speedLimit != null)
            {
                DeleteFlowControlLimit(speedLimit);
            }
        }

        /// <summary>
        /// Removes every process rule, every limit and every driver flow-control object, leaving
        /// both maps empty.
        /// </summary>
        public void DeleteAll()
        {
            SdkProvider.NetFilterSdkProvider.ThrowIfNetFilterDisabled();
            readWriteLock.AcquireWriterLock(DeadLockSafeTimeout);
            try
            {
                foreach (var entry in processesLimitList.Values)
                {
                    if (entry.rule != null)
                        this.FilteringRules.Remove(entry.rule);
                }
                processesLimitList.Clear();
                OnRulesChanged();

                speedLimitList.Values.AsParallel().ForAll(p => p.Clear());
                // Iterates a snapshot of the keys while each limit's driver handle is deleted.
                foreach (var limit in speedLimitList.Keys.ToImmutableArray())
                {
                    DeleteControlFlow(limit);
                }
                // Clear speed limit list:
                speedLimitList.Clear();
            }
            finally
            {
                readWriteLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Unbinds one process; when it was the last name on its limit, the limit is dropped too,
        /// so binding a process to that client ID later throws until the limit is registered again.
        /// </summary>
        public void RemoveProcess(string processName)
        {
            SdkProvider.NetFilterSdkProvider.ThrowIfNetFilterDisabled();
            processName = processName.ToUpperInvariant();
            readWriteLock.AcquireReaderLock(DeadLockSafeTimeout);
            try
            {
                if (processesLimitList.TryGetValue(processName, out var entry))
                {
                    var speed = entry.speedLimit;
                    if (speed != null)
                    {
                        // The reader lock is upgraded only once an entry was found, so lookups for
                        // unknown names never block other readers.
                        var cookie = readWriteLock.UpgradeToWriterLock(DeadLockSafeTimeout);
                        try
                        {
                            processesLimitList.Remove(processName, out var res);
                            this.FilteringRules.Remove(res.rule);

                            // Rule was removed from processesLimitList, rules changed:
                            OnRulesChanged();

                            // Example: limit 7 holds {"CHROME.EXE"}; removing CHROME.EXE empties
                            // the set, so limit 7 is removed and its driver handle deleted.
                            speedLimitList[speed].Remove(processName);

                            // Remove zombi speedLimit
                            if (speedLimitList[speed].Count == 0)
                            {
                                speedLimitList.Remove(speed);
                                DeleteControlFlow(speed);
                            }
                        }
                        finally
                        {
                            readWriteLock.DowngradeFromWriterLock(ref cookie);
                        }
                    }
                }
            }
            finally
            {
                readWriteLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Updates the registered limit with the same client ID, or registers a new one with the
        /// driver, through SetFlowControlLimit.
        /// </summary>
        public void RegisterSpeedLimit(Core.Model.SpeedLimit limit)
        {
            SdkProvider.NetFilterSdkProvider.ThrowIfNetFilterDisabled();
            var speedLimit = speedLimitList.Keys.FirstOrDefault(p => p.ClientId == limit.ClientId);
            if (speedLimit != null)
            {
                speedLimit.Update(limit);
                SetFlowControlLimit(speedLimit);
            }
            else
            {
                SetFlowControlLimit(new SpeedLimit(limit));
            }
        }

        /// <summary>
        /// Idle and disconnected states turn throttling off and forget the tunnel process; every
        /// other state leaves the module as it is.
        /// </summary>
        public override void Update(OperationalState state, Firewall firewall)
        {
            switch (state)
            {
                case OperationalState.TunnelIdle:
                case OperationalState.TunnelDisconnected:
                    {
                        Disable();
                        tunnelProcess = null;
                        break;
                    }
                default:
                    return;
            }
        }

        /// <summary>
        /// Stores the tunnel executable path used to exempt the tunnel from throttling in events,
        /// Configure and AddProcess.
        /// </summary>
        internal void RegisterTunnelProcess(string exePath)
        {
            tunnelProcess = exePath;
        }

        /// <summary>
        /// Binds a process to a registered limit, moving it off any previous limit; the tunnel
        /// check uses EndsWith, so a bare file name that ends the tunnel path is refused.
        /// </summary>
        internal void AddProcess(string processName, SpeedLimit speedLimit)
        {
            processName = processName.ToUpperInvariant();
            if (tunnelProcess?.EndsWith(processName, StringComparison.OrdinalIgnoreCase) ?? false)
            {
                throw new ArgumentException("Tunnel must not be slowed.");
            }
            readWriteLock.AcquireReaderLock(DeadLockSafeTimeout);
            try
            {
                processesLimitList.TryGetValue(processName, out var entry);
                // A missing name yields a default entry whose limit is null; binding the same
                // limit instance again returns without any change.
                if (!ReferenceEquals(entry.speedLimit, speedLimit))
                {
                    var cookie = readWriteLock.UpgradeToWriterLock(DeadLockSafeTimeout);
                    try
                    {
                        if (entry.speedLimit != null)
                        {
                            speedLimitList[entry.speedLimit].Remove(processName);
                            processesLimitList.Remove(processName);
                            this.FilteringRules.Remove(entry.rule);
                        }

                        // The stored instance equal to the argument is used from here on, so the
                        // map always refers to the object that holds the driver handle.
                        var speed = speedLimitList.Keys.FirstOrDefault(p => p.Equals(speedLimit)) ??
                                                throw new NetFilterSdkException(
                                                    $"SpeedLimit with ID: {speedLimit.ClientId} is not registered.");
                        speedLimit = speed;
                        speedLimitList[speedLimit].Add(processName);
                        FilteringRule control;
                        // "*" gets a rule without a process name, matching the global rule built
                        // by Configure.
                        if (processName == "*")
                        {
                            control = this.Context.CreateFilteringRule(MODULENAME, $"Control flow ")
                                          .WithFilteringFlags(FilteringFlags.ControlFlow)
                                          .Build(1001);
                        }
                        else
                        {
                            control = this.Context.CreateFilteringRule(MODULENAME, $"Control process flow for {processName}")
                                          .WithProcessName(processName)
                                          .WithFilteringFlags(FilteringFlags.ControlFlow)
                                          .Build(1001);
                        }

                        processesLimitList.Add(processName, (speedLimit, control));
                        this.FilteringRules.Add(control);

                        OnRulesChanged();
                    }
                    finally
                    {
                        readWriteLock.DowngradeFromWriterLock(ref cookie);
                    }
                }
            }
            finally
            {
                readWriteLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Returns the limit instance that is actually registered: an already registered argument
        /// is just pushed to the driver, otherwise a stored limit with the same client ID is
        /// updated and returned, or the argument is registered and stored.
        /// </summary>
        internal SpeedLimit SetFlowControlLimit(SpeedLimit limit)
        {
            if (limit.IsRegistered)
            {
                UpdateFlowLimit(limit);
            }
            else
            {
                readWriteLock.AcquireReaderLock(DeadLockSafeTimeout);
                try
                {
                    var speedLimit = speedLimitList.Keys.FirstOrDefault(p => p.ClientId == limit.ClientId);
                    if (speedLimit != null)
                    {
                        speedLimit.Update(limit);
                        if (speedLimit.IsRegistered)
                        {
                            UpdateFlowLimit(speedLimit);
                        }
                        else
                        {
                            RegisterFlowLimit(speedLimit);
                        }
                        limit = speedLimit;
                    }
                    else
                    {
                        // The driver handle is obtained under the reader lock, and the lock is
                        // upgraded only for the dictionary insert.
                        RegisterFlowLimit(limit);
                        var cookie = readWriteLock.UpgradeToWriterLock(DeadLockSafeTimeout);
                        try
                        {
                            speedLimitList.Add(limit, new HashSet<string>());
                        }
                        finally
                        {
                            readWriteLock.DowngradeFromWriterLock(ref cookie);
                        }
                    }
                }
                finally
                {
                    readWriteLock.ReleaseReaderLock();
                }
            }
            return limit;
        }

        /// <summary>
        /// Unbinds every process of a limit and drops their rules, keeping the limit and its driver
        /// handle; a limit not stored by reference is looked up by client ID, and a null or unknown
        /// limit does nothing.
        /// </summary>
        internal void ClearFlowControlLimit(SpeedLimit limit)
        {
            if (limit == null)
            {
                return;
            }
            readWriteLock.AcquireWriterLock(DeadLockSafeTimeout);
            try
            {
                if (!speedLimitList.ContainsKey(limit))
                {
                    limit = speedLimitList.Keys.FirstOrDefault(p => p.ClientId == limit.ClientId);
                }
                if (limit != null)
                {
                    foreach (var item in speedLimitList[limit])
                    {
                        processesLimitList.Remove(item, out var entry);
                        this.FilteringRules.Remove(entry.rule);
                    }
                    speedLimitList[limit].Clear();
                    OnRulesChanged();
                }
            }
            finally
            {
                readWriteLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Same lookup as ClearFlowControlLimit, but afterwards the limit is also removed from the
        /// list and its driver flow-control object deleted.
        /// </summary>
        internal void DeleteFlowControlLimit(SpeedLimit limit)
        {
            if (limit == null)
            {
                return;
            }
            readWriteLock.AcquireWriterLock(DeadLockSafeTimeout);
            try
            {
                if (!speedLimitList.ContainsKey(limit))
                {
                    limit = speedLimitList.Keys.FirstOrDefault(p => p.ClientId == limit.ClientId);
                }
                if (limit != null)
                {
                    foreach (var item in speedLimitList[limit])
                    {
                        processesLimitList.Remove(item, out var entry);
                        this.FilteringRules.Remove(entry.rule);
                    }
                    OnRulesChanged();
                    // The process set is emptied here, after its rules were removed above.
                    speedLimitList[limit].Clear();
                    if (speedLimitList[limit].Count == 0)
                    {
                        speedLimitList.Remove(limit);
                        DeleteControlFlow(limit);
                    }
                }
            }
            finally
            {
                readWriteLock.ReleaseWriterLock();
            }
        }

        bool isDisposed;
        /// <summary>
        /// Runs once: detaches the event handlers, removes the tunnel adapter rules, then lets the
        /// base class dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    if (tcpEvents != null)
                    {
                        tcpEvents.Connected -= TcpEventsConnected;
                        udpEvents.Created -= UdpEventsCreated;
                        tcpEvents = null;
                        udpEvents = null;
                    }
                    CleanTunnelAdapterRules();
                }
                base.Dispose(disposing);
                isDisposed = true;
            }
        }

        /// <summary>
        /// Rules for the tunnel adapter's own addresses, added on enable and removed on disable or
        /// dispose; null while none are active.
        /// </summary>
        List<FilteringRule> tunnelAdapterRules;

        /// <summary>
        /// Adds tunnel adapter rules, attaches event handlers once, then registers with the driver
        /// any limit that has no handle and updates the rest, so limits configured while the driver
        /// was unloaded take effect now.
        /// </summary>
        protected override void OnEnable()
        {
            // ToList runs the lazy rule builder now, so a missing context or interface throws here
            // rather than later.
            tunnelAdapterRules = CreateTunnelControlFlowRule().ToList();
            this.FilteringRules.AddRange(tunnelAdapterRules);
            OnRulesChanged();

            if (tcpEvents == null)
            {
                tcpEvents = this.Context.TcpEvents as ITcpEvents;
                udpEvents = this.Context.UdpEvents as IUdpEvents;
                tcpEvents.Connected += TcpEventsConnected;
                udpEvents.Created += UdpEventsCreated;
            }

            foreach (var limit in speedLimitList.Keys)
            {
                if (limit.IsRegistered)
                {
                    UpdateFlowLimit(limit);
                }
                else
                {
                    RegisterFlowLimit(limit);
                }
            }
        }

        /// <summary>
        /// Deletes the driver handle of every limit but keeps the limits and process rules in
        /// memory, so OnEnable can register them again.
        /// </summary>
        protected override void OnDisable()
        {
            foreach (var limit in speedLimitList.Keys.ToImmutableArray())
            {
                DeleteControlFlow(limit);
            }
            CleanTunnelAdapterRules();

            if (tcpEvents != null)
            {
                tcpEvents.Connected -= TcpEventsConnected;
                udpEvents.Created -= UdpEventsCreated;
                tcpEvents = null;
                udpEvents = null;
            }
        }

        /// <summary>
        /// Builds one control-flow rule per non-wildcard local address of the tunnel adapter; an
        /// unknown adapter gives no rules, and an adapter that cannot be found in the catalog
        /// throws.
        /// </summary>
        private IEnumerable<FilteringRule> CreateTunnelControlFlowRule()
        {
            var tunnelAdapter = serviceProvider.GetRequiredService<TunnelProvider>().TunnelNetworkInterface;
            if (tunnelAdapter == null || tunnelAdapter == NetworkInterfaceIndex.Unknown)
            {
                return Array.Empty<FilteringRule>();
            }
            if (NetworkInterfaceCatalog.TryGetNetworkInterface(tunnelAdapter, out var tunnelNetworkInterface))
            {
                var tunnelAddresses = tunnelNetworkInterface.GetIpAddresses().Select(x => x.Address).Where(x => !x.IsAny());
                return tunnelAddresses.Select(address =>
                {
                    if (Context == null)
                    {
                        throw new InvalidOperationException("Firewall module context is null.");
                    }

                    return Context.CreateFilteringRule(MODULENAME, $"Control VPN adapter for address {address}")
                           .WithAddressFamily(address.AddressFamily)
                           .WithLocalIPAddress(address)
                           .WithFilteringFlags(FilteringFlags.ControlFlow)
                           .Build(151);
                });
            }
            throw new InvalidOperationException("Cannot obtain network interface.");
        }

        /// <summary>
        /// Creates a driver flow-control object with the limit's in and out rates and stores the
        /// returned handle; when the driver is not loaded the limit is left without a handle.
        /// </summary>
        private void RegisterFlowLimit(SpeedLimit res)
        {
            if (netfilter.IsLoaded)
            {
                var data = new NF_FLOWCTL_DATA
                {
                    inLimit = res.In,
                    outLimit = res.Out,
                };
                var id = 0u;
                var status = NFAPI.nf_addFlowCtl(ref data, ref id);
                if (status != NF_STATUS.NF_STATUS_SUCCESS)
                {
                    throw new NetFilterSdkException($"nf_modifyFlowCtl failed with status: {status}");
                }
                res.ControlHandlerId = id;
            }
        }

        /// <summary>
        /// Pushes new in and out rates to an existing driver handle; does nothing when the driver
        /// is unloaded or the limit has no handle.
        /// </summary>
        private void UpdateFlowLimit(SpeedLimit limit)
        {
            if (netfilter.IsLoaded && limit.IsRegistered)
            {
                var data = new NF_FLOWCTL_DATA
                {
                    inLimit = limit.In,
                    outLimit = limit.Out,
                };
                var status = NFAPI.nf_modifyFlowCtl(limit.ControlHandlerId, ref data);
                if (status != NF_STATUS.NF_STATUS_SUCCESS)
                {
                    throw new NetFilterSdkException($"nf_modifyFlowCtl failed with status: {status}");
                }
            }
        }

        /// <summary>
        /// Zeroes the handle in both branches; when the driver is loaded and deletion fails, the
        /// exception leaves the old handle in place.
        /// </summary>
        private void DeleteControlFlow(SpeedLimit limit)
        {
            if (netfilter.IsLoaded)
            {
                var status = NFAPI.nf_deleteFlowCtl(limit.ControlHandlerId);
                if (status != NF_STATUS.NF_STATUS_SUCCESS)
                {
                    throw new NetFilterSdkException($"nf_deleteFlowCtl failed with status: {status}");
                }
                limit.ControlHandlerId = 0;
            }
            else
            {
                limit.ControlHandlerId = 0;
            }
        }

        /// <summary>
        /// Index of the process-name lookup that last worked, shared by TCP and UDP events: 0
        /// kernel query, 1 user-mode driver query, 2 the OS process image query; later events start
        /// from it.
        /// </summary>
        byte useProcess = 0;
        /// <summary>
        /// Runs for each new UDP socket: finds the owning process name, skips the tunnel, and
        /// attaches the socket to the matching limit's handle.
        /// </summary>
        void UdpEventsCreated(object sender, ValueEventArgs<IUdpSocketEventParameters> e)
        {
            if (!this.IsEnabled)
            {
                return;
            }

            // Try get process name from kernel:
            string processName = null;
            var previousProcess = this.useProcess;
            var process = this.useProcess;
            // Each failed query moves to the next method; example: the kernel query throws,
            // process becomes 1, nf_getProcessName succeeds, and later events skip the kernel
            // query.
            if (process == 0)
            {
                try
                {
                    processName = NFAPI.nf_getProcessNameFromKernel((uint)e.Value.ProcessId).ToUpperInvariant();
                }
                catch
                {
                    process++;
                }
            }
            if (process == 1)
            {
                try
                {
                    processName = NFAPI.nf_getProcessName((uint)e.Value.ProcessId).ToUpperInvariant();
                }
                catch
                {
                    process++;
                }
            }

            if (process == 2)
            {
                try
                {
                    // Fallback through the process handle; the wrapper does not own the handle, so
                    // disposing it leaves the Process object's handle intact.
                    var p = Process.GetProcessById(e.Value.ProcessId);

                    var stringBuilder = new StringBuilder(1024);
                    // Passed in as the buffer size and set by the call to the length written.
                    var num = (uint)stringBuilder.Capacity;
                    using (var hProcess = new SafeLocalMemHandle(p.Handle, false))
                    {
                        if (UnsafeNativeMethods.QueryFullProcessImageName(hProcess, 0U, stringBuilder, ref num))
                        {
                            processName = stringBuilder.ToString();
                        }
                        else
                        {
                            var lastWin32Error = Marshal.GetLastWin32Error();
                        }
                    }
                }
                catch
                {
                    /* process can be closed actually */
                }
            }

            // With no name found, the method index is restored so one vanished process does not
            // change the lookup for later sockets, and only the "*" limit can apply.
            if (string.IsNullOrEmpty(processName))
            {
                this.useProcess = previousProcess;
                var anyEntry = FindLimit("*");
                if (anyEntry.speedLimit != null && anyEntry.speedLimit.IsRegistered)
                {
                    var status = NFAPI.nf_setUDPFlowCtl(e.Value.ConnectionId, anyEntry.speedLimit.ControlHandlerId);
                }
                return;
            }
            this.useProcess = process;

            // Bypass tunnel process:
            if (tunnelProcess?.Equals(processName, StringComparison.OrdinalIgnoreCase) ?? false)
            {
                return;
            }
            // Lookup order is full path, file name, then file name without extension, then "*":
            // for "C:\APPS\FOO.EXE" it tries that path, "FOO.EXE", "FOO", then "*".
            var entry = FindLimit(processName, Path.GetFileName(processName), Path.GetFileNameWithoutExtension(processName), "*");
            if (entry.speedLimit != null && entry.speedLimit.IsRegistered)
            {
                var status = NFAPI.nf_setUDPFlowCtl(e.Value.ConnectionId, entry.speedLimit.ControlHandlerId);
            }
        }

        /// <summary>
        /// TCP counterpart of UdpEventsCreated, run on each new connection with the same process
        /// lookup, fallback and matching, attaching the connection through nf_setTCPFlowCtl.
        /// </summary>
        void TcpEventsConnected(object sender, ValueEventArgs<ITcpConnectionEventParameters> e)
        {
            if (!this.IsEnabled)
            {
                return;
            }

            // Try get process name from kernel:
            string processName = null;
            var previousProcess = this.useProcess;
            var process = this.useProcess;
            // Same sticky method index as for UDP, stepping forward on each failed query.
            if (process == 0)
            {
                try
                {
                    processName = NFAPI.nf_getProcessNameFromKernel((uint)e.Value.ProcessId).ToUpperInvariant();
                }
                catch
                {
                    process++;
                }
            }
            if (process == 1)
            {
                try
                {
                    processName = NFAPI.nf_getProcessName((uint)e.Value.ProcessId).ToUpperInvariant();
                }
                catch
                {
                    process++;
                }
            }

            if (process == 2)
            {
                try
                {
                    var p = Process.GetProcessById(e.Value.ProcessId);

                    var stringBuilder = new StringBuilder(1024);
                    var num = (uint)stringBuilder.Capacity;
                    using (var hProcess = new SafeLocalMemHandle(p.Handle, false))
                    {
                        if (UnsafeNativeMethods.QueryFullProcessImageName(hProcess, 0U, stringBuilder, ref num))
                        {
                            processName = stringBuilder.ToString();
                        }
                        else
                        {
                            var lastWin32Error = Marshal.GetLastWin32Error();
                        }
                    }
                }
                catch
                {
                    /* process can be closed actually */
                }
            }

            // Unknown process: keep the previous method index and apply only the "*" limit.
            if (string.IsNullOrEmpty(processName))
            {
                this.useProcess = previousProcess;
                var anyEntry = FindLimit("*");
                if (anyEntry.speedLimit != null && anyEntry.speedLimit.IsRegistered)
                {
                    var status = NFAPI.nf_setTCPFlowCtl(e.Value.ConnectionId, anyEntry.speedLimit.ControlHandlerId);
                }
                return;
            }
            this.useProcess = process;

            // Bypass tunnel process:
            if (tunnelProcess?.Equals(processName, StringComparison.OrdinalIgnoreCase) ?? false)
            {
                return;
            }
            // Names from the OS image query are not upper-cased, but the case-insensitive map
            // still matches them.
            var entry = FindLimit(processName, Path.GetFileName(processName), Path.GetFileNameWithoutExtension(processName), "*");
            if (entry.speedLimit != null && entry.speedLimit.IsRegistered)
            {
                var status = NFAPI.nf_setTCPFlowCtl(e.Value.ConnectionId, entry.speedLimit.ControlHandlerId);
            }
        }

        /// <summary>
        /// The entry of the first of the names that has one, read under the reader lock, since the
        /// driver's connection events come on its own threads; default when none has one.
        /// </summary>
        private (SpeedLimit speedLimit, FilteringRule rule) FindLimit(params string[] names)
        {
            readWriteLock.AcquireReaderLock(DeadLockSafeTimeout);
            try
            {
                foreach (var name in names)
                {
                    if (processesLimitList.TryGetValue(name, out var entry))
                    {
                        return entry;
                    }
                }
                return default;
            }
            finally
            {
                readWriteLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Removes the tunnel adapter rules and forgets them, so a later call finds nothing to
        /// remove.
        /// </summary>
        private void CleanTunnelAdapterRules()
        {
            if (tunnelAdapterRules != null && tunnelAdapterRules.Count != 0)
            {
                // Remove all existing rules:
                tunnelAdapterRules.ForEach(rule => this.FilteringRules.Remove(rule));
                tunnelAdapterRules = null;
            }
        }
    }
}
