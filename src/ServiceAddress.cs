namespace ElmeLin
{
    /// <summary>
    /// The site's addresses; {0} is the list's time stamp, the article id or the image name.
    /// </summary>
    public static class ServiceAddress
    {
        public const string List = "http://www.prirenex.com/wp/list.php?t={0}";
        public const string Content = "http://www.prirenex.com/wp/content.php?id={0}";
        public const string Comments = "http://www.prirenex.com/wp/comments.php?id={0}";
        public const string HotComments = "http://www.prirenex.com/wp/hotcomments.php?id={0}";
        public const string Img = "http://www.prirenex.com/images/{0}";
    }
}
