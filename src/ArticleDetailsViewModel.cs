/*
 * Shows the article selected in a shared list view model. It fills Content from a local cache and,
 * when the cache yields nothing, hands off to RequestContentAsync; otherwise it goes straight to
 * comments. SelectedItem is read through ArticleListViewModel on every access. Prev and Next
 * therefore move by changing that list's SelectedIndex, but only after a view-side transition
 * raised through BeginTransition calls back, and then they reload the content. IsLoading gates
 * sharing and commenting, and IsNavigating gates paging. Gzip replies of tab-separated lines are
 * parsed into Paragraph and Comment items, and votes on a comment are sent as plain GET requests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Reactive;
using Microsoft.Phone.Tasks;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.WindowsPhone;
using ElmeLin.Infrastructure;
using ElmeLin.ViewModels;
using System.Windows.Navigation;

namespace ElmeLin
{
    public partial class ArticleDetailsViewModel : ViewModel
    {
        /// <summary>
        /// Raised by PrevItem and NextItem to let the view animate. The move happens only when the
        /// handler invokes the Complete callback it receives, and with no subscriber, paging does
        /// nothing at all.
        /// </summary>
        public event EventHandler<TransitionEventArgs> BeginTransition;
        /// <summary>
        /// Not cached: it follows ArticleListViewModel.SelectedIndex, so after an index change it
        /// already returns the new article before RequestContent runs.
        /// </summary>
        public ArticleViewModel SelectedItem
        {
            get
            {
                return this.ArticleListViewModel.SelectedItem;
            }
        }

        public ArticleListViewModel ArticleListViewModel { get; set; }

        public ArticleDetailsViewModel(ArticleListViewModel listViewModel, INavigationService navigationService)
            : base(navigationService)
        {
            this.ArticleListViewModel = listViewModel;

            // Both comment lists start empty here; items are added only when LoadHotComments or
            // LoadAllComments call More.
            HotComments = new LazyCollection<Comment>(10, 1);
            AllComments = new LazyCollection<Comment>(10, 1);
            // Sharing and commenting stay disabled while IsLoading is true, so neither page opens
            // before the article content is in place.
            ShareCommand = new DelegateCommand(
                () =>
                {
                    NavigationService.Navigate(new Uri("/Views/ShareView.xaml", UriKind.Relative));
                },
                () => { return !IsLoading; }
            );

            CommentCommand = new DelegateCommand(
                () =>
                {
                    NavigationService.Navigate(new Uri("/Views/PostCommentsView.xaml", UriKind.Relative));
                },
                () => { return !IsLoading; }
            );
            // Prev is allowed only when no transition is running and the index is above 0; index 0
            // is the first article.
            PrevCommand = new DelegateCommand(() => PrevItem(), () => { return !IsNavigating&&this.ArticleListViewModel.SelectedIndex > 0; });
            // Next checks HasNext against RealItems rather than Items, so it can stay enabled past
            // the loaded part of the list.
            NextCommand = new DelegateCommand(() => NextItem(), () => { return !IsNavigating&& HasNext(); });
            SettingsCommand = new DelegateCommand(() => { NavigationService.Navigate(new Uri("/Views/SettingsView.xaml", UriKind.Relative)); }, () => { return true; });
            // Builds the article's web address from SelectedItem.Id with the invariant culture and
            // opens it in the phone's browser; this command is always enabled.
            OriginalPageCommand = new DelegateCommand(() =>
            {
                var url = String.Format(CultureInfo.InvariantCulture, "http://www.prirenex.com/articles/{0}.htm", SelectedItem.Id);
                new WebBrowserTask() { Uri = new Uri(url) }.Show();
            }, () => { return true; });
            // This call must stay after every command is created, because RequestContent sets
            // IsLoading, whose setter calls RaiseCanExecuteChanged on four of these commands.
            RequestContent();
        }

        public DelegateCommand ShareCommand { get; set; }
        public DelegateCommand CommentCommand { get; set; }
        public DelegateCommand PrevCommand { get; set; }
        public DelegateCommand NextCommand { get; set; }
        public DelegateCommand SettingsCommand { get; set; }
        public DelegateCommand OriginalPageCommand { get; set; }

        public LazyCollection<Comment> AllComments { get; private set; }
        public LazyCollection<Comment> HotComments { get; private set; }

        #region ObservableProperties

        /// <summary>
        /// Each observable property below raises PropertyChanged only when the value actually
        /// changes, so assigning the same value twice notifies bindings once.
        /// </summary>
        bool _isLoading;
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    this.RaisePropertyChanged(() => IsLoading);
                    // Prev and Next are refreshed here too even though their conditions read
                    // IsNavigating and the list index, not IsLoading; bound buttons re-query all
                    // four whenever loading starts or stops.
                    ShareCommand.RaiseCanExecuteChanged();
                    CommentCommand.RaiseCanExecuteChanged();

                    PrevCommand.RaiseCanExecuteChanged();
                    NextCommand.RaiseCanExecuteChanged();


                }
            }
        }

        int _hotCommentsCount;
        public int HotCommentsCount
        {
            get
            {
                return _hotCommentsCount;
            }
            set
            {
                if (_hotCommentsCount != value)
                {
                    _hotCommentsCount = value;
                    this.RaisePropertyChanged(() => HotCommentsCount);
                }
            }
        }

        int _allCommentsCount;
        public int AllCommentsCount
        {
            get
            {
                return _allCommentsCount;
            }
            set
            {
                if (_allCommentsCount != value)
                {
                    _allCommentsCount = value;
                    this.RaisePropertyChanged(() => AllCommentsCount);
                }
            }
        }

        int _pivotSelectedIndex;
        public int PivotSelectedIndex
        {
            get
            {
                return _pivotSelectedIndex;
            }
            set
            {
                if (_pivotSelectedIndex != value)
                {
                    _pivotSelectedIndex = value;
                    this.RaisePropertyChanged(() => PivotSelectedIndex);
                }
            }
        }

        /// <summary>
        /// Set back to false by PrevItem and NextItem whenever the article changes, so comments of
        /// the previous article are not treated as loaded for the new one.
        /// </summary>
        bool _hotCommentsLoaded;
        public bool HotCommentsLoaded
        {
            get
            {
                return _hotCommentsLoaded;
            }
            set
            {
                if (_hotCommentsLoaded != value)
                {
                    _hotCommentsLoaded = value;
                    this.RaisePropertyChanged(() => HotCommentsLoaded);
                }
            }
        }

        bool _allCommentsLoaded;
        public bool AllCommentsLoaded
        {
            get
            {
                return _allCommentsLoaded;
            }
            set
            {
                if (_allCommentsLoaded != value)
                {
                    _allCommentsLoaded = value;
                    this.RaisePropertyChanged(() => AllCommentsLoaded);
                }
            }
        }

        HttpWebRequest _contentRequest;
        HttpWebRequest _hotCommentsRequest;
        HttpWebRequest _allCommentsRequest;

        string _title;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    this.RaisePropertyChanged(() => Title);
                }
            }
        }

        string _date;
        public string Date
        {
            get
            {
                return _date;
            }
            set
            {
                if (_date != value)
                {
                    _date = value;
                    this.RaisePropertyChanged(() => Date);
                }
            }
        }

        ObservableCollection<Paragraph> _content;
        public ObservableCollection<Paragraph> Content
        {
            get
            {
                return _content;
            }
            set
            {
                if (_content != value)
                {
                    _content = value;
                    this.RaisePropertyChanged(() => Content);
                }
            }
        }

        bool _hasError;
        public bool HasError
        {
            get
            {
                return _hasError;
            }
            set
            {
                if (_hasError != value)
                {
                    _hasError = value;
                    this.RaisePropertyChanged(() => HasError);
                }
            }
        }
        bool _isNavigating;
        public bool IsNavigating
        {
            get
            {
                return _isNavigating;
            }
            set
            {
                if (_isNavigating != value)
                {
                    _isNavigating = value;
                    this.RaisePropertyChanged(() => IsNavigating);
                }
            }
        }

        #endregion

        /// <summary>
        /// With nothing selected it returns before touching Title, Date or Content, so the previous
        /// article's values remain on screen.
        /// </summary>
        public void RequestContent()
        {
            if (SelectedItem == null) { return; }
            Title = SelectedItem.Title;
            Date = SelectedItem.Date;
            // A fresh collection replaces the old one instead of being cleared, so bindings switch
            // to the new article's paragraphs through PropertyChanged.
            Content = new ObservableCollection<Paragraph>();
            var id = SelectedItem.Id;
            IsLoading = true;

            // Cached paragraphs are delivered on the dispatcher, since they are added to a bound
            // collection and may change image visibility.
            Observable.ToObservable(StorageHelper.TryGetItemContentCache(id))
                .ObserveOnDispatcher()
                .Subscribe(item =>
                    {
                        // The cached image address is always kept in ImageUrl; Image is filled
                        // only when the theme allows images, so a later theme change can restore
                        // it.
                        if (Theme.Instance.ShowImage == false)
                        {
                            item.Image = null;
                        }
                        else { item.Image = item.ImageUrl; }
                        Content.Add(item);
                    },
                    () =>
                    {
                        //get content from server if no cache found
                        if (Content.Count == 0)
                        {
                            RequestContentAsync();
                        }
                        else
                        {
                            IsLoading = false;
                            //process comments directly
                            RequestAllComments();
                        }
                    });
        }

        #region ParsingContent

        /// <summary>
        /// Reads a gzip stream line by line after skipping the first line. "I\t" lines become
        /// images, "B\t" lines become bold text and the rest become normal text. After the last
        /// line a null item is yielded as the final element of the sequence.
        /// </summary>
        IEnumerable<Paragraph> GetParagraphs(WebResponse response)
        {
            using (var reader = new StreamReader(new Ionic.Zlib.GZipStream(response.GetResponseStream(), Ionic.Zlib.CompressionMode.Decompress)))
            {
                var line = reader.ReadLine();//title
                while ((line = reader.ReadLine()) != null)
                {
                    var p = new Paragraph();
                    if (line.StartsWith("I\t"))
                    {
                        // Image lines need at least four tab fields: name, width and height follow
                        // the marker. The name is formatted into ServiceAddress.Img.
                        var image = line.Split('\t');
                        p.ImageUrl = String.Format(CultureInfo.InvariantCulture, ServiceAddress.Img, image[1]);
                        if (Theme.Instance.ShowImage)
                        {
                            p.Image = p.ImageUrl;
                        }
                        double w;
                        // A width or height that fails to parse becomes NaN instead of throwing,
                        // so one bad number does not stop the remaining paragraphs.
                        if (!double.TryParse(image[2], out w))
                        { w = double.NaN; }
                        p.ImageWidth = w;

                        double h;
                        if (!double.TryParse(image[3], out h))
                        { h = double.NaN; }
                        p.ImageHeight = h;

                        p.Type = "Image";
                        p.Text = "";
                        p.Weight = "Normal";
                    }
                    else if (line.StartsWith("B\t"))
                    {
                        p.Type = "Text";
                        p.Weight = "Bold";
                        // Substring(2) drops the "B\t" marker, so "B\tHello" becomes bold text
                        // "Hello".
                        p.Text = line.Substring(2);
                    }
                    else
                    {
                        p.Type = "Text";
                        p.Weight = "Normal";
                        p.Text = line;
                    }
                    yield return p;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Yields a mixed sequence: first the total comment count as a boxed int, then one Comment
        /// per line, then a trailing null. A consumer must check each item's type.
        /// </summary>
        IEnumerable<object> GetComments(WebResponse response)
        {
            using (var reader = new StreamReader(new Ionic.Zlib.GZipStream(response.GetResponseStream(), Ionic.Zlib.CompressionMode.Decompress)))
            {
                var line = reader.ReadLine();//count
                // int.Parse throws when the first line is not a number, which ends the sequence
                // before any comment is yielded.
                var total = int.Parse(line);
                yield return total;
                while ((line = reader.ReadLine()) != null)
                {
                    // Each line is HTML-decoded before splitting and must hold at least eight
                    // tab-separated fields, in the order assigned below.
                    line = HttpUtility.HtmlDecode(line);
                    var fields = line.Split('\t');
                    // A blank or whitespace-only quote field is stored as null rather than as an
                    // empty string.
                    var comment = new Comment { Id = fields[0], Time = fields[1], From = fields[2], Content = fields[3], Quote = String.IsNullOrWhiteSpace(fields[4]) ? null : fields[4], Up = fields[5], Down = fields[6], Uid = fields[7] };
                    // Each comment gets its own vote commands, which capture that comment instance
                    // so a vote updates the object shown in the list.
                    comment.UpCommand = new DelegateCommand(() => UpComment(comment), () => { return true; });
                    comment.DownCommand = new DelegateCommand(() => DownComment(comment), () => { return true; });
                    yield return comment;
                }
                yield return null;
            }

        }

        /// <summary>
        /// Unlike the two parsers above, this reads the response uncompressed and as one string,
        /// yielded as a single item.
        /// </summary>
        IEnumerable<string> GetResponse(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                var responseString = reader.ReadToEnd();
                yield return responseString;
            }
        }

        /// <summary>
        /// Sends an up vote for comment.Uid and compares the returned number with the current Up
        /// count. If the new count is larger, Up takes it: for example "3" with reply "4" becomes
        /// "4". A reply of "3" or anything unparseable counts as 0, shows the already-voted message
        /// and leaves Up unchanged.
        /// </summary>
        void UpComment(Comment comment)
        {
            IsLoading = true;
            var request = WebRequest.CreateHttp(new Uri(String.Format(CultureInfo.InvariantCulture, "http://www.prirenex.com/Ajax.vote.php?tid={0}&support=1", comment.Uid)));
            request.Method = "GET";
            Observable.FromAsyncPattern<WebResponse>(request.BeginGetResponse, request.EndGetResponse)()
                .Subscribe(response =>
                {
                    // The vote response arrives on a background thread. Parsing is switched to the
                    // dispatcher because it sets IsLoading and may show a MessageBox.
                    Observable.ToObservable(GetResponse(response))
                        .ObserveOnDispatcher()
                        .Subscribe(line =>
                        {
                            IsLoading = false;
                            int newCount = 0; int.TryParse(line, out newCount);
                            int oldCount = 0; int.TryParse(comment.Up, out oldCount);
                            if (newCount > oldCount)
                            {
                                comment.Up = newCount.ToString();
                            }
                            else { MessageBox.Show("你已经投过票了"); }
                        });
                },
                ex => OnVoteFailed(),
                () => { }
                );
        }

        /// <summary>
        /// Works like UpComment but posts an against vote and updates Down.
        /// </summary>
        void DownComment(Comment comment)
        {
            IsLoading = true;
            var request = WebRequest.CreateHttp(new Uri(String.Format(CultureInfo.InvariantCulture, "http://www.prirenex.com/Ajax.vote.php?tid={0}&against=1", comment.Uid)));
            request.Method = "GET";
            Observable.FromAsyncPattern<WebResponse>(request.BeginGetResponse, request.EndGetResponse)()
                .Subscribe(response =>
                {
                    Observable.ToObservable(GetResponse(response))
                        .ObserveOnDispatcher()
                        .Subscribe(line =>
                        {
                            // Replies longer than two characters lose their first two characters
                            // before parsing; a five-character reply keeps its last three. Replies
                            // of two characters or fewer are parsed as they are.
                            if (line.Length > 2) { line = line.Substring(2); }
                            IsLoading = false;
                            int newCount = 0; int.TryParse(line, out newCount);
                            int oldCount = 0; int.TryParse(comment.Down, out oldCount);
                            if (newCount > oldCount)
                            {
                                comment.Down = newCount.ToString();
                            }
                            else { MessageBox.Show("你已经投过票了"); }
                        }
                        );
                },
                ex => OnVoteFailed(),
                () => { }
                );
        }

        /// <summary>
        /// A vote that gets no answer ends the loading and says so on the UI thread.
        /// </summary>
        void OnVoteFailed()
        {
            // The error callback of FromAsyncPattern can run off the UI thread, so the reset and
            // the message are marshalled through the dispatcher.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                IsLoading = false;
                MessageBox.Show("网络连接失败，稍后请重试.");
            });
        }

        #endregion

        /// <summary>
        /// Starts a backward move only from index 1 or above, and only if a view is listening to
        /// BeginTransition.
        /// </summary>
        void PrevItem()
        {
            var oldIndex = this.ArticleListViewModel.SelectedIndex;

            if (oldIndex > 0)
            {
                if (BeginTransition == null) { return; }
                // Setting IsNavigating before raising the event disables both paging commands, so
                // a second tap cannot start another transition while this one runs.
                IsNavigating = true;
                PrevCommand.RaiseCanExecuteChanged();
                NextCommand.RaiseCanExecuteChanged();
                this.BeginTransition(this, new TransitionEventArgs()
                {
                    IsNext = false,
                    Complete = () =>
                    {
                        // IsNavigating is cleared whether or not the move is applied, so the
                        // command refresh below sees navigation as finished.
                        IsNavigating = false;
                        // The move is applied only if nothing changed the selection during the
                        // transition. For example, a transition started at index 3 that still sees
                        // 3 moves to 2 and reloads; if the index changed meanwhile, it is left
                        // alone.
                        if (oldIndex == this.ArticleListViewModel.SelectedIndex)
                        {
                            this.ArticleListViewModel.SelectedIndex--;
                            HotCommentsLoaded = false;
                            AllCommentsLoaded = false;
                            RequestContent();
                        }
                        PrevCommand.RaiseCanExecuteChanged();
                        NextCommand.RaiseCanExecuteChanged();
                    }
                });
            }

        }

        /// <summary>
        /// With 10 real items, index 8 returns true and index 9 returns false.
        /// </summary>
        bool HasNext()
        {
            return this.ArticleListViewModel.SelectedIndex < ArticleListViewModel.Items.RealItems.Count - 1;
        }

        void NextItem()
        {
            var oldIndex = this.ArticleListViewModel.SelectedIndex;
            // The forward move is bounded by RealItems. Items may hold fewer entries, and the next
            // check covers that case.
            if (oldIndex < ArticleListViewModel.Items.RealItems.Count - 1)
            {
                // When the current index is the last entry of Items but RealItems has more,
                // Items.More() is called before the transition. For example, with Items at 10,
                // RealItems at 25 and index 9, More runs so that index 10 can be selected once
                // Complete fires.
                if (oldIndex >= ArticleListViewModel.Items.Count - 1)
                {
                    this.ArticleListViewModel.Items.More();
                }
                if (BeginTransition == null) { return; }
                IsNavigating = true;
                PrevCommand.RaiseCanExecuteChanged();
                NextCommand.RaiseCanExecuteChanged();
                this.BeginTransition(this, new TransitionEventArgs()
                {
                    IsNext = true,
                    Complete = () =>
                    {
                        IsNavigating = false;
                        // As in PrevItem, the increment happens only if the selection still equals
                        // oldIndex when the view reports the transition finished.
                        if (oldIndex == this.ArticleListViewModel.SelectedIndex)
                        {
                            this.ArticleListViewModel.SelectedIndex++;
                            HotCommentsLoaded = false;
                            AllCommentsLoaded = false;
                            RequestContent();
                        }
                        PrevCommand.RaiseCanExecuteChanged();
                        NextCommand.RaiseCanExecuteChanged();
                    }
                });
            }

        }

        public override void IsBeingDeactivated()
        {
            base.IsBeingDeactivated();
        }

        /// <summary>
        /// Sealed and empty: activation does nothing in this view model, and derived classes cannot
        /// override it.
        /// </summary>
        public sealed override void IsBeingActivated()
        {

        }

        /// <summary>
        /// Called from outside the class to load the next page of the full comment list through
        /// LazyCollection.More.
        /// </summary>
        internal void LoadAllComments()
        {
            AllComments.More();
        }

        /// <summary>
        /// Counterpart of LoadAllComments for the hot comment list.
        /// </summary>
        internal void LoadHotComments()
        {
            HotComments.More();
        }
    }
}
