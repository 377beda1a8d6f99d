/*
 * Keeps one system-tray ProgressIndicator and attaches it to each page the root frame navigates
 * to, so any code can show, hide or label a busy indicator through the shared Instance. Initialize
 * must run first, as App does while setting up the frame, because the IsShow and IsBusy setters
 * use the indicator without a null check. Each setter stores its value at once and queues the UI
 * change on the dispatcher, so calls from background threads are accepted and applied in call
 * order.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace ElmeLin.Phone
{
    public class GlobalIndicator:INotifyPropertyChanged {

        ProgressIndicator _mangoIndicator;
        PhoneApplicationPage _currentPage;

        public void Initialize(PhoneApplicationFrame frame)
        {
            _mangoIndicator = new ProgressIndicator();
            frame.Navigating += frame_Navigating;
            frame.Navigated += OnRootFrameNavigated;
        }

        private void frame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Hides the indicator before leaving a page, so a pending busy state does not carry
            // over to the next page.
            if (IsShow)
                IsShow = false;
        }

        private void OnRootFrameNavigated(object sender, NavigationEventArgs e)
        {
            PhoneApplicationPage phoneApplicationPage = e.Content as PhoneApplicationPage;
            // Content that is not a page leaves _currentPage null, and the setters then update
            // only the indicator.
            _currentPage = phoneApplicationPage;
            if (phoneApplicationPage != null)
            {

                _mangoIndicator.IsVisible = true;
                phoneApplicationPage.SetValue(SystemTray.ProgressIndicatorProperty, _mangoIndicator);
                // A tray opacity just above zero and a fully transparent foreground keep the tray
                // nearly invisible while it still hosts the indicator.
                phoneApplicationPage.SetValue(SystemTray.OpacityProperty, 0.001);
                phoneApplicationPage.SetValue(SystemTray.BackgroundColorProperty, Colors.Black);
                phoneApplicationPage.SetValue(SystemTray.ForegroundColorProperty, Color.FromArgb(0, 255, 255, 255));
            }
        }

        private static GlobalIndicator _instance;
        public static GlobalIndicator Instance
        {
            get
            {
                // Created lazily on first access.
                if (_instance == null) _instance = new GlobalIndicator();
                return _instance;
            }
            
        }

        public void Set(string text, bool isShow,bool isBusy)
        {
            Instance.Text = text;
            Instance.IsShow = isShow;
            // Each setter queues its own dispatcher work, so the three run in this order. Both
            // IsShow and IsBusy set tray visibility, and the later IsBusy value wins: Set("",
            // true, false) leaves the tray hidden.
            Instance.IsBusy = isBusy;
        }

        bool _isShow;
        public bool IsShow
        {
            get { return _isShow; }
            set { 
                _isShow = value;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (_currentPage != null) _currentPage.SetValue(SystemTray.IsVisibleProperty, value);
                    _mangoIndicator.IsVisible = value;
                });
            }
        }

        bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { 
                _isBusy = value;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (_currentPage != null) _currentPage.SetValue(SystemTray.IsVisibleProperty, value);
                    _mangoIndicator.IsIndeterminate = value;
                });
            }
        }

        public string Text
        {
            set
            {
                // Creates the indicator if Initialize has not run yet; the property has no getter.
                if (_mangoIndicator == null) _mangoIndicator = new ProgressIndicator();
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    _mangoIndicator.Text = value;
                });
            }
        }

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        #endregion
    }
}
