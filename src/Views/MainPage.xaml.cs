/*
 * Main page listing articles, topics and recommendations. Choosing an item stores it in a shared
 * static view model and navigates to the detail or topic page, which reads it from there. Each
 * arrival on this page clears all three list selections and the topic article list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using ElmeLin.ViewModels;

namespace ElmeLin.Views
{
    public partial class MainPage : PhoneApplicationPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
        
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Without clearing, tapping the item already selected raises no SelectionChanged and
            // so no navigation. Setting -1 raises SelectionChanged, which the handlers ignore.
            this.listArticleDisplay.SelectedIndex = -1;  //reset Selection
            this.listTopics.SelectedIndex = -1;
            this.listRecommend.SelectedIndex = -1;

            // With the list null, TopicViewModel.GetArticleList downloads the next chosen topic
            // instead of keeping the previous topic's articles.
            ViewModelLocator.TopicViewModelStatic.ArticleDisplay = null;  //reset topic article

            base.OnNavigatedTo(e);
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Called on every Loaded event; whether it fetches again is decided in the main view
            // model.
            ViewModelLocator.MainViewModelStatic.GetArticleList();
        }

        private void listArticleDisplay_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // -1 comes from the reset in OnNavigatedTo, so it must not navigate.
            if (listArticleDisplay.SelectedIndex != -1)  
            {
                ViewModelLocator.DetailViewModelStatic.SelectedArticle = listArticleDisplay.SelectedItem as Models.Article;
                NavigationService.Navigate(new Uri("/Views/DetailPage.xaml", UriKind.Relative));
            }
        }

      

        private void listTopics_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (listTopics.SelectedIndex != -1)
            {
                // TopicPage reads the topic from the shared view model on load, so it is set
                // before navigating.
                ViewModelLocator.TopicViewModelStatic.SelectedTopic = listTopics.SelectedItem as Models.Topic;
                NavigationService.Navigate(new Uri("/Views/TopicPage.xaml", UriKind.Relative));
            }
        }

        private void listRecommend_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (listRecommend.SelectedIndex != -1)
            {
                ViewModelLocator.DetailViewModelStatic.SelectedArticle = listRecommend.SelectedItem as Models.Article;
                NavigationService.Navigate(new Uri("/Views/DetailPage.xaml", UriKind.Relative));
            }
        }

    }
}
