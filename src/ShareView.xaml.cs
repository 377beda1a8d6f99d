/*
 * Shows a phone page that plays a turnstile animation when the user leaves with the back key and
 * navigates back once the animation ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace ElmeLin
{
    public partial class ShareViewPage : PhoneApplicationPage
    {
        public ShareViewPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Applies the theme before base handling, then drops any leftover transition so a
            // later back press can start a fresh one.
            Theme.Instance.Apply();
            base.OnNavigatedTo(e);
            if (transition != null)
            {
                transition.Stop();
                transition = null;
            }
        }

        private ITransition transition;

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Cancels the default back navigation so the animation can run first.
            e.Cancel = true;
            base.OnBackKeyPress(e);
            if (transition != null) return;
            transition = new TurnstileTransition()
            {
                Mode = TurnstileTransitionMode.BackwardOut
            }.GetTransition(this);
            // Navigation back happens only once the animation finishes; a second back press before
            // then waits for it.
            transition.Completed += (b, c) =>
            {
                NavigationService.GoBack();
            };
            transition.Begin();
        }
    }

    /// <summary>
    /// Carries an IsNext flag and a Complete action to invoke.
    /// </summary>
    public class TransitionEventArgs : EventArgs
    {
        public bool IsNext { get; set; }
        public Action Complete { get; set; }
    }
}
