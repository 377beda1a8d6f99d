using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Windows.Resources;
using System.Xml.Serialization;
namespace ElmeLin
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();
        }

        // Code to execute when an unhandled exception is caught by the run-time environment.
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Without a debugger the exception is left unhandled, which ends the app.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger.
                System.Diagnostics.Debugger.Break();
            }
        }

        // Code to execute if a navigation fails.
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger.
                System.Diagnostics.Debugger.Break();
            }
        }

        // Do not add any additional code to this method.
        private bool phoneApplicationInitialized = false;
        /// <summary>
        /// Creates the frame and applies the saved color theme before the first page renders.
        /// </summary>
        private void InitializePhoneApplication()
        {
            // Avoid double-initialization.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // RootVisual is set only after the first navigation, so the splash screen stays up
            // until a page is ready.
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;
            // Theme colors are applied before any page shows, so the first page already uses them.
            Theme.Instance.ApplyColorTheme();

            // Marks the setup done so a second call returns at once.
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method.
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render.
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed.
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
    }
}
