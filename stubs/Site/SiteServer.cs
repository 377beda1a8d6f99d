// Stand-in for the news site www.prirenex.com and the Weibo API (api.t.sina.com.cn), for local runs and tests.
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace ElmeLin.Site;

public sealed class SiteServer : IDisposable
{
    static readonly Encoding Utf8 = new UTF8Encoding(false), Gb;
    static readonly int[] Font = { 0x7b6f, 0x2c97, 0x73e7, 0x73cf, 0x5bc9, 0x79cf, 0x79ef, 0x7292, 0x7bef, 0x7bcf };
    static readonly JsonSerializerOptions JsonOpts = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly (int, string, byte[]) NotFound = (404, "text/plain", Utf8.GetBytes("Not Found"));
    static SiteServer()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Gb = Encoding.GetEncoding("gb2312");
    }

    readonly WebApplication app;
    readonly object gate = new();
    readonly Dictionary<string, string> sessions = new();
    readonly HashSet<string> votes = new();
    bool disposed;

    public int Port { get; }
    public SiteData Data { get; }
    public string LastCaptcha { get; private set; }

    public static SiteServer Start(int port = 0) => new(port);

    SiteServer(int port)
    {
        Data = SiteData.Load();
        var b = WebApplication.CreateEmptyBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        b.Logging.ClearProviders();
        b.WebHost.UseKestrelCore().ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
        app = b.Build();
        app.Run(Handle);
        app.StartAsync().GetAwaiter().GetResult();
        Port = new Uri(app.Urls.First()).Port;
    }

    public void Dispose()
    {
        if (disposed) return;
        disposed = true;
        app.StopAsync().GetAwaiter().GetResult();
        app.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    async Task Handle(HttpContext c)
    {
        var q = c.Request;
        var p = q.Path.Value ?? "";
        Console.WriteLine($"{q.Method} {q.Host}{p}{q.QueryString}");
        bool post = HttpMethods.IsPost(q.Method);
        string body = null;
        IFormCollection form = null;
        if (post && p == "/Ajax.comment.php") body = await new StreamReader(q.Body, Utf8).ReadToEndAsync();
        if (post && p == "/statuses/update.json" && q.HasFormContentType) form = await q.ReadFormAsync();
        (int, string, byte[]) r;
        lock (gate) r = Route(c, p, post, body, form);
        c.Response.StatusCode = r.Item1;
        c.Response.ContentType = r.Item2;
        c.Response.ContentLength = r.Item3.Length;
        await c.Response.Body.WriteAsync(r.Item3);
    }

    (int, string, byte[]) Route(HttpContext c, string p, bool post, string body, IFormCollection form)
    {
        var q = c.Request.Query;
        int.TryParse(q["id"], out var id);
        Match m;
        switch (p)
        {
            case "/wp/list.php":
                return Gz(Data.Articles.Count + "\n" + string.Concat(Sorted().Select(a => $"{a.Id}\t{a.Title}\t{a.Date}\t{a.Reads}\t{a.Comments.Count}\n")));
            case "/wp/content.php":
                var a = Find(id);
                return a == null ? NotFound : Gz(a.Title + "\n" + string.Concat(a.Paragraphs.Select(x => x + "\n")));
            case "/wp/comments.php":
            case "/wp/hotcomments.php":
                a = Find(id);
                if (a == null) return NotFound;
                var cs = p == "/wp/comments.php" ? a.Comments.OrderBy(x => x.Id).ToList()
                    : a.Comments.Where(x => x.Up >= 1).OrderByDescending(x => x.Up).ThenBy(x => x.Id).Take(10).ToList();
                return Gz(cs.Count + "\n" + string.Concat(cs.Select(x =>
                    string.Join("\t", new object[] { x.Id, x.Time, x.From, x.Content, x.Quote, x.Up, x.Down, x.Uid }.Select(v => Field(v?.ToString()))) + "\n")));
            case "/Ajax.vote.php":
                return Vote(c, q);
            case "/validate1.php":
                return Captcha(c);
            case "/Ajax.comment.php" when post:
                return Txt(PostComment(c, body));
            case "/statuses/update.json" when post:
                return Weibo(c, form);
            case "/":
                var rec = Data.Recommended.Select(Find).Where(x => x != null).Select(x =>
                {
                    var s = x.Summary; int h = s.Length / 2;
                    return $"<dl><dt><a href=\"/articles/{x.Id}.htm\">{E(x.Title)}</a></dt><dd>{E(s[..h])}\r\n{E(s[h..])}</dd></dl>\r\n";
                });
                return Html("科技新闻", "<div id=\"ADcon0\">\r\n" + string.Concat(Sorted().Take(10).Select(Entry)) + "</div>\r\n<div id=\"ERBox\">\r\n" + string.Concat(rec) + "</div>");
        }
        if ((m = Regex.Match(p, @"^/topics/(\d+)\.htm$")).Success)
        {
            var t = Data.Topics.Find(x => x.Id.ToString() == m.Groups[1].Value);
            return t == null ? NotFound : Html(t.Name, "<div id=\"newsLists\">\r\n" + string.Concat(Sorted().Where(x => x.TopicId == t.Id).Select(Entry)) + "</div>");
        }
        if ((m = Regex.Match(p, @"^/articles/(\d+)\.htm$")).Success)
        {
            var a = Find(int.Parse(m.Groups[1].Value));
            if (a == null) return NotFound;
            var ps = a.Paragraphs.Where(x => !x.StartsWith("I\t")).Select(x => $"<p>{E(x.StartsWith("B\t") ? x[2..] : x)}\r\n</p>\r\n").ToList();
            if (ps.Count > 0) ps.Insert(1, "<p>&nbsp;\r\n</p>\r\n");
            if (ps.Count > 0) ps[^1] = ps[^1].Replace("\r\n</p>", "</p>");
            return Html(a.Title, $"<h1>{E(a.Title)}</h1>\r\n<div id=\"news_content\">\r\n{string.Concat(ps)}</div>");
        }
        if (p.StartsWith("/images/")) return Picture(p);
        return NotFound;
    }

    Article Find(int id) => Data.Articles.Find(a => a.Id == id);
    IEnumerable<Article> Sorted() => Data.Articles.OrderByDescending(a => a.Id);
    static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    static string E(string s) => WebUtility.HtmlEncode(s ?? "");
    static string Field(string s) => E((s ?? "").Replace("\r", "").Replace("\t", " ")).Replace("\n", "&#10;");
    static (int, string, byte[]) Txt(string s) => (200, "text/plain; charset=utf-8", Utf8.GetBytes(s));
    static (int, string, byte[]) Json(int code, object o) => (code, "application/json; charset=utf-8", JsonSerializer.SerializeToUtf8Bytes(o, JsonOpts));

    static (int, string, byte[]) Gz(string s)
    {
        var ms = new MemoryStream();
        using (var z = new GZipStream(ms, CompressionLevel.Optimal)) z.Write(Utf8.GetBytes(s));
        return (200, "application/octet-stream", ms.ToArray());
    }

    static (int, string, byte[]) Html(string title, string body) => (200, "text/html; charset=gb2312", Gb.GetBytes(
        "<!DOCTYPE html>\r\n<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=gb2312\" />" +
        $"<title>{E(title)}</title></head>\r\n<body>\r\n{body}\r\n</body></html>"));

    string Entry(Article a)
    {
        var t = Data.Topics.Find(x => x.Id == a.TopicId) ?? new Topic();
        return $"<div class=\"newslist\"><dl><dt><a href=\"/articles/{a.Id}.htm\">{E(a.Title)}</a></dt>" +
            $"<dd>{E(a.Author)} 发表于 {E(a.Date)} | {a.Reads}次阅读 | {a.Comments.Count}条评论</dd>" +
            $"<dd><a href=\"/topics/{a.TopicId}.htm\"><img src=\"http://www.prirenex.com/images/topics/{E(t.Image)}\" alt=\"{E(t.Name)}\" /></a>" +
            $"<span>{E(a.Summary)}</span></dd></dl></div>\r\n";
    }

    (int, string, byte[]) Vote(HttpContext c, IQueryCollection q)
    {
        int.TryParse(q["tid"], out var uid);
        bool against = q.ContainsKey("against");
        var cm = Data.Articles.SelectMany(a => a.Comments).FirstOrDefault(x => x.Uid == uid);
        if (cm != null && votes.Add(c.Connection.RemoteIpAddress + "/" + uid))
            if (against) cm.Down++; else cm.Up++;
        int n = cm == null ? 0 : against ? cm.Down : cm.Up;
        return Txt((against ? "OK" : "") + n);
    }

    (int, string, byte[]) Captcha(HttpContext c)
    {
        var sid = c.Request.Cookies["PHPSESSID"];
        if (string.IsNullOrEmpty(sid))
        {
            sid = Guid.NewGuid().ToString("N");
            c.Response.Cookies.Append("PHPSESSID", sid);
        }
        var code = Random.Shared.Next(10000).ToString("D4");
        sessions[sid] = LastCaptcha = code;
        Console.WriteLine("captcha " + code);
        using var img = new Image<Rgba32>(60, 20, new Rgba32(255, 255, 255));
        for (int d = 0; d < 4; d++)
            for (int bit = 0; bit < 15; bit++)
                if ((Font[code[d] - '0'] >> (14 - bit) & 1) != 0)
                    for (int k = 0; k < 9; k++)
                        img[7 + d * 12 + bit % 3 * 3 + k % 3, 2 + bit / 3 * 3 + k / 3] = new Rgba32(0, 0, 0);
        var ms = new MemoryStream();
        img.SaveAsGif(ms);
        return (200, "image/gif", ms.ToArray());
    }

    string PostComment(HttpContext c, string body)
    {
        var f = new Dictionary<string, string>();
        foreach (var kv in (body ?? "").Split('&'))
        {
            int i = kv.IndexOf('=');
            if (i > 0) f[kv[..i]] = Unescape(kv[(i + 1)..]);
        }
        var sid = c.Request.Cookies["PHPSESSID"];
        if (sid == null || !sessions.TryGetValue(sid, out var code) || code != f.GetValueOrDefault("valimg")) return "2";
        int.TryParse(f.GetValueOrDefault("sid"), out var aid);
        var a = Find(aid);
        if (a == null) return "3";
        var text = f.GetValueOrDefault("content");
        if (string.IsNullOrWhiteSpace(text)) return "4";
        sessions.Remove(sid);
        var name = f.GetValueOrDefault("yourname");
        a.Comments.Add(new Comment
        {
            Id = a.Comments.Select(x => x.Id).DefaultIfEmpty(0).Max() + 1,
            Uid = Data.Articles.SelectMany(x => x.Comments).Select(x => x.Uid).DefaultIfEmpty(5000).Max() + 1,
            Time = Now(),
            From = string.IsNullOrWhiteSpace(name) ? "匿名用户" : name,
            Content = text,
        });
        return "5";
    }

    static string Unescape(string s)
    {
        s = Regex.Replace(s, "%u([0-9A-Fa-f]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        return Uri.UnescapeDataString(s.Replace('+', ' '));
    }

    (int, string, byte[]) Weibo(HttpContext c, IFormCollection form)
    {
        string auth = c.Request.Headers.Authorization, user = null, pw = null;
        if (auth != null && auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                var s = Utf8.GetString(Convert.FromBase64String(auth[6..].Trim()));
                int i = s.IndexOf(':');
                if (i >= 0) (user, pw) = (s[..i], s[(i + 1)..]);
            }
            catch (FormatException) { }
        }
        if (user == null || !Data.Users.Any(u => u.Name == user && u.Password == pw))
            return Json(401, new { error = "40302:Error: auth faild!", error_code = 401, request = "/statuses/update.json" });
        string text = form?["status"];
        if (string.IsNullOrWhiteSpace(text))
            return Json(400, new { error = "40012:Error: content is null!", error_code = 400, request = "/statuses/update.json" });
        var st = new Status { Id = Data.Statuses.Count + 1, User = user, Text = text, Time = Now() };
        Data.Statuses.Add(st);
        return Json(200, new { id = st.Id, text, created_at = st.Time, user = new { screen_name = user } });
    }

    static (int, string, byte[]) Picture(string p)
    {
        var ext = Path.GetExtension(p).ToLowerInvariant();
        using var img = new Image<Rgba32>(40, 30);
        for (int y = 0; y < 30; y++)
            for (int x = 0; x < 40; x++) img[x, y] = new Rgba32((byte)(x * 6), (byte)(y * 8), 160);
        var ms = new MemoryStream();
        if (ext == ".gif") img.SaveAsGif(ms);
        else if (ext is ".jpg" or ".jpeg") img.SaveAsJpeg(ms);
        else img.SaveAsPng(ms);
        return (200, ext == ".gif" ? "image/gif" : ext is ".jpg" or ".jpeg" ? "image/jpeg" : "image/png", ms.ToArray());
    }
}
