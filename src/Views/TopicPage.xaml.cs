/*
 * Shows one topic's articles, chosen earlier on MainPage. On load it asks the shared topic view
 * model to fetch them. Choosing one passes it through the detail view model to the detail page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using ElmeLin.ViewModels;

namespace ElmeLin.Views
{
    public partial class TopicPage : PhoneApplicationPage
    {
      
        public TopicPage()
        {
            InitializeComponent();
        }

        private void listArticleDisplay_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // -1 means no item is chosen, so no navigation happens.
            if (listArticleDisplay.SelectedIndex != -1)
            {
                // DetailPage reads the article from the shared view model, so it is set before
                // navigating.
                ViewModelLocator.DetailViewModelStatic.SelectedArticle = listArticleDisplay.SelectedItem as Models.Article;
                NavigationService.Navigate(new Uri("/Views/DetailPage.xaml", UriKind.Relative));
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded event, including a return from the detail page, where the
            // filled list keeps it from downloading again.
            ViewModelLocator.TopicViewModelStatic.GetArticleList();
        }
     
    }
}
