/*
 * Exposes view models for binding by resolving each one from the container held in a
 * ContainerLocator on every property read, and disposes that locator once.
 */
using System;
using ElmeLin.Services;
using Unity;

namespace ElmeLin.ViewModels
{
    public partial class ViewModelLocator : IDisposable
    {
        private readonly ContainerLocator containerLocator;
        private bool disposed;

        public ViewModelLocator()
        {
            containerLocator = new ContainerLocator();
        }

        /// <summary>
        /// Each read calls Resolve again, so whether callers share an instance depends on how the
        /// container registered the type.
        /// </summary>
        public ArticleListViewModel ArticleListViewModel
        {
            get
            {
                return containerLocator.Container.Resolve<ArticleListViewModel>();
            }
        }

        public ArticleDetailsViewModel ArticleDetailsViewModel
        {
            get
            {
                return containerLocator.Container.Resolve<ArticleDetailsViewModel>();
            }
        }

        public ShareViewModel ShareViewModel
        {
            get
            {
                return containerLocator.Container.Resolve<ShareViewModel>();
            }
        }

        public SettingsViewModel SettingsViewModel
        {
            get
            {
                return containerLocator.Container.Resolve<SettingsViewModel>();
            }
        }

        public PostCommentsViewModel PostCommentsViewModel
        {
            get
            {
                return containerLocator.Container.Resolve<PostCommentsViewModel>();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing. The container locator is disposed
        /// only when disposing is true, which is the path Dispose() takes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                containerLocator.Dispose();
            }
            disposed = true;
        }

        #endregion
    }
}
