/*
 * Navigates the app's root phone frame from static code. The frame is found on first use and
 * cached in one static field shared by both calls. If the root visual is not a
 * PhoneApplicationFrame, navigation and going back do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace ElmeLin.Phone
{
    public class MyNavigationService
    {
        private static PhoneApplicationFrame _mainFrame;

        public static void NavigateTo(Uri pageUri)
        {
            if (EnsureMainFrame())
            {
                _mainFrame.Navigate(pageUri);
            }
        }

        public static void GoBack()
        {
            if (EnsureMainFrame() && _mainFrame.CanGoBack)
            {
                _mainFrame.GoBack();
            }
        }

        private static bool EnsureMainFrame()
        {
            if (_mainFrame != null)
            {
                return true;
            }

            // A null result leaves the field null, so the next call looks the frame up again.
            _mainFrame = Application.Current.RootVisual as PhoneApplicationFrame;

            if (_mainFrame != null)
            {
                return true;
            }

            return false;
        }
    }
}
