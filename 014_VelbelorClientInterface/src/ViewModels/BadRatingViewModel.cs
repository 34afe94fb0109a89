/*
 * Drives a survey screen shown after a bad connection rating, where each level of the question
 * tree is a separate navigation to the same view. The first visit loads the root question from the
 * survey service, and later visits get the chosen answer as their Question parameter. Picking an
 * answer either opens its children or, for a leaf, returns to the main view and reports the path.
 * The report goes out as a "ConnectionFeedback" event built from the answer chain, the rating, any
 * typed feedback and the last connection details. Leaving the root screen sends a report with no
 * history.
 */
namespace Velbelor.Client.Interface.ViewModels;

#nullable enable

using Velbelor.Client.Interface.Views;

using Castle.Core.Internal;

using Foundation.Annotations;
using Foundation.Common.Data;
using Foundation.Common.Serialization;
using Foundation.ServiceDiscovery.Configuration.Survey;
using Foundation.Tracking;

using Prism.Commands;
using Prism.Regions;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Extensions;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Services.Connection;
using Vpn.Client.Services.Survey;

internal sealed class BadRatingViewModel : ClientViewModelBase
{
    /// <summary>
    /// Navigation parameter key for the rating; ItemSelected forwards the same value to each child
    /// screen so every level reports it.
    /// </summary>
    public const string RatingKey = "Rating";

    private readonly ISurveyService surveyService;
    private readonly IEventTracker eventTracker;
    private readonly IConnectionStateInfo state;

    private int rating;
    private bool busy;
    private bool submitEnabled;
    /// <summary>
    /// Backing field for LastQuestionText; it is cleared on every navigation and is sent as
    /// "Feedback" only when non-empty.
    /// </summary>
    private string? text;
    private bool isLastText;
    private string? surveyId;
    private BadRatingQuestionModel? childQuestion;
    private string? childrenTitle;

    public BadRatingViewModel(
        ISurveyService surveyService,
        IEventTracker eventTracker,
        IConnectionStateInfo connectionStateInfo)
    {
        Check.NotNull(surveyService, nameof(surveyService));
        Check.NotNull(eventTracker, nameof(eventTracker));
        Check.NotNull(connectionStateInfo, nameof(connectionStateInfo));
        this.surveyService = surveyService;
        this.eventTracker = eventTracker;
        this.state = connectionStateInfo;
    }

    public int Rating
    {
        get => this.rating;
        set => this.SetProperty(ref this.rating, value);
    }

    public bool IsSubmitEnabled
    {
        get => this.submitEnabled;
        set => this.SetProperty(ref this.submitEnabled, value);
    }

    public string? SurveyId
    {
        get => this.surveyId;
        set => this.SetProperty(ref this.surveyId, value);
    }

    public BadRatingQuestionModel? Question
    {
        get => this.childQuestion;
        set => this.SetProperty(ref this.childQuestion, value);
    }

    public string? LastQuestionText
    {
        get => this.text;
        set => this.SetProperty(ref this.text, value);
    }

    /// <summary>
    /// Placement is computed from this flag, so the setter raises its change too, or bindings and
    /// tracking would keep the old placement.
    /// </summary>
    public bool IsLastTextQuestion
    {
        get => this.isLastText;
        set
        {
            this.SetProperty(ref this.isLastText, value);
            this.RaisePropertyChanged(nameof(Placement));
        }
    }

    public string? ChildrenTitle
    {
        get => this.childrenTitle;
        set => this.SetProperty(ref this.childrenTitle, value);
    }

    public bool IsBusy
    {
        get => this.busy;
        set => this.SetProperty(ref this.busy, value);
    }

    /// <summary>
    /// Yields "BadRatingView.Last" on a screen that has a text child question, else
    /// "BadRatingView"; it is used as the tracking placement.
    /// </summary>
    public string? Placement => this.IsLastTextQuestion ? $"{nameof(BadRatingView)}.Last" : nameof(BadRatingView);

    /// <summary>
    /// Each read returns a new DelegateCommand bound to Submit.
    /// </summary>
    public ICommand SubmitCommand => new DelegateCommand(this.Submit);

    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
        Check.NotNull(navigationContext, nameof(navigationContext));
        // Question is absent on the first screen and holds the selected answer on deeper screens;
        // that choice decides whether the survey is fetched.
        this.Rating = navigationContext.Parameters.GetOrDefault<int>(RatingKey);
        this.Question = navigationContext.Parameters.GetOrDefault<BadRatingQuestionModel>(nameof(this.Question));
        this.IsSubmitEnabled = false;
        this.LastQuestionText = null;
        this.IsLastTextQuestion = false;
        this.ChildrenTitle = null;

        // Runs on the thread pool without being awaited, so navigation returns before the survey
        // loads and the properties below are set later.
        _ = Task.Run(async () =>
        {
            if (this.Question is null)
            {
                try
                {
                    this.IsBusy = true;
                    var config = await this.surveyService.GetSurveyAsync().ConfigureAwait(false);
                    // An Empty connection rating leaves Question null, so the screen has no
                    // questions and the report has no question code.
                    if (!config.ConnectionRating.Equals(ConnectionRating.Empty))
                    {
                        // Only the root model gets ItemSelected as its callback and a null parent;
                        // the null parent is what marks it as the root for GoBack and GetHistory.
                        this.Question = new BadRatingQuestionModel(config.ConnectionRating.Question, null, this.ItemSelected);
                        this.SurveyId = config.ConnectionRating.Id;
                    }
                }
                finally
                {
                    this.IsBusy = false;
                }
            }

            // True when any child is of Text type; on such a screen the Submit button is enabled
            // at once because no answer has to be picked.
            this.IsLastTextQuestion = this.Question?.Children?.FirstOrDefault(x => x.Type == QuestionType.Text) != null;
            this.IsSubmitEnabled = this.IsLastTextQuestion;

            if (this.IsLastTextQuestion)
            {
                // Takes the title of the first child in the list, which need not be the text
                // child.
                this.ChildrenTitle = this.Question?.Children?.FirstOrDefault()?.Title;
            }

            if (string.IsNullOrEmpty(this.ChildrenTitle))
            {
                this.ChildrenTitle = "Extra comment";
            }

            var data = new DynamicBag
            {
                { "SurveyId", this.SurveyId },
                { "QuestionCode", this.Question?.Code },
            };

            this.TrackUIViewEvent(this.Placement, data);
        });
    }

    protected override void GoBack(UIEventDescription description)
    {
        // Only the root screen reports when left, with no history and IsProposal false; deeper
        // screens just navigate back.
        if (this.Question?.Parent == null)
        {
            this.SubmitReport(null, false);
        }

        base.GoBack(description);
    }

    private void SwitchToMain()
    {
        this.NavigationService.NavigateTo<MainView>(string.Empty);
        this.AlertService.ShowSuccess(LocalizedResources.ConnectionRating_ThankYou, $"{nameof(BadRatingViewModel)}.{nameof(this.SwitchToMain)}");
    }

    private void ItemSelected(BadRatingQuestionModel answer)
    {
        // HistoryCode is the parent's code; the answer is assumed to have a parent, which is true
        // of every child in the tree.
        var itemData = new DynamicBag
        {
            { "SurveyId", this.SurveyId },
            { "HistoryCode", answer.Parent!.Code },
            { "Index", answer.Index },
            { "QuestionCode", answer.Code },
        };
        var description = new UIEventDescription
        {
            Action = $"{nameof(BadRatingViewModel)}.{nameof(this.GoBack)}",
            Placement = this.Placement,
            Notes = ObjectFormatter.FormatToJson(itemData),
        };
        this.TrackUIClickEvent(description);

        // A leaf answer ends the survey, so the user goes back to the main view and the chain
        // ending at this answer is reported.
        if (answer.Children.IsNullOrEmpty())
        {
            this.SwitchToMain();
            this.SubmitReport(answer);
            return;
        }

        // A branch answer opens another BadRatingView that uses the answer as its Question, so its
        // children become the next choices.
        var parameters = new NavigationParameters
        {
            { RatingKey, this.Rating },
            { nameof(this.Question), answer },
        };
        this.NavigateTo<BadRatingView>(parameters);
    }

    private void Submit()
    {
        this.TrackUIClickEvent(new UIEventDescription { Action = $"{nameof(BadRatingViewModel)}.{nameof(this.Submit)}", Placement = this.Placement });
        this.SwitchToMain();
        // Reports the current screen's question, so the chain stops at the answer that led here,
        // and "CustomComment" is added when a text question is shown.
        this.SubmitReport(this.Question);
    }

    private void SubmitReport(BadRatingQuestionModel? question)
    {
        var chain = GetHistory(question);

        if (this.IsLastTextQuestion)
        {
            chain.Add("CustomComment");
        }

        this.SubmitReport(chain, true);
    }

    private void SubmitReport(IEnumerable<string>? items, bool text)
    {
        // The nested data object holds the survey answers; server name, backend mode and country
        // code go on the outer payload beside the "connectionFeedback" descriptor.
        var eventData = new Dictionary<string, object?>
        {
            { "SurveyId", this.SurveyId },
            { "Rating", this.Rating },
            { "IsProposal", text },
        };

        var data = new Dictionary<string, object?> { { "eventDescriptor", "connectionFeedback" }, { "data", eventData } };
        // A null list, as sent from GoBack, leaves out the History key entirely.
        if (items != null)
        {
            eventData["History"] = items.ToArray();
        }

        if (this.state.LastConnectionInfo != null)
        {
            eventData["LastConnectionLocation"] = this.state.LastConnectionInfo.LastConnectionLocationAddress;
            eventData["LastConnectionAttemptId"] = this.state.LastConnectionInfo.LastConnectionAttemptId;
            data["ServerName"] = this.state.LastConnectionInfo.LastConnectionServerName;
            data["BackendMode"] = this.state.LastConnectionInfo.LastConnectionBackendMode;
            data["CountryCode"] = this.state.LastConnectionInfo.LastConnectionLocation.Code;
        }

        if (!string.IsNullOrEmpty(this.LastQuestionText))
        {
            eventData.Add("Feedback", this.LastQuestionText);
        }

        this.eventTracker.Track("ConnectionFeedback", data);
    }

    internal static List<string> GetHistory(BadRatingQuestionModel? question)
    {
        var items = new List<string>();
        var q = question;
        // Walks up until the node with no parent, so the root's own code is never added. For root
        // R, answer A, child B, starting at B gives [B, A], which the reverse turns into [A, B].
        while (q!.Parent != null)
        {
            items.Add(q.Code);

            q = q.Parent;
        }

        items.Reverse();
        return items;
    }
}
