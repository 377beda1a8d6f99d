/*
 * Adapts INavigationService to a PhoneApplicationFrame: both calls go straight to the frame given
 * at construction, so that frame must already exist when this service is made.
 */
using System;
using Microsoft.Phone.Controls;
using Microsoft.Practices.WindowsPhone;

namespace ElmeLin.Services
{
    /// <summary>
    /// Navigates the app's root frame for the view models.
    /// </summary>
    public class ApplicationFrameNavigationService : INavigationService
    {
        private readonly PhoneApplicationFrame frame;

        public ApplicationFrameNavigationService(PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public void Navigate(Uri source)
        {
            frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }
    }
}
