/*
 * Runs a five-slide onboarding carousel that advances on its own every two seconds and offers
 * skip, sign-in, trial, previous, next and done buttons. Arriving on the view reads the placement
 * parameter, records a view event and selects slide 0, which starts the timer. Every later change
 * of SelectedIndex, from the timer or from Previous and Next, stops the timer, toggles Skip
 * visibility and restarts the timer unless the last slide is reached. Button handlers record an
 * analytics screen view and a click event, then navigate to the main, account or purchase view,
 * and leaving the view hands the placement back to the navigation parameters.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;
using Velbelor.Client.Interface.LaunchStrategy;
using Unity;
using Vpn.Client.Interface.Extensions;
using Velbelor.Client.Interface.Views;
using Velbelor.Client.Interface.Views.Purchase;
using Vpn.Client.Interface.ViewModels;
using Prism.Commands;
using Prism.Regions;
using Foundation.Annotations;
using Foundation.Common;
using Vpn.Client.Interface.Tracking;
using Velbelor.Client.Interface.ViewModels.Enums;

namespace Velbelor.Client.Interface.ViewModels
{
    internal sealed class OnboardingViewModel : ClientViewModelBase
    {
        /// <summary>
        /// Auto-advance timer, created stopped and started only by the SelectedIndex setter.
        /// </summary>
        private readonly DispatcherTimer Timer;
        private int selectedIndex;
        private bool isSkipVisible;
        private List<string> items;

        [Dependency]
        internal IApplicationLaunchStrategy ApplicationLaunchStrategy { get; set; }

        public OnboardingViewModel()
        {
            // Assigned to the field rather than the property, so no slide is selected and the
            // timer stays stopped until OnNavigatedTo sets index 0.
            selectedIndex = -1;
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(2);
            Timer.Tick += Timer_Tick;
            Timer.Stop();

            // Slide keys; Items.Count - 1, here 4, is the upper bound used by the setter, the
            // timer and Next.
            Items = new List<string>() { "slide_1", "slide_2", "slide_3", "slide_4", "slide_5" };
            IsSkipVisible = true;
        }

        public bool IsSkipVisible
        {
            get { return isSkipVisible; }
            set
            {
                SetProperty(ref isSkipVisible, value);
                RaisePropertyChanged(nameof(IsSkipVisible));
            }
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            Check.NotNull(navigationContext, nameof(navigationContext));
            base.OnNavigatedTo(navigationContext);
            // Notes keeps the placement for TrackUIViewEvent and for OnNavigatedFrom to pass on.
            Notes = (string)navigationContext.Parameters[Parameters.Placement];

            TrackUIViewEvent("Onboarding", Notes);

            // Goes through the setter, which starts the two-second timer.
            SelectedIndex = 0;
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            Check.NotNull(navigationContext, nameof(navigationContext));

            base.OnNavigatedFrom(navigationContext);

            // Copies the placement into the outgoing parameters so the next view receives it.
            navigationContext.Parameters.Add(Parameters.Placement, Notes);
        }

        public ICommand SkipCommand
        {
            // Each read of these command properties builds a new command instance.
            get { return new DelegateCommand<UIEventDescription>(Skip); }
        }

        public ICommand StartTrialCommand
        {
            get
            {
                return new DelegateCommand<UIEventDescription>(StartTrial);
            }
        }

        public ICommand SignInCommand
        {
            get
            {
                return new DelegateCommand<UIEventDescription>(SignIn);
            }
        }

        public ICommand PreviousCommand
        {
            get { return new DelegateCommand<UIEventDescription>(Previous); }
        }

        public ICommand NextCommand
        {
            get { return new DelegateCommand<UIEventDescription>(Next); }
        }

        public ICommand DoneCommand
        {
            get { return new DelegateCommand<UIEventDescription>(Done); }
        }

        public List<string> Items
        {
            get { return items; }
            set
            {
                items = value;
            }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                SetProperty(ref selectedIndex, value);
                RaisePropertyChanged(nameof(IsFirst));
                RaisePropertyChanged(nameof(IsLast));
                // Stopping on every change makes a manual Previous or Next restart the full
                // two-second countdown instead of letting a pending tick fire early.
                Timer.Stop();

                // Example: from index 3 a tick sets 4, the last slide, so Skip is hidden and the
                // timer is not restarted and the carousel stays there; going back to 3 shows Skip
                // again and restarts the timer.
                if (SelectedIndex == (Items.Count - 1))
                {
                    IsSkipVisible = false;
                }
                else if (SelectedIndex < (Items.Count - 1))
                {
                    IsSkipVisible = true;
                }

                if (SelectedIndex < (Items.Count - 1))
                {
                    Timer.Start();
                }
            }
        }

        public bool IsFirst { get { return SelectedIndex == 0; } }

        public bool IsLast { get { return SelectedIndex == Items.Count - 1; } }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Math.Min keeps the index at 4 if a tick arrives while on the last slide.
            SelectedIndex = Math.Min(SelectedIndex + 1, Items.Count - 1);
        }

        private void Skip(UIEventDescription description)
        {
            AnalyticsService.ScreenView("/onboarding/skip");
            TrackUIClickEvent(description);
            NavigateTo<MainView>("");
        }

        private void StartTrial(UIEventDescription description)
        {
            AnalyticsService.ScreenView("/onboarding/purchase");
            TrackUIClickEvent(description);
            // This reads description.Placement directly, so unlike tracking it needs a non-null
            // parameter; the click's placement is sent rather than Notes, with the general paywall
            // type.
            var navParameters = new NavigationParameters
            {
                { Parameters.Placement, description.Placement },
                { Parameters.PaywallType, PaywallType.General }
            };
            NavigateTo<StripeWebView>(navParameters);
        }

        private void SignIn(UIEventDescription description)
        {
            AnalyticsService.ScreenView("/onboarding/signin");
            TrackUIClickEvent(description);

            // The account view receives the click placement and PresentMode set to true.
            var navParameters = new NavigationParameters
            {
                { Parameters.Placement, description.Placement },
                { Parameters.PresentMode, true }
            };

            NavigateTo<AccountView>(navParameters);
        }

        private void Previous(UIEventDescription description)
        {
            AnalyticsService.ScreenView("/onboarding/previous");
            TrackUIClickEvent(description);
            // Guards keep the index within 0 to 4; clicks at either end are still tracked.
            if (SelectedIndex > 0)
            {
                SelectedIndex--;
            }
        }

        private void Next(UIEventDescription description)
        {
            AnalyticsService.ScreenView("/onboarding/next");
            TrackUIClickEvent(description);
            if (SelectedIndex < (Items.Count - 1))
            {
                SelectedIndex++;
            }
        }

        private void Done(UIEventDescription description)
        {
            AnalyticsService.ScreenView("/onboarding/done");
            TrackUIClickEvent(description);
            // Leads to the same view as Skip; only the analytics path differs.
            NavigateTo<MainView>("");
        }
    }
}
