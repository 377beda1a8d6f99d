/*
 * Keeps one shared instance of each of three view models in static fields, created on first
 * access. The instance properties forward to the static ones, so every locator object, such as one
 * declared in XAML, hands out the same view models. A Clear method runs the view model's Cleanup
 * and drops it, so the next access builds a fresh one.
 */
namespace ElmeLin.ViewModels
{    
    public partial class ViewModelLocator
    {
        private static MainViewModel _mainViewModel;
        private static TopicViewModel _topicViewModel;
        private static DetailViewModel _detailViewModel;

        #region MainViewModel

        public static MainViewModel MainViewModelStatic
        {
            get
            {
                if (_mainViewModel == null)
                {
                    CreateMainViewModel();
                }

                return _mainViewModel;
            }
        }

        /// <summary>
        /// An instance wrapper, so data binding, which needs an instance property, reaches the
        /// shared static view model.
        /// </summary>
        public MainViewModel MainViewModel
        {
            get
            {
                return MainViewModelStatic;
            }
        }

        public static void ClearMainViewModel()
        {
            // The view model must exist: calling this before it is created, or twice in a row,
            // dereferences a null field.
            _mainViewModel.Cleanup();
            _mainViewModel = null;
        }

        public static void CreateMainViewModel()
        {
            // Does nothing when a view model already exists, so it never replaces a live instance.
            if (_mainViewModel == null)
            {
                _mainViewModel = new MainViewModel();
            }
        }
        #endregion

        #region  TopicViewModel

        public static TopicViewModel TopicViewModelStatic
        {
            get
            {
                if (_topicViewModel == null)
                {
                    CreateTopicViewModel();
                }

                return _topicViewModel;
            }
        }

        public TopicViewModel TopicViewModel
        {
            get
            {
                return TopicViewModelStatic;
            }
        }

        public static void ClearTopicViewModel()
        {
            // As with the main view model, this expects an instance to exist and leaves the field
            // null afterwards.
            _topicViewModel.Cleanup();
            _topicViewModel = null;
        }

        public static void CreateTopicViewModel()
        {
            if (_topicViewModel == null)
            {
                _topicViewModel = new TopicViewModel();
            }
        }

        #endregion

        #region DetailViewModel

        public static DetailViewModel DetailViewModelStatic
        {
            get
            {
                if (_detailViewModel == null)
                {
                    CreateDetailViewModel();
                }

                return _detailViewModel;
            }
        }

        public DetailViewModel DetailViewModel
        {
            get
            {
                return DetailViewModelStatic;
            }
        }

        public static void ClearDetailViewModel()
        {
            _detailViewModel.Cleanup();
            _detailViewModel = null;
        }

        public static void CreateDetailViewModel()
        {
            if (_detailViewModel == null)
            {
                _detailViewModel = new DetailViewModel();
            }
        }

        #endregion
    }

}
