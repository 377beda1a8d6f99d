using System.ComponentModel;
using ImageTools;
using Microsoft.Phone.Controls;

namespace ElmeLin.Views
{
    public partial class PostCommentsView : PhoneApplicationPage
    {
        /// <summary>
        /// Holds the running back-out animation so OnNavigatedTo can stop it if the page is shown
        /// again.
        /// </summary>
        ITransition transition;
        public PostCommentsView()
        {
            InitializeComponent();
            (DataContext as PostCommentsViewModel).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ValidateImage")
                {
                    // Property changes may arrive off the UI thread, so the image source is set
                    // through the dispatcher.
                    Dispatcher.BeginInvoke(() => img.Source = (DataContext as PostCommentsViewModel).ValidateImage.ToBitmap());
                }
            };
            // The captcha can arrive while the page is still being built, before the handler above.
            if ((DataContext as PostCommentsViewModel).ValidateImage != null)
            {
                img.Source = (DataContext as PostCommentsViewModel).ValidateImage.ToBitmap();
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            Theme.Apply(ApplicationBar);
            base.OnNavigatedTo(e);
            // Stops any leftover back-out transition left from an earlier back press.
            if (transition != null)
            {
                transition.Stop();
                transition = null;
            }
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // Back navigation is cancelled so the turnstile animation can play first; GoBack runs
            // once it completes.
            e.Cancel = true;
            base.OnBackKeyPress(e);
            transition = new TurnstileTransition { Mode = TurnstileTransitionMode.BackwardOut }.GetTransition(this);
            transition.Completed += (b, c) => NavigationService.GoBack();
            transition.Begin();
        }
    }
}
