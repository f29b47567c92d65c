/*
 * Runs Register.RegisterMe end to end against the registration site and a real window. Each test
 * first starts a background watcher that waits for the registration window and acts in it as a
 * user would. It then calls RegisterMe on the test thread, because the answer depends on what is
 * done in that window. Afterwards the test checks the answer, the site's record file and the log
 * written to a per-test temp file. The watcher polls Application.OpenForms and does its search and
 * action through Form.Invoke, so controls are only touched on the thread that owns the form.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace IxraBex.Tests
{
    /// <summary>
    /// Needs a display and the registration site stand-in at REGISTRATION_SITE_URL, recording to
    /// REGISTRATION_SITE_RECORD, as test.sh starts them.
    /// </summary>
    public class RegisterTests
    {
        static readonly string SiteUrl = Environment.GetEnvironmentVariable("REGISTRATION_SITE_URL");
        static readonly string SiteRecord = Environment.GetEnvironmentVariable("REGISTRATION_SITE_RECORD");
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own empty temp file
        /// and logs never mix.
        /// </summary>
        readonly string _errorFile = Path.GetTempFileName();

        /// <summary>
        /// Acts on the registration window, as a user would, once it shows a control that matches;
        /// after 30 seconds without one it closes the window.
        /// </summary>
        static void WhenShown(Func<Control, bool> match, Action<Form, Control> act)
        {
            Task.Run(() =>
            {
                Form form = null;
                // 150 polls at 200 ms each give the 30 seconds named in the summary.
                for (int i = 0; i < 150; i++)
                {
                    Thread.Sleep(200);
                    form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "RegistrationForm");
                    // Invoke runs the search and the action on the form's UI thread and returns
                    // whether a control matched, so the loop stops after the first successful
                    // action.
                    if (form != null && (bool)form.Invoke(new Func<bool>(() =>
                        {
                            Control found = Find(form, match);
                            if (found != null) act(form, found);
                            return found != null;
                        })))
                    {
                        return;
                    }
                }
                // On timeout this closes the last form seen, so the test does not wait on a window
                // left open; if no form ever appeared, nothing is closed.
                form?.Invoke(new Action(form.Close));
            });
        }

        static Control Find(Control parent, Func<Control, bool> match)
        {
            // Depth-first search: a child is returned if it matches, otherwise its descendants are
            // searched, and the first non-null result in child order wins; a control with no
            // children gives null.
            return parent.Controls.Cast<Control>().Select(c => match(c) ? c : Find(c, match)).FirstOrDefault(c => c != null);
        }

        int RegisterMe(string account, string email)
        {
            var register = new Register { ErrorFile = _errorFile, FullLogging = true };
            return register.RegisterMe(SiteUrl, account, "OBP1", email, "Widget", "CSV", "2.1", "Grid", "Ann", "Lee", "0123 456", "Acme & Co", "Buyer");
        }

        [Fact]
        public void RegisterMeAnswersOneWhenTheFinishLinkIsFollowed()
        {
            // A fresh account per test, so the shared record file can be searched for this run's
            // line alone.
            string account = "A" + Guid.NewGuid().ToString("N");
            WhenShown(c => c is Button && c.Text == "Finish", (form, button) => ((Button)button).PerformClick());

            Assert.Equal(1, RegisterMe(account, "ann@example.com"));
            // The site writes query keys joined by tabs; this checks that ContactName arrives as
            // FirstName and that these fields are consecutive.
            Assert.Contains("Account=" + account + "\tFirstName=Ann\tLastName=Lee\tContactNumber=0123 456\tCompany=Acme & Co", File.ReadAllText(SiteRecord));
            string log = File.ReadAllText(_errorFile);
            Assert.Contains("html contains CONGRATULATIONS", log);
            Assert.Contains("RegisterMe: myForm.Register returned: 1", log);
        }

        [Fact]
        public void RegisterMeAnswersTwoWhenTheWindowIsClosedOnARefusal()
        {
            string account = "A" + Guid.NewGuid().ToString("N");
            // The site refuses an empty e-mail address; closing the window on that page must make
            // RegisterMe answer 2.
            WhenShown(c => c.Text.Contains("The e-mail address is missing."), (form, page) => form.Close());

            Assert.Equal(2, RegisterMe(account, ""));
            // The record file exists only once some registration has succeeded.
            Assert.DoesNotContain(account, File.Exists(SiteRecord) ? File.ReadAllText(SiteRecord) : "");
            string log = File.ReadAllText(_errorFile);
            Assert.Contains("The e-mail address is missing.", log);
            Assert.Contains("RegisterMe: myForm.Register returned: 2", log);
        }

        [Fact]
        public void TestErrorAppendsATimeStampedLineAndNullWritesNothing()
        {
            var register = new Register { ErrorFile = _errorFile };
            register.TestError("first");
            // Null writes nothing, so the file ends up with exactly two lines.
            register.TestError(null);
            register.TestError("second");

            string[] lines = File.ReadAllLines(_errorFile);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" NorraRiaRegistration: second", lines[1]);
            // The text before " NorraRia" must parse as a date, which is the time stamp.
            Assert.True(DateTime.TryParse(lines[1].Substring(0, lines[1].IndexOf(" NorraRia")), out _));
        }
    }
}
