// Stand-in for Silverlight's page navigation (System.Windows.Navigation and the Frame) as the phone runs it:
// Navigate maps /Views/X.xaml to the page class that the embedded XAML's x:Class names, keeps a back stack of
// page instances, calls the pages' navigation overrides, raises the frame's events and prints each navigation.
using System.ComponentModel;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Controls;
using System.Windows.Markup;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh }

    public class NavigationEventArgs(object content, Uri uri, NavigationMode mode) : EventArgs
    {
        public object Content { get; } = content;
        public Uri Uri { get; } = uri;
        public NavigationMode NavigationMode { get; } = mode;
    }

    public class NavigatingCancelEventArgs(Uri uri, NavigationMode mode) : CancelEventArgs
    {
        public Uri Uri { get; } = uri;
        public NavigationMode NavigationMode { get; } = mode;
    }

    public class NavigationFailedEventArgs(Uri uri, Exception exception) : EventArgs
    {
        public Uri Uri { get; } = uri;
        public Exception Exception { get; } = exception;
        public bool Handled { get; set; }
    }

    public sealed class NavigationService
    {
        readonly Frame frame;
        readonly Stack<(Page Page, Uri Uri)> backStack = new();

        internal NavigationService(Frame frame) { this.frame = frame; }

        public Uri CurrentSource { get; private set; }
        public bool CanGoBack => backStack.Count > 0;

        // As on the phone, the navigation itself happens after the caller returns.
        public bool Navigate(Uri source)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => Go(source, NavigationMode.New));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("There is no page to go back to.");
            Deployment.Current.Dispatcher.BeginInvoke(() => Go(null, NavigationMode.Back));
        }

        void Go(Uri uri, NavigationMode mode)
        {
            if (mode == NavigationMode.Back)
            {
                if (backStack.Count == 0) return;
                uri = backStack.Peek().Uri;
            }
            var old = frame.Content as Page;
            var navigating = new NavigatingCancelEventArgs(uri, mode);
            frame.OnNavigating(navigating);
            old?.OnNavigatingFrom(navigating);
            if (navigating.Cancel) return;

            Page page;
            try
            {
                page = mode == NavigationMode.Back ? backStack.Pop().Page : CreatePage(uri);
            }
            catch (Exception ex)
            {
                if (!frame.OnNavigationFailed(new NavigationFailedEventArgs(uri, ex))) throw;
                return;
            }

            var args = new NavigationEventArgs(page, uri, mode);
            if (old != null)
            {
                old.OnNavigatedFrom(args);
                if (mode == NavigationMode.New) backStack.Push((old, CurrentSource));
            }
            CurrentSource = uri;
            page.NavigationService = this;
            frame.Content = page;
            Console.WriteLine((mode == NavigationMode.Back ? "Navigated back to " : "Navigated to ") + uri);
            frame.OnNavigated(args);
            page.OnNavigatedTo(args);
            Deployment.Current.Dispatcher.BeginInvoke(page.RaiseLoaded);
        }

        static Page CreatePage(Uri uri)
        {
            var assembly = Application.Current.GetType().Assembly;
            var type = assembly.GetType(XamlLoader.Read(assembly, uri).Root.Attribute(XamlLoader.X + "Class").Value, true);
            try
            {
                return (Page)Activator.CreateInstance(type);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}

namespace System.Windows.Controls
{
    using System.Windows.Navigation;

    public class Frame : ContentControl
    {
        public Frame() { NavigationService = new NavigationService(this); }

        internal NavigationService NavigationService { get; }

        public bool CanGoBack => NavigationService.CanGoBack;
        public bool Navigate(Uri source) => NavigationService.Navigate(source);
        public void GoBack() => NavigationService.GoBack();

        public event EventHandler<NavigatingCancelEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        internal void OnNavigating(NavigatingCancelEventArgs e) => Navigating?.Invoke(this, e);
        internal void OnNavigated(NavigationEventArgs e) => Navigated?.Invoke(this, e);

        internal bool OnNavigationFailed(NavigationFailedEventArgs e)
        {
            NavigationFailed?.Invoke(this, e);
            return e.Handled;
        }
    }
}
