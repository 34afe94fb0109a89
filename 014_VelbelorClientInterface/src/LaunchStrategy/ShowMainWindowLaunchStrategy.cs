namespace Velbelor.Client.Interface.LaunchStrategy;

using System;
using System.Globalization;
using Velbelor.Client.Interface.Windows;
using Foundation.Annotations;
using Foundation.Common.Diagnostics;
using Prism.Events;
using Vpn.Client.Interface.Events.MainWindow;

/// <summary>Show main window launch strategy.</summary>
public sealed class ShowMainWindowLaunchStrategy : IApplicationLaunchStrategy
{
    private static readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>Constructor.</summary>
    /// <param name="nextStrategy">Next strategy.</param>
    /// <param name="eventAggregator">Event aggregator.</param>
    /// <param name="shell">Shell.</param>
    public ShowMainWindowLaunchStrategy(IApplicationLaunchStrategy nextStrategy, IEventAggregator eventAggregator, Shell shell)
    {
        NextStrategy = Check.NotNull(nextStrategy, nameof(nextStrategy));
        EventAggregator = Check.NotNull(eventAggregator, nameof(eventAggregator));
        Shell = Check.NotNull(shell, nameof(shell));
    }

    private IApplicationLaunchStrategy NextStrategy { get; }

    private IEventAggregator EventAggregator { get; }

    private Shell Shell { get; }

    /// <summary>Executes the strategy.</summary>
    public void Execute()
    {
        try
        {
            // Shell is shown before the event is published so subscribers can activate a window
            // that already exists.
            Shell.Show();
            EventAggregator.GetEvent<ShowAndActivateMainWindowEvent>().Publish();
        }
        catch (InvalidOperationException)
        {
            // This can happen when for some reason MainWindow fails to show.
            // Letting this exception pass through can cause the app to crash.
        }
        catch (Exception ex)
        {
            // The format has two placeholders but only one argument is passed.
            Logger.Error(ex, CultureInfo.InvariantCulture, "{0}: {1}", nameof(Execute));
            // After logging, the exception is reported and then swallowed; startup still continues
            // through the finally block.
            ExceptionPolicy.ReportException(ex);
        }
        finally
        {
            // Runs on success and on both caught failures, so later strategies always execute.
            NextStrategy.Execute();
        }
    }
}
