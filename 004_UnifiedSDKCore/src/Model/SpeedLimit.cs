/*
 * Holds one client's inbound and outbound speed limits, plus the processes they apply to, and
 * raises PropertyChanged when the client id or a limit is set. ulong.MaxValue in both directions
 * means no limit. The parameterless constructor and CreateUnlimited both build such an unlimited
 * instance with client id -1. ThrottlingConfiguration serializes these objects and matches process
 * lists to them by ClientId.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Newtonsoft.Json;

namespace UnifiedSDK.Core.Model
{
    public class SpeedLimit : INotifyPropertyChanged
    {
        private int clientId;
        private decimal @in;
        private decimal @out;

        public SpeedLimit()
            : this(-1, ulong.MaxValue, ulong.MaxValue)
        {
        }
        
        public SpeedLimit(int clientId) : this(clientId, ulong.MaxValue, ulong.MaxValue)
        {
        }

        /// <summary>
        /// Applies one speed to both directions; for example, new SpeedLimit(5, 1000) gives In =
        /// Out = 1000.
        /// </summary>
        public SpeedLimit(int clientId, decimal speed) : this(clientId, speed, speed)
        {
        }

        public ObservableCollection<ThrottlingProcessItem> ProcessesList { get; private set; } = new ObservableCollection<ThrottlingProcessItem>();

        public SpeedLimit(int clientId, decimal inSpeed, decimal outSpeed)
        {
            this.clientId = clientId;
            @in = inSpeed;
            @out = outSpeed;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int ClientId
        {
            get { return clientId; }
            set
            {
                clientId = value;
                OnPropertyChanged();
            }
        }

        public decimal In
        {
            get { return @in; }
            set
            {
                @in = value;
                OnPropertyChanged();
            }
        }

        public decimal Out
        {
            get { return @out; }
            set
            {
                @out = value;
                OnPropertyChanged();
            }
        }

        public bool IsUnlimited
        {
            // True only when both directions equal ulong.MaxValue; lowering just In to 500 makes
            // the limit count as limited.
            get { return @in == ulong.MaxValue && @out == ulong.MaxValue; }
        }

        public static SpeedLimit CreateUnlimited()
        {
            return new SpeedLimit(-1);
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters call this with no
        /// argument.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
