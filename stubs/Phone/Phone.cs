// Stand-in for the Windows Phone 7 SDK (Microsoft.Phone): the frame and pages with the back key, the Pivot,
// the system tray and its progress indicator, the application service and bar, the launchers (which print
// what the phone would open), the device and network information; and for the Silverlight toolkit's page
// transitions, which run no animation and raise Completed on the UI thread.
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : Frame
    {
        // The phone's hardware back key: the page may cancel it, else the frame goes back.
        public void PressBackKey()
        {
            var e = new CancelEventArgs();
            (Content as PhoneApplicationPage)?.OnBackKeyPress(e);
            // If the page does not cancel and the back stack is empty, nothing happens here,
            // whereas on the phone the back key then closes the application.
            if (!e.Cancel && CanGoBack) GoBack();
        }
    }

    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public enum PageOrientation { None, Portrait, Landscape }

    public class PhoneApplicationPage : Page
    {
        public IApplicationBar ApplicationBar { get; set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public PageOrientation Orientation { get; set; }

        protected internal virtual void OnBackKeyPress(CancelEventArgs e) { }
    }

    public class PivotItemEventArgs(PivotItem item) : EventArgs
    {
        public PivotItem Item { get; } = item;
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    // Selecting an item loads it, as a swipe to it does on the phone.
    public class Pivot : ItemsControl
    {
        int selectedIndex;

        public event EventHandler<PivotItemEventArgs> LoadedPivotItem;

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                // Setting the current index returns early, so the item at the starting index 0
                // never raises LoadedPivotItem here, unlike the phone's Pivot, which raises it
                // when that item first loads; this stub has no SelectionChanged either.
                if (selectedIndex == value) return;
                selectedIndex = value;
                Changed();
                if (SelectedItem is PivotItem item) LoadedPivotItem?.Invoke(this, new PivotItemEventArgs(item));
            }
        }

        public object SelectedItem => selectedIndex >= 0 && selectedIndex < Items.Count ? Items[selectedIndex] : null;
    }

    public interface ITransition
    {
        event EventHandler Completed;
        void Begin();
        void Stop();
    }

    public abstract class TransitionElement
    {
        /// <summary>
        /// The element and the derived classes' Mode are ignored, so every transition is the same
        /// no-op, whereas the toolkit builds a storyboard for the element that matches the mode.
        /// </summary>
        public ITransition GetTransition(UIElement element) => new Transition();

        sealed class Transition : ITransition
        {
            bool running;

            public event EventHandler Completed;

            public void Begin()
            {
                running = true;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (!running) return;
                    running = false;
                    Completed?.Invoke(this, EventArgs.Empty);
                });
            }

            public void Stop() => running = false;
        }
    }

    public enum TurnstileTransitionMode { ForwardIn, ForwardOut, BackwardIn, BackwardOut }

    public class TurnstileTransition : TransitionElement
    {
        public TurnstileTransitionMode Mode { get; set; }
    }

    public enum SlideTransitionMode { SlideUpFadeIn, SlideUpFadeOut, SlideDownFadeIn, SlideDownFadeOut, SlideLeftFadeIn, SlideLeftFadeOut, SlideRightFadeIn, SlideRightFadeOut }

    public class SlideTransition : TransitionElement
    {
        public SlideTransitionMode Mode { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public static class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty = Attached("IsVisible", typeof(bool), true);
        public static readonly DependencyProperty OpacityProperty = Attached("Opacity", typeof(double), 1.0);
        public static readonly DependencyProperty BackgroundColorProperty = Attached("BackgroundColor", typeof(Color), default(Color));
        public static readonly DependencyProperty ForegroundColorProperty = Attached("ForegroundColor", typeof(Color), default(Color));
        public static readonly DependencyProperty ProgressIndicatorProperty = Attached("ProgressIndicator", typeof(ProgressIndicator), null);

        static DependencyProperty Attached(string name, Type type, object defaultValue)
            => DependencyProperty.RegisterAttached(name, type, typeof(SystemTray), new PropertyMetadata(defaultValue));
    }

    public class ProgressIndicator : DependencyObject
    {
        public bool IsVisible { get; set; }
        public bool IsIndeterminate { get; set; }
        public string Text { get; set; }
    }

    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }

        public static PhoneApplicationService Current { get; private set; }
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        // The phone's part, for the host: the app is started from Start, and closed.
        public void Launch() => Launching?.Invoke(this, new LaunchingEventArgs());
        /// <summary>
        /// Activated and Deactivated have no such trigger, so this stub never raises them, while
        /// the phone raises them around tombstoning.
        /// </summary>
        public void Close() => Closing?.Invoke(this, new ClosingEventArgs());
    }

    public interface IApplicationBar
    {
        IList Buttons { get; }
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
    }

    public class ApplicationBarIconButton
    {
        public Uri IconUri { get; set; }
        public string Text { get; set; }
        public event EventHandler Click;

        // The user's tap on the button.
        public void Tap() => Click?.Invoke(this, EventArgs.Empty);
    }
}

namespace Microsoft.Phone.Tasks
{
    public class WebBrowserTask
    {
        public Uri Uri { get; set; }
        public void Show() => Console.WriteLine("WebBrowserTask: " + Uri);
    }

    public class MarketplaceReviewTask
    {
        public void Show() => Console.WriteLine("MarketplaceReviewTask: review this app");
    }
}

namespace Microsoft.Devices
{
    public enum DeviceType { Device, Emulator }

    public static class Environment
    {
        // The host stands in for a phone, as the emulator does.
        public static DeviceType DeviceType => DeviceType.Emulator;
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    using System.Net.NetworkInformation;

    /// <summary>
    /// With no connection up this gives Unknown, where the phone's own enum reports None.
    /// </summary>
    public static class NetworkInterface
    {
        // The type of this machine's first working connection.
        public static NetworkInterfaceType NetworkInterfaceType =>
            System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.NetworkInterfaceType).FirstOrDefault(NetworkInterfaceType.Unknown);
    }
}
