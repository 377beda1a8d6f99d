using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Windows;
using ElmeLin.Infrastructure;
using Microsoft.Phone.Reactive;

namespace ElmeLin
{
    public partial class ArticleDetailsViewModel
    {
        /// <summary>
        /// Loads the selected article's paragraphs from the site into Content, caches them, then
        /// loads the comments.
        /// </summary>
        void RequestContentAsync()
        {
            var id = SelectedItem.Id;
            var content = Content;
            var request = _contentRequest = WebRequest.CreateHttp(new Uri(String.Format(CultureInfo.InvariantCulture, ServiceAddress.Content, id)));
            Observable.FromAsyncPattern<WebResponse>(request.BeginGetResponse, request.EndGetResponse)().Subscribe(response =>
                Observable.ToObservable(GetParagraphs(response)).ObserveOnDispatcher().Subscribe(paragraph =>
                {
                    // GetParagraphs ends with null once every paragraph is read.
                    if (paragraph != null)
                    {
                        content.Add(paragraph);
                        return;
                    }
                    IsLoading = false;
                    StorageHelper.SetItemContentCache(id, content);
                    RequestAllComments();
                }, OnRequestFailed),
                OnRequestFailed);
        }

        /// <summary>
        /// Loads the hot and the all comments of the selected article, each with its count; they
        /// show as their pivot items are selected.
        /// </summary>
        void RequestAllComments()
        {
            var id = SelectedItem.Id;
            _hotCommentsRequest = RequestComments(ServiceAddress.HotComments, id, HotComments, count => HotCommentsCount = count, () => HotCommentsLoaded = true);
            _allCommentsRequest = RequestComments(ServiceAddress.Comments, id, AllComments, count => AllCommentsCount = count, () => AllCommentsLoaded = true);
        }

        HttpWebRequest RequestComments(string address, int id, LazyCollection<Comment> comments, Action<int> setCount, Action setLoaded)
        {
            comments.ClearAll();
            var request = WebRequest.CreateHttp(new Uri(String.Format(CultureInfo.InvariantCulture, address, id)));
            Observable.FromAsyncPattern<WebResponse>(request.BeginGetResponse, request.EndGetResponse)().Subscribe(response =>
                Observable.ToObservable(GetAllComments(response)).ObserveOnDispatcher().Subscribe(item =>
                {
                    // GetAllComments gives the count first, then the comments, then null.
                    if (item is int)
                    {
                        setCount((int)item);
                    }
                    else if (item != null)
                    {
                        comments.AddItem((Comment)item);
                    }
                    else
                    {
                        setLoaded();
                    }
                }, OnRequestFailed),
                OnRequestFailed);
            return request;
        }

        void OnRequestFailed(Exception ex)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                IsLoading = false;
                HasError = true;
            });
        }
    }
}
