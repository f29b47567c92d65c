/*
 * Shows a modal dialog that hosts a WebView2 browser, loads a registration web page and reports
 * whether registration finished. Register builds a query string from the caller's details, stores
 * it in _URL and blocks in ShowDialog, while the Load handler starts the browser and navigates to
 * that URL. Success takes two steps: NavigationCompleted reads the page HTML and sets
 * _IsRegistered when it contains "CONGRATULATIONS", and a later SourceChanged to a URL ending in
 * "#" sets _RetVal to 1 and closes the form. Closing the dialog any other way returns 2, either
 * the initial value or one set on failure.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace IxraBex
{
    internal class RegistrationForm : Form
    {
        // Constructor for registration form
        public RegistrationForm()
        {
            // _ErrorHandler stays null with this constructor, yet every catch block and logging
            // call uses it, so callers that can reach those paths need the overload that takes an
            // ErrorHandler.
            InitializeComponent();
        }

        // Constructor with error handle as parameter
        public RegistrationForm(ErrorHandler errorHandler)
        {
            InitializeComponent();
            // Every error and trace message in this form goes through this handler.
            _ErrorHandler = errorHandler;
        }

        // Display the registration form. Returns:
        //	1 if registration succeeds
        //	2 if registration fails or on error (product to go into serial number mode)
        internal int RegisterOld(string URL)
        {
            // Uses the URL exactly as given, with no query parameters, and leaves _fullLogging at
            // its current value. ShowDialog blocks until a handler calls Close or the user closes
            // the window.
            try // to show registration form
            {
                // Store URL for OnLoad()
                _URL = URL;
                // Show dialog
                ShowDialog();
                // Return status
                return _RetVal;
            }
            catch (Exception ex) // if there is an unhandled exception
            {
                // Log the error
                _ErrorHandler.LogError("RegisterOld  " + ((ex.InnerException ?? ex).Message));
                // Return registration failed status
                return 2;
            }
        }

        // Display the registration form. Returns:
        //	1 if registration succeeds
        //	2 if registration fails or on error (product to go into serial number mode)
        internal int Register(string URL, string Account, string OneBillPlus, string Email, string Product, string ImportTypes, string Version, string DefaultView, string ContactName, string LastName, string ContactNumber, string Company, string Position, bool FullLogging)
        {
            try // to show registration form
            {
                // Set before ShowDialog because the Load handler and the browser event handlers
                // read it while the dialog runs.
                _fullLogging = FullLogging;
                if (_fullLogging)
                    _ErrorHandler.LogError("RegistrationForm.Register");
                // Store URL for OnLoad()
                _URL = URL + "?OneBillPlus=" + Escape(OneBillPlus) + "&Email=" + Escape(Email) + "&Product=" + Escape(Product) +
                     "&Version=" + Escape(Version) + "&DefaultView=" + Escape(DefaultView) + "&Account=" + Escape(Account) +
                     "&FirstName=" + Escape(ContactName) + "&LastName=" + Escape(LastName) + "&ContactNumber=" + Escape(ContactNumber) +
                     "&Company=" + Escape(Company) + "&Position=" + Escape(Position);
                // Each value has been percent-encoded by Escape, and a null value still adds its
                // name with an empty value, such as "&Email=".
                if (_fullLogging)
                    _ErrorHandler.LogError("RegistrationForm.Register URL:" + _URL);

                // Show dialog
                ShowDialog();
                // Reached only after the form has closed, by which point _RetVal holds the outcome
                // set by the event handlers.
                if (_fullLogging)
                    _ErrorHandler.LogError("RegistrationForm.Register: this.ShowDialog has returned");

                // Return status
                return _RetVal;
            }
            catch (Exception ex) // if there is an unhandled exception
            {
                // Log the error
                _ErrorHandler.LogError("Register  " + ((ex.InnerException ?? ex).Message));
                // Return registration failed status
                return 2;
            }
        }

        // Encodes a value for use in the query string
        private static string Escape(string value)
        {
            // A null value becomes an empty string. Otherwise reserved characters are
            // percent-encoded, so "Smith & Co" becomes "Smith%20%26%20Co" and cannot split or add
            // query parameters.
            return value == null ? "" : Uri.EscapeDataString(value);
        }

        private void RegistrationForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Runs when ShowDialog first shows the form. Awaiting the browser setup hands control back
        /// to the message loop, so the dialog stays responsive while WebView2 starts.
        /// </summary>
        private async void RegistrationForm_Load(object sender, EventArgs e)
        {
            try  // to do initialisation
            {
                if (_fullLogging)
                    _ErrorHandler.LogError("RegistrationForm.RegistrationForm_Load");
                await InitBrowserControl();
                if (_fullLogging)
                    _ErrorHandler.LogError("RegistrationForm.RegistrationForm_Load InitBrowserControl completed");

                // In WinForms, Anchor and Dock exclude each other, so this replaces the Fill
                // docking set in InitBrowserControl. The control keeps its current size and stays
                // pinned to the top-left of panel1.
                webViewControl.Anchor = (AnchorStyles.Top | AnchorStyles.Left);

                // Navigation to URL property to show initial page
                LogMsg("Form1_Load - Setting WebView2.Source", true);
                if (_fullLogging)
                    _ErrorHandler.LogError("RegistrationForm.RegistrationForm_Load Setting Source");
                // Setting Source starts navigation, and from then on the CoreWebView2 events drive
                // the outcome. A null or relative _URL makes the Uri constructor throw, which the
                // catch below turns into failure.
                webViewControl.Source = new Uri(_URL);
                if (_fullLogging)
                    _ErrorHandler.LogError("RegistrationForm.RegistrationForm_Load Source Set to " + _URL);
            }
            catch (Exception ex)	// Show error an return suitably
            {
                _ErrorHandler.LogError("RegistrationForm_Load " + ((ex.InnerException ?? ex).Message));
                // Marks failure before Close so that ShowDialog returns into Register with 2.
                _RetVal = 2;
                Close();
            }
        }

        // Calling webView2 task initialisation
        private async Task InitBrowserControl()
        {
            try
            {
                if (_fullLogging)
                    _ErrorHandler.LogError("RegistrationForm.InitBrowserControl");
                // The browser control is created here, not in InitializeComponent, so
                // webViewControl is null until the Load handler has run this method.
                webViewControl = new Microsoft.Web.WebView2.WinForms.WebView2();
                webViewControl.Dock = DockStyle.Fill;
                // Enable some events for debugging purposes.
                webViewControl.CoreWebView2InitializationCompleted += WebViewControl_CoreWebView2InitializationCompleted;
                webViewControl.WebMessageReceived += WebViewControl_WebMessageReceived;
                if (_fullLogging)
                    _ErrorHandler.LogError("RegistrationForm.InitBrowserControl webViewControl setup complete");

                // Passing null uses the default environment. CoreWebView2 stays null until this
                // await completes, so the script injection and event subscriptions below must come
                // after it.
                await webViewControl.EnsureCoreWebView2Async(null);
                if (_fullLogging)
                    _ErrorHandler.LogError("RegistrationForm.InitBrowserControl EnsureCoreWebView2Async complete");

                // Following is complex javascript created by AI
                string script = @"
                    console.log('Script is running in the browser context!');
                    document.onmouseup = function() {
                        var selection = window.getSelection();
                        var range = selection.getRangeAt(0);
                        var clonedRange = range.cloneRange();
                        var div = document.createElement('div');
                        div.appendChild(clonedRange.cloneContents());
                        var selectedHtml = div.innerHTML;
                        console.log(div.innerHTML);
                        window.chrome.webview.postMessage(selectedHtml);
                    };
                ";
                // The script string above takes effect only through the next awaited call. On each
                // mouse-up in any page, it copies the selected fragment as HTML and posts it to
                // the host, which raises WebMessageReceived.
                if (_fullLogging)
                    _ErrorHandler.LogError("RegistrationForm.InitBrowserControl Javascript injected");

                // Inject the JavaScript into the browser control
                await webViewControl.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(script);
                if (_fullLogging)
                    _ErrorHandler.LogError("RegistrationForm.InitBrowserControl AddScriptToExecuteOnDocumentCreatedAsync completed");

                // Adding event handlers for webcontrol
                webViewControl.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
                webViewControl.CoreWebView2.HistoryChanged += CoreWebView2_HistoryChanged;
                webViewControl.CoreWebView2.NewWindowRequested +=
                    CoreWebView2_NewWindowRequested;
                webViewControl.CoreWebView2.NavigationStarting +=
                    CoreWebView2_NavigationStarting;
                webViewControl.CoreWebView2.SourceChanged +=
                    CoreWebView2_SourceChanged;
                webViewControl.CoreWebView2.ProcessFailed +=
                    CoreWebView2_ProcessFailed;
                if (_fullLogging)
                    _ErrorHandler.LogError("RegistrationForm.InitBrowserControl Subscribed to events");

                // The control becomes visible only once it is added to panel1, which is anchored
                // on all four sides so it resizes with the form.
                panel1.Controls.Add(webViewControl);
                if (_fullLogging)
                    _ErrorHandler.LogError("RegistrationForm.InitBrowserControl control added");
            }
            catch (Exception ex) // if there is an unhandled exception
            {
                // Log the error
                _ErrorHandler.LogError("InitBrowserControl " + ((ex.InnerException ?? ex).Message));
                // Return registration failed status
                this.Close();
            }
        }

        /// <summary>
        /// A failed browser process ends the dialog as a failed registration.
        /// </summary>
        private void CoreWebView2_ProcessFailed(object sender, Microsoft.Web.WebView2.Core.CoreWebView2ProcessFailedEventArgs e)
        {
            _ErrorHandler.LogError("CoreWebView2_ProcessFailed: " + e.ProcessDescription);
            _RetVal = 2;
            Close();
        }

        private void CoreWebView2_SourceChanged(object sender, Microsoft.Web.WebView2.Core.CoreWebView2SourceChangedEventArgs e)
        {
            try // To detect navigation to the completion URL and so indicate
                // a successful registration
            {
                if (_fullLogging)
                    _ErrorHandler.LogError("RegistrationForm.CoreWebView2_SourceChanged");

                // _IsRegistered becomes true only after a page containing "CONGRATULATIONS" has
                // loaded. Source changes before that only set _RetVal to 2.
                if (_IsRegistered)
                {
                    if (_fullLogging)
                        _ErrorHandler.LogError("RegistrationForm.CoreWebView2_SourceChanged _IsRegistered");
                    string SourceUrl = webViewControl.Source.ToString();
                    if (_fullLogging)
                        _ErrorHandler.LogError("RegistrationForm.CoreWebView2_SourceChanged htmltext = " + SourceUrl);

                    // For example, after the congratulations page, a move to ".../complete#" ends
                    // with "#", so the dialog returns 1. A URL without the trailing "#" keeps it
                    // open.
                    if (SourceUrl.EndsWith("#"))
                    {
                        if (_fullLogging)
                            _ErrorHandler.LogError("RegistrationForm.CoreWebView2_SourceChanged htmltext contains Position=");
                        _RetVal = 1;
                        Close();
                    }
                }
                else
                {
                    if (_fullLogging)
                        _ErrorHandler.LogError("RegistrationForm.CoreWebView2_SourceChanged _IsRegistered = false");
                    // Resetting _RetVal here means a source change before success always leaves
                    // the result at failure.
                    _RetVal = 2;
                }
            }
            catch (Exception ex) // if there is an unhandled exception
            {
                // Log the error
                _ErrorHandler.LogError("CoreWebView2_SourceChanged " + ((ex.InnerException ?? ex).Message));
                // Return registration failed status
                Close();
            }
        }

        private void WebViewControl_SourceChanged(object sender, Microsoft.Web.WebView2.Core.CoreWebView2SourceChangedEventArgs e)
        {
            if (_fullLogging)
                _ErrorHandler.LogError("RegistrationForm.WebViewControl_SourceChanged");
        }

        private void WebViewControl_WebMessageReceived(object sender, Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs e)
        {
            if (_fullLogging)
                _ErrorHandler.LogError("RegistrationForm.WebViewControl_WebMessageReceived");

            // WebMessageAsJson returns the posted string as JSON, so a selection of <b>x</b>
            // arrives as "\"<b>x</b>\"", with its quotes and escapes kept.
            selectedHtml = e.WebMessageAsJson;
            LogMsg(selectedHtml);
        }

        private void WebViewControl_CoreWebView2InitializationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs e)
        {
            LogMsg("WebViewControl_CoreWebView2InitializationCompleted");
        }

        /// <summary>
        /// With includeDateTime true (the default), the text gets a time prefix such as
        /// "14:03:07.215 - ".
        /// </summary>
        private void LogMsg(string msg, bool includeDateTime = true)
        {
            if (includeDateTime)
                msg = DateTime.Now.ToString("HH:mm:ss.fff") + " - " + msg;
        }

        /// <summary>
        /// Like the next two handlers, this one only passes its event name to LogMsg.
        /// </summary>
        private void CoreWebView2_NavigationStarting(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs e)
        {
            LogMsg("CoreWebView2_NavigationStarting");
        }
        private void CoreWebView2_NewWindowRequested(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NewWindowRequestedEventArgs e)
        {
            LogMsg("CoreWebView2_NewWindowRequested");
        }
        private void CoreWebView2_HistoryChanged(object sender, object e)
        {
            LogMsg("CoreWebView2_HistoryChanged");
        }
        /// <summary>
        /// Runs after every navigation, including the first page and any page reached later. An
        /// exception here is logged but does not close the form.
        /// </summary>
        private async void CoreWebView2_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            LogMsg("CoreWebView2_NavigationCompleted");
            if (_fullLogging)
                _ErrorHandler.LogError("RegistrationForm.CoreWebView2_NavigationCompleted");

            try  // to scan the html (there seems to be no other way of finding out if
                 // the page is CONGRATULATIONS
            {
                // Read the page html from the browser control
                string PageHtml = await webViewControl.ExecuteScriptAsync("document.documentElement.outerHTML;");

                if (_fullLogging)
                    _ErrorHandler.LogError("RegistrationForm.CoreWebView2_NavigationCompleted html=" + PageHtml);

                // ExecuteScriptAsync returns the HTML as a JSON string literal, but plain letters
                // are not escaped, so this case-sensitive check still finds the word. Once set,
                // _IsRegistered is never reset during this dialog.
                if (PageHtml.Contains("CONGRATULATIONS"))
                {
                    if (_fullLogging)
                        _ErrorHandler.LogError("RegistrationForm.CoreWebView2_NavigationCompleted html contains CONGRATULATIONS");
                    // success - behave differently in SourceChanged event
                    _IsRegistered = true;
                }
            }
            catch (Exception ex) // if there is an unhandled exception
            {
                // Log the error
                _ErrorHandler.LogError("CoreWebView2_NavigationCompleted " + ((ex.InnerException ?? ex).Message));
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Frees the designer container. The base call then disposes the child controls,
            // including panel1 and the WebView2 added to it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegistrationForm));
            this.panel1 = new System.Windows.Forms.Panel();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right))));
            this.panel1.Location = new System.Drawing.Point(1, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(799, 412);
            this.panel1.TabIndex = 0;
            // 
            // textBox1
            // 
            this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.textBox1.Location = new System.Drawing.Point(1, 418);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(799, 20);
            this.textBox1.TabIndex = 1;
            this.textBox1.Visible = false;
            // 
            // RegistrationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "RegistrationForm";
            this.Text = "Northwind Registration";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.RegistrationForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        // Variables
        private Microsoft.Web.WebView2.WinForms.WebView2 webViewControl;
        /// <summary>
        /// Written by Register or RegisterOld before ShowDialog and read by the Load handler to
        /// start navigation.
        /// </summary>
        private string _URL;
        private ErrorHandler _ErrorHandler;
        /// <summary>
        /// Links the two success steps: written by NavigationCompleted and read by SourceChanged.
        /// </summary>
        private bool _IsRegistered;
        private bool _fullLogging;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox textBox1;
        private string selectedHtml = "";
        /// <summary>
        /// Starting at 2 means any close without an explicit success, including the user closing
        /// the window, reports failure.
        /// </summary>
        private int _RetVal = 2;    // return that registration failed
    }
}
