/*
 * Downloads the selected topic's page as GB2312 HTML and exposes its parsed articles as a bindable
 * collection, with a global busy indicator shown while loading. The page must have SelectedTopic
 * set first. MainPage sets it before navigating to TopicPage, whose Loaded handler calls
 * GetArticleList.
 */
using System.Collections.ObjectModel;
using System.Windows;
using ElmeLin.Models;

using ElmeLin.ViewModels;
using ElmeLin.Core;

using GalaSoft.MvvmLight;
using HtmlAgilityPack;

using ElmeLin.Phone;
namespace ElmeLin.ViewModels
{
    public class TopicViewModel: ViewModelBase
    {
        public Topic SelectedTopic { get; set; }

        private ObservableCollection<Article> _articleDisplay ;

        public ObservableCollection<Article> ArticleDisplay
        {
            get { return _articleDisplay; }
            set
            {
                // Notification is raised only when a different collection instance is assigned.
                if (_articleDisplay != value)
                {
                    _articleDisplay = value;
                    RaisePropertyChanged("ArticleDisplay");
                }
            }
        }

        public void GetArticleList()
        {
            // A non-empty list is kept, so returning to the topic page does not download again;
            // MainPage nulls it to force a fresh load.
            if (ArticleDisplay != null && ArticleDisplay.Count>0) return;
           
            HtmlWeb htmlWeb = new HtmlWeb();
            htmlWeb.LoadAsync(SelectedTopic.Page, new Gb2312Encoding());
           
            GlobalIndicator.Instance.Set("", true, true);
            // The handler switches to the UI thread because it replaces the bound collection and
            // the indicator.
            htmlWeb.LoadCompleted += (s, e) => DispatcherHelper.BeginInvokeOnUIThread(() =>
            {
                // A failed load clears the indicator and leaves ArticleDisplay unchanged.
                if (e.Document == null)
                {
                    DispatcherHelper.BeginInvokeOnUIThread(() =>
                        {
                            GlobalIndicator.Instance.Set("", false, false);
                        }
                    );  //Back on UI thread
                    return;
                }

                ArticleDisplay= HtmlParser.ParseArticles(e);
                GlobalIndicator.Instance.Set("", false, false);
            });
        }
    }
   
   
}
