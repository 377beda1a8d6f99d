using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using ElmeLin.ViewModels;
using HtmlAgilityPack;
using System.Text.RegularExpressions;
using ElmeLin.Phone;

namespace ElmeLin.Views
{
    public partial class DetailPage : PhoneApplicationPage
    {
        public DetailPage()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            GetArticleContent();
        }


        /// <summary>
        /// Downloads the article page and adds one TextBlock per line of body text under
        /// sPanelContent.
        /// </summary>
        private void GetArticleContent()
        {
            // An article whose Content is already set and shown on this page is not downloaded again.
            if (!string.IsNullOrEmpty(ViewModelLocator.DetailViewModelStatic.SelectedArticle.Content) && sPanelContent.Children.Count > 0) return;

            Models.Article article = ViewModelLocator.DetailViewModelStatic.SelectedArticle;
            HtmlWeb htmlWeb = new HtmlWeb();
            htmlWeb.LoadAsync(ViewModelLocator.DetailViewModelStatic.SelectedArticle.Page, new Gb2312Encoding());

            GlobalIndicator.Instance.Set("", true, true);
            htmlWeb.LoadCompleted += (s, e) => DispatcherHelper.BeginInvokeOnUIThread(() =>
            {
                if (e.Document == null)
                {
                    DispatcherHelper.BeginInvokeOnUIThread(() =>
                        {
                            GlobalIndicator.Instance.Set("", false, false);
                        }
                    );  //Back on UI thread
                    return;
                }
               
                HtmlNode contentNode = e.Document.GetElementbyId("news_content");
                string content = "";
                // Text of the paragraphs is joined without separators, so line breaks come only
                // from newlines inside their text.
                foreach (var paragraph in contentNode.Elements("p"))
                {
                    content += paragraph.InnerText.Replace("&nbsp;", "");
                }
                article.Content = content;

                GlobalIndicator.Instance.Set("", false, false);

                // Each match is the text before a newline or the end; for "a\r\n\r\nb" the matches
                // are "a\r", "\r", "b" and "", giving the paragraphs "a" and "b".
                Regex r = new Regex(@"(.*?)(\n|$)", RegexOptions.IgnoreCase);

                MatchCollection mc = r.Matches(content);

                //获取匹配后的值Count 
                foreach (Match ma in mc)
                {
                    // Empty lines from consecutive newlines, "\r" alone with CRLF, or the end make no TextBlock.
                    if (!string.IsNullOrEmpty(ma.Groups[1].Value.Replace("\r", "")))
                    {
                        TextBlock tb = new TextBlock();
                        tb.FontSize = 28;
                        tb.TextWrapping = TextWrapping.Wrap;
                        tb.Margin = new Thickness(12, 6, 12, 6);
                        tb.Opacity = 0.8;
                        tb.Foreground = new SolidColorBrush(Colors.Black);

                        // Stripping "\r" handles CRLF line endings.
                        tb.Text = ma.Groups[1].Value.Replace("\r", "");
                        sPanelContent.Children.Add(tb);
                    }
                }
            });

           
        }
    }
}
