/*
 * Reads and writes the app's settings by key through one IsolatedStorageHelper, each getter giving
 * null or a fixed default when nothing usable is stored. It also caches an article's paragraphs as
 * an XML file named by its id. The cache is written with the same serializer it is read with.
 * CleanStorage drops every file whose id the given list does not hold, keeping the cache in step
 * with the list.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml.Serialization;
using ElmeLin.Infrastructure;
using ElmeLin.Phone;

namespace ElmeLin
{
    /// <summary>
    /// The stored settings, through IsolatedStorageHelper, and the cache of article contents, one
    /// file an article in the isolated store.
    /// </summary>
    public static class StorageHelper
    {
        private const string CacheDirectory = "ContentCache";
        private static readonly IsolatedStorageHelper Storage = new IsolatedStorageHelper();
        private static readonly XmlSerializer ParagraphsSerializer = new XmlSerializer(typeof(List<Paragraph>));

        public static string GetFont()
        {
            return Storage.GetSetting("Font") as string;
        }

        public static void SetFont(string font)
        {
            Storage.SetSetting("Font", font);
        }

        public static double GetFontSize()
        {
            // A missing setting, or one stored as another type, fails the as-cast and gives 24.
            return Storage.GetSetting("FontSize") as double? ?? 24;
        }

        public static void SetFontSize(double size)
        {
            Storage.SetSetting("FontSize", size);
        }

        public static string GetTheme()
        {
            return Storage.GetSetting("Theme") as string;
        }

        public static void SetTheme(string name)
        {
            Storage.SetSetting("Theme", name);
        }

        public static bool GetShowImage()
        {
            // Images show unless false was stored.
            return Storage.GetSetting("ShowImage") as bool? ?? true;
        }

        public static void SetShowImage(bool showImage)
        {
            Storage.SetSetting("ShowImage", showImage);
        }

        public static string GetUsername()
        {
            return Storage.GetSetting("Username") as string;
        }

        public static void SetUsername(string username)
        {
            Storage.SetSetting("Username", username);
        }

        public static string GetPassword()
        {
            return Storage.GetSetting("Password") as string;
        }

        public static void SetPassword(string password)
        {
            Storage.SetSetting("Password", password);
        }

        private static string CacheFile(int id)
        {
            // Id 42 gives ContentCache/42.xml; CleanStorage matches on the 42.xml part.
            return CacheDirectory + "/" + id + ".xml";
        }

        /// <summary>
        /// The cached paragraphs of an article, or none when it is not cached.
        /// </summary>
        public static IEnumerable<Paragraph> TryGetItemContentCache(int id)
        {
            if (!Storage.FileExists(CacheFile(id)))
            {
                // An article never cached gives an empty sequence rather than null, so callers can
                // enumerate the result at once.
                return new Paragraph[0];
            }
            using (var reader = new StreamReader(IsolatedStorageFile.GetUserStoreForApplication().OpenFile(CacheFile(id), FileMode.Open, FileAccess.Read)))
            {
                // Deserialize reads the whole list before the reader is disposed, so the returned
                // list does not need the file to stay open.
                return (List<Paragraph>)ParagraphsSerializer.Deserialize(reader);
            }
        }

        public static void SetItemContentCache(int id, IEnumerable<Paragraph> paragraphs)
        {
            var writer = new StringWriter();
            // ToList turns whatever sequence is passed into the List<Paragraph> the serializer was
            // built for; XmlSerializer refuses an object of another type.
            ParagraphsSerializer.Serialize(writer, paragraphs.ToList());
            // The directory has to exist before a file can be made inside it.
            Storage.CreateDirectory(CacheDirectory);
            Storage.CreateFileWithContent(CacheFile(id), writer.ToString(), true);
        }

        /// <summary>
        /// Deletes the cached contents of the articles that the list no longer holds.
        /// </summary>
        public static void CleanStorage(LazyCollection<ArticleViewModel> items)
        {
            if (!Storage.DirectoryExists(CacheDirectory))
            {
                return;
            }
            // GetFileNames gives bare names without the directory, so the kept set holds that same
            // form, such as 42.xml.
            var listed = new HashSet<string>(items.RealItems.Select(item => item.Id + ".xml"));
            foreach (var name in IsolatedStorageFile.GetUserStoreForApplication().GetFileNames(CacheDirectory + "/*"))
            {
                if (!listed.Contains(name))
                {
                    Storage.DeleteFile(CacheDirectory + "/" + name);
                }
            }
        }
    }
}
