/*
 * Tests the article list page (ArticleListView): how rows label dates, reads and comments, how
 * many rows show as the list scrolls, its app bar buttons, and how a sync behaves when repeated,
 * when the site is down, or when a row is bad. Some tests change Site.Data before calling Start so
 * that the site serves the changed values, then call ResetSite to bring the data file's values
 * back. The number of list requests is counted from the text the phone printed since the last
 * Start.
 */
using System.Globalization;
using Xunit;

namespace ElmeLin.Tests
{
    public class ListTests : PhoneTest
    {
        /// <summary>
        /// Formats a moment the given span before now in the invariant form "yyyy-MM-dd HH:mm:ss".
        /// The tests below write this into an article's Date so the app turns it into a relative
        /// label.
        /// </summary>
        static string Ago(TimeSpan span) => (DateTime.Now - span).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>
        /// Waits for the list page, then for its model to be loaded and no longer loading, and
        /// returns both.
        /// </summary>
        static (ArticleListView, ArticleListViewModel) OpenList(App app)
        {
            var page = WaitForPage<ArticleListView>(app);
            var model = Ui(() => (ArticleListViewModel)page.DataContext);
            WaitUntil(() => model.IsDataLoaded && !model.IsLoading, "the list");
            return (page, model);
        }

        /// <summary>
        /// Counts how often the list request appears in the output: n occurrences split the text
        /// into n + 1 pieces. Start clears the output, so only requests since the last Start count.
        /// </summary>
        static int ListRequests() => Output.Split("GET www.prirenex.com/wp/list.php").Length - 1;


        [Fact]
        public void RowsShowRelativeDatesAndLabelsFourteenFirstThenTwoPerScrollPastHalf()
        {
            var articles = Site.Data.Articles.OrderByDescending(a => a.Id).ToList();
            // Worked cases for the expected labels: 74 hours gives 3 days; 24 hours plus a minute
            // gives 1 day; a minute under 24 hours gives 23 hours; 7.5 minutes gives 7 minutes; 30
            // seconds gives a seconds label; a date that is not in the timestamp form is shown as
            // it is.
            articles[0].Date = Ago(TimeSpan.FromHours(74));
            articles[1].Date = Ago(TimeSpan.FromHours(24) + TimeSpan.FromMinutes(1));
            articles[2].Date = Ago(TimeSpan.FromHours(24) - TimeSpan.FromMinutes(1));
            articles[3].Date = Ago(TimeSpan.FromMinutes(7.5));
            articles[4].Date = Ago(TimeSpan.FromSeconds(30));
            articles[5].Date = "昨天";

            var (page, model) = OpenList(Start("/Views/ArticleListView.xaml"));
            // The model already holds its rows, so the data is reset now and later tests see the
            // data file's dates.
            ResetSite();

            var rows = Ui(() => model.Items.ToList());
            Assert.Equal(new[] { "3天前", "1天前", "23小时前", "7分钟前" }, rows.Take(4).Select(r => r.Date));
            // The seconds label may read from 30 to 39 seconds, because time passes between Ago
            // and the app's formatting.
            Assert.Matches("^3[0-9]秒前$", rows[4].Date);
            Assert.Equal("昨天", rows[5].Date);
            Assert.Equal(articles[0].Title, rows[0].Title);
            Assert.Equal(articles[0].Reads + "次阅读", rows[0].Read);
            // The newest article is expected to have 12 comments in the data. Further down, the
            // first article with no comments gets the separate no-comments label.
            Assert.Equal("12条评论", rows[0].Comments);
            Assert.Equal("无评论", rows.First(r => r.Id == articles.First(a => a.Comments.Count == 0).Id).Comments);

            // The list starts with 14 rows. With the bar's range at 1000, scrolling to 400 adds
            // none, and each scroll past the halfway point (600, 700, 800) adds two. The step to
            // 900 adds none, which leaves 20 rows.
            var counts = new List<int> { Ui(() => model.Items.Count) };
            foreach (var offset in new[] { 400, 600, 700, 800, 900 })
            {
                Scroll(page.MainListBox, offset);
                counts.Add(Ui(() => model.Items.Count));
            }
            Assert.Equal(new[] { 14, 14, 16, 18, 20, 20 }, counts);
        }

        [Fact]
        public void TheAppBarRefreshesOpensSettingsAndTheReview()
        {
            var app = Start("/Views/ArticleListView.xaml");
            var (page, model) = OpenList(app);
            Scroll(page.MainListBox, 600);
            Assert.Equal(16, Ui(() => model.Items.Count));

            // The refresh button must drop back to 14 rows and send exactly one more list request,
            // for 2 in all.
            TapAppBar(page, "刷新");
            WaitUntil(() => model.IsDataLoaded && !model.IsLoading && model.Items.Count == 14, "the refilled list");
            Assert.Equal(2, ListRequests());

            TapAppBar(page, "评价");
            // The review button is checked only through the name of the task it prints.
            Assert.Contains("MarketplaceReviewTask", Output);

            TapAppBar(page, "设置");
            WaitForPage<SettingsView>(app);
        }

        [Fact]
        public void TheListLoadedAgainWhileItsFirstSyncRunsStartsNoSecondSync()
        {
            var app = Start("/Views/ArticleListView.xaml");
            // Runs once the page is shown, so a second Loaded follows the first before any answer.
            Ui(() => System.Windows.Deployment.Current.Dispatcher.BeginInvoke(((ArticleListView)app.RootFrame.Content).RaiseLoaded));
            var (page, model) = OpenList(app);
            Assert.Equal(1, ListRequests());
            // All of the site's articles end up in RealItems after the single sync.
            Assert.Equal(Site.Data.Articles.Count, Ui(() => model.Items.RealItems.Count));
        }

        [Fact]
        public void AFailedSyncSaysSoAndARefreshAfterTheSiteIsBackFillsTheList()
        {
            // The site is stopped before the app starts, so the very first sync fails.
            StopSite();
            try
            {
                var app = Start("/Views/ArticleListView.xaml");
                var page = WaitForPage<ArticleListView>(app);
                var model = Ui(() => (ArticleListViewModel)page.DataContext);
                WaitForOutput("MessageBox: 网络连接失败，稍后请重试.");
                // After the failure the model reports an error, is no longer loading, shows no
                // rows, and still allows a new sync.
                Assert.True(Ui(() => model.HasError && !model.IsLoading && model.StartSyncCommand.CanExecute()));
                Assert.Empty(Ui(() => model.Items.ToList()));
            }
            finally
            {
                StartSite(Site.Port);
            }
            // The page is fetched again from the running application, because the earlier locals
            // exist only inside the try block.
            var page2 = Ui(() => (ArticleListView)((App)System.Windows.Application.Current).RootFrame.Content);
            TapAppBar(page2, "刷新");
            var model2 = Ui(() => (ArticleListViewModel)page2.DataContext);
            // A refresh after the restart must fill the 14 rows and clear the error flag.
            WaitUntil(() => model2.Items.Count == 14 && !model2.HasError, "the list after the site is back");
        }

        [Fact]
        public void ASyncDeletesTheCachedContentsOfArticlesNoLongerListed()
        {
            var paragraph = new[] { new Paragraph { Type = "Text", Text = "cached", Weight = "Normal" } };
            // Caches content for id 999 and for id 1001. The first sync must delete the entry for
            // 999 and keep the entry for 1001, which the site still lists.
            StorageHelper.SetItemContentCache(999, paragraph);
            StorageHelper.SetItemContentCache(1001, paragraph);

            OpenList(Start("/Views/ArticleListView.xaml"));

            Assert.Empty(StorageHelper.TryGetItemContentCache(999));
            Assert.Equal("cached", StorageHelper.TryGetItemContentCache(1001).Single().Text);
        }

        [Fact]
        public void ABadRowStopsTheListWithAnError()
        {
            // Reset first so that no earlier change stays in the data; the title with a line break
            // then makes row 1013 bad.
            ResetSite();
            Site.Data.Articles.Single(a => a.Id == 1013).Title = "坏\n行";
            try
            {
                var app = Start("/Views/ArticleListView.xaml");
                var page = WaitForPage<ArticleListView>(app);
                var model = Ui(() => (ArticleListViewModel)page.DataContext);
                WaitUntil(() => model.HasError && !model.IsLoading, "the error");

                // The seven rows before the bad one, ids 1020 down to 1014, are kept in RealItems.
                // No rows are shown, the list does not count as loaded, and both commands stay
                // usable.
                Assert.Equal(Enumerable.Range(1014, 7).Reverse(), Ui(() => model.Items.RealItems.Select(i => i.Id).ToList()));
                Assert.Empty(Ui(() => model.Items.ToList()));
                Assert.False(Ui(() => model.IsDataLoaded));
                Assert.True(Ui(() => model.StartSyncCommand.CanExecute() && model.SettingsCommand.CanExecute()));
                Assert.DoesNotContain("Unhandled exception", Output);
            }
            finally
            {
                // Restores the changed title for later tests.
                ResetSite();
            }
        }
    }
}
