// Stand-in for the WebView2 browser control, which needs a Windows browser runtime: it shows a page's
// text, with a button for each link that follows it, and answers document.documentElement.outerHTML.
// It runs no script. Only the members that IxraBex uses are here.
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private readonly TextBox _text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private readonly FlowLayoutPanel _links = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Bottom };

        public WebView2()
        {
            Controls.Add(_text);
            Controls.Add(_links);
        }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        public CoreWebView2 CoreWebView2 { get; private set; }

        public Uri Source
        {
            get { return CoreWebView2?.Source; }
            // Before EnsureCoreWebView2Async this throws, because CoreWebView2 is still null; the
            // WebView2 control instead starts initialization itself.
            set { CoreWebView2.Navigate(value); }
        }

        public Task EnsureCoreWebView2Async(object environment)
        {
            // The environment argument is ignored and the completed event fires before the task
            // returns; in WebView2, initialization completes asynchronously.
            CoreWebView2 = new CoreWebView2(Show);
            CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs());
            return Task.CompletedTask;
        }

        /// <summary>
        /// Answers the page's HTML, as a JSON string, for document.documentElement.outerHTML, and
        /// null for any other script.
        /// </summary>
        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            if (javaScript.Trim().TrimEnd(';') != "document.documentElement.outerHTML")
            {
                return Task.FromResult("null");
            }
            var json = new StringBuilder("\"");
            foreach (char c in CoreWebView2.Html)
            {
                json.Append(c == '"' || c == '\\' ? "\\" + c : c < ' ' ? "\\u" + ((int)c).ToString("x4") : c.ToString());
            }
            return Task.FromResult(json.Append('"').ToString());
        }

        private void Show(string html)
        {
            _links.Controls.Clear();
            foreach (Match link in Regex.Matches(html, "<a\\s[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                var target = new Uri(Source, WebUtility.HtmlDecode(link.Groups[1].Value));
                var button = new Button { Text = PlainText(link.Groups[2].Value), AutoSize = true };
                button.Click += (sender, e) => CoreWebView2.Navigate(target);
                _links.Controls.Add(button);
            }
            _text.Text = PlainText(html);
        }

        private static string PlainText(string html)
        {
            html = Regex.Replace(html, "<(head|script|style)\\b.*?</\\1>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            html = Regex.Replace(html, "<(br|/p|/div|/h\\d|/li|/tr)\\b[^>]*>", "\r\n", RegexOptions.IgnoreCase);
            return WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "")).Trim();
        }
    }
}
