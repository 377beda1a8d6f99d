/*
 * Tests the comment page, opened from an article of the list through DetailsTests.OpenArticle and
 * the article's comment command. The helper waits until the captcha image is set, so
 * Site.LastCaptcha holds the code for that page. The tests cover the image's size and pixels, when
 * the post command is enabled, a post that works, a code the site rejects, and what happens with
 * the site stopped.
 */
using System.Windows.Media.Imaging;
using Xunit;

namespace ElmeLin.Tests
{
    public class PostCommentTests : PhoneTest
    {
        // Opens the article of the list's row, then its comment page with the captcha shown.
        static (App, ArticleListView, Views.PostCommentsView, PostCommentsViewModel) OpenPostComments(int row)
        {
            var (app, list, details, model) = DetailsTests.OpenArticle(row);
            Ui(() => model.CommentCommand.Execute());
            var page = WaitForPage<Views.PostCommentsView>(app);
            var post = Ui(() => (PostCommentsViewModel)page.DataContext);
            WaitUntil(() => page.img.Source != null, "the captcha");
            return (app, list, page, post);
        }

        /// <summary>
        /// Adds one to the code and keeps four digits, wrapping around: "0427" gives "0428", "9999"
        /// gives "0000". The result always differs from the code.
        /// </summary>
        static string WrongCode(string code) => ((int.Parse(code) + 1) % 10000).ToString("D4");

        [Fact]
        public void WithTheSitesCodeTheCommentIsPostedAndIsAmongTheArticlesComments()
        {
            // Starts from the data file's comments; after the post, article 1018 is expected to
            // hold exactly one comment.
            ResetSite();
            var (app, list, page, post) = OpenPostComments(2);
            var bitmap = Ui(() => (WriteableBitmap)page.img.Source);
            Assert.Equal((60, 20), (bitmap.PixelWidth, bitmap.PixelHeight));
            Assert.Equal((60, 20), (post.ValidateImage.PixelWidth, post.ValidateImage.PixelHeight));
            // The corner pixel must be opaque white, and at least one pixel must be opaque black.
            Assert.Equal(unchecked((int)0xFFFFFFFF), bitmap.Pixels[0]);
            Assert.Contains(unchecked((int)0xFF000000), bitmap.Pixels);

            var code = Site.LastCaptcha;
            bool CanPost(string validate, string comments) => Ui(() =>
            {
                post.Validate = validate;
                post.Comments = comments;
                return post.PostCommand.CanExecute();
            });
            // Posting needs a comment that is not blank and a code of the exact length made only
            // of digits: a blank comment, a shorter code, a longer code, or a letter in place of a
            // digit each disable it.
            Assert.False(CanPost(code, ""));
            Assert.False(CanPost(code, "  "));
            Assert.False(CanPost("427", "好"));
            Assert.False(CanPost(code + "1", "好"));
            Assert.False(CanPost("a" + code.Substring(1), "好"));
            Assert.True(CanPost(code, "好文章 100% café"));

            Ui(() => post.PostCommand.Execute());
            WaitForOutput("MessageBox: 发送成功");
            WaitForPage<ArticleDetailsView>(app);
            var stored = Site.Data.Articles.Single(a => a.Id == 1018).Comments.Single();
            // The stored comment has the fixed author name, and a space where the percent sign was
            // sent.
            Assert.Equal(("匿名用户", "好文章 100  café"), (stored.From, stored.Content));

            Ui(() => app.RootFrame.PressBackKey());
            WaitForPage<ArticleListView>(app);
            // Selecting row 2 again opens the same article, whose comments are loaded anew and
            // must include the new one.
            Ui(() => list.MainListBox.SelectedIndex = 2);
            var details = WaitForPage<ArticleDetailsView>(app);
            var model = Ui(() => (ArticleDetailsViewModel)details.DataContext);
            WaitUntil(() => model.AllCommentsLoaded, "the comments again");
            Assert.Equal("好文章 100  café", Ui(() => model.AllComments.RealItems.Single().Content));
        }

        [Fact]
        public void WithAWrongCodeThePostFailsWithTheSitesErrorCodeAndCanBeSentAgain()
        {
            var (app, list, page, post) = OpenPostComments(3);
            // Kept so the test can show the rejected post added no comment.
            var comments = Site.Data.Articles.Single(a => a.Id == 1017).Comments.Count;
            Ui(() =>
            {
                post.Validate = WrongCode(Site.LastCaptcha);
                post.Comments = "错误的验证码";
                post.PostCommand.Execute();
            });
            // The site's error code 2 appears in the message. The page stays shown, and the
            // command can be run again.
            WaitForOutput("MessageBox: 发送失败，错误码：2");
            Assert.Equal(comments, Site.Data.Articles.Single(a => a.Id == 1017).Comments.Count);
            Assert.Same(page, Ui(() => app.RootFrame.Content));
            Assert.True(Ui(() => post.PostCommand.CanExecute()));

            // Two back presses while the page turns away go back one page.
            Ui(() => { app.RootFrame.PressBackKey(); app.RootFrame.PressBackKey(); });
            WaitForPage<ArticleDetailsView>(app);
            Assert.IsType<ArticleDetailsView>(Ui(() => app.RootFrame.Content));
        }

        [Fact]
        public void WithTheSiteStoppedTheCaptchaAndThePostSaySo()
        {
            var (app, list, page, post) = OpenPostComments(4);
            // The site is stopped after the captcha loaded, so only the post and the next captcha
            // fail.
            StopSite();
            try
            {
                Ui(() =>
                {
                    post.Validate = Site.LastCaptcha;
                    post.Comments = "好";
                    post.PostCommand.Execute();
                });
                // The exact text followed by a newline tells this message apart from the one that
                // carries an error code.
                WaitUntil(() => Output.Contains("MessageBox: 发送失败\n") && post.PostCommand.CanExecute(), "the failed post");

                Ui(() => app.RootFrame.PressBackKey());
                var details = WaitForPage<ArticleDetailsView>(app);
                // Opening the comment page again makes it fetch a new captcha, which fails with
                // the network message.
                Ui(() => ((ArticleDetailsViewModel)details.DataContext).CommentCommand.Execute());
                WaitForPage<Views.PostCommentsView>(app);
                WaitForOutput("MessageBox: 网络连接失败，稍后请重试.");
            }
            finally
            {
                StartSite(Site.Port);
            }
        }
    }
}
