using System;
using System.Collections.Generic;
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
            _contentRequest = Request(ServiceAddress.Content, id, GetParagraphs, paragraph =>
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
            });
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
            return Request(address, id, GetComments, item =>
            {
                // GetComments gives the count first, then the comments, then null.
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
            });
        }

        /// <summary>
        /// Gets the address for the article and hands each item that parse reads from the answer to
        /// onItem on the UI thread.
        /// </summary>
        HttpWebRequest Request<T>(string address, int id, Func<WebResponse, IEnumerable<T>> parse, Action<T> onItem)
        {
            var request = WebRequest.CreateHttp(new Uri(String.Format(CultureInfo.InvariantCulture, address, id)));
            Observable.FromAsyncPattern<WebResponse>(request.BeginGetResponse, request.EndGetResponse)().Subscribe(response =>
                Observable.ToObservable(parse(response)).ObserveOnDispatcher().Subscribe(onItem, OnRequestFailed),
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
