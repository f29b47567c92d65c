// Stand-in for WebView2's CoreWebView2, which needs a Windows browser runtime: it fetches pages over
// HTTP and raises the navigation events in WebView2's order. It runs no script. Only the types and
// members that IxraBex uses are here.
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2
    {
        private readonly Action<string> _show;

        internal CoreWebView2(Action<string> show)
        {
            _show = show;
        }

        internal Uri Source { get; private set; }
        internal string Html { get; private set; } = "";

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2SourceChangedEventArgs> SourceChanged;
        public event EventHandler<object> HistoryChanged;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        /// <summary>
        /// This stub never raises it, whereas WebView2 raises it when a browser process fails or
        /// exits.
        /// </summary>
        public event EventHandler<CoreWebView2ProcessFailedEventArgs> ProcessFailed;

        /// <summary>
        /// Runs no script; the answer is the script's id.
        /// </summary>
        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            return Task.FromResult(Guid.NewGuid().ToString());
        }

        internal async void Navigate(Uri uri)
        {
            if (Source != null && uri.OriginalString.Contains("#") && uri.GetLeftPart(UriPartial.Query) == Source.GetLeftPart(UriPartial.Query))
            {
                // Only the fragment changes: nothing is fetched.
                Source = uri;
                SourceChanged?.Invoke(this, new CoreWebView2SourceChangedEventArgs());
                HistoryChanged?.Invoke(this, null);
                return;
            }

            NavigationStarting?.Invoke(this, new CoreWebView2NavigationStartingEventArgs());
            try
            {
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    Html = await client.DownloadStringTaskAsync(uri);
                }
            }
            catch (WebException ex)
            {
                // A failed fetch gets a made-up error page and NavigationCompleted still fires
                // with empty args; WebView2's args carry IsSuccess and WebErrorStatus.
                Html = "<html><body><h1>This page can't be reached</h1><p>" + WebUtility.HtmlEncode(uri + ": " + ex.Message) + "</p></body></html>";
            }
            Source = uri;
            _show(Html);
            SourceChanged?.Invoke(this, new CoreWebView2SourceChangedEventArgs());
            HistoryChanged?.Invoke(this, null);
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs());
        }
    }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs { }
    public class CoreWebView2NavigationStartingEventArgs : EventArgs { }
    public class CoreWebView2SourceChangedEventArgs : EventArgs { }
    public class CoreWebView2NavigationCompletedEventArgs : EventArgs { }
    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs { }

    public class CoreWebView2ProcessFailedEventArgs : EventArgs
    {
        public string ProcessDescription { get; internal set; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        public string WebMessageAsJson { get; internal set; }
    }
}
