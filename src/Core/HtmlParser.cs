using System;
using System.Collections.ObjectModel;
using System.Linq;
using HtmlAgilityPack;
using ElmeLin.Models;

namespace ElmeLin.Core
{
    public class HtmlParser
    {
        public static ObservableCollection<Article> ParseArticles(HtmlDocumentLoadCompleted e)
        {
            ObservableCollection<Article> articles = new ObservableCollection<Article>();
            HtmlNode articlesNode = e.Document.GetElementbyId("ADcon0");
            // The list is looked up under two ids in turn. The document must contain one of them,
            // because the loop uses the node without checking it again.
            if (articlesNode == null) articlesNode = e.Document.GetElementbyId("newsLists");
            // The class attribute must equal "newslist" exactly, so a div that carries extra
            // classes is not picked up.
            foreach (var node in articlesNode.Elements("div").Where(d => d.Attributes["class"] != null && d.Attributes["class"].Value == "newslist"))
            {
                Article article = new Article();
                article.Title = node.Element("dl").Element("dt").InnerText;
                article.Page = node.Element("dl").Element("dt").Element("a").Attributes["href"].Value;
                if (!article.Page.StartsWith("http://"))
                {
                    article.Page = "http://www.prirenex.com"+article.Page;
                }
                article.Author = node.Element("dl").Element("dd").InnerText;
                if (article.Author.Contains("|"))
                {
                    // Cuts the text just after the read marker. For "abc 5阅读 | more" the marker
                    // starts at index 5, so Substring(0, 8) keeps "abc 5阅读 ".
                    article.Author = article.Author.Substring(0,article.Author.IndexOf("阅读 |")+3);
                }
                // The last dd holds the topic link: its image gives the topic name (alt) and the
                // icon (src), and its span gives the summary.
                article.Topic = node.Element("dl").Elements("dd").Last().Element("a").Element("img").Attributes["alt"].Value;
                article.TopicPage = node.Element("dl").Elements("dd").Last().Element("a").Attributes["href"].Value;
                if (!article.TopicPage.StartsWith("http://"))
                {
                    article.TopicPage = "http://www.prirenex.com" + article.TopicPage;
                }
                article.TopicImage = node.Element("dl").Elements("dd").Last().Element("a").Element("img").Attributes["src"].Value;
                article.Desc = node.Element("dl").Elements("dd").Last().Element("span").InnerText;
                articles.Add(article);
            }
            return articles;
        }

        public static ObservableCollection<Article> ParseRecommendArticles(HtmlDocumentLoadCompleted e)
        {
            ObservableCollection<Article> recommendArticles = new ObservableCollection<Article>();
            HtmlNode recommendArticlesNode = e.Document.GetElementbyId("ERBox");
            Article article;

            foreach (var node in recommendArticlesNode.Elements("dl"))
            {
                article = new Article();
                article.Title = node.Element("dt").Element("a").InnerText;
                article.Page = node.Element("dt").Element("a").Attributes["href"].Value;
                if (!article.Page.StartsWith("http://"))
                {
                    article.Page = "http://www.prirenex.com" + article.Page;
                }
                // Line breaks are stripped from the summary. Recommended articles get only a
                // title, page and summary, so their topic fields stay null.
                article.Desc = node.Element("dd").InnerText.Replace("\r\n","");
                recommendArticles.Add(article);
            }
            return recommendArticles;
        }
    }
}
