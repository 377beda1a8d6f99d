/*
 * Wraps the application's isolated storage: key-value settings that are saved on every write, plus
 * file and directory helpers that each open the user store afresh.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace ElmeLin.Phone
{
    public class IsolatedStorageHelper
    {
        IsolatedStorageSettings Settings
        {
            get
            {
                // If reading the settings object throws, it is read once more; a second exception
                // reaches the caller.
                try
                {
                    return IsolatedStorageSettings.ApplicationSettings;
                }
                catch
                {
                    return IsolatedStorageSettings.ApplicationSettings;
                }
            }
        }

        public void SetSetting(string key, object value)
        {
            Settings[key] = value;
            // Saving after each assignment persists the value at once.
            Settings.Save();
        }

        public object GetSetting(string key)
        {
            // A missing key returns null, which a caller cannot tell apart from a stored null.
            if (!Settings.Contains(key)) return null;
            return Settings[key];
        }

        #region 存储器相关

        public void CreateFileWithContent(string fileName, string content, bool overwrite)
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            // An existing file is left untouched unless overwrite is true; FileMode.Create then
            // truncates it before the content is written.
            if (isoStore.FileExists(fileName) == false || overwrite == true)
            {
                using (StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream(fileName, FileMode.Create, FileAccess.Write, isoStore)))
                {
                    writer.Write(content);
                    writer.Close();
                }
            }
        }

        public bool FileExists(string fileName)
        {
            var isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            return isoStore.FileExists(fileName);
        }

        public void DeleteFile(string fileName)
        {
            if (FileExists(fileName))
            {
                var isoStore = IsolatedStorageFile.GetUserStoreForApplication();
                isoStore.DeleteFile(fileName);
            }
        }

        public void Remove()
        {
            var isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            // Removes the application's whole store, with all its files and directories, not a
            // single file.
            isoStore.Remove();
        }

        #endregion 存储器相关
        #region 文件夹相关

        public void CreateDirectory(string directoryName)
        {
            try
            {
                IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
                // A null or empty name, or a directory that already exists, does nothing. Any
                // exception is swallowed, so use DirectoryExists to learn whether the directory is
                // there.
                if (!String.IsNullOrEmpty(directoryName) && !isoStore.DirectoryExists(directoryName))
                {
                    isoStore.CreateDirectory(directoryName);
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        public bool DirectoryExists(string directoryName)
        {
            var isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            return isoStore.DirectoryExists(directoryName);
        }

        #endregion 文件夹相关
    }
}
