/*
 * Holds the main page's data: the article list, the recommended articles and the topics drawn from
 * them. GetArticleList downloads the home page through HtmlWeb with a GB2312 decoder and shows the
 * global busy indicator. On completion, back on the UI thread, it fills the two article
 * collections through HtmlParser, builds Topics from the article list and hides the indicator. A
 * load with a null document only hides the indicator and leaves the collections as they were.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using HtmlAgilityPack;
using ElmeLin.Core;
using ElmeLin.Models;
using ElmeLin.Phone;

namespace ElmeLin.ViewModels
{
    public class MainViewModel:ViewModelBase
    {
        #region ArticleDisplay 文章列表

        private ObservableCollection<Article> _articleDisplay = null;

        /// <summary>
        /// Sets and gets the ArticleDisplay property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<Article> ArticleDisplay
        {
            get
            {
                return _articleDisplay;
            }

            set
            {
                // Compares references, so assigning the same collection again raises no change,
                // while a new collection with equal contents does.
                if (_articleDisplay == value)
                    return;

                _articleDisplay = value;
                RaisePropertyChanged("ArticleDisplay");
            }
        }

        #endregion

        #region RecommendArticles 推荐文章

        private ObservableCollection<Article> _recommendArticles = null;

        /// <summary>
        /// Sets and gets the RecommendArticles property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<Article> RecommendArticles
        {
            get
            {
                return _recommendArticles;
            }

            set
            {
                if (_recommendArticles == value)
                    return;

                _recommendArticles = value;
                RaisePropertyChanged("RecommendArticles");
            }
        }
        #endregion

        #region Topics 话题

        private ObservableCollection<Topic> _topics = null;

        /// <summary>
        /// Sets and gets the Topics property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<Topic> Topics
        {
            get
            {
                return _topics;
            }

            set
            {
                if (_topics == value)
                    return;

                _topics = value;
                RaisePropertyChanged("Topics");
            }
        }

        #endregion

        /// <summary>
        /// 获取文章列表
        /// </summary>
        public void GetArticleList()
        {
            // Does nothing while the list has items; a null or empty list triggers a new download.
            if (ArticleDisplay != null && ArticleDisplay.Count > 0)
            {
                return;
            }
            HtmlWeb htmlWeb = new HtmlWeb();
            htmlWeb.LoadAsync("http://www.prirenex.com", new Gb2312Encoding());
            GlobalIndicator.Instance.Set("", true, true);

            htmlWeb.LoadCompleted += (s, e) => DispatcherHelper.BeginInvokeOnUIThread(() =>
            {
                if (e.Document == null) { 
                    DispatcherHelper.BeginInvokeOnUIThread(() =>
                    {
                        GlobalIndicator.Instance.Set("", false, false);
                    });
                    return; 
                }

                // Properties are set on the UI thread, so bound views get PropertyChanged there.
                ArticleDisplay = HtmlParser.ParseArticles(e);
                RecommendArticles = HtmlParser.ParseRecommendArticles(e);

                // Topics is derived from ArticleDisplay, so this call must follow the assignment
                // above.
                GetTopics();

                // The indicator is hidden only after parsing, so it stays busy while parsing and
                // topic building run.
                GlobalIndicator.Instance.Set("", false, false);
            });
        }

        /// <summary>
        /// 获取文章索引里面的话题，包含名称，地址，图标
        /// </summary>
        public void GetTopics()
        {
            // Topics is created once and afterwards only appended to, so repeated calls add only
            // names that are not already present.
            if (Topics == null) Topics = new ObservableCollection<Topic>();

            Topic topic;
            foreach (var article in ArticleDisplay)
            {
               
                // Removes duplicates by name and keeps the first article's image and page: topics
                // A, B, A give two entries, and the second A is skipped. ArticleDisplay must be
                // non-null here.
                if (Topics.Where(t => t.Name == article.Topic).Count() == 0)
                {
                    topic = new Topic();
                    topic.Name = article.Topic;
                    topic.Image = article.TopicImage;
                    topic.Page = article.TopicPage;
                    Topics.Add(topic);
                } 
            }
        }

    }
}
