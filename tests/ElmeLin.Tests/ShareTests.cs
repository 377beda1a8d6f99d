/*
 * Tests the share page, opened from the first article through its share command. One test checks
 * that a stored login and a default status fill the form, that posting stores the status on the
 * site, and that the new login is stored. The other checks that a wrong password fails, that the
 * post command is disabled and then enabled again, and that cancel or back returns to the same
 * article page.
 */
using Xunit;

namespace ElmeLin.Tests
{
    public class ShareTests : PhoneTest
    {
        /// <summary>
        /// Row 0 opens article 1020, whose title and address the first test expects.
        /// </summary>
        static (App, ShareViewPage, ShareViewModel) OpenShare()
        {
            var (app, list, details, model) = DetailsTests.OpenArticle(0);
            Ui(() => model.ShareCommand.Execute());
            var page = WaitForPage<ShareViewPage>(app);
            return (app, page, Ui(() => (ShareViewModel)page.DataContext));
        }

        [Fact]
        public void AKnownUserPostsTheStatusAndTheLoginIsKeptForNextTime()
        {
            // A stored login before opening must show up in the page's boxes.
            StorageHelper.SetUsername("someone");
            StorageHelper.SetPassword("old");
            var (app, page, share) = OpenShare();
            WaitUntil(() => page.UsernameBox.Text == "someone" && page.PasswordBox.Password == "old", "the saved login");
            var title = Site.Data.Articles.Single(a => a.Id == 1020).Title;
            // The default status is the article title, a space, then the article's address.
            Assert.Equal(title + " http://prirenex.com/articles/1020.htm", Ui(() => page.StatusBox.Text));

            var status = "推荐 " + title;
            Ui(() =>
            {
                page.UsernameBox.Text = "tester";
                page.PasswordBox.Password = "secret";
                page.StatusBox.Text = status;
                share.PostCommand.Execute();
            });
            WaitForOutput("MessageBox: 发送成功");
            WaitForPage<ArticleDetailsView>(app);
            var stored = Site.Data.Statuses.Last();
            Assert.Equal(("tester", status), (stored.User, stored.Text));
            // The login typed for the post replaces the stored one.
            WaitUntil(() => StorageHelper.GetUsername() == "tester" && StorageHelper.GetPassword() == "secret", "the login saved");
        }

        [Fact]
        public void AWrongPasswordFailsAndCancelOrBackGoesBack()
        {
            var (app, page, share) = OpenShare();
            var statuses = Site.Data.Statuses.Count;
            var changes = new List<bool>();
            Ui(() =>
            {
                // Records CanExecute each time it changes: false when the post starts, true once
                // it fails, so exactly [false, true] is expected.
                share.PostCommand.CanExecuteChanged += (s, e) => changes.Add(share.PostCommand.CanExecute());
                share.Username = "tester";
                share.Password = "wrong";
                share.PostCommand.Execute();
            });
            WaitForOutput("MessageBox: 发送失败");
            Assert.False(Ui(() => share.IsLoading));
            Assert.Equal(new[] { false, true }, changes);
            // A failed post adds no status on the site.
            Assert.Equal(statuses, Site.Data.Statuses.Count);

            Ui(() => share.CancelCommand.Execute());
            var details = WaitForPage<ArticleDetailsView>(app);

            // Two back presses while the page turns away go back one page.
            Ui(() => ((ArticleDetailsViewModel)details.DataContext).ShareCommand.Execute());
            WaitForPage<ShareViewPage>(app);
            Ui(() => { app.RootFrame.PressBackKey(); app.RootFrame.PressBackKey(); });
            WaitForPage<ArticleDetailsView>(app);
            // Going back must return to the same details page instance, not a new one.
            Assert.Same(details, Ui(() => app.RootFrame.Content));
        }
    }
}
