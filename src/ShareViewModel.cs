/*
 * Builds a status post from the article selected in the list and sends it with the saved
 * credentials. The constructor fills Status with the article title and a link built from its Id.
 * It reads the stored username and password on a background thread and raises their change
 * notifications on the dispatcher. PostCommand saves the credentials and posts the status through
 * WeiboAPI.UpdateStatus, with IsLoading true until that post completes or fails. While IsLoading
 * is true, both commands are disabled.
 */
using System;
using System.Windows;
using ElmeLin.ViewModels;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.WindowsPhone;
using Microsoft.Phone.Reactive;

namespace ElmeLin
{
    public class ShareViewModel : ViewModel
    {
        /// <summary>
        /// Supplies the SelectedItem that the status text is built from.
        /// </summary>
        public ArticleListViewModel ArticleListViewModel { get; set; }

        #region PROPERTIES
        /// <summary>
        /// The background load writes username and password directly, so their notifications are
        /// raised separately once the load completes.
        /// </summary>
        private string username;
        private string password;
        private string status;
        public ShareViewModel(ArticleListViewModel listViewModel, INavigationService navigationService)
            : base(navigationService)
        {
            this.ArticleListViewModel = listViewModel;
            // The selection is read only here, and Status does not follow later selection changes.
            ArticleViewModel viewModel = this.ArticleListViewModel.SelectedItem;
            // ToAsync returns a function that is invoked immediately, and ObserveOnDispatcher
            // moves the completion back to the UI thread before PropertyChanged is raised.
            Observable.ToAsync(() =>
                                   {
                                       this.username = StorageHelper.GetUsername();
                                       this.password = StorageHelper.GetPassword();
                                   })().ObserveOnDispatcher().
                Subscribe(_ =>
                              {
                                  this.RaisePropertyChanged(() => Username);
                                  this.RaisePropertyChanged(() => Password);
                              });
            PostCommand = new DelegateCommand(() => PostStatus(), () => !IsLoading);
            CancelCommand = new DelegateCommand(() => NavigationService.GoBack(), () => !IsLoading);
            // For example, Title "News" and Id 42 give "News", then a space, then the link ending
            // in "42.htm".
            this.Status = string.Format("{0} http://prirenex.com/articles/{1}.htm", viewModel.Title, viewModel.Id);
        }

        private void PostStatus()
        {
            // Saving runs in the background and is not awaited, so the post starts without waiting
            // for it.
            Observable.ToAsync(() =>
                                   {
                                       StorageHelper.SetUsername(this.Username);
                                       StorageHelper.SetPassword(this.Password);
                                   })();
            var post = WeiboAPI.UpdateStatus(Username, Password, Status);
            // OnComplete and OnException run on the UI thread.
            post.ObserveOnDispatcher().Subscribe(this.OnComplete, this.OnException);
            // Goes through the setter, which disables both commands.
            IsLoading = true;
        }

        private void OnCancel(object sender, EventArgs e)
        {
            NavigationService.GoBack();
        }

        /// <summary>
        /// Shows a message and navigates back, and only then clears IsLoading.
        /// </summary>
        private void OnComplete(string response)
        {
            MessageBox.Show("发送成功");
            NavigationService.GoBack();
            IsLoading = false;
        }

        /// <summary>
        /// Shows a message and stays on the page with the inputs kept, and clearing IsLoading
        /// enables both commands again.
        /// </summary>
        private void OnException(Exception e)
        {
            MessageBox.Show("发送失败");
            IsLoading = false;
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            // An unchanged value does nothing; any change notifies and makes both commands check
            // CanExecute again.
            set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    RaisePropertyChanged(() => IsLoading);
                    PostCommand.RaiseCanExecuteChanged();
                    CancelCommand.RaiseCanExecuteChanged();
                }
            }
        }
        public string Username
        {
            get { return username; }
            set
            {
                if (username != value)
                {
                    username = value;
                    RaisePropertyChanged(() => Username);
                }
            }
        }
        public string Password
        {
            get { return password; }
            set
            {
                if (password != value)
                {
                    password = value;
                    RaisePropertyChanged(() => Password);
                }
            }
        }
        public string Status
        {
            get { return status; }
            set
            {
                if (status != value)
                {
                    status = value;
                    RaisePropertyChanged(() => Status);
                }
            }
        }
        #endregion

        /// <summary>
        /// Activation needs no work here, because the constructor already loads everything.
        /// </summary>
        public override void IsBeingActivated()
        {

        }
        public DelegateCommand PostCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }
    }
}
