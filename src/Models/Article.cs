namespace ElmeLin.Models
{
    /// <summary>
    /// Plain data holder filled by HtmlParser; recommended articles set only Title, Page and Desc,
    /// leaving the topic fields null.
    /// </summary>
    public class Article
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }
        
        /// <summary>
        /// 页面地址
        /// </summary>
        public string Page { get; set; }
        
        /// <summary>
        /// 作者和阅读次数
        /// </summary>
        public string Author { get; set; }
        
        /// <summary>
        /// 摘要
        /// </summary>
        public string Desc { get; set; }
        
        /// <summary>
        /// 正文
        /// </summary>
        public string Content { get; set; }
        
        /// <summary>
        /// 话题
        /// </summary>
        public string Topic { get; set; }
        
        /// <summary>
        /// 话题页面地址
        /// </summary>
        public string TopicPage { get; set; }
        
        /// <summary>
        /// 话题图标地址
        /// </summary>
        public string TopicImage { get; set; }
    }
}
