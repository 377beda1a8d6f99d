// Stand-in for the news site www.prirenex.com and the Weibo API (api.t.sina.com.cn), for local runs and tests.
using System.Text.Json;

namespace ElmeLin.Site;

public class SiteData
{
    public List<Article> Articles { get; set; } = new();
    public List<Topic> Topics { get; set; } = new();
    public List<int> Recommended { get; set; } = new();
    public List<User> Users { get; set; } = new();
    public List<Status> Statuses { get; set; } = new();

    public static SiteData Load(string path = null) =>
        JsonSerializer.Deserialize<SiteData>(File.ReadAllText(path ?? Path.Combine(AppContext.BaseDirectory, "site-data.json")));
}

public class Article
{
    public int Id { get; set; }
    public string Title { get; set; } = "";
    public string Date { get; set; } = "";
    public int Reads { get; set; }
    public string Author { get; set; } = "";
    public int TopicId { get; set; }
    public string Summary { get; set; } = "";
    public List<string> Paragraphs { get; set; } = new();
    public List<Comment> Comments { get; set; } = new();
}

public class Comment
{
    public int Id { get; set; }
    public int Uid { get; set; }
    public string Time { get; set; } = "";
    public string From { get; set; } = "";
    public string Content { get; set; } = "";
    public string Quote { get; set; } = "";
    public int Up { get; set; }
    public int Down { get; set; }
}

public class Topic
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string Image { get; set; } = "";
}

public class User
{
    public string Name { get; set; }
    public string Password { get; set; }
}

public class Status
{
    public int Id { get; set; }
    public string User { get; set; }
    public string Text { get; set; }
    public string Time { get; set; }
}
