using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Mystique.Shared;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using TouchVPN.Properties;
using TouchVPN.Enums;

namespace TouchVPN.ViewModel.Dialogs
{
    public sealed class AddDomainDialogViewModel : BindableBase, IDialogAware, IDataErrorInfo
    {
        public event Action<IDialogResult> RequestClose;

        /// <summary>
        /// Always null, so no object-level error is reported; only the per-property indexer yields
        /// errors.
        /// </summary>
        public static string Error => null;

        // The view shows the indexer's error for Domain through data-error validation.
        string IDataErrorInfo.Error => Error;

        private string domain;

        private string addDomainTitle;

        /// <summary>
        /// Gates validation: Add sets it and every write to Domain clears it, so no error shows
        /// while the user is still typing.
        /// </summary>
        private bool isCompleted;

        /// <summary>
        /// Needs one or more labels each ending in a dot, then a final label of 2 to 63 letters or
        /// "*"; "*.example.com" passes, while "localhost" has no dot and fails.
        /// </summary>
        private static readonly Regex FqdnRegex = new Regex(@"([0-9a-z\*][0-9a-z\-\*]{0,253}\.)+([a-z\*]{2,63}|\*)");

        private static readonly Regex ExtractDomainRegex = new Regex(@"([a-z]+://)?([^@:]+(:[^@:]+)?@)?(?<domain>[^/:@]+)(/.*)?");

        public ICommand AddCommand => new DelegateCommand(AddCommandExecuted);

        public ICommand DismissDialogCommand => new DelegateCommand(CancelDialog);

        public string Domain
        {
            get { return domain; }
            set
            {
                isCompleted = false;
                SetProperty(ref domain, value);
            }
        }

        public string AddDomainTitle
        {
            get { return addDomainTitle; }
            set { SetProperty(ref addDomainTitle, value); }
        }

        public string Disclaimer { get; private set; }

        public string Title => string.Empty;

        public string this[string name]
        {
            get
            {
                string error = null;;
                if (name == nameof(Domain) && this.isCompleted)
                {
                    if (!TryExtractDomain(Domain, out var extractedDomain) || !IsFqdnValid(extractedDomain))
                    {
                        error = Resources.SplitTunnelingSelectionView_InvalidDomain;
                    }
                }
                return error;
            }
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            Check.NotNull(parameters, nameof(parameters));
            this.Domain = string.Empty;
            var listType = parameters.GetValue<SplitTunnelingSelectionType>("type");
            this.AddDomainTitle = listType == SplitTunnelingSelectionType.BypassVpn ? Resources.SplitTunnelingSelectionView_AddWebsiteBypassVpn :
                Resources.SplitTunnelingSelectionView_AddWebsiteRouteViaVpn;

            Disclaimer = listType == SplitTunnelingSelectionType.BypassVpn ? Resources.SplitTunnelingSelectionView_AddWebsiteDialog_BypassDisclaimer :
                Resources.SplitTunnelingSelectionView_AddWebsiteDialog_RouteDisclaimer;

            // Disclaimer's setter raises no change notification, so the view is told here.
            RaisePropertyChanged(nameof(Disclaimer));

        }

        private static bool IsFqdnValid(string fqdn)
        {
            if (string.IsNullOrWhiteSpace(fqdn))
            {
                return false;
            }

            fqdn = fqdn.ToLowerInvariant();
            var match = FqdnRegex.Match(fqdn);
            // Match can find a shorter substring, so the length check rejects input with extra
            // characters beyond a valid domain.
            return match.Success && match.Length == fqdn.Length;
        }

        private static bool TryExtractDomain(string source, out string domain)
        {
            if (string.IsNullOrEmpty(source))
            {
                domain = null;
                return false;
            }

            var match = ExtractDomainRegex.Match(source);
            // A host followed by a port, as in "example.com:8080", ends the match early and fails
            // this check.
            if (!match.Success || match.Length != source.Length)
            {
                domain = null;
                return false;
            }

            domain = match.Groups["domain"].Value;
            return true;
        }

        private void AddCommandExecuted()
        {
            this.isCompleted = true;
            // Raising the change makes the binding re-read the indexer now that validation is on.
            RaisePropertyChanged(nameof(Domain));
            // A null indexer result means the input passed; the host is extracted again to get its
            // value.
            if (this["Domain"] == null && TryExtractDomain(Domain, out var extractedDomain))
            {
                if (extractedDomain.StartsWith("www."))
                {
                    Domain = extractedDomain.Substring(4);
                }
                else
                {
                    Domain = extractedDomain;
                }

                DismissDialog();
            }
        }

        private void DismissDialog()
        {
            var parameters = new DialogParameters { { "domain", Domain } };
            RequestClose.Invoke(new DialogResult(ButtonResult.OK, parameters));
        }

        private void CancelDialog()
        {
            // Cancel hands back no domain.
            RequestClose.Invoke(new DialogResult(ButtonResult.Cancel, new DialogParameters()));
        }
    }
}
