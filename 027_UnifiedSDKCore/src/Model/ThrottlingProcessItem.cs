/*
 * Observable process entry that belongs to a throttling speed limit and holds a generated Guid
 * identity and a process name. Setting either property raises PropertyChanged with that property's
 * name. CreateAny builds an entry named with the shared any-process constant.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace UnifiedSDK.Core.Model
{
    public class ThrottlingProcessItem : INotifyPropertyChanged
    {
        private Guid _id;

        private string _processName;

        public ThrottlingProcessItem()
        {
            // Each new item gets a fresh Guid, so two items with the same process name still
            // differ by Id.
            _id = Guid.NewGuid();
        }

        public ThrottlingProcessItem(string processName)
        {
            _id = Guid.NewGuid();
            _processName = processName;
        }


        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Id
        {
            get => _id;
            set
            {
                _id = value;
                OnChange();
            }
        }


        public string ProcessName
        {
            get => _processName;
            set
            {
                _processName = value;
                OnChange();
            }
        }

        public static ThrottlingProcessItem CreateAny()
        {
            return new ThrottlingProcessItem(UnifiedSDK.Core.Constants.AnyProcessSpeedLimitName);
        }

        private void OnChange([CallerMemberName] string propertyName = null)
        {
            // Returning early skips building the event args when nobody is subscribed.
            if (PropertyChanged == null)
                return;
            var eventArgs = new PropertyChangedEventArgs(propertyName);
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
