/*
 * A bindable list item for one split-tunneling entry, either a domain or a process, used for both
 * the bypassed (exclusion) list and the routed (inclusion) list. Each typed constructor copies a
 * settings record's key, display name, icon and flag into the item, and the matching To* method
 * builds a new record from the item's current state. Changing IsEnabled, directly or through the
 * enable and disable commands, raises property change and then calls the owner's onChanged
 * callback. The delete command only hands the item to onDelete. The comparer treats items as equal
 * when key, name, type and flag all match, with strings compared case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using TouchVPN.Enums;
using Mystique.Infrastructure.UserSettings;
using Mystique.Shared;

namespace TouchVPN.ViewModel.SplitTunneling
{
    public class SplitTunnelingSelectionItem : BindableBase
    {
        /// <summary>
        /// Only the constructors set these callbacks, and they may be null. Every call uses ?., so
        /// a missing callback simply does nothing.
        /// </summary>
        private readonly Action<SplitTunnelingSelectionItem> onChanged;
        private readonly Action<SplitTunnelingSelectionItem> onDelete;
        /// <summary>
        /// The constructors write this field directly rather than through IsEnabled, so building an
        /// item never fires onChanged.
        /// </summary>
        private bool isEnabled;

        /// <summary>
        /// The To* methods write Key back as either Domain or Process. The comparer matches it
        /// case-insensitively.
        /// </summary>
        public string Key { get; set; }
        public string Name { get; set; }
        public byte[] Icon { get; set; }

        public SplitTunnelingSelectionItemType Type { get; set; }

        /// <summary>
        /// Leaves both callbacks null and Type at the enum's default value. Toggling an item built
        /// this way notifies bindings only.
        /// </summary>
        public SplitTunnelingSelectionItem()
        {
        }

        /// <summary>
        /// Создать элемент сплит-туннелирования для списка исключений.
        /// </summary>
        /// <param name="isEnabled">Признак включения исключения.</param>
        public SplitTunnelingSelectionItem(bool isEnabled, Action<SplitTunnelingSelectionItem> onChanged, Action<SplitTunnelingSelectionItem> onDelete)
        {
            // Key, Name, Icon and Type stay unset here, so the caller must assign them through the
            // property setters.
            this.isEnabled = isEnabled;
            this.onChanged = onChanged;
            this.onDelete = onDelete;
        }

        /// <summary>
        /// Создать элемент сплит-туннелирования для списка исключений - доменов.
        /// </summary>
        /// <param name="domain">Исключенный домен.</param>
        /// <param name="onChanged">Обработчик события изменения состояния элемента.</param>
        /// /// <param name="onDelete">Обработчик события удаления элемента.</param>
        public SplitTunnelingSelectionItem(BypassedDomain domain, Action<SplitTunnelingSelectionItem> onChanged=null, Action<SplitTunnelingSelectionItem> onDelete=null)
        {
            Check.NotNull(domain, nameof(domain));

            // A domain has no separate display name, so Key and Name both hold the domain and Icon
            // stays null.
            Key = domain.Domain;
            Name = domain.Domain;
            Type = SplitTunnelingSelectionItemType.Domain;
            isEnabled = domain.IsBypassed;
            this.onChanged = onChanged;
            this.onDelete = onDelete;
        }

        /// <summary>
        /// Создать элемент сплит-туннелирования для списка исключений - процессов.
        /// </summary>
        /// <param name="process">Исключенный процесс.</param>
        /// <param name="onChanged">Обработчик события изменения состояния элемента.</param>
        /// <param name="onDelete">Обработчик события удаления элемента.</param>
        public SplitTunnelingSelectionItem(BypassedProcess process, Action<SplitTunnelingSelectionItem> onChanged=null, Action<SplitTunnelingSelectionItem> onDelete=null)
        {
            Check.NotNull(process, nameof(process));

            // For processes, Key comes from Process while Name is copied separately. This lets two
            // items share a key but differ in name under the full comparer.
            Key = process.Process;
            Name = process.Name;
            Icon = process.Icon;
            Type = SplitTunnelingSelectionItemType.Process;
            isEnabled = process.IsBypassed;
            this.onChanged = onChanged;
            this.onDelete = onDelete;
        }

        /// <summary>
        /// Создать элемент сплит-туннелирования для списка включений - доменов.
        /// </summary>
        /// <param name="domain">Включенный домен.</param>
        /// <param name="onChanged">Обработчик события изменения состояния элемента.</param>
        /// /// <param name="onDelete">Обработчик события удаления элемента.</param>
        public SplitTunnelingSelectionItem(RoutedDomain domain, Action<SplitTunnelingSelectionItem> onChanged=null, Action<SplitTunnelingSelectionItem> onDelete=null)
        {
            Check.NotNull(domain, nameof(domain));

            Key = domain.Domain;
            Name = domain.Domain;
            Type = SplitTunnelingSelectionItemType.Domain;
            isEnabled = domain.IsRouted;
            this.onChanged = onChanged;
            this.onDelete = onDelete;
        }

        /// <summary>
        /// Создать элемент сплит-туннелирования для списка включений - процессов.
        /// </summary>
        /// <param name="process">Включенный процесс.</param>
        /// <param name="onChanged">Обработчик события изменения состояния элемента.</param>
        /// <param name="onDelete">Обработчик события удаления элемента.</param>
        public SplitTunnelingSelectionItem(RoutedProcess process, Action<SplitTunnelingSelectionItem> onChanged=null, Action<SplitTunnelingSelectionItem> onDelete=null)
        {
            Check.NotNull(process, nameof(process));

            Key = process.Process;
            Name = process.Name;
            Icon = process.Icon;
            Type = SplitTunnelingSelectionItemType.Process;
            isEnabled = process.IsRouted;
            this.onChanged = onChanged;
            this.onDelete = onDelete;
        }

        /// <summary>
        /// Команда удаления исключения или включения.
        /// </summary>
        public ICommand DeleteCommand => new DelegateCommand(DeleteExecuted);

        /// <summary>
        /// Команда включения исключения или включения.
        /// </summary>
        public ICommand EnableCommand => new DelegateCommand(EnableExecuted);

        /// <summary>
        /// Команда выключения исключения или включения.
        /// </summary>
        public ICommand DisableCommand => new DelegateCommand(DisableExecuted);

        /// <summary>
        /// Получает или задает признак включенности исключения.
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                // SetProperty raises PropertyChanged only when the value actually differs.
                // However, onChanged runs on every set, so running EnableCommand on an item that
                // is already enabled still calls onChanged.
                SetProperty(ref isEnabled, value);

                onChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// None of the To* methods checks Type, so the caller must pick the one that matches the
        /// item. For example, calling this on a process item would put the process key into Domain.
        /// </summary>
        internal BypassedDomain ToBypassedDomain()
        {
            return new BypassedDomain
            {
                Domain = Key,
                IsBypassed = IsEnabled
            };
        }

        internal BypassedProcess ToBypassedProcess()
        {
            return new BypassedProcess
            {
                Name = Name,
                Icon = Icon,
                Process = Key,
                IsBypassed = IsEnabled
            };
        }

        internal RoutedDomain ToRoutedDomain()
        {
            return new RoutedDomain
            {
                Domain = Key,
                IsRouted = IsEnabled
            };
        }

        internal RoutedProcess ToRoutedProcess()
        {
            return new RoutedProcess
            {
                Name = Name,
                Icon = Icon,
                Process = Key,
                IsRouted = IsEnabled
            };
        }

        private void DeleteExecuted()
        {
            // Removing the item from any list is left to the owner's callback.
            onDelete?.Invoke(this);
        }

        private void EnableExecuted()
        {
            IsEnabled = true;
        }

        private void DisableExecuted()
        {
            IsEnabled = false;
        }
    }

    internal class SplitTunnelingSelectionItemFullComparer : IEqualityComparer<SplitTunnelingSelectionItem>
    {
        public bool Equals(SplitTunnelingSelectionItem x, SplitTunnelingSelectionItem y)
        {
            // Both arguments go through Check.NotNull before any of their members are read.
            Check.NotNull(x, nameof(x));
            Check.NotNull(y, nameof(y));

            return string.Equals(x.Key, y.Key, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(x.Name, y.Name, StringComparison.OrdinalIgnoreCase)
                   && x.Type == y.Type
                   && x.IsEnabled == y.IsEnabled;
        }

        public int GetHashCode(SplitTunnelingSelectionItem obj)
        {
            Check.NotNull(obj, nameof(obj));

            unchecked
            {
                // The hash uses the same four fields as Equals. Because the string hashes are
                // case-insensitive, keys that differ only in case hash alike, which keeps the hash
                // consistent with Equals. Multiplying by 397 before each XOR keeps the field order
                // significant. The unchecked block lets the multiplication wrap around instead of
                // overflowing. Key and Name must be non-null here, since
                // StringComparer.GetHashCode throws ArgumentNullException on null.
                var hashCode = obj.Type.GetHashCode();
                hashCode = (hashCode * 397) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Key);
                hashCode = (hashCode * 397) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name);
                hashCode = (hashCode * 397) ^ obj.IsEnabled.GetHashCode();

                return hashCode;
            }
        }
    }
}
