/*
 * Drives an article detail page. When the view model raises BeginTransition, the page slides its
 * content out, lets the view model finish the switch, resets the pivot and scroll positions, then
 * slides the content back in. The "all" and "hot" comment lists load only when their pivot items
 * load, and scrolling past 60% of either list asks that list for more. Leaving the page plays a
 * turnstile-out animation stored in a field, and OnNavigatedTo stops it when the page is shown
 * again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace ElmeLin
{
    public partial class ArticleDetailsView
    {
        /// <summary>
        /// Holds only the turnstile-out started in OnNavigatingFrom, so that OnNavigatedTo can stop
        /// it; the slide transitions use locals instead.
        /// </summary>
        ITransition transition;
        private ArticleDetailsViewModel ViewModel
        {
            // Returns null when DataContext is not an ArticleDetailsViewModel.
            get { return this.DataContext as ArticleDetailsViewModel; }
        }

        public ArticleDetailsView()
        {
            this.InitializeComponent();

            // ViewModel must be non-null by now, so DataContext has to be set once
            // InitializeComponent returns, or this line throws.
            ViewModel.BeginTransition += ViewModel_BeginTransition;
        }

        private void PrepareHot()
        {
            // Searches the applied template of the hot comments ScrollViewer and keeps only
            // vertical ScrollBars; it runs from the dispatcher after the pivot item has loaded.
            var root = VisualStatesHelper.GetImplementationRoot(this.HotCommentsScrollViewer);
            var bars = from scb in root.GetLogicalChildrenBreadthFirst().OfType<ScrollBar>() where scb.Orientation == System.Windows.Controls.Orientation.Vertical select scb;

            foreach (var bar in bars)
            {
                // Removing before adding means that reloading the pivot item still leaves one
                // subscription per bar.
                bar.ValueChanged -= HotScrolled;
                bar.ValueChanged += HotScrolled;
            }
        }

        private void PrepareAll()
        {
            var root = VisualStatesHelper.GetImplementationRoot(this.AllCommentsScrollViewer);
            var bars = from scb in root.GetLogicalChildrenBreadthFirst().OfType<ScrollBar>() where scb.Orientation == System.Windows.Controls.Orientation.Vertical select scb;

            foreach (var bar in bars)
            {
                bar.ValueChanged -= AllScrolled;
                bar.ValueChanged += AllScrolled;
            }
        }

        private void HotScrolled(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            RangeBase rangeBase = sender as RangeBase;
            // With Maximum 1000, a NewValue of 601 passes the 600 threshold; every later change
            // above 600 calls More again.
            if (e.NewValue > (rangeBase.Maximum * 0.6))
            {
                ViewModel.HotComments.More();
            }
        }

        private void AllScrolled(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            RangeBase rangeBase = sender as RangeBase;
            if (e.NewValue > (rangeBase.Maximum * 0.6))
            {
                ViewModel.AllComments.More();
            }
        }
        
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Stops a turnstile-out left over from leaving this page before the page is reused.
            if (transition != null)
            {
                transition.Stop();
                transition = null;
            }
            base.OnNavigatedTo(e);
            // Only back navigation reapplies the theme to the application bar, and when ShowImage
            // is on it copies each item's ImageUrl into Image.
            if (e.NavigationMode == NavigationMode.Back)
            {
                Theme.Apply(this.ApplicationBar);
                if (Theme.Instance.ShowImage)
                {
                    foreach (var p in ViewModel.Content)
                    {
                        p.Image = p.ImageUrl;
                    }
                }
            }
        }


        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
            // Back selects BackwardOut and any other mode selects ForwardOut; the animation is
            // started but navigation does not wait for it.
            var t = new TurnstileTransition()
                        {
                            Mode = (e.NavigationMode == NavigationMode.Back)
                                       ? TurnstileTransitionMode.BackwardOut
                                       : TurnstileTransitionMode.ForwardOut
                        };
            transition = t.GetTransition(this);
            transition.Begin();
        }

        /// <summary>
        /// Slides out toward the side given by e.IsNext. Once that finishes it calls e.Complete,
        /// returns to the first pivot item, scrolls all three viewers to the top, and slides in
        /// from the same side.
        /// </summary>
        void ViewModel_BeginTransition(object sender, TransitionEventArgs e)
        {
            var t = new SlideTransition()
                        {
                            Mode = e.IsNext ? SlideTransitionMode.SlideLeftFadeOut : SlideTransitionMode.SlideRightFadeOut
                        };
            // This local shadows the field, so OnNavigatedTo never stops this animation.
            ITransition transition = t.GetTransition(this);
            transition.Completed += (s, args) =>
                                        {
                                            transition.Stop();
                                            e.Complete();
                                            // These resets run after e.Complete, so the new
                                            // content starts at the first pivot item and at the
                                            // top.
                                            PivotView.SelectedIndex = 0;
                                            this.ScrollViewer.ScrollToVerticalOffset(0);
                                            this.HotCommentsScrollViewer.ScrollToVerticalOffset(0);
                                            this.AllCommentsScrollViewer.ScrollToVerticalOffset(0);
                                            var slideIn =
                                                new SlideTransition()
                                                    {
                                                        Mode =
                                                            e.IsNext
                                                                ? SlideTransitionMode.SlideLeftFadeIn
                                                                : SlideTransitionMode.SlideRightFadeIn
                                                    };
                                            ITransition slideInTransition = slideIn.GetTransition(this);
                                            slideInTransition.Completed += (x, ac) => slideInTransition.Stop();
                                            slideInTransition.Begin();
                                        };
            transition.Begin();
        }

        private void OnSettings(object sender, EventArgs e)
        {
            ViewModel.SettingsCommand.Execute();
        }


        private void OnOriginalPage(object sender, EventArgs e)
        {
            ViewModel.OriginalPageCommand.Execute();
        }

        /// <summary>
        /// IsLoading turns true at once, while the preparation and loading run later through
        /// BeginInvoke; IsLoading is cleared only after the Load call returns.
        /// </summary>
        private void PivotView_LoadedPivotItem(object sender, PivotItemEventArgs e)
        {
            if (e.Item == this.PivotItemCommentsAll)
            {
                ViewModel.IsLoading = true;
                Dispatcher.BeginInvoke(() =>
                                           {
                                               PrepareAll();
                                               ViewModel.LoadAllComments();
                                               ViewModel.IsLoading = false;
                                           });
            }
            else if (e.Item == this.PivotItemCommentsHot)
            {
                ViewModel.IsLoading = true;
                Dispatcher.BeginInvoke(() =>
                                           {
                                               PrepareHot();
                                               ViewModel.LoadHotComments();
                                               ViewModel.IsLoading = false;
                                           });
            }
        }
    }
}
