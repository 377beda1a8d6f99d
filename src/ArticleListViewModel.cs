/*
 * Loads the article list over HTTP and exposes it for binding, together with the commands and
 * flags that track each load. StartSync empties the list, marks loading and sends a GET request.
 * GetItems lazily turns the gzip body into one ArticleViewModel per tab-separated row and then
 * yields a null end marker. Items are added on the dispatcher, and the end marker clears the
 * loading state and refreshes both commands. Any failure goes through OnException, which sets the
 * failed state so that sync can be tried again. Setting SelectedIndex to anything but -1 raises
 * DetailView, and SelectedItem reads Items at that index.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using ElmeLin.Infrastructure;
using Microsoft.Phone.Reactive;
using System.Globalization;
using ElmeLin.ViewModels;
using Microsoft.Practices.WindowsPhone;
using System.IO;
using System.Net;

namespace ElmeLin
{
    public class ArticleListViewModel : ViewModel
    {
        /// <summary>
        /// Raised by the SelectedIndex setter each time it is given a value other than -1,
        /// including when the same index is set again.
        /// </summary>
        public event EventHandler DetailView;

        private bool _isLoading;
        private bool _isDataLoaded;
        private bool _hasError;
        /// <summary>
        /// -1 means no selection, and SelectedItem returns null for it.
        /// </summary>
        private int _selectedIndex = -1;

        public ArticleListViewModel(INavigationService navigationService) : base(navigationService)
        {
            // Created once and reused across syncs: StartSync empties it with ClearAll instead of
            // replacing it, since the setter is private.
            Items = new LazyCollection<ArticleViewModel>(14, 2);

            // Sync can be retried after a failure, and is otherwise blocked until the current load
            // ends.
            StartSyncCommand = new DelegateCommand(() => StartSync(), () => HasError || !IsLoading);
            // CanExecute depends on IsLoading, so the end of a load and OnException call
            // RaiseCanExecuteChanged to make the command re-query it.
            SettingsCommand = new DelegateCommand(() => NavigationService.Navigate(new Uri("/Views/SettingsView.xaml", UriKind.Relative)), () => !IsLoading);
        }

        public DelegateCommand StartSyncCommand
        {
            get;
            set;
        }

        public DelegateCommand SettingsCommand
        {
            get;
            set;
        }

        public LazyCollection<ArticleViewModel> Items
        {
            get;
            private set;
        }

        /// <summary>
        /// Set to true only when the end marker arrives; nothing in this class sets it back to
        /// false, not even a later sync or a failure.
        /// </summary>
        public bool IsDataLoaded
        {
            get { return _isDataLoaded; }

            private set
            {
                if (_isDataLoaded != value)
                {
                    _isDataLoaded = value;
                    RaisePropertyChanged(()=>IsDataLoaded);
                }
            }
        }

        /// <summary>
        /// Only raises PropertyChanged; it does not refresh either command, so code that changes it
        /// calls RaiseCanExecuteChanged itself.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    RaisePropertyChanged(() => IsLoading);
                }
            }
        }

        /// <summary>
        /// Refreshes StartSyncCommand on a change because that command's CanExecute reads this
        /// flag.
        /// </summary>
        public bool HasError
        {
            get { return _hasError; }
            set
            {
                if(_hasError != value)
                {
                    _hasError = value;
                    RaisePropertyChanged(() => HasError);
                    StartSyncCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Has no equality check, unlike the other setters, so assigning the current index again
        /// raises PropertyChanged and DetailView again.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged(() => SelectedIndex);
                if(value != -1 && DetailView != null)
                {
                    DetailView(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Worked out from SelectedIndex on every read and raises no change notification of its
        /// own.
        /// </summary>
        public ArticleViewModel SelectedItem
        {
            get
            {
                if (SelectedIndex == -1)
                    return null;
                return Items[SelectedIndex];
            }
        }

        /// <summary>
        /// Set from the first line of the response body once enumeration of GetItems begins;
        /// nothing else in this class reads it.
        /// </summary>
        public int Count { get; set; }

        public void StartSync()
        {
            // Resets the failed state and empties the list before the request, so rows from an
            // earlier run never mix with this one.
            HasError = false;
            Items.ClearAll();

            // start loading
            IsLoading = true;

            // start request 
            var request = WebRequest.CreateHttp(new Uri(String.Format(CultureInfo.InvariantCulture, ServiceAddress.List, DateTime.Now.Ticks)));
            // The URL built above takes DateTime.Now.Ticks as its format argument, so each request
            // has a different address.
            request.Method = "GET";

            // The response callback runs off the UI thread; the per-item handler and its error
            // handler below are marshalled to the dispatcher, so the request's error path
            // dispatches by hand.
            Observable.FromAsyncPattern<WebResponse>(request.BeginGetResponse, request.EndGetResponse)().Subscribe(response =>
                {
                    // GetItems is lazy, so the stream is read, and Count parsed, only as this
                    // subscription enumerates it. ObserveOnDispatcher delivers each item, and any
                    // exception, on the UI thread, where Items and the flags are changed.
                    GetItems(response).ToObservable().ObserveOnDispatcher().Subscribe(line =>
                    {
                        // The null yielded after the last row is the only end signal used; this
                        // subscription passes no completion handler.
                        if (line == null)
                        {
                            IsDataLoaded = true;
                            IsLoading = false;
                            StartSyncCommand.RaiseCanExecuteChanged();
                            SettingsCommand.RaiseCanExecuteChanged();

                            // Runs after every row has been added: the collection's More is
                            // called, and then StorageHelper.CleanStorage gets the full list.
                            this.Items.More();

                            StorageHelper.CleanStorage(Items);

                            return;
                        }
                        this.Items.AddItem(line);
                    }, OnException);
                }, ex =>
                {
                    // wex is null for errors that are not WebExceptions, and those also show the
                    // message below.
                    var wex = ex as WebException;
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        OnException(ex);
                        // A timeout sets the failed state without the message; any other failure
                        // also says so.
                        if (wex == null || wex.Status != WebExceptionStatus.Timeout)
                        {
                            MessageBox.Show("网络连接失败，稍后请重试.");
                        }
                    });
                }, () => { });
        }

        /// <summary>
        /// An iterator, so nothing runs until it is enumerated. The using disposes the reader and
        /// stream when enumeration ends, whether after the end marker or on an exception. The body
        /// is a count line, then one row per article with the fields id, title, date, read count
        /// and comment count.
        /// </summary>
        private IEnumerable<ArticleViewModel> GetItems(WebResponse response)
        {
            // The body is gzip-compressed and decompressed with Ionic.Zlib before lines are read.
            using (var reader = new StreamReader(new Ionic.Zlib.GZipStream(response.GetResponseStream(), Ionic.Zlib.CompressionMode.Decompress)))
            {
                var line = reader.ReadLine();

                // A non-numeric first line throws here during enumeration, and the dispatcher
                // subscription's error handler sets the failed state.
                Count = int.Parse(line);

                while (true)
                {
                    line = reader.ReadLine();
                    // A body with only the count line yields just the null marker, so an empty
                    // list still finishes loading. A wholly empty body hands null to int.Parse
                    // above, which throws and leads to the failed state.
                    if (line == null)
                    {
                        yield return null;
                        yield break;
                    }

                    var row = line.Split('\t');
                    var article = new ArticleViewModel();

                    // Rows with fewer than five fields or a non-numeric id throw, stop the rest of
                    // the list and set the failed state.
                    article.Id = int.Parse(row[0]);
                    article.Title = row[1];

                    DateTime date = DateTime.MinValue;
                    // Turns a parseable date into a relative age. For example, 3.2 days ago gives
                    // "3天前", and 90 minutes ago (TotalHours 1.5) gives "1小时前". Each threshold is a
                    // strict "> 1", so exactly 24 hours falls through to "24小时前". A future date
                    // gives a negative seconds count.
                    if (DateTime.TryParse(row[2], out date))
                    {
                        TimeSpan ts = DateTime.Now - date;
                        if (ts.TotalDays > 1)
                            article.Date = string.Format(CultureInfo.InvariantCulture, "{0}天前", ((int)ts.TotalDays));
                        else if (ts.TotalHours > 1)
                            article.Date = string.Format(CultureInfo.InvariantCulture, "{0}小时前", ((int)ts.TotalHours));
                        else if (ts.TotalMinutes > 1)
                            article.Date = string.Format(CultureInfo.InvariantCulture, "{0}分钟前", ((int)ts.TotalMinutes));
                        else
                            article.Date = string.Format(CultureInfo.InvariantCulture, "{0}秒前", ((int)ts.TotalSeconds));
                    }
                    else
                    {
                        // An unparseable date is shown exactly as received.
                        article.Date = row[2];
                    }

                    article.Read = row[3] + "次阅读";
                    // A comment count of exactly "0" gets a fixed text. Any other value, including
                    // one that is not numeric, is shown with a suffix added. Fields after the
                    // fifth are ignored.
                    article.Comments = row[4] == "0" ? "无评论" : row[4] + "条评论";

                    yield return article;
                }
            }
        }

        /// <summary>
        /// Sets the failed state, without the message box, for a request or a body that fails; the
        /// request's error path adds the message for a failure other than a timeout.
        /// </summary>
        private void OnException(Exception ex)
        {
            IsLoading = false;
            HasError = true;
            // Both commands are refreshed here because IsLoading changed without notifying them.
            StartSyncCommand.RaiseCanExecuteChanged();
            SettingsCommand.RaiseCanExecuteChanged();
        }

        public override void IsBeingDeactivated()
        {
            base.IsBeingDeactivated();
        }

        /// <summary>
        /// Sealed and empty, so activation does not start a sync; in this class StartSync runs only
        /// when it is called, for example through StartSyncCommand.
        /// </summary>
        public sealed override void IsBeingActivated()
        {
        }
    }
}
