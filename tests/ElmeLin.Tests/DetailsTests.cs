using ElmeLin.Phone;
using Xunit;

namespace ElmeLin.Tests
{
    public class DetailsTests : PhoneTest
    {
        // Starts the app, taps the list's row and waits for the article and its comments.
        internal static (App, ArticleListView, ArticleDetailsView, ArticleDetailsViewModel) OpenArticle(int row)
        {
            // The row is selected only after IsDataLoaded turns true, because the row index refers
            // to the items the list has loaded.
            var app = Start("/Views/ArticleListView.xaml");
            var list = WaitForPage<ArticleListView>(app);
            WaitUntil(() => ((ArticleListViewModel)list.DataContext).IsDataLoaded, "the list");
            // Selecting a row is what opens the details page; no navigation call is made here.
            Ui(() => list.MainListBox.SelectedIndex = row);
            var page = WaitForPage<ArticleDetailsView>(app);
            var model = Ui(() => (ArticleDetailsViewModel)page.DataContext);
            // Waiting for both comment flags as well as the content lets callers read
            // HotCommentsCount and AllCommentsCount without a race.
            WaitUntil(() => !model.IsLoading && model.HotCommentsLoaded && model.AllCommentsLoaded, "the article");
            return (app, list, page, model);
        }

        /// <summary>
        /// Counts non-overlapping occurrences: "a-b-a" split on "a" gives three pieces, so the
        /// result is 2.
        /// </summary>
        static int Count(string text, string part) => text.Split(part).Length - 1;

        [Fact]
        public void TappingARowShowsTheArticleWhoseParagraphsAreThenReadFromTheCache()
        {
            // Deleting the cached copy forces the first open to fetch content.php, which the
            // output count checks further down.
            new IsolatedStorageHelper().DeleteFile("ContentCache/1020.xml");
            Ui(() => Theme.Instance.ShowImage = true);
            ResetSite();
            // Adds an image paragraph whose width field is not a number and whose height is empty;
            // the last content item below must then have NaN for both sizes.
            Site.Data.Articles.Single(a => a.Id == 1020).Paragraphs.Add("I\tpic2.jpg\twide\t");
            try
            {
                var (app, list, page, model) = OpenArticle(0);
                var row = Ui(() => ((ArticleListViewModel)list.DataContext).Items[0]);
                Assert.Equal((row.Title, row.Date), Ui(() => (model.Title, model.Date)));
                var content = Ui(() => model.Content.ToList());
                // The first image and the bold paragraph come from the stored article; the
                // trailing image is the paragraph added above.
                Assert.Equal(new[] { "Image", "Text", "Text", "Text", "Image" }, content.Select(p => p.Type));
                Assert.Equal(new[] { "Normal", "Bold", "Normal", "Normal", "Normal" }, content.Select(p => p.Weight));
                Assert.Equal("http://www.prirenex.com/images/pic1020.jpg", content[0].ImageUrl);
                Assert.Equal(content[0].ImageUrl, content[0].Image);
                Assert.Equal((440.0, 300.0), (content[0].ImageWidth, content[0].ImageHeight));
                Assert.True(double.IsNaN(content[4].ImageWidth) && double.IsNaN(content[4].ImageHeight));
                Assert.Equal("新机搭载四核处理器，售价两千元起。", content[1].Text);
                // The cache written by the first load must hold the same paragraph texts, in the
                // same order.
                Assert.Equal(content.Select(p => p.Text), StorageHelper.TryGetItemContentCache(1020).Select(p => p.Text));

                Ui(() => app.RootFrame.PressBackKey());
                WaitForPage<ArticleListView>(app);
                Ui(() => Theme.Instance.ShowImage = false);
                // Reopens the same article with images switched off, so the second load comes from
                // the cache rather than the site.
                Ui(() => list.MainListBox.SelectedIndex = 0);
                page = WaitForPage<ArticleDetailsView>(app);
                model = Ui(() => (ArticleDetailsViewModel)page.DataContext);
                WaitUntil(() => model.Content.Count == 5 && model.AllCommentsLoaded, "the cached article");
                // One request for id 1020 in the whole output proves the second open never called
                // content.php.
                Assert.Equal(1, Count(Output, "content.php?id=1020"));
                Assert.Equal(content.Select(p => p.Text), Ui(() => model.Content.Select(p => p.Text).ToList()));
                Assert.All(Ui(() => model.Content.ToList()), p => Assert.Null(p.Image));
            }
            finally
            {
                // Restores the theme and the site data even when an assertion fails, because later
                // tests read the same article.
                Ui(() => Theme.Instance.ShowImage = true);
                ResetSite();
            }
        }

        [Fact]
        public void WithTheSiteStoppedAnArticleThatIsNotCachedEndsWithAnError()
        {
            // Row 1 is article 1019, because the site lists articles by descending id; its cache
            // is removed so opening it needs the site.
            new IsolatedStorageHelper().DeleteFile("ContentCache/1019.xml");
            var app = Start("/Views/ArticleListView.xaml");
            var list = WaitForPage<ArticleListView>(app);
            WaitUntil(() => ((ArticleListViewModel)list.DataContext).IsDataLoaded, "the list");
            // The site is stopped only after the list has loaded, so the list is present and only
            // the content fetch fails.
            StopSite();
            try
            {
                Ui(() => list.MainListBox.SelectedIndex = 1);
                var page = WaitForPage<ArticleDetailsView>(app);
                var model = Ui(() => (ArticleDetailsViewModel)page.DataContext);
                WaitUntil(() => model.HasError && !model.IsLoading, "the error");
                Assert.Empty(Ui(() => model.Content.ToList()));
                // The comments never load after the content fails, so AllCommentsLoaded stays
                // false.
                Assert.False(Ui(() => model.AllCommentsLoaded));
            }
            finally
            {
                // The site is restarted on the same port so that later tests reach it at the
                // address the app already uses.
                StartSite(Site.Port);
            }
        }

        [Fact]
        public void CommentsLoadWithTheirCountsAndShowTenThenOneMorePerScroll()
        {
            var (app, list, page, model) = OpenArticle(0);
            Assert.Equal((6, 12), Ui(() => (model.HotCommentsCount, model.AllCommentsCount)));
            // All comments stay empty until their pivot item is selected; only the counts are
            // known up front.
            Assert.Empty(Ui(() => model.AllComments.ToList()));

            Ui(() => page.PivotView.SelectedIndex = 1);
            WaitUntil(() => model.HotComments.Count == 6, "the hot comments");
            // The site orders hot comments by up votes, highest first, with ties broken by the
            // lower id.
            Assert.Equal(new[] { "3", "11", "6", "1", "4", "8" }, Ui(() => model.HotComments.Select(c => c.Id).ToList()));

            Ui(() => page.PivotView.SelectedIndex = 2);
            WaitUntil(() => model.AllComments.Count == 10, "the first ten comments");
            // A scroll to 500 adds nothing, while a scroll to 700 adds one comment, so 10 of 12
            // become 11.
            Scroll(page.AllCommentsScrollViewer, 500);
            Assert.Equal(10, Ui(() => model.AllComments.Count));
            Scroll(page.AllCommentsScrollViewer, 700);
            Assert.Equal(11, Ui(() => model.AllComments.Count));

            var comments = Ui(() => model.AllComments.RealItems.ToList());
            Assert.Equal("5", comments.Single(c => c.Quote != null).Id);
            // The site HTML-encodes each comment field, so "<" arrives as "&lt;"; this checks that
            // the app decodes it.
            Assert.Contains("<", comments.Single(c => c.Id == "2").Content);
        }

        [Fact]
        public void AVoteRaisesTheCountOnceAndARepeatSaysSo()
        {
            // Resetting first makes the counts start at the stored 3 up and 2 down.
            ResetSite();
            var (app, list, page, model) = OpenArticle(0);
            Ui(() => page.PivotView.SelectedIndex = 2);
            WaitUntil(() => model.AllComments.Count == 10, "the comments");
            var (first, second) = Ui(() => (model.AllComments[0], model.AllComments[2]));
            Assert.Equal(("3", "2"), (first.Up, second.Down));

            Ui(() => first.UpCommand.Execute(null));
            WaitUntil(() => first.Up == "4", "the up vote");
            Ui(() => second.DownCommand.Execute(null));
            WaitUntil(() => second.Down == "3", "the down vote");
            Assert.DoesNotContain("你已经投过票了", Output);

            // The site counts one vote per address and comment and returns the unchanged count on
            // a repeat, so the app shows its already-voted message and keeps 4 and 3.
            Ui(() => first.UpCommand.Execute(null));
            WaitForOutput("MessageBox: 你已经投过票了");
            Ui(() => second.DownCommand.Execute(null));
            WaitUntil(() => Count(Output, "你已经投过票了") == 2, "the second refusal");
            Assert.Equal(("4", "3"), Ui(() => (first.Up, second.Down)));
            Assert.False(Ui(() => model.IsLoading));

            // With the site stopped, each vote must show the network-failure message once, clear
            // IsLoading and leave Share enabled.
            StopSite();
            try
            {
                Ui(() => first.UpCommand.Execute(null));
                WaitUntil(() => Count(Output, "网络连接失败") == 1 && !model.IsLoading, "the failed up vote");
                Ui(() => second.DownCommand.Execute(null));
                WaitUntil(() => Count(Output, "网络连接失败") == 2 && !model.IsLoading, "the failed down vote");
                Assert.True(Ui(() => model.ShareCommand.CanExecute()));
            }
            finally
            {
                StartSite(Site.Port);
            }
        }

        [Fact]
        public void NextAndPreviousMoveToTheNeighboursAndBackReturnsToTheList()
        {
            // Row 13 is article 1007, counting down from 1020 at row 0; Next then moves to row 14,
            // article 1006.
            var (app, list, page, model) = OpenArticle(13);
            var listModel = model.ArticleListViewModel;
            Assert.Equal(1007, Ui(() => model.SelectedItem.Id));

            Ui(() => model.NextCommand.Execute());
            WaitUntil(() => model.Title == listModel.Items[14].Title && model.AllCommentsLoaded, "the next article");
            Assert.Equal((14, 16, 1006), Ui(() => (listModel.SelectedIndex, listModel.Items.Count, model.SelectedItem.Id)));

            Ui(() => model.PrevCommand.Execute());
            WaitUntil(() => model.Title == listModel.Items[13].Title && model.AllCommentsLoaded && !model.IsLoading, "the previous article");
            Ui(() => page.PivotView.SelectedIndex = 2);
            WaitUntil(() => model.AllComments.Count == model.AllCommentsCount, "its comments");

            // A selection moved elsewhere during the slide is not stepped again, and the commands stay on.
            foreach (var (command, moved) in new[] { (model.PrevCommand, 12), (model.NextCommand, 13) })
            {
                // Both steps run in one UI call, so the new selection is in place before the slide
                // ends.
                Ui(() => { command.Execute(); listModel.SelectedIndex = moved; });
                WaitUntil(() => !model.IsNavigating, "the slide");
                Assert.Equal(moved, Ui(() => listModel.SelectedIndex));
                Assert.True(Ui(() => model.PrevCommand.CanExecute() && model.NextCommand.CanExecute()));
            }

            Ui(() => app.RootFrame.PressBackKey());
            WaitForPage<ArticleListView>(app);
            // Next and Previous reuse the same details page, so after one back press the list has
            // nothing behind it and only one navigation to the details page was logged.
            Assert.False(Ui(() => app.RootFrame.CanGoBack));
            Assert.Equal(1, Count(Output, "Navigated to /Views/ArticleDetailsView.xaml"));
        }

        [Fact]
        public void TheOriginalPageAndTheCommandsOpenTheirPages()
        {
            var (app, list, page, model) = OpenArticle(0);
            // The 原文 button opens the browser on the article's address on the site.
            TapAppBar(page, "原文");
            WaitForOutput("WebBrowserTask: http://www.prirenex.com/articles/1020.htm");

            Ui(() => model.IsLoading = true);
            // While IsLoading is true, Share and Comment both report that they cannot execute.
            Assert.False(Ui(() => model.ShareCommand.CanExecute() || model.CommentCommand.CanExecute()));
            Ui(() => model.IsLoading = false);

            Ui(() => model.ShareCommand.Execute());
            WaitForPage<ShareViewPage>(app);
            Ui(() => app.RootFrame.PressBackKey());
            WaitForPage<ArticleDetailsView>(app);
            Ui(() => model.CommentCommand.Execute());
            WaitForPage<Views.PostCommentsView>(app);
            Ui(() => app.RootFrame.PressBackKey());
            WaitForPage<ArticleDetailsView>(app);
            TapAppBar(page, "设置");
            WaitForPage<SettingsView>(app);
            Ui(() => app.RootFrame.PressBackKey());
            // Coming back from Settings must show the same page instance rather than a new one.
            Assert.Same(page, WaitForPage<ArticleDetailsView>(app));
        }
    }
}
