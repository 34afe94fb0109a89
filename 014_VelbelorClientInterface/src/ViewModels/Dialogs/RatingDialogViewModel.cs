/*
 * Drives a connection-rating dialog that is shown on navigation, hides itself after five seconds
 * unless the pointer rests on it, and hides whenever the connection leaves the Connected state. On
 * arrival it resets the rating, records a view event, loads the survey id on a background task and
 * starts the timer. A submitted rating is tracked as a click event. Ratings above 3 also show a
 * thank-you alert and send a survey response, while ratings 1 to 3 navigate to a follow-up view.
 * Every hide goes through HideView, which clears the visible flag and the rating and stops the
 * timer.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Velbelor.Client.Interface.Common;
using Velbelor.Client.Interface.Tracking.UIEvent;
using Velbelor.Client.Interface.Views;
using Foundation.Annotations;
using Foundation.Tracking;
using Prism.Commands;
using Prism.Regions;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Extensions;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.Tracking.Rating;
using Vpn.Client.Services.Connection;
using Vpn.Client.Services.Survey;

namespace Velbelor.Client.Interface.ViewModels.Dialogs
{
	internal sealed class RatingDialogViewModel : DialogViewModel
	{
		private readonly ISurveyService surveyService;
		private readonly IEventTracker eventTracker;
		private readonly IConnectionStateInfo connectionStateInfo;
		/// <summary>
		/// Five-second auto-dismiss timer. Each Tick hides the view and HideView stops the timer,
		/// so it fires at most once per showing unless the mouse-leave command restarts it.
		/// </summary>
		private readonly System.Windows.Threading.DispatcherTimer dispatcherTimer;

		private bool isRatingVisible = true;
		private int rating;
		private string surveyId;

		public RatingDialogViewModel(ISurveyService surveyService,
		                             IEventTracker eventTracker,
		                             IConnectionStateInfo connectionStateInfo)
		{
			dispatcherTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };

			Check.NotNull(surveyService, nameof(surveyService));
			Check.NotNull(eventTracker, nameof(eventTracker));
			Check.NotNull(connectionStateInfo, nameof(connectionStateInfo));

			this.surveyService = surveyService;
			this.eventTracker = eventTracker;
			this.connectionStateInfo = connectionStateInfo;

			dispatcherTimer.Tick += OnTick;
		}

		/// <summary>
		/// Pauses the countdown while the pointer is over a visible dialog. MouseLeaveCommand
		/// starts it again, so the five seconds count from leaving rather than resuming.
		/// </summary>
		public ICommand MouseEnterCommand => new DelegateCommand(() =>
		{
			if (IsRatingVisible && dispatcherTimer.IsEnabled)
			{
				dispatcherTimer.Stop();
			}
		});

		public ICommand MouseLeaveCommand => new DelegateCommand(() =>
		{
			if (IsRatingVisible && !dispatcherTimer.IsEnabled)
			{
				dispatcherTimer.Start();
			}
		});

		public ICommand CloseRatingDialogCommand => new DelegateCommand(() =>
		{
			var uiEventDescription = new UIEventDescription
			{
				Action = "ReconnectDialog.Close",
				Placement = EventPlacements.RatingDialog
			};

			this.TrackUIClickEvent(uiEventDescription);
			OnDismissDialog();
		});

		/// <summary>
		/// HandlerRating ignores a null parameter.
		/// </summary>
		public ICommand SubmitRatingCommand => new DelegateCommand<int?>(HandlerRating);

		public bool IsRatingVisible
		{
			get => isRatingVisible;
			set => SetProperty(ref isRatingVisible, value);
		}

		public int Rating
		{
			get => rating;
			set => SetProperty(ref rating, value);
		}

		public string SurveyId
		{
			get => surveyId;
			set => SetProperty(ref surveyId, value);
		}

		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);

			// Subscribed here and removed in OnNavigatedFrom, so state changes only reach this
			// dialog between those two calls.
			ConnectionStateInfo.StateChanged += OnStateChanged;

			Rating = 0;
			TrackUIViewEvent(EventPlacements.RatingDialog, Notes);

			// Not awaited, so showing the dialog does not wait on the survey request; SurveyId
			// keeps its previous value until the request completes.
			Task.Run(OnLoadSurveyData);

			ShowView();
		}

		public override void OnNavigatedFrom(NavigationContext navigationContext)
		{
			base.OnNavigatedFrom(navigationContext);
			ConnectionStateInfo.StateChanged -= OnStateChanged;

			HideView();
		}

		private async Task OnLoadSurveyData()
		{
			// ConfigureAwait(false) means SurveyId is assigned on a thread-pool thread, not the UI
			// thread.
			var surveyConfig = await surveyService.GetSurveyAsync().ConfigureAwait(false);
			SurveyId = surveyConfig.ConnectionRating.Id;
		}

		private void OnTick(object sender, EventArgs e)
		{
			OnDismissDialog();
		}

		private void OnStateChanged(object sender, Foundation.Common.ValueEventArgs<ConnectionState> e)
		{
			// Any state other than Connected hides the dialog.
			if (e.Value != ConnectionState.Connected)
			{
				HideView();
			}
		}

		private void HandlerRating(int? rating)
		{
			if (!rating.HasValue)
				return;

            // The click event is recorded for every non-null rating, including 0 or negative
            // values that change nothing else below.
            var uiClickEvent = Foundation.Common.Data.DataContract.Create<IConnectionRatingUIClickEvent>();
            uiClickEvent.Action = "ReconnectDialog.Rate";
            uiClickEvent.Placement = EventPlacements.RatingDialog;
            uiClickEvent.Notes = $"Rating.{rating}";
            uiClickEvent.ServerName = connectionStateInfo.LastConnectionInfo.LastConnectionServerName;
            uiClickEvent.Mode = connectionStateInfo.LastConnectionInfo.LastConnectionBackendMode;

			EventTracker.Track(uiClickEvent);

			Rating = rating.Value;

			// Example: rating 5 dismisses, shows the thank-you alert and sends the survey
			// response; rating 2 skips this block and goes to BadRatingView with Rating = 2.
			if (rating > 3)
			{
				// HideView resets Rating to 0 right after it was set above; the survey response
				// below uses the parameter, not the property.
				OnDismissDialog();

                AlertService.ShowSuccess(LocalizedResources.ConnectionRating_ThankYou, LocalizedResources.ConnectionRating_GoodRating);

				OnSubmitRatedSurveyToTracker(rating.Value);

				return;
			}

			if (rating > 0)
			{
				var properties = new NavigationParameters
				{
					{ nameof(Rating), rating }
				};

				// The value reaches BadRatingView under the key "Rating". HideView then stops the
				// timer so it cannot tick after the hand-off.
				NavigateTo<BadRatingView>(properties);
				HideView();
			}
		}

		private void ShowView()
		{
			DisplayView();

			dispatcherTimer.Start();
		}

		private void HideView()
		{
			IsRatingVisible = false;
			Rating = 0;

			dispatcherTimer.Stop();
		}

		private void DisplayView()
		{
			IsRatingVisible = true;
		}

		private void OnDismissDialog()
		{
			HideView();
		}

		private void OnSubmitRatedSurveyToTracker(int rating)
		{
			// These properties are nested under the "notes" key of the outer payload sent as a
			// Survey.Response event. SurveyId is null if no survey load has completed yet.
			var properties = new System.Collections.Generic.Dictionary<string, object>
			{
				{"SurveyId", SurveyId},
				{"Rating", rating},
				{"IsRating", true},
				{"Server", connectionStateInfo.LastConnectionInfo.LastConnectionAttemptId},
				{"IP", connectionStateInfo.LastConnectionInfo.LastConnectionLocationAddress},
			};
			var location = new System.Collections.Generic.Dictionary<string, object>
			{
				{ "Platform", "windows" },
				{ "Country", connectionStateInfo.LastConnectionInfo.LastConnectionLocation.Code },
				{ "notes", properties },
				{ "Extra", connectionStateInfo.LastConnectionInfo.LastConnectionServerName },
				{ "VpnMode", connectionStateInfo.LastConnectionInfo.LastConnectionBackendMode }
			};
			// The cast selects the Track overload that takes a read-only dictionary.
			eventTracker.Track("Survey.Response", (System.Collections.Generic.IReadOnlyDictionary<string, object>)location);
		}
	}
}
