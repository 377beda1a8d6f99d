/*
 * Base class for every test class. It starts the site server once, captures all console output
 * into one buffer, points the default web proxies of WebRequest and HttpClient at the site, and
 * offers UI-thread access and polling waits. All of this state is static and shared by every test.
 * The assembly attribute turns off parallel test runs, so the tests run one at a time over that
 * shared state.
 */
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ElmeLin.PhoneHost;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using ElmeLin.Site;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElmeLin.Tests
{
    // Starts the app as the host does, against the site stand-in that the proxy settings point at, and
    // reads what the phone printed.
    public abstract class PhoneTest
    {
        /// <summary>
        /// Holds everything written to the console since the last Start; every read and write locks
        /// on it.
        /// </summary>
        static readonly StringBuilder printed = new();
        /// <summary>
        /// The current server; each StartSite replaces it, and StopSite leaves the disposed
        /// instance here so that its Port and Data can still be read.
        /// </summary>
        static SiteServer site;

        /// <summary>
        /// Runs once, before the first test of any derived class touches a static member.
        /// </summary>
        static PhoneTest()
        {
            Console.SetOut(new Printed());
            StartSite();
        }

        protected static SiteServer Site => site;

        /// <summary>
        /// Passes the port to SiteServer.Start, which gets 0 unless the caller gives one, then
        /// builds the proxy address from the port the server reports.
        /// </summary>
        protected static void StartSite(int port = 0)
        {
            site = SiteServer.Start(port);
            var proxy = new WebProxy("http://127.0.0.1:" + site.Port);
            WebRequest.DefaultWebProxy = proxy;
            System.Net.Http.HttpClient.DefaultProxy = proxy;
        }

        /// <summary>
        /// Disposes the server without clearing the field, so restart calls can reuse site.Port.
        /// </summary>
        protected static void StopSite() => site.Dispose();

        // The site again on the same port, with its data as the data file has it.
        protected static void ResetSite()
        {
            StopSite();
            StartSite(site.Port);
        }

        /// <summary>
        /// Clears the output before starting, so Output, WaitForOutput and request counts see only
        /// this run.
        /// </summary>
        protected static App Start(string page)
        {
            lock (printed) printed.Clear();
            return Host.Start(page);
        }

        protected static T Ui<T>(Func<T> func) => Host.OnUiThread(func);

        protected static void Ui(Action action) => Ui(() => { action(); return 0; });

        protected static string Output
        {
            get { lock (printed) return printed.ToString(); }
        }

        // Waits until the condition, read on the UI thread, holds.
        protected static void WaitUntil(Func<bool> condition, string what)
        {
            // Polls every 20 ms for up to 15 seconds, reading the condition on the UI thread each
            // time. A timeout fails the test with the printed output attached.
            var end = DateTime.UtcNow.AddSeconds(15);
            while (!Ui(condition))
            {
                if (DateTime.UtcNow > end) Assert.Fail("Timed out waiting for " + what + ". Printed:\n" + Output);
                Thread.Sleep(20);
            }
        }

        protected static void WaitForOutput(string text) => WaitUntil(() => Output.Contains(text), "\"" + text + "\"");

        protected static TPage WaitForPage<TPage>(App app) where TPage : class
        {
            WaitUntil(() => app.RootFrame.Content is TPage, typeof(TPage).Name);
            // Reads the content again after the wait; the result is the page at that moment.
            return Ui(() => (TPage)app.RootFrame.Content);
        }

        protected static void TapAppBar(PhoneApplicationPage page, string text)
            => Ui(() => page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().Single(b => b.Text == text).Tap());

        // Scrolls the control's vertical bar, whose range goes to 1000, to the offset.
        protected static void Scroll(DependencyObject control, double offset) => Ui(() =>
        {
            // Breadth-first search of the visual tree for the first vertical ScrollBar; if there
            // is none, the queue runs empty and Peek throws.
            var queue = new Queue<DependencyObject>(new[] { control });
            while (queue.Peek() is not ScrollBar { Orientation: Orientation.Vertical })
            {
                var element = queue.Dequeue();
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++) queue.Enqueue(VisualTreeHelper.GetChild(element, i));
            }
            var bar = (ScrollBar)queue.Peek();
            // Fixing Maximum at 1000 puts the offsets the tests pass on one known scale, whatever
            // the real extent is.
            bar.Maximum = 1000;
            bar.Value = offset;
        });

        /// <summary>
        /// Only Write(char) and Write(string) are overridden; TextWriter's other Write and
        /// WriteLine overloads reach the buffer through them.
        /// </summary>
        sealed class Printed : TextWriter
        {
            public override Encoding Encoding => Encoding.UTF8;

            public override void Write(char value)
            {
                lock (printed) printed.Append(value);
            }

            public override void Write(string value)
            {
                lock (printed) printed.Append(value);
            }
        }
    }
}
