// Written for the callers in 014 (no file held it): base of the screen and dialog view models. Unity injects the
// services (properties marked [Dependency]) and then calls Initialize; region navigation calls
// OnNavigatedTo and OnNavigatedFrom. Views bind GoBackCommand and CloseCommand.
using System.Windows.Input;
using Foundation.Common.Data;
using Foundation.Common.Serialization;
using Foundation.Tracking;
using Prism.Commands;
using Prism.Regions;
using Unity;
using Vpn.Client.Infrastructure;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Interface.Extensions;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Services.Analytics;
using Vpn.Client.Services.Browser;
using Vpn.Client.Services.Connection;
using Vpn.Client.Services.Dialogs;
using Vpn.Client.Services.Settings;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Services.VirtualLocation;

namespace Vpn.Client.Interface.ViewModels
{
    /// <summary>
    /// Gives derived view models property-injected services and a Notes property that raises change
    /// notification through SetProperty. Its back and close commands track the click and then step
    /// back in the navigation journal, and its helpers build click and view tracking events and
    /// send them to EventTracker. The INavigationAware members are empty defaults, and
    /// IsNavigationTarget returns true, so Prism region navigation reuses an existing instance
    /// instead of creating a new one.
    /// </summary>
    public abstract class ClientViewModelBase : ViewModelBase, INavigationAware
    {
        private string notes;

        [Dependency]
        public IAlertService AlertService { get; set; }

        [Dependency]
        public IAnalyticsService AnalyticsService { get; set; }

        [Dependency]
        public IBrowserService BrowserService { get; set; }

        [Dependency]
        public IConnectionService ConnectionService { get; set; }

        [Dependency]
        public IConnectionStateInfo ConnectionStateInfo { get; set; }

        [Dependency]
        public IDialogService DialogService { get; set; }

        [Dependency]
        public IEventTracker EventTracker { get; set; }

        [Dependency]
        public INavigationService NavigationService { get; set; }

        [Dependency]
        public ISettingsService SettingsService { get; set; }

        [Dependency]
        public ISubscriptionService SubscriptionService { get; set; }

        [Dependency]
        public IVirtualLocationService VirtualLocationService { get; set; }

        public string Notes
        {
            get => notes;
            set => SetProperty(ref notes, value);
        }

        /// <summary>
        /// Each read of the property creates a new DelegateCommand; its argument is whatever
        /// description the view passes, and it may be null.
        /// </summary>
        public ICommand GoBackCommand => new DelegateCommand<UIEventDescription>(GoBack);

        /// <summary>
        /// The base Close does the same as GoBack; it is virtual so a derived view model can do
        /// otherwise.
        /// </summary>
        public ICommand CloseCommand => new DelegateCommand<UIEventDescription>(Close);

        // Unity calls an injection method once for each class that declares it (an override too), so
        // the injection method is this one, and it runs the overridable Initialize once.
        [InjectionMethod]
        public void OnInjected() => Initialize();

        /// <summary>
        /// Runs once, after every [Dependency] property is set, so an override may use the
        /// services; the base does nothing.
        /// </summary>
        public virtual void Initialize()
        {
        }

        public virtual bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Tracks the click, which is skipped when the description is null, then goes back one
        /// journal entry in the main window's presentation region.
        /// </summary>
        protected virtual void GoBack(UIEventDescription description)
        {
            TrackUIClickEvent(description);
            NavigationService.GoBack();
        }

        protected virtual void Close(UIEventDescription description)
        {
            TrackUIClickEvent(description);
            NavigationService.GoBack();
        }

        /// <summary>
        /// A null description sends nothing. A non-null notes argument replaces the description's
        /// notes: description Notes "a" with notes "b" is tracked as "b", and with notes null it is
        /// tracked as "a".
        /// </summary>
        protected void TrackUIClickEvent(UIEventDescription description, string notes = null)
        {
            if (description == null)
            {
                return;
            }

            var clickEvent = description.CreateUIClickEvent();

            if (notes != null)
            {
                clickEvent.Notes = notes;
            }

            EventTracker.Track(clickEvent);
        }

        protected void TrackUIViewEvent(string placement) => TrackUIViewEvent(placement, (string)null);

        /// <summary>
        /// Sends a view event with the given placement; notes may be null.
        /// </summary>
        protected void TrackUIViewEvent(string placement, string notes)
        {
            var viewEvent = DataContract.Create<IUIViewEvent>();
            viewEvent.Placement = placement;
            viewEvent.Notes = notes;
            EventTracker.Track(viewEvent);
        }

        // Generic so that a call with a null second argument binds to the notes form above.
        protected void TrackUIViewEvent<TData>(string placement, TData data)
            where TData : DynamicBag =>
            TrackUIViewEvent(placement, data == null ? null : ObjectFormatter.FormatToJson(data));

        /// <summary>
        /// The three forms forward to NavigationService, whose shown implementation opens the view
        /// registered under typeof(TView).Name in the main window's presentation region and ends
        /// the popup over it.
        /// </summary>
        protected void NavigateTo<TView>() => NavigationService.NavigateTo<TView>();

        protected void NavigateTo<TView>(string notes) => NavigationService.NavigateTo<TView>(notes);

        protected void NavigateTo<TView>(NavigationParameters parameters) => NavigationService.NavigateTo<TView>(parameters);
    }
}
