using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.WindowsPhone;

namespace ElmeLin.ViewModels
{
    /// <summary>
    /// Base of the page view models: holds the navigation service they navigate with, and the
    /// activation hooks each view model fills in.
    /// </summary>
    public abstract class ViewModel : NotificationObject
    {
        protected ViewModel(INavigationService navigationService)
        {
            NavigationService = navigationService;
        }

        public INavigationService NavigationService { get; private set; }

        public abstract void IsBeingActivated();

        public virtual void IsBeingDeactivated()
        {
        }
    }
}
