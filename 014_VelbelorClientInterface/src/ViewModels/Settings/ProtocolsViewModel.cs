/*
 * Backs a settings tab for choosing the VPN protocol from options fetched from the service, listed
 * with "auto" first. On navigation it records the current protocol and kill switch as the
 * baseline, subscribes to the connection event and loads the options in the background, reloading
 * them whenever the connection is established. A new selection is written straight to user
 * settings and, if a reconnect is possible and the value differs from the snapshot, a reconnect
 * dialog opens. A successful reconnect makes the new values the baseline; closing the dialog
 * without one restores the saved values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Velbelor.Client.Interface.Common;
using Velbelor.Client.Interface.Views.Dialogs;
using Foundation.Annotations;
using Foundation.Common.Data;
using Foundation.Common.Extensions;
using Foundation.Rpc;
using Foundation.Rpc.Client;
using Prism.Regions;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Rpc;
using Vpn.Client.Services.Connection;
using Vpn.Client.Services.Dialogs;
using Vpn.Client.Services.UserSettings;
using Vpn.Common.Rpc.Queries;

namespace Velbelor.Client.Interface.ViewModels.Settings
{
   internal sealed class ProtocolsViewModel : ClientViewModelBase, ISettingsTabItemViewModel
   {
      private readonly IServiceManagement _serviceManagement;
      private readonly IServiceCommunication _serviceCommunication;
      private readonly IUserSettingsService _userSettingsService;
      private readonly IDialogService _dialogService;
      private readonly IReconnectService _reconnectService;
      private readonly IAlertService _alertService;
      /// <summary>
      /// Compared against the current selection in OnSelectedProtocolChanged to decide whether the
      /// reconnect dialog is needed.
      /// </summary>
      private readonly Snapshot _snapshot;

      private const string Auto = "auto";

      private IEnumerable<string> _protocols;

      /// <summary>
      /// Baseline restored by OnReconnectDialogClosed when no reconnect succeeded; refreshed on
      /// navigation and after each successful reconnect.
      /// </summary>
      private string _savedProtocol;
      private bool _savedKillSwitch;

      /// <summary>
      /// Set true only after a successful reconnect and cleared by every selection, so the
      /// dialog-closed handler knows whether to roll back.
      /// </summary>
      private bool _isSaved;

      public ProtocolsViewModel(
         IServiceManagement serviceManagement,
         IServiceCommunication serviceCommunication,
         IUserSettingsService userSettingsService,
         IDialogService dialogService,
         IReconnectService reconnectService,
         IAlertService alertService)
      {
         Check.NotNull(serviceManagement, nameof(serviceManagement));
         Check.NotNull(serviceCommunication, nameof(serviceCommunication));
         Check.NotNull(userSettingsService, nameof(userSettingsService));
         Check.NotNull(dialogService, nameof(dialogService));
         Check.NotNull(reconnectService, nameof(reconnectService));
         Check.NotNull(alertService, nameof(alertService));

         _serviceManagement = serviceManagement;
         _serviceCommunication = serviceCommunication;
         _userSettingsService = userSettingsService;
         _dialogService = dialogService;
         _reconnectService = reconnectService;
         _alertService = alertService;

         // The snapshot reads the property through a delegate, so each TakeSnapshot captures the
         // setting's value at that moment.
         _snapshot = new Snapshot(() => SelectedProtocol);

         _isSaved = false;
      }

      public string SelectedProtocol
      {
         get { return _userSettingsService.Protocol.Value; }
         set
         {
            _isSaved = false;
            _userSettingsService.Protocol.Value = value;

            AnalyticsService.ScreenView(" Settings - UDP/TCP - " + value + " ");

            TrackUIClickEvent(new UIEventDescription
            {
               Action = "Select " + value.ToLowerInvariant() + " protocol option",
               Placement = "Settings - UDP/TCP"
            });

            OnSelectedProtocolChanged();
         }
      }

      public string Header { get; } = LocalizedResources.Settings_Protocol;

      public IEnumerable<string> Protocols
      {
         get { return _protocols; }
         private set { SetProperty(ref _protocols, value, nameof(Protocols)); }
      }

      public override void OnNavigatedTo(NavigationContext navigationContext)
      {
         // The baseline is taken before the option fetch and subscription, so it reflects the
         // settings as they were on entry.
         _snapshot.TakeSnapshot();

         _savedProtocol = SelectedProtocol;
         _savedKillSwitch = _userSettingsService.KillSwitch.Value;

         // Removed again in OnNavigatedFrom; the pairing keeps repeated visits from stacking
         // handlers.
         _serviceCommunication.Establish += OnEstablish;

         // Runs on the thread pool, so Protocols is assigned off the calling thread.
         Task.Run(UpdateProtocols);

         TrackUIViewEvent("Settings - UDP/TCP");
      }

      public override void OnNavigatedFrom(NavigationContext navigationContext)
      {
         _serviceCommunication.Establish -= OnEstablish;
      }

      private void OnSelectedProtocolChanged()
      {
         UIEventDescription uiEventDescription = new UIEventDescription
         {
            Action = "Settings change reconnect dialog show",
            Placement = "Settings - UDP/TCP",
            Notes = SelectedProtocol.ToLowerInvariant()
         };

         // Without a possible reconnect or an actual change, the new selection stays applied and
         // no dialog appears.
         if (_reconnectService.CanReconnect && _snapshot.IsChanged)
         {
            // True only when the kill switch was on at the baseline and is now off.
            bool showVpnAlert = _savedKillSwitch && !_userSettingsService.KillSwitch.Value;

            NavigationParameters parameters = new NavigationParameters
            {
               { nameof(UIEventDescription.Action), uiEventDescription.Action },
               { nameof(TrackReconnectDialogUIClick), (Func<UIEventDescription, Task>)TrackReconnectDialogUIClick },
               { Dialogs.ReconnectDialogViewModel.IsDisablingKillSwitchKey, showVpnAlert }
            };

            _dialogService.Show<ReconnectDialog>(parameters, OnReconnectDialogClosed);
         }

         // Handed to the dialog as a delegate; it tracks the event description built when the
         // selection was made, not the one it receives.
         async Task TrackReconnectDialogUIClick(UIEventDescription uiDescription)
         {
            AnalyticsService.ScreenView(" Reconnect Dialog - Change ");
            TrackUIClickEvent(uiEventDescription);

            try
            {
               // ConfigureAwait(true) resumes on the captured context before the baseline and
               // _isSaved are updated.
               await _reconnectService.ReconnectAsync().ConfigureAwait(true);

               _savedProtocol = SelectedProtocol;
               _savedKillSwitch = _userSettingsService.KillSwitch.Value;

               _snapshot.TakeSnapshot();

               _isSaved = true;
            }
            catch (ServiceCommunicationException)
            {
               // _isSaved stays false here, so closing the dialog reverts to the saved protocol
               // and kill switch.
               _alertService.ShowError(LocalizedResources.Connection_CantConnect, LocalizedResources.Settings_Protocol);
            }
         }
      }

      private void OnEstablish(object sender, EventArgs e)
      {
         Task.Run(UpdateProtocols);
      }

      private void OnReconnectDialogClosed()
      {
         if (!_isSaved)
         {
            // Assigning through the property reruns the setter, including its analytics calls and
            // the change check.
            SelectedProtocol = _savedProtocol;
            _userSettingsService.KillSwitch.Value = _savedKillSwitch;
         }

         // Raised in both branches so the bound view rereads the value whether it was kept or
         // reverted.
         RaisePropertyChanged(nameof(SelectedProtocol));
      }

      private async Task UpdateProtocols()
      {
         try
         {
            VpnProtocolOptionsResponse protocolOptions = await _serviceManagement
               .RequestAsync(new VpnProtocolOptionsQuery())
               .ConfigureAwait(false);

            // For example, options "udp", "Auto", "tcp" become "Auto", "tcp", "udp".
            Protocols = protocolOptions.Protocols
               .OrderBy(p => p, new AutoSortComparer())
               .ToReadOnlyCollection();
         }
         catch (ServiceCommunicationException)
         {
            // A failed request clears the list instead of keeping the previous options.
            Protocols = Enumerable.Empty<string>();
         }
      }

      private sealed class AutoSortComparer : IComparer<string>
      {
         /// <summary>
         /// "auto" matches in any letter case and sorts before every other entry; all other strings
         /// use invariant-culture order.
         /// </summary>
         public int Compare(string a, string b)
         {
            if (a.Equals(Auto, StringComparison.OrdinalIgnoreCase) && b.Equals(Auto, StringComparison.OrdinalIgnoreCase))
            {
               return 0;
            }

            if (a.Equals(Auto, StringComparison.OrdinalIgnoreCase))
            {
               return -1;
            }

            if (b.Equals(Auto, StringComparison.OrdinalIgnoreCase))
            {
               return 1;
            }

            return StringComparer.InvariantCulture.Compare(a, b);
         }
      }
   }
}
