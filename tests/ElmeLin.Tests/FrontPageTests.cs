/*
 * Drives the front page (MainPage) and checks it against the site server's data: the three lists
 * it shows, where tapping leads, and how it behaves with the site stopped. Each test starts
 * through OpenFrontPage. That helper creates and then clears the locator's main view model before
 * starting the app, and waits for the page's model to be filled. Expected values are computed from
 * Site.Data at run time, such as the ten highest article ids, rather than typed in. All reads of
 * controls go through Ui, and every asynchronous result is awaited with WaitUntil or WaitForPage
 * from PhoneTest.
 */
using System.Windows.Controls;
using ElmeLin.Models;
using ElmeLin.ViewModels;
using ElmeLin.Views;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Xunit;

namespace ElmeLin.Tests
{
    public class FrontPageTests : PhoneTest
    {
        /// <summary>
        /// Returns the started app, the shown MainPage and its view model cast from DataContext.
        /// Only RecommendArticles being non-null is awaited, and the tests read all three lists
        /// right after that.
        /// </summary>
        static (App, MainPage, MainViewModel) OpenFrontPage()
        {
            ViewModelLocator.CreateMainViewModel();
            ViewModelLocator.ClearMainViewModel();
            var app = Start("/Views/MainPage.xaml");
            var page = WaitForPage<MainPage>(app);
            var model = Ui(() => (MainViewModel)page.DataContext);
            WaitUntil(() => model.RecommendArticles != null, "the front page");
            return (app, page, model);
        }

        /// <summary>
        /// Reads the progress indicator attached to the page through SystemTray; if the page has
        /// none set, the cast yields null and reading IsVisible throws.
        /// </summary>
        static bool IndicatorShown(PhoneApplicationPage page) => ((ProgressIndicator)page.GetValue(SystemTray.ProgressIndicatorProperty)).IsVisible;

        /// <summary>
        /// Setting SelectedIndex on the UI thread stands for a tap; callers then wait for the page
        /// the selection opens.
        /// </summary>
        static void Tap(ListBox list, int index) => Ui(() => list.SelectedIndex = index);

        // The text blocks of the shown article page once it has loaded.
        static List<string> ArticleTexts(App app)
        {
            // Waits for the DetailPage and for its panel to have children, then casts every child
            // to TextBlock, so any other kind of child would make the cast throw.
            var page = WaitForPage<DetailPage>(app);
            WaitUntil(() => page.sPanelContent.Children.Count > 0, "the article's text");
            return Ui(() => page.sPanelContent.Children.Cast<TextBlock>().Select(t => t.Text).ToList());
        }

        /// <summary>
        /// Builds the texts the article page is expected to show: paragraphs starting with "I\t"
        /// produce no text, and a "B\t" prefix is cut off, so "B\tAbc" is expected as "Abc".
        /// </summary>
        static IEnumerable<string> Texts(Site.Article article)
            => article.Paragraphs.Where(p => !p.StartsWith("I\t")).Select(p => p.StartsWith("B\t") ? p.Substring(2) : p);

        /// <summary>
        /// Maps each article to the page address the app is expected to give it, built only from
        /// the article id.
        /// </summary>
        static IEnumerable<string> Pages(IEnumerable<Site.Article> articles) => articles.Select(a => $"http://www.prirenex.com/articles/{a.Id}.htm");

        [Fact]
        public void TheFrontPageListsArticlesTopicsAndRecommendedArticlesAndHidesTheIndicatorAfter()
        {
            var (app, page, model) = OpenFrontPage();
            // The front page is expected to list exactly these ten, in descending id order.
            var newest = Site.Data.Articles.OrderByDescending(a => a.Id).Take(10).ToList();

            var articles = Ui(() => page.listArticleDisplay.Items.Cast<Article>().ToList());
            Assert.Equal(Pages(newest), articles.Select(a => a.Page));
            var first = articles[0];
            // The topic name and the topic addresses below are fixed values, not looked up, so
            // they hold only while the newest article in the data belongs to that topic.
            Assert.Equal((newest[0].Title, newest[0].Summary, "手机"), (first.Title, first.Desc, first.Topic));
            // Author, date and read count are joined into one string that ends with a trailing
            // space, and the comparison is exact.
            Assert.Equal($"{newest[0].Author} 发表于 {newest[0].Date} | {newest[0].Reads}次阅读 ", first.Author);
            Assert.Equal(("http://www.prirenex.com/topics/1.htm", "http://www.prirenex.com/images/topics/t1.gif"), (first.TopicPage, first.TopicImage));

            var topics = Ui(() => page.listTopics.Items.Cast<Topic>().Select(t => t.Name).ToList());
            // Distinct keeps first-seen order, so the topic list must follow the order in which
            // topics first appear among the ten newest articles.
            Assert.Equal(newest.Select(a => Site.Data.Topics.Single(t => t.Id == a.TopicId).Name).Distinct(), topics);

            var recommended = Ui(() => page.listRecommend.Items.Cast<Article>().ToList());
            // Recommended rows follow the order of the ids in Site.Data.Recommended, not the order
            // of the ids themselves.
            Assert.Equal(Pages(Site.Data.Recommended.Select(id => Site.Data.Articles.Single(a => a.Id == id))), recommended.Select(a => a.Page));
            Assert.Equal(Site.Data.Articles.Single(a => a.Id == Site.Data.Recommended[0]).Summary, recommended[0].Desc);

            WaitUntil(() => !IndicatorShown(page), "the indicator to hide");
        }

        [Fact]
        public void TappingOpensTheArticlePageOrTheTopicPageWhoseArticlesOpenTheArticlePage()
        {
            var (app, page, model) = OpenFrontPage();
            Tap(page.listArticleDisplay, 0);
            // Id 1020 is expected to be the first row of the front page list.
            var texts = Texts(Site.Data.Articles.Single(a => a.Id == 1020)).ToList();
            Assert.Equal(texts, ArticleTexts(app));

            // Back to the article page from a page opened over it, and again from the front page.
            Ui(() => app.RootFrame.Navigate(new Uri("/Views/MainPage.xaml", UriKind.Relative)));
            // After navigating to a new MainPage on top of the article page, one back press must
            // land on the same kind of article page and show the same texts again.
            WaitForPage<MainPage>(app);
            Ui(() => app.RootFrame.PressBackKey());
            WaitForPage<DetailPage>(app);
            // The article texts are compared only after the global indicator stops being busy.
            WaitUntil(() => !GlobalIndicatorBusy(), "the article page");
            Assert.Equal(texts, ArticleTexts(app));
            Ui(() => app.RootFrame.PressBackKey());
            WaitForPage<MainPage>(app);
            // The page variable still holds the first MainPage, so this tap works only if going
            // back returns that same instance.
            Tap(page.listArticleDisplay, 0);
            Assert.Equal(texts, ArticleTexts(app));

            Ui(() => app.RootFrame.PressBackKey());
            WaitForPage<MainPage>(app);
            Tap(page.listRecommend, 0);
            Assert.Equal(Texts(Site.Data.Articles.Single(a => a.Id == Site.Data.Recommended[0])), ArticleTexts(app));

            Ui(() => app.RootFrame.PressBackKey());
            WaitForPage<MainPage>(app);
            Tap(page.listTopics, 1);
            var topicPage = WaitForPage<TopicPage>(app);
            WaitUntil(() => topicPage.listArticleDisplay.Items.Count > 0, "the topic's articles");
            // The topic is matched by the name shown in row 1; Single throws if the data holds two
            // topics with that name.
            var topic = Site.Data.Topics.Single(t => t.Name == Ui(() => ((Topic)page.listTopics.Items[1]).Name));
            // The topic page is expected to list every article of the topic, newest id first, not
            // just ten.
            var topicArticles = Site.Data.Articles.Where(a => a.TopicId == topic.Id).OrderByDescending(a => a.Id).ToList();
            Assert.Equal(Pages(topicArticles), Ui(() => topicPage.listArticleDisplay.Items.Cast<Article>().Select(a => a.Page).ToList()));
            // Row 1 of the topic page must open topicArticles[1], the topic's second-newest
            // article.
            Tap(topicPage.listArticleDisplay, 1);
            Assert.Equal(Texts(topicArticles[1]), ArticleTexts(app));
        }

        [Fact]
        public void AnotherTopicShowsItsOwnArticles()
        {
            var (app, page, model) = OpenFrontPage();
            // Opens topic 0 and then topic 1 from the same front page, going back in between.
            foreach (var index in new[] { 0, 1 })
            {
                Tap(page.listTopics, index);
                var topicPage = WaitForPage<TopicPage>(app);
                var topic = Ui(() => (Topic)page.listTopics.Items[index]);
                var expected = Pages(Site.Data.Articles.Where(a => a.TopicId == Site.Data.Topics.Single(t => t.Name == topic.Name).Id).OrderByDescending(a => a.Id)).ToList();
                // Waiting for the exact sequence, not just any row, makes the second pass fail
                // while the topic page still shows the first topic's articles.
                WaitUntil(() => topicPage.listArticleDisplay.Items.Cast<Article>().Select(a => a.Page).SequenceEqual(expected), "the articles of " + topic.Name);
                Ui(() => app.RootFrame.PressBackKey());
                WaitForPage<MainPage>(app);
            }
        }

        [Fact]
        public void WithTheSiteStoppedThePagesHideTheIndicatorAndKeepTheirLists()
        {
            var (app, page, model) = OpenFrontPage();
            // From here on, every request the app makes fails, because nothing listens on the
            // site's port.
            StopSite();
            try
            {
                Tap(page.listTopics, 0);
                var topicPage = WaitForPage<TopicPage>(app);
                // Both the page's own indicator and the global indicator must settle before the
                // empty list is checked.
                WaitUntil(() => !IndicatorShown(topicPage) && !GlobalIndicatorBusy(), "the topic page's indicator to hide");
                Assert.Empty(Ui(() => topicPage.listArticleDisplay.Items.Cast<object>().ToList()));

                Ui(() => app.RootFrame.PressBackKey());
                WaitForPage<MainPage>(app);
                Tap(page.listArticleDisplay, 0);
                var detailPage = WaitForPage<DetailPage>(app);
                WaitUntil(() => !IndicatorShown(detailPage) && !GlobalIndicatorBusy(), "the article page's indicator to hide");
                Assert.Empty(Ui(() => detailPage.sPanelContent.Children.ToList()));

                Ui(() => app.RootFrame.PressBackKey());
                WaitForPage<MainPage>(app);
                // The front page keeps the ten rows it loaded before the site stopped.
                Assert.Equal(10, Ui(() => page.listArticleDisplay.Items.Count));
            }
            finally
            {
                // Restarting in finally leaves a running site on the same port for later tests,
                // even when an assertion above fails.
                StartSite(Site.Port);
            }
        }

        /// <summary>
        /// Reads the busy flag of the shared GlobalIndicator instance.
        /// </summary>
        static bool GlobalIndicatorBusy() => Phone.GlobalIndicator.Instance.IsBusy;
    }
}
