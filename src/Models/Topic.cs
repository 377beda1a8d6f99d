/*
 * Holds a topic's name, page URL and icon URL, copied from parsed articles.
 */
namespace ElmeLin.Models
{
    public class Topic
    {
        public string Name { get; set; }
        public string Page { get; set; }
        public string Image { get; set; }
    }
}
