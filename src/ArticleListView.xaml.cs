using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Tasks;

namespace ElmeLin
{
    public partial class ArticleListView
    {
        ITransition transition;
        private ArticleListViewModel ViewModel
        {
            get { return this.DataContext as ArticleListViewModel; }
        }

        public ArticleListView()
        {
            this.InitializeComponent();

            this.Loaded += ArticleListView_Loaded;
        }

        /// <summary>
        /// Loaded can fire more than once. Sync starts only while no data is loaded and no sync is
        /// running, and handlers are removed before being added so each stays subscribed once.
        /// </summary>
        private void ArticleListView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!ViewModel.IsDataLoaded && !ViewModel.IsLoading)
            {
                ViewModel.StartSync();
            }
            ViewModel.DetailView -= ViewModel_DetailView;
            ViewModel.DetailView += ViewModel_DetailView;
            var root = VisualStatesHelper.GetImplementationRoot(this.MainListBox);
            var bars = from scb in root.GetLogicalChildrenBreadthFirst().OfType<ScrollBar>() where scb.Orientation == System.Windows.Controls.Orientation.Vertical select scb;
            
            foreach (var bar in bars)
            {
                bar.ValueChanged -= ListScrolled;
                bar.ValueChanged += ListScrolled;
            }
        }

        /// <summary>
        /// Navigation to the details page waits until the turnstile-out completes.
        /// </summary>
        void ViewModel_DetailView(object sender, EventArgs e)
        {
            var t = new TurnstileTransition() {Mode = TurnstileTransitionMode.ForwardOut};
            transition = t.GetTransition(this);
            transition.Completed += (s, args) => this.NavigationService.Navigate(new Uri("/Views/ArticleDetailsView.xaml", UriKind.Relative));
            transition.Begin();
        }

        /// <summary>
        /// Loads more items once the offset passes half the range. With Maximum 2000, More runs for
        /// any value above 1000, and again on each later change.
        /// </summary>
        private void ListScrolled(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            RangeBase rangeBase = sender as RangeBase;
            if (e.NewValue > (rangeBase.Maximum * 0.5))
            {
                ViewModel.Items.More();
            }
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (transition != null)
            {
                transition.Stop();
                transition = null;
            }
            base.OnNavigatedTo(e);
            // Clears the selection so the same item can be chosen again after returning.
            this.MainListBox.SelectedIndex = -1;
            Theme.Apply(this.ApplicationBar);
        }

        /// <summary>
        /// The details page moves the list's selection for previous and next; only the list that is
        /// shown opens the details page for a new selection. Loaded subscribes again on return.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            ViewModel.DetailView -= ViewModel_DetailView;
            base.OnNavigatedFrom(e);
        }

        private void OnSettings(object sender, EventArgs e)
        {
            ViewModel.SettingsCommand.Execute();
        }

        private void OnRefresh(object sender, EventArgs e)
        {
            ViewModel.StartSyncCommand.Execute();
        }

        private void OnReview(object sender, EventArgs e)
        {
            MarketplaceReviewTask t = new MarketplaceReviewTask();
            t.Show();
        }
    }
}
