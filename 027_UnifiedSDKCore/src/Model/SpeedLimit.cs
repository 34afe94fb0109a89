/*
 * Observable throughput limit for one client, with separate inbound and outbound speeds for data
 * binding. Each setter stores its value, then raises PropertyChanged with that property's name. A
 * collection of throttled process items starts empty and reports its own changes.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace UnifiedSDK.Core.Model;

public partial class SpeedLimit : INotifyPropertyChanged
{
    private int _clientId;
    private decimal _in, _out;
    /// <summary>
    /// Backing delegate for PropertyChanged; the public event's add and remove accessors forward
    /// here.
    /// </summary>
    private event PropertyChangedEventHandler? _propertyChanged;
    private ObservableCollection<ThrottlingProcessItem> _ProcessesList;

    public event PropertyChangedEventHandler? PropertyChanged
    {
        add => _propertyChanged += value;
        remove => _propertyChanged -= value;
    }

    /// <summary>
    /// Applies one value in both directions: SpeedLimit(3, 500) gives In 500 and Out 500.
    /// </summary>
    public SpeedLimit(int clientId, decimal speed) : this(clientId, speed, speed)
    {
    }

    public SpeedLimit(int clientId, decimal inSpeed, decimal outSpeed)
    {
        _ProcessesList = new ObservableCollection<ThrottlingProcessItem>();

        _clientId = clientId;
        _in = inSpeed;
        _out = outSpeed;
    }

    public int ClientId
    {
        get => _clientId;
        set
        {
            _clientId = value;
            NotifyPropertyChanged();
        }
    }

    public decimal In
    {
        get => _in;
        set
        {
            _in = value;
            NotifyPropertyChanged();
        }
    }

    public decimal Out
    {
        get => _out;
        set
        {
            _out = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// True only when both directions equal ulong.MaxValue, which converts exactly to decimal; In
    /// at that value with Out at 500 still yields false.
    /// </summary>
    public bool IsUnlimited => _in == ulong.MaxValue && _out == ulong.MaxValue;

    public ObservableCollection<ThrottlingProcessItem> ProcessesList { get => _ProcessesList; private set => _ProcessesList = value; }

    public static SpeedLimit CreateUnlimited() => new SpeedLimit(-1);

    /// <summary>
    /// CallerMemberName supplies the calling setter's name, so In's setter raises the event for
    /// "In"; with no handlers, no event args are allocated.
    /// </summary>
    private void NotifyPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        if (_propertyChanged == null)
            return;

        var ev = new PropertyChangedEventArgs(propertyName);
        _propertyChanged?.Invoke(this, ev);
    }
}
