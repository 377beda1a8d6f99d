/*
 * Starting at the host's start page must navigate to the article list, show the fourteen articles
 * with the highest ids, newest first, and use the root frame as the root visual.
 */
using Xunit;

namespace ElmeLin.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void TheStartPageShowsTheSitesFirstFourteenArticles()
        {
            var app = Start(PhoneHost.Host.StartPage);
            var page = WaitForPage<ArticleListView>(app);
            var model = Ui(() => (ArticleListViewModel)page.DataContext);
            WaitUntil(() => model.IsDataLoaded, "the list");

            Assert.Contains("Navigated to /Views/ArticleListView.xaml", Output);
            Assert.Equal(Site.Data.Articles.OrderByDescending(a => a.Id).Take(14).Select(a => a.Id), Ui(() => model.Items.Select(i => i.Id).ToList()));
            Assert.Same(app.RootVisual, app.RootFrame);
        }
    }
}
