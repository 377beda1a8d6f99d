using System;
using System.Globalization;
using System.IO;
using System.Net;
using Microsoft.Phone.Reactive;

namespace ElmeLin
{
    /// <summary>
    /// Form posts to the site; each gives the answer's text, or the error.
    /// </summary>
    public static class HttpClient
    {
        /// <summary>
        /// Posts a comment of article sid with the captcha code valimg. The values are written as
        /// given: the caller has already escaped them.
        /// </summary>
        public static IObservable<string> PostCode(HttpWebRequest request, string sid, string valimg, string yourname, string content, string subject, string homepage, string email)
        {
            return Post(request, string.Format(CultureInfo.InvariantCulture,
                "sid={0}&valimg={1}&yourname={2}&content={3}&subject={4}&homepage={5}&email={6}",
                sid, valimg, yourname, content, subject, homepage, email));
        }

        internal static IObservable<string> Post(HttpWebRequest request, string body)
        {
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            return Observable.FromAsyncPattern<Stream>(request.BeginGetRequestStream, request.EndGetRequestStream)()
                .SelectMany(stream =>
                {
                    using (var writer = new StreamWriter(stream))
                    {
                        writer.Write(body);
                    }
                    return Observable.FromAsyncPattern<WebResponse>(request.BeginGetResponse, request.EndGetResponse)();
                })
                .Select(response =>
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        return reader.ReadToEnd();
                    }
                });
        }
    }
}
