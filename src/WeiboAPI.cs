using System;
using System.Net;
using System.Text;

namespace ElmeLin
{
    /// <summary>
    /// The Weibo calls the share page makes.
    /// </summary>
    public static class WeiboAPI
    {
        public const string UpdateAddress = "http://api.t.sina.com.cn/statuses/update.json";

        /// <summary>
        /// Posts a status as the given user; gives the stored status as JSON, or the error (a wrong
        /// user name or password is refused).
        /// </summary>
        public static IObservable<string> UpdateStatus(string username, string password, string status)
        {
            var request = WebRequest.CreateHttp(new Uri(UpdateAddress));
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            return HttpClient.Post(request, "status=" + Uri.EscapeDataString(status ?? string.Empty));
        }
    }
}
