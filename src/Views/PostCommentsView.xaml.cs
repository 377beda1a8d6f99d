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
                    // The image source is set through the dispatcher, after the change is handled.
                    Dispatcher.BeginInvoke(() => img.Source = (DataContext as PostCommentsViewModel).ValidateImage.ToBitmap());
                }
            };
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
            // once it completes, and a back press while it plays waits for it.
            e.Cancel = true;
            base.OnBackKeyPress(e);
            if (transition != null) return;
            transition = new TurnstileTransition { Mode = TurnstileTransitionMode.BackwardOut }.GetTransition(this);
            transition.Completed += (b, c) => NavigationService.GoBack();
            transition.Begin();
        }
    }
}
