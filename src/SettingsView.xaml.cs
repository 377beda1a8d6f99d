using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;

namespace ElmeLin
{
    public partial class SettingsView
    {
        ITransition transition;
        public SettingsView()
        {
            InitializeComponent();
        }


        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (transition != null)
            {
                transition.Stop();
                transition = null;
            }
            // The theme is applied both on arrival and on leaving this page.
            Theme.Instance.Apply();
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Back is cancelled so the turnstile-out can play first. GoBack runs only when the
        /// animation completes; a back press while it plays waits for it.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            e.Cancel = true;
            base.OnBackKeyPress(e);
            if (transition != null) return;
            var t = new TurnstileTransition() { Mode = TurnstileTransitionMode.BackwardOut };
            transition = t.GetTransition(this);
            transition.Completed += (s, args) => this.NavigationService.GoBack();
            transition.Begin();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            Theme.Instance.Apply();
            base.OnNavigatedFrom(e);
        }
    }
}
