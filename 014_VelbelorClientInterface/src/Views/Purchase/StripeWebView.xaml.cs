/*
 * Shows the device's purchase page in WebView2 and forwards the page's messages to the view model.
 * On the first Loaded event it creates a WebView2 environment in the view model's data folder and
 * navigates once the core is ready. Later loads just reload the URL. Successful navigations
 * subscribe to page messages, failed ones hide the view and retry, and unloading parks the browser
 * on about:blank.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Velbelor.Client.Interface.Common;
using Velbelor.Client.Interface.ViewModels.Purchase;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using NLog;
using Unity;

namespace Velbelor.Client.Interface.Views.Purchase
{
    public partial class StripeWebView : UserControl
    {
        private static readonly ILogger
            Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Becomes true once a navigation finishes, whether it succeeds or fails, so later Loaded
        /// events reload the page instead of creating a new environment.
        /// </summary>
        private bool _webViewInitialized;

        /// <summary>
        /// Stops overlapping failed-navigation events from starting a second retry cycle while one
        /// is waiting on its delay or on the prompt.
        /// </summary>
        private bool _isRecovering;
        private int _retriesLeft;

        public StripeWebView()
        {
            InitializeComponent();
            _webViewInitialized = false;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// The page address is the fixed site root with the view model's DeviceHash appended as the
        /// path.
        /// </summary>
        public string URL => "https://velbelorvpn.com/" + ViewModel.DeviceHash;

        [Dependency]
        internal StripeWebViewModel ViewModel
        {
            get => (StripeWebViewModel)DataContext;
            set => DataContext = value;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // The null-conditional covers unloading before the core has finished initializing.
            WebView.CoreWebView2?.Navigate("about:blank");
        }
        private async Task InitWebView()
        {
            Logger.Info("LoadPage");
            try
            {
                WebView.NavigationCompleted += WebView_NavigationCompleted;
                WebView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;
                var myEnv = await CoreWebView2Environment.CreateAsync(null, ViewModel.GetDataFolderPath());
                Logger.Info("LoadPage 2");
                await WebView.EnsureCoreWebView2Async(myEnv);
                Logger.Info("LoadPage 3");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        private void WebView_CoreWebView2InitializationCompleted(object sender,
            CoreWebView2InitializationCompletedEventArgs e)
        {
            Logger.Info("CoreWebView2InitializationCompleted");
            WebView.CoreWebView2.AddWebResourceRequestedFilter(URL, CoreWebView2WebResourceContext.All);
            WebView.CoreWebView2.Navigate(URL);
        }
        private async void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                WebView.Visibility = Visibility.Visible;

                Logger.Info("NavigationCompleted");
                // The unload navigation to about:blank also completes successfully, so returning
                // here attaches no message handler for the blank page.
                if (WebView.CoreWebView2.Source.Equals("about:blank", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                try
                {
                    // ReloadPage removes this handler before each navigation, so each successful
                    // load leaves a single subscription.
                    WebView.CoreWebView2.WebMessageReceived += OnWebMessageReceived;
                    _webViewInitialized = true;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
            else if (!_isRecovering)
            {
                _isRecovering = true;
                WebView.Visibility = Visibility.Collapsed;
                _webViewInitialized = true;
                // With _retriesLeft starting at 3, each of the first three failures waits one
                // second and reloads, and the fourth shows the prompt.
                if (_retriesLeft > 0)
                {
                    _retriesLeft--;
                    await Task.Delay(1000);
                    ReloadPage();
                }
                else if (await ViewModel.ShowServiceNotAvailable())
                {
                    // Accepting the prompt grants another three automatic retries before the
                    // prompt can appear again.
                    _retriesLeft = 3;
                    ReloadPage();
                }

                _isRecovering = false;
            }
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Each load starts a fresh retry budget and clears any recovery flag left over from an
            // earlier session.
            _isRecovering = false;
            _retriesLeft = 3;
            if (_webViewInitialized)
            {
                ReloadPage();
            }
            else
            {
                await InitWebView();
            }
        }
        private async void OnWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            var tryGetWebMessageAsString = e.TryGetWebMessageAsString();
            if (tryGetWebMessageAsString == null)
            {
                return;
            }

            Logger.Info($"Received message {tryGetWebMessageAsString}");
            // The view model handles link-request messages and the method stops here. Any other
            // message is parsed as a StripeResponse JSON object.
            if (ViewModel.HandleOpenLink(tryGetWebMessageAsString))
            {
                return;
            }

            try
            {
                var deserializeObject =
                    JsonConvert.DeserializeObject<StripeResponse>(tryGetWebMessageAsString);
                await ViewModel.HandleStripeResponse(deserializeObject);
            }
            catch (Exception exception)
            {
                // Malformed JSON and errors from the view model are logged rather than thrown out
                // of this event handler.
                Logger.Error(exception);
            }
        }
        private void ReloadPage()
        {
            WebView.CoreWebView2.WebMessageReceived -= OnWebMessageReceived;
            WebView.CoreWebView2?.Navigate(URL);
        }
    }
}
