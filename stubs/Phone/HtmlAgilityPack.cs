// Stand-in for the members that HtmlAgilityPack's phone build adds to the served package: HtmlWeb.LoadAsync with
// its LoadCompleted event (C# 14 extension members), raised on the UI thread with the document or the error.
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;

namespace HtmlAgilityPack
{
    /// <summary>
    /// Fetches the page off the UI thread, decodes it with the given encoding, then hands the
    /// document or the exception to LoadCompleted on the UI thread.
    /// </summary>
    public class HtmlDocumentLoadCompleted(HtmlDocument document, Exception error) : EventArgs
    {
        public HtmlDocument Document { get; } = document;
        public Exception Error { get; } = error;
    }

    public static class HtmlWebPhoneExtensions
    {
        static readonly ConditionalWeakTable<HtmlWeb, EventHandler<HtmlDocumentLoadCompleted>> loadCompleted = new();

        extension(HtmlWeb web)
        {
            public EventHandler<HtmlDocumentLoadCompleted> LoadCompleted
            {
                get => loadCompleted.TryGetValue(web, out var handler) ? handler : null;
                set => loadCompleted.AddOrUpdate(web, value);
            }

            public void LoadAsync(string url, Encoding encoding) => Task.Run(async () =>
            {
                HtmlDocumentLoadCompleted result;
                try
                {
                    using var client = new HttpClient();
                    var document = new HtmlDocument();
                    document.LoadHtml(encoding.GetString(await client.GetByteArrayAsync(url)));
                    result = new HtmlDocumentLoadCompleted(document, null);
                }
                catch (Exception ex)
                {
                    result = new HtmlDocumentLoadCompleted(null, ex);
                }
                Deployment.Current.Dispatcher.BeginInvoke(() => web.LoadCompleted?.Invoke(web, result));
            });
        }
    }
}
