// Written for the callers in 014 (no file held it): base of the shell and tray view models.
using Prism.Events;
using Prism.Mvvm;
using Unity;

namespace Vpn.Client.Infrastructure
{
    public abstract class ViewModelBase : BindableBase
    {
        [Dependency]
        public IEventAggregator EventAggregator { get; set; }
    }
}
