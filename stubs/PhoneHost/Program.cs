// Stand-in for the phone that runs the app: on the stand-in UI thread it creates ElmeLin.App, raises Launching
// and opens the page that WMAppManifest.xml names as the start page, or the page given as the first argument,
// as a tile or link of an installed app does; it runs until its input ends, then closes the app.
using System.Windows;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace ElmeLin.PhoneHost
{
    public static class Host
    {
        public static string StartPage
        {
            get
            {
                using var manifest = typeof(App).Assembly.GetManifestResourceStream("WMAppManifest.xml");
                return "/" + XDocument.Load(manifest).Descendants("DefaultTask").Single().Attribute("NavigationPage").Value;
            }
        }

        // Returns the started app once it has asked for the page.
        public static App Start(string page) => OnUiThread(() =>
        {
            var app = new App();
            PhoneApplicationService.Current.Launch();
            app.RootFrame.Navigate(new Uri(page, UriKind.Relative));
            return app;
        });

        public static T OnUiThread<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>();
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        static int Main(string[] args)
        {
            try
            {
                Start(args.Length > 0 ? args[0] : StartPage);
            }
            catch (Exception ex)
            {
                Console.WriteLine("The app did not start: " + ex);
                return 1;
            }
            while (Console.ReadLine() != null) { }
            OnUiThread(() =>
            {
                PhoneApplicationService.Current.Close();
                return 0;
            });
            return 0;
        }
    }
}
