/*
 * Checks a domain typed into a dialog and passes the host part of it back through a callback taken
 * from the navigation parameters. OnNavigatedTo clears the field, stores the callback and picks
 * the header from the split-tunnelling selection type. Errors stay hidden until Add sets
 * showError. Typing into Domain clears the flag again. Add makes the view check the field again
 * through IDataErrorInfo, and only when the indexer returns null does it fill the event, invoke
 * the callback and dismiss the dialog.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Prism.Commands;
using Prism.Regions;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels.Dialogs;
using Vpn.Client.Interface.ViewModels.SplitTunneling;
using NavigationParameters = Vpn.Client.Interface.ViewModels.SplitTunneling.NavigationParameters;

namespace Velbelor.Client.Interface.ViewModels.Dialogs
{
    internal sealed class AddDomainDialogViewModel : DialogViewModel, IDataErrorInfo
    {
        private static readonly Regex HostNameRegex = new Regex(@"^(?:(?:[a-z\d][-a-z\d]*[a-z\d])?\.)*(?=[a-z]|[a-z\d][-a-z\d]*[a-z\d][a-z])[a-z\d](?:[-a-z\d]*[a-z\d])?$");
        /// <summary>
        /// Captures a "host" group of characters other than ':' and '/'. It can be followed by a
        /// ':' with digits and by a '/' path of word characters and slashes. The pattern has no
        /// trailing anchor, so TryGetBaseUri checks the match length itself.
        /// </summary>
        private static readonly Regex UriRegex = new Regex(@"^(?<scheme>(?<host>[^:/]*?)(?:\:(?<port>\d*?))?)(?:/(?<path>(?:\w|/)*)(?:\?|$))?");

        #region Properties

        private string hostName;
        /// <summary>
        /// Set only by Add and cleared by the Domain setter, so the invalid-domain message appears
        /// only after an add attempt and disappears on the next edit.
        /// </summary>
        private bool showError;

        /// <summary>
        /// Callback supplied by the opener through NavigationParameters.Action. Add invokes it with
        /// the accepted host.
        /// </summary>
        private Action<UIEventDescription> _click;

        private string headerText;

        #region Commands

        public ICommand AddCommand { get { return new DelegateCommand<UIEventDescription>(Add); } }

        #endregion

        public string Domain
        {
            get => hostName;
            set
            {
                // Cleared before SetProperty so that the change notification makes the view query
                // the indexer while the error is already hidden.
                showError = false;
                SetProperty(ref hostName, value);
            }
        }

        public string HeaderText
        {
            get => headerText;
            // Sets the field without raising a notification, so OnNavigatedTo raises HeaderText
            // itself.
            private set => headerText = value;
        }

        #endregion

        #region IDataErrorInfo

        public string Error { get { return null; } }

        /// <summary>
        /// Returns null both when the value is valid and while showError is false. Add treats null
        /// as "valid" only because it sets showError first.
        /// </summary>
        public string this[string name]
        {
            get
            {
                string result = null;

                if (name == nameof(Domain))
                {
                    if (showError)
                    {
                        if (!TryGetBaseUri(Domain, out var uriString) || !IsValidHostName(uriString))
                        {
                            result = LocalizedResources.SplitTunnelingSelection_InvalidDomain;
                        }
                    }
                }

                return result;
            }
        }

        #endregion

        private static bool IsValidHostName(string hostNameValue)
        {
            if (string.IsNullOrWhiteSpace(hostNameValue))
            {
                return false;
            }

            hostNameValue = hostNameValue.ToLowerInvariant();
            var match = HostNameRegex.Match(hostNameValue);
            // The length check rejects a partial match, so the whole lowercased string must be a
            // host name.
            return match.Success && match.Length == hostNameValue.Length;
        }

        private static bool TryGetBaseUri(string uri, out string result)
        {
            if (string.IsNullOrEmpty(uri))
            {
                result = null;
                return false;
            }

            var match = UriRegex.Match(uri);
            // The match must span the entire input. Otherwise the method reports failure and the
            // out value is null.
            if (!match.Success || match.Length != uri.Length)
            {
                result = null;
                return false;
            }

            result = match.Groups["host"].Value;
            return true;
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            TrackUIViewEvent(TrackingConstants_BTN.AddDomain_Open);
            // Resets any text left from an earlier opening of the dialog, which also clears
            // showError through the setter.
            Domain = string.Empty;

            _click = navigationContext.Parameters[NavigationParameters.Action] as Action<UIEventDescription>;
            // The Type parameter is unboxed directly, so the opener must supply a
            // SplitTunnelingSelectionType under that key.
            HeaderText = (SplitTunnelingSelectionType)navigationContext.Parameters[NavigationParameters.Type] == SplitTunnelingSelectionType.ByPassVpn
                ? LocalizedResources.SplitTunnelingSelection_AddWebsite_Bypass_Header
                : LocalizedResources.SplitTunnelingSelection_AddWebsite_Routevia_Header;
            RaisePropertyChanged(nameof(HeaderText));
        }

        private void Add(UIEventDescription buttonEvent)
        {
            showError = true;
            // Raising Domain makes the bound view query the indexer again, now with showError set,
            // so an error becomes visible.
            RaisePropertyChanged(nameof(Domain));
            if (this[nameof(Domain)] == null)
            {
                if (TryGetBaseUri(Domain, out var uri))
                {
                    // The event carries the extracted host rather than the raw text. The event is
                    // tracked, passed to the callback and then used to dismiss the dialog.
                    buttonEvent.Parameter = uri;
                    TrackUIClickEvent(buttonEvent);
                    _click(buttonEvent);
                    DismissDialog(buttonEvent);
                }
            }
        }

        #region Constructors

        public AddDomainDialogViewModel()
        {
        }

        #endregion
    }
}
