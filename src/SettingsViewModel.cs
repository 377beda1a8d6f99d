/*
 * Exposes the shared theme to bindings through a read-only Theme property that returns
 * Theme.Instance on every read, with no backing field, and declares PropertyChanged for
 * INotifyPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;

namespace ElmeLin
{
    public class SettingsViewModel : INotifyPropertyChanged
    {
        public SettingsViewModel()
        {
        }

        public Theme Theme
        {
            get { return Theme.Instance; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
