/*
 * Tests the settings page. Its lists and controls must show the current Theme choices; changing
 * them must update the app's brush resources, the frame colors and the ThemeLocator, and must be
 * stored. Setting Theme.Instance to null and calling Start again builds the theme from storage,
 * which the tests use to check persistence and the fallback for an unknown stored name. Tests that
 * change settings call RestoreDefaults in finally, so later tests see the default theme.
 */
using System.Windows.Media;
using ElmeLin.ViewModels;
using Xunit;

namespace ElmeLin.Tests
{
    public class SettingsTests : PhoneTest
    {
        /// <summary>
        /// Reads the color of a SolidColorBrush kept in the app's resources under the key.
        /// </summary>
        static Color Brush(App app, string key) => Ui(() => ((SolidColorBrush)app.Resources[key]).Color);

        /// <summary>
        /// Puts the font, size, image switch and color theme back to the defaults, then waits until
        /// storage reads the default theme name.
        /// </summary>
        static void RestoreDefaults()
        {
            Ui(() =>
            {
                var theme = Theme.Instance;
                theme.SelectedFont = "Segoe WP";
                theme.SelectedFontSize = 24;
                theme.ShowImage = true;
                theme.SelectedColorTheme = theme.ColorThemes[0];
            });
            WaitUntil(() => StorageHelper.GetTheme() == "Black", "the stored theme");
        }

        [Fact]
        public void ChoicesAreAppliedAndStoredAndANewStartComesUpWithThem()
        {
            var app = Start("/Views/ArticleListView.xaml");
            var list = WaitForPage<ArticleListView>(app);
            WaitUntil(() => ((ArticleListViewModel)list.DataContext).IsDataLoaded, "the list");
            TapAppBar(list, "设置");
            var page = WaitForPage<SettingsView>(app);
            try
            {
                // The font names and color theme names must appear in exactly these orders.
                Assert.Equal(new[] { "Segoe WP", "DengXian", "Microsoft MHei", "Microsoft YaHei" }, Ui(() => page.FontList.Items.Cast<string>().ToList()));
                Assert.Equal(new[] { "Black", "White" }, Ui(() => page.ColorThemeList.Items.Cast<ColorTheme>().Select(t => t.Name).ToList()));
                Assert.Equal(("Segoe WP", 24.0, true, "Black"), Ui(() =>
                    ((string)page.FontList.SelectedItem, page.FontSizeSlider.Value, page.ShowImageCheckBox.IsChecked == true, ((ColorTheme)page.ColorThemeList.SelectedItem).Name)));

                Ui(() =>
                {
                    // Index 3 of the font list and index 1 of the theme list are the last entries
                    // listed above.
                    page.FontList.SelectedIndex = 3;
                    page.FontSizeSlider.Value = 30;
                    page.ShowImageCheckBox.IsChecked = false;
                    page.ColorThemeList.SelectedIndex = 1;
                });
                // The white theme must set black text on white, and fixed alpha values for the
                // subtle, chrome and text box brushes.
                Assert.Equal((Colors.Black, Colors.White), (Brush(app, "PhoneForegroundBrush"), Brush(app, "PhoneBackgroundBrush")));
                Assert.Equal(Color.FromArgb(102, 0, 0, 0), Brush(app, "PhoneSubtleBrush"));
                Assert.Equal(Color.FromArgb(255, 221, 221, 221), Brush(app, "PhoneChromeBrush"));
                Assert.Equal(Color.FromArgb(38, 0, 0, 0), Brush(app, "PhoneTextBoxBrush"));
                Assert.Equal((Colors.Black, Colors.White), Ui(() =>
                    (((SolidColorBrush)app.RootFrame.Foreground).Color, ((SolidColorBrush)app.RootFrame.Background).Color)));
                var locator = Ui(() => (ThemeLocator)app.Resources["ThemeLocator"]);
                Assert.Equal(("Microsoft YaHei", 30.0, false), (locator.Font, locator.FontSize, locator.ShowImage));

                Ui(() => app.RootFrame.PressBackKey());
                WaitForPage<ArticleListView>(app);
                // The stored name changes only after the settings page is left.
                WaitUntil(() => StorageHelper.GetTheme() == "White", "the stored theme");

                // With the instance cleared, the next Start reads the theme from storage.
                Ui(() => Theme.Instance = null);
                var restarted = Start("/Views/ArticleListView.xaml");
                var theme = Ui(() => Theme.Instance);
                Assert.Equal(("White", "Microsoft YaHei", 30.0, false), (theme.SelectedColorTheme.Name, theme.SelectedFont, theme.SelectedFontSize, theme.ShowImage));
                Assert.Equal(Colors.White, Brush(restarted, "PhoneBackgroundBrush"));
            }
            finally
            {
                RestoreDefaults();
            }
        }

        [Fact]
        public void AStoredThemeThatMatchesNoThemeFallsBackToBlack()
        {
            // Starts once so an app is running before the stored name is replaced with one that
            // matches no theme.
            Start("/Views/ArticleListView.xaml");
            StorageHelper.SetTheme("Pink");
            Ui(() => Theme.Instance = null);
            var app = Start("/Views/ArticleListView.xaml");
            Assert.Equal("Black", Ui(() => Theme.Instance.SelectedColorTheme.Name));
            Assert.Equal(Colors.Black, Brush(app, "PhoneBackgroundBrush"));

            // The frame's text is white on black, as the page shown applies it and as the theme does.
            WaitForPage<ArticleListView>(app);
            Color Foreground() => Ui(() => ((SolidColorBrush)app.RootFrame.Foreground).Color);
            Assert.Equal(Colors.White, Foreground());
            // After the frame's Foreground is cleared, Apply must set it to white again.
            Ui(() => { app.RootFrame.Foreground = null; Theme.Instance.Apply(); });
            Assert.Equal(Colors.White, Foreground());
        }

        [Fact]
        public void BackFromSettingsTheDetailsPageShowsImagesAsSet()
        {
            // Images are switched off before the article opens, so its first paragraph must start
            // with no image.
            Ui(() => Theme.Instance.ShowImage = false);
            try
            {
                var (app, list, details, model) = DetailsTests.OpenArticle(0);
                Assert.Null(Ui(() => model.Content[0].Image));
                TapAppBar(details, "设置");
                var page = WaitForPage<SettingsView>(app);
                Ui(() => page.ShowImageCheckBox.IsChecked = true);
                Ui(() => app.RootFrame.PressBackKey());
                WaitForPage<ArticleDetailsView>(app);
                // After coming back from settings with images switched on, the same model must
                // carry the first paragraph's image address.
                Assert.Equal("http://www.prirenex.com/images/pic1020.jpg", Ui(() => model.Content[0].Image));
            }
            finally
            {
                RestoreDefaults();
            }
        }
    }
}
