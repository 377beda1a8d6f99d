/*
 * Holds the article chosen on a list page, which the detail page then downloads and shows.
 */
using System.Windows;
using System.Windows.Controls;
using ElmeLin.Models;

using ElmeLin.ViewModels;
using ElmeLin.Core;

using GalaSoft.MvvmLight;

namespace ElmeLin.ViewModels
{
    public class DetailViewModel : ViewModelBase
    {
        public Article SelectedArticle { get; set; }
    }
}
