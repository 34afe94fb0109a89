// Ported from 026 (TouchVPN.ViewModel.SplitTunneling.SplitTunnelingSelectionItem) for
// SplitTunnelingSelectionViewModel: one domain or application of a split-tunnelling list, switched
// on or off, with the commands of its row.
using System;
using System.Windows.Input;
using Foundation.Annotations;
using Prism.Commands;
using Prism.Mvvm;
using Vpn.Client.Services.UserSettings;

namespace Velbelor.Client.Interface.ViewModels.Settings
{
    /// <summary>
    /// The type decides which converter pair the owning view model uses when it splits entries at
    /// save time.
    /// </summary>
    internal enum SplitTunnelingSelectionItemType
    {
        Domain,
        Process
    }

    internal sealed class SplitTunnelingSelectionItem : BindableBase
    {
        /// <summary>
        /// Supplied by the owner. DeleteCommand hands this item to it, and when it is null the
        /// command does nothing.
        /// </summary>
        private readonly Action<SplitTunnelingSelectionItem> onDelete;
        private bool isEnabled;

        /// <summary>
        /// This constructor leaves Key, Name and Type unset, so Type starts as Domain, the enum's
        /// default. Callers fill them with an object initializer, as AddDomain does.
        /// </summary>
        public SplitTunnelingSelectionItem(bool isEnabled, Action<SplitTunnelingSelectionItem> onDelete)
        {
            this.isEnabled = isEnabled;
            this.onDelete = onDelete;
        }

        /// <summary>
        /// The domain's Excluded flag becomes IsEnabled. Key and Name both take the domain string,
        /// so filtering and duplicate checks compare against it.
        /// </summary>
        public SplitTunnelingSelectionItem(ExcludedDomain domain, Action<SplitTunnelingSelectionItem> onDelete)
            : this(Check.NotNull(domain, nameof(domain)).Excluded, onDelete)
        {
            Key = domain.Domain;
            Name = domain.Domain;
            Type = SplitTunnelingSelectionItemType.Domain;
        }

        /// <summary>
        /// Key takes the stored Process value and Name takes the separate display name. Search and
        /// duplicate checks look at Name only.
        /// </summary>
        public SplitTunnelingSelectionItem(ExcludedProcess process, Action<SplitTunnelingSelectionItem> onDelete)
            : this(Check.NotNull(process, nameof(process)).Excluded, onDelete)
        {
            Key = process.Process;
            Name = process.Name;
            Type = SplitTunnelingSelectionItemType.Process;
        }

        /// <summary>
        /// Same mapping as the excluded constructors, but the Routed flag becomes IsEnabled, for
        /// the route-via-VPN list.
        /// </summary>
        public SplitTunnelingSelectionItem(RoutedDomain domain, Action<SplitTunnelingSelectionItem> onDelete)
            : this(Check.NotNull(domain, nameof(domain)).Routed, onDelete)
        {
            Key = domain.Domain;
            Name = domain.Domain;
            Type = SplitTunnelingSelectionItemType.Domain;
        }

        public SplitTunnelingSelectionItem(RoutedProcess process, Action<SplitTunnelingSelectionItem> onDelete)
            : this(Check.NotNull(process, nameof(process)).Routed, onDelete)
        {
            Key = process.Process;
            Name = process.Name;
            Type = SplitTunnelingSelectionItemType.Process;
        }

        public string Key { get; set; }

        public string Name { get; set; }

        public SplitTunnelingSelectionItemType Type { get; set; }

        /// <summary>
        /// A new command is built each time the getter is read. It holds no state beyond the
        /// callback.
        /// </summary>
        public ICommand DeleteCommand => new DelegateCommand(() => onDelete?.Invoke(this));

        public bool IsEnabled
        {
            get => isEnabled;
            // SetProperty raises the change only when the value really differs.
            set => SetProperty(ref isEnabled, value);
        }

        /// <summary>
        /// The converters write IsEnabled back into Excluded or Routed. For example, an
        /// ExcludedDomain with Excluded false that is loaded and left untouched saves again as
        /// Domain = Key, Excluded = false. The domain converters keep Key only; the process
        /// converters also keep Name.
        /// </summary>
        internal ExcludedDomain ToExcludedDomain() => new ExcludedDomain { Domain = Key, Excluded = IsEnabled };

        internal ExcludedProcess ToExcludedProcess() => new ExcludedProcess { Process = Key, Name = Name, Excluded = IsEnabled };

        internal RoutedDomain ToRoutedDomain() => new RoutedDomain { Domain = Key, Routed = IsEnabled };

        internal RoutedProcess ToRoutedProcess() => new RoutedProcess { Process = Key, Name = Name, Routed = IsEnabled };
    }
}
