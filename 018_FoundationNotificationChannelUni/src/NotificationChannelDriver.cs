/*
 * Keeps a message channel client running only while the VPN is connected, at least one handler is
 * attached to MessageReceived, and the discovered settings have Enabled set. Initialize subscribes
 * to the ConnectedToVpn value, and Dispose releases that subscription. VPN changes and listener
 * transitions each replace an immutable state record under _currentStateLock. The CurrentState
 * setter calls OnCurrentStateChanged only when the record's value differs. That method compares
 * the wanted running state with the client's IsStarted and either starts the client with the
 * settings' server URL and current credentials, or stops it. Messages the client receives are
 * re-raised to this class's own subscribers.
 */
using System.Diagnostics;
using System;
using static Foundation.Annotations.Check;
using NLog;
using Foundation.ServiceDiscovery.Configuration;
using Foundation.ServiceDiscovery.Configuration.MessageChannel;
using Foundation.Composition;
using Foundation.Vpn;
using JetBrains.Annotations;
using static Foundation.Common.Data.ValueProviderExtensions;
using static Foundation.Common.Reactive.ObservableExtensions;
using static Foundation.ServiceDiscovery.Configuration.ServiceConfigurationDiscovererExtensions;
using Foundation.Common;
using Foundation.Common.Data;

namespace Foundation.NotificationChannel.Unified
{
    internal sealed class NotificationChannelDriver : IContainerScopeService, IDisposable, INotificationChannel
    {
        #region Class Members

        [NotNull]
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();


        #endregion

        #region Instance Members

        [NotNull] private readonly object _currentStateLock = new object();
        [NotNull] private readonly object _settingsLock = new Object();
        [NotNull] private readonly IValueProviderCatalog _valueProviderCatalog;
        [NotNull] private readonly ICurrentConnectionInfoService _currentConnectionInfoService;
        [NotNull] private readonly IMessageChannelClient _messageChannelClient;
        [NotNull] private readonly IServiceConfigurationDiscoverer<MessageChannelSettings> _configurationDiscoverer;
        /// <summary>
        /// Wraps the public MessageReceived event; the two callbacks given to it in the constructor
        /// set and clear HaveAtLeastOneListener.
        /// </summary>
        [NotNull] private readonly RefCountEventSubscriber<MessageReceivedEventArgs> _messageReceivedEventRefCount;

        [NotNull]
        private NotificationChannelDriverState _currentState = new NotificationChannelDriverState(false, false);
        [CanBeNull]
        private MessageChannelSettings _settings;
        [CanBeNull]
        private IDisposable _connectedToVpnSubscription;

        #endregion

        #region Constructors

        public NotificationChannelDriver(
            [NotNull] IValueProviderCatalog valueProviderCatalog,
            [NotNull] ICurrentConnectionInfoService currentConnectionInfoService,
            [NotNull] IMessageChannelClient messageChannelClient,
            [NotNull] IServiceConfigurationDiscoverer<MessageChannelSettings> configurationDiscoverer)
        {
            _valueProviderCatalog = NotNull(valueProviderCatalog, nameof(valueProviderCatalog));
            _currentConnectionInfoService = NotNull(currentConnectionInfoService, nameof(currentConnectionInfoService));
            _messageChannelClient = NotNull(messageChannelClient, nameof(messageChannelClient));
            _configurationDiscoverer = NotNull(configurationDiscoverer, nameof(configurationDiscoverer));
            _messageReceivedEventRefCount = new RefCountEventSubscriber<MessageReceivedEventArgs>(
                MessageReceivedEventSubscribed, MessageReceivedEventUnsubscribed);
            
            // Bubble up events from the real message channel.
            _messageChannelClient.MessageReceived += MessageChannelClientOnMessageReceived;
        }
        #endregion

        #region Events

        public event EventHandler<MessageReceivedEventArgs> MessageReceived
        {
            add => _messageReceivedEventRefCount.Event += value;
            remove => _messageReceivedEventRefCount.Event -= value;
        }

        #endregion

        #region Properties

        private NotificationChannelDriverState CurrentState
        {
            get
            {
                lock (_currentStateLock)
                {
                    return _currentState;
                }
            }
            set
            {
                lock (_currentStateLock)
                {
                    // The lock is reentrant, so callers that already hold _currentStateLock can
                    // re-enter here. OnCurrentStateChanged then runs inside the lock, which
                    // serializes start and stop calls with state updates.
                    var previousState = _currentState;
                    // Records compare by value. Reporting ConnectedToVpn = true twice therefore
                    // triggers OnCurrentStateChanged only once.
                    if (value == previousState) return;
                    _currentState = value;
                    OnCurrentStateChanged();
                }
            }
        }

        private MessageChannelSettings Settings
        {
            get
            {
                lock (_settingsLock)
                {
                    // Loads the first discovered settings value lazily by blocking on the async
                    // result, then caches it. A null result is not cached, so the next read
                    // fetches again.
                    return _settings ??= _configurationDiscoverer.GetObservable().GetNextAsync().Result;
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Example: VPN connected but no listener gives false; only true and true gives true.
        /// </summary>
        private static bool ShouldChannelRun(NotificationChannelDriverState state) => state.ConnectedToVpn && state.HaveAtLeastOneListener;

        private void MessageReceivedEventSubscribed(
            RefCountEventSubscriber<MessageReceivedEventArgs> obj)
        {
            // Reading and replacing the record inside the lock makes the update atomic against
            // concurrent VPN or listener updates.
            lock (_currentStateLock) { CurrentState = CurrentState with { HaveAtLeastOneListener = true }; }
        }

        private void MessageReceivedEventUnsubscribed(
            RefCountEventSubscriber<MessageReceivedEventArgs> obj)
        {
            lock (_currentStateLock) { CurrentState = CurrentState with { HaveAtLeastOneListener = false }; }
        }

        private void MessageChannelClientOnMessageReceived(object sender,
            MessageReceivedEventArgs eventArgs)
        {
            // Re-raises the client's message with this driver as sender, so subscribers never see
            // the inner client.
            _messageReceivedEventRefCount.RaiseEvent(this, eventArgs);
        }
        #endregion

        #region StateMachine

        public void Initialize()
        {
            // The value is looked up by the name "ConnectedToVpn". The resulting subscription is
            // written through ref into _connectedToVpnSubscription so that Dispose can release it.
            TryObserveValueChanged(_valueProviderCatalog.Get<Bool>
                    (nameof(IConnectionState.ConnectedToVpn)),
                ConnectedToVpnChanged, ref _connectedToVpnSubscription);
        }

        // Called by the DI container when this service is disposed.
        public void Dispose()
        {
            // Undoes the handler attached in the constructor, so the client no longer holds a
            // reference back to this driver.
            _messageChannelClient.MessageReceived -=
                MessageChannelClientOnMessageReceived;
            _connectedToVpnSubscription?.Dispose();
        }

        private void ConnectedToVpnChanged(object sender, ValueEventArgs<Bool> e)
        {
            Log.Trace(nameof(ConnectedToVpnChanged) + ": " + e.Value);
            try
            {
                if (e.Value)
                    ConnectedToVpnChangedYes();
                else
                    ConnectedToVpnChangedNo();
            }
            catch (Exception ex)
            {
                // Failures from the state update or from starting or stopping the client are
                // logged here, then rethrown to the value notifier.
                Log.Error(ex, "Unhandled exception.");
                throw;
            }
        }

        private void OnCurrentStateChanged()
        {
            // With Enabled false, state changes are still recorded, but the client is neither
            // started nor stopped. The first call here also triggers the settings load.
            if (!Settings.Enabled)
            {
                Log.Trace("The Enabled setting is false.");
                return;
            }

            try
            {
                var newState = ShouldChannelRun(CurrentState);
                // The client's actual IsStarted is used rather than the previous record. If a
                // start was skipped for missing credentials, IsStarted stays false, so the next
                // state change tries again.
                var oldState = _messageChannelClient.IsStarted;
                if (newState == oldState)
                    return;

                // Example: the VPN connects while a listener exists, so newState is true and
                // IsStarted is false, and the client starts. Later the listener leaves, so
                // newState is false and IsStarted is true, and the client is stopped.
                if (newState)
                    StartMessageChannelClient();
                else  if (oldState)
                    _messageChannelClient.Stop();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unhandled exception");
                throw;
            }
        }

        private void ConnectedToVpnChangedYes()
        {
            lock (_currentStateLock) { CurrentState = CurrentState with { ConnectedToVpn = true }; }
        }

        private void ConnectedToVpnChangedNo()
        {
            lock (_currentStateLock) { CurrentState = CurrentState with { ConnectedToVpn = false }; }
        }


        #endregion
        #region MessageChannelDriver

        private void StartMessageChannelClient()
        {
            // It seems possible (maybe due to a previous bug) that the
            // CurrentConnectionInfo can be null here.
            
            var credentials = _currentConnectionInfoService.CurrentConnectionInfo?.Credentials;

            // Returning leaves the client stopped while the state record still says it should run;
            // only a later state change retries the start.
            if (credentials == null)
            {
                Log.Trace("CurrentConnectionInfo is null or has null Credentials; not starting.");
                return;
            }
            // Combines the cached settings' server URL with the credentials of the current
            // connection.
            _messageChannelClient.Start(
                new MessageChannelConfiguration(Settings.ServerUrl, credentials));
        }

        #endregion

        /// <summary>
        /// Value equality of this record is what lets the CurrentState setter skip unchanged
        /// states. Updates use with-expressions, so each one creates a new instance.
        /// </summary>
        private record NotificationChannelDriverState(bool ConnectedToVpn = false, bool HaveAtLeastOneListener = false);
    }
}
