/*
 * A process name entry in a SpeedLimit's process list, with change notification for its name and
 * id.
 */
using System;
using System.ComponentModel;

namespace UnifiedSDK.Core.Model
{
    public class ThrottlingProcessItem : INotifyPropertyChanged
    {
        private string processName;

        /// <summary>
        /// Needed for the object initializer that ThrottlingConfiguration.Parse uses when it
        /// rebuilds process lists.
        /// </summary>
        public ThrottlingProcessItem()
        {
            
        }

        public ThrottlingProcessItem(string processName)
        {
            this.processName = processName;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Each instance gets a new Guid; ToJson writes only process names, so ids change after a
        /// save and reload.
        /// </summary>
        private Guid id = Guid.NewGuid();

        public Guid Id
        {
            get { return id; }
            set
            {
                id = value; 
                OnPropertyChanged();
            }
        }

        public string ProcessName
        {
            get { return processName; }
            set
            {
                processName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Builds an item whose process name is "*".
        /// </summary>
        public static ThrottlingProcessItem CreateAny()
        {
            return new ThrottlingProcessItem("*");
        }

        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
