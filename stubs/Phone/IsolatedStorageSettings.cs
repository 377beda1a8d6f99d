// Stand-in for the phone's IsolatedStorageSettings: the application's settings, kept in a file of its
// isolated store.
using System.Runtime.Serialization;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        static readonly DataContractSerializer Serializer = new(typeof(Dictionary<string, object>));
        static readonly Lazy<IsolatedStorageSettings> application = new(() => new IsolatedStorageSettings());
        readonly Dictionary<string, object> values = new();

        IsolatedStorageSettings()
        {
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(FileName)) return;
            using var stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read);
            values = (Dictionary<string, object>)Serializer.ReadObject(stream);
        }

        public static IsolatedStorageSettings ApplicationSettings => application.Value;

        public object this[string key]
        {
            get { lock (values) return values[key]; }
            set { lock (values) values[key] = value; }
        }

        public bool Contains(string key)
        {
            lock (values) return values.ContainsKey(key);
        }

        /// <summary>
        /// Values reach the file only when Save is called here, whereas the phone also saves the
        /// application settings as the app closes.
        /// </summary>
        public void Save()
        {
            lock (values)
            {
                using var store = IsolatedStorageFile.GetUserStoreForApplication();
                using var stream = store.OpenFile(FileName, FileMode.Create, FileAccess.Write);
                Serializer.WriteObject(stream, values);
            }
        }
    }
}
