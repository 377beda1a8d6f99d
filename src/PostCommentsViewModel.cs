/*
 * Builds and sends a reply comment on the article selected in an ArticleListViewModel. On
 * construction it sets up PostCommand and starts GetImg, which downloads a GIF verification image
 * over a shared CookieContainer and decodes it into ValidateImage. User input flows through
 * notifying properties whose setters requery PostCommand, so the command is enabled only with a
 * four-digit code, non-blank comment text and no post in flight. PostComments encodes the text
 * fields with GetUnicode and posts them through HttpClient.PostCode with the same cookies. It
 * handles the reply on the dispatcher, going back on success or clearing IsLoading on failure.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using ElmeLin.ViewModels;
using ImageTools;
using ImageTools.IO.Gif;
using Microsoft.Phone.Reactive;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.WindowsPhone;

namespace ElmeLin
{
    public class PostCommentsViewModel : ViewModel
    {
        public ArticleListViewModel ArticleListViewModel { get; set; }

        public PostCommentsViewModel(ArticleListViewModel listViewModel, INavigationService navigationService)
            : base(navigationService)
        {
            ArticleListViewModel = listViewModel;

            // PostCommand must exist before Title is assigned below, because every setter calls
            // PostCommand.RaiseCanExecuteChanged. The Title line also needs
            // ArticleListViewModel.SelectedItem to be non-null.
            PostCommand = new DelegateCommand(() => PostComments(), () => !IsLoading && HasValidate && HasComments);
            GetImg();

            Title = "Re: " + ArticleListViewModel.SelectedItem.Title;
            UserName = "匿名用户";
            Homepage = "";
        }

        /// <summary>
        /// The image request and the post both use this one container, so cookies set by the image
        /// response go out with the comment.
        /// </summary>
        private CookieContainer cookie = new CookieContainer();
        private ExtendedImage _validateImage;

        public bool HasValidate
        {
            get
            {
                // Requires exactly four digits and nothing else: "1234" passes, while "123" and
                // "12a4" fail.
                return !string.IsNullOrEmpty(Validate)
                    && new Regex("^\\d\\d\\d\\d$").IsMatch(Validate);
            }
            
        }

        public bool HasComments
        {
            get
            {
                // Whitespace-only text counts as empty, so "   " keeps the command disabled.
                return !string.IsNullOrWhiteSpace(Comments);
            }
        }

        private string _validate, _comments,
            _title, _userName
            ,_email ,_homepage;

        public string Validate
        {
            get
            {
                return _validate;
            }
            set
            {
                // Only a real change raises notifications, and each change also makes PostCommand
                // re-evaluate HasValidate and HasComments.
                if (value != _validate)
                {
                    _validate = value;
                    RaisePropertyChanged(() => Validate);
                    PostCommand.RaiseCanExecuteChanged();
                }
            }
        }
        public string Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                if (value != _comments)
                {
                    _comments = value;
                    RaisePropertyChanged(() => Comments);
                    PostCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (value != _title)
                {
                    _title = value;
                    RaisePropertyChanged(() => Title);
                    PostCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                if (value != _userName)
                {
                    _userName = value;
                    RaisePropertyChanged(() => UserName);
                    PostCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                if (value != _email)
                {
                    _email = value;
                    RaisePropertyChanged(() => Email);
                    PostCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string Homepage
        {
            get
            {
                return _homepage;
            }
            set
            {
                if (value != _homepage)
                {
                    _homepage = value;
                    RaisePropertyChanged(() => Homepage);
                    PostCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public ExtendedImage ValidateImage
        {
            get
            {
                return _validateImage;
            }
            set
            {
                if (value != _validateImage)
                {
                    _validateImage = value;
                    RaisePropertyChanged(() => ValidateImage);
                }
            }
        }

        internal CookieContainer Cookie
        {
            get { return cookie; }
        }

        private bool _isLoading;
        /// <summary>
        /// While this is true the command's can-execute check fails, so a bound button can't start
        /// another post.
        /// </summary>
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
                    RaisePropertyChanged(() => IsLoading);
                    PostCommand.RaiseCanExecuteChanged();
                }
            }
        }


        public override void IsBeingActivated()
        {
            
        }


        public DelegateCommand PostCommand { get; set; }

        private void PostComments()
        {
            // The random number gives each request URL a different query string.
            HttpWebRequest request = WebRequest.CreateHttp(new Uri(string.Format("http://www.prirenex.com/Ajax.comment.php?ver=new&randnum={0}", new Random().NextDouble())));
            request.CookieContainer = cookie;
            // Arguments go in the order article id, code, name, comment, title, homepage, email.
            // Every one except the id and the code passes through GetUnicode first.
            IObservable<string> observable = HttpClient.PostCode(request,
                ArticleListViewModel.SelectedItem.Id.ToString(),
                Validate, GetUnicode(UserName), GetUnicode(Comments)
                , GetUnicode(Title), GetUnicode(Homepage), GetUnicode(Email));


            // Both handlers run on the UI thread, so they can show a message box and set bound
            // properties.
            observable.ObserveOnDispatcher()
                .Subscribe((data) =>
                {
                    // A reply starting with "5" counts as success: the page goes back and
                    // IsLoading is left set. Any other reply is shown as the error code and
                    // re-enables the command.
                    if (data.StartsWith("5"))
                    {
                        MessageBox.Show("发送成功");
                        NavigationService.GoBack();
                    }
                    else
                    {
                        MessageBox.Show("发送失败，错误码：" + data);
                        IsLoading = false;
                    }
                },
                    (ex) =>
                    {
                        // A post that gets no answer says so and clears IsLoading, as a refused
                        // one does, so the command is enabled again.
                        OnException(ex);
                    });
            // IsLoading is set after subscribing, and the command stays disabled until a handler
            // clears it.
            IsLoading = true;
        }

        private string GetUnicode(string str)
        {
            // Null becomes an empty string, so an unset optional field such as Email is sent
            // blank.
            if (str == null)
                return string.Empty;

            string s = "";
            foreach (char c in str)
            {
                // Each percent sign becomes a space, and characters with a code below 1000 are
                // copied as they are. Any other character becomes "%u" plus its code in uppercase
                // hex with no padding, e.g. code 20013 (0x4E2D) gives "%u4E2D".
                if (c == '%')
                    s += " ";
                else if (c < 1000)
                    s += c;
                else
                    s += "%u" + string.Format("{0:X}", (int)c);
            }
            return s;        
        }
        
        private void OnComplete(string response)
        {
            MessageBox.Show("发送成功");
            NavigationService.GoBack();
            IsLoading = false;
        }

        private void OnException(Exception e)
        {
            MessageBox.Show("发送失败");
            IsLoading = false;
        }

        /// <summary>
        /// 获取验证码
        /// </summary>
        private void GetImg()
        {
            HttpWebRequest request = WebRequest.CreateHttp(
                new Uri("http://www.prirenex.com/validate1.php?" + new Random().NextDouble()));

            request.Method = "GET";
            request.CookieContainer = Cookie;
            // The callback runs off the UI thread; ValidateImage is assigned on the dispatcher.
            request.BeginGetResponse(
                (ac) =>
                {
                    MemoryStream ms = new MemoryStream();
                    Stream s;
                    try
                    {
                        s = request.EndGetResponse(ac).GetResponseStream();
                    }
                    catch (WebException)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => MessageBox.Show("网络连接失败，稍后请重试."));
                        return;
                    }
                    // Copies the response in 1024-byte blocks until Read returns zero, so the
                    // whole image is buffered before decoding.
                    using (BinaryReader b = new BinaryReader(s))
                    {
                        byte[] data = new byte[1024];
                        while (true)
                        {
                            int len = b.Read(data, 0, data.Length);
                            if (len == 0)
                                break;
                            ms.Write(data, 0, len);
                        }
                    }
                    // The writes leave the buffer positioned at its end, so it must be rewound or
                    // the decoder would start reading there.
                    ms.Seek(0, SeekOrigin.Begin);
                    // Registers the GIF decoder with ImageTools before decoding, which happens on
                    // every image download.
                    ImageTools.IO.Decoders.AddDecoder<GifDecoder>();
                    ExtendedImage image = new ExtendedImage();
                    GifDecoder decoder = new GifDecoder();
                    decoder.Decode(image, ms);
                    Deployment.Current.Dispatcher.BeginInvoke(() => ValidateImage = image);
                }, request);
        }
    }
}
