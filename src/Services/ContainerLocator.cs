using System;
using System.Windows;
using Microsoft.Practices.WindowsPhone;
using Unity;
using Unity.Lifetime;

namespace ElmeLin.Services
{
    /// <summary>
    /// The container behind ViewModelLocator: one navigation service over the app's root frame and
    /// one article list shared by every page; the other view models are made new on each resolve.
    /// </summary>
    public class ContainerLocator : IDisposable
    {
        public ContainerLocator()
        {
            Container = new UnityContainer();
            // The locator is made while App.xaml loads, before the root frame exists, so the
            // service is made on first use.
            Container.RegisterFactory<INavigationService>(c => new ApplicationFrameNavigationService(((App)Application.Current).RootFrame), new ContainerControlledLifetimeManager());
            Container.RegisterType<ArticleListViewModel>(new ContainerControlledLifetimeManager());
        }

        public IUnityContainer Container { get; private set; }

        public void Dispose()
        {
            Container.Dispose();
        }
    }
}
