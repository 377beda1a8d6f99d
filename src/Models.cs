/*
 * Defines bindable models for an article and a comment, whose notifying setters raise
 * PropertyChanged through Prism's NotificationObject so that bound views refresh.
 */
using System.Runtime.Serialization;
using System.Windows.Input;
using Microsoft.Practices.Prism.ViewModel;

namespace ElmeLin
{
    /// <summary>
    /// The DataContract and DataMember attributes let a data contract serializer write and read all
    /// five article properties; any member without DataMember would be skipped.
    /// </summary>
    [DataContract]
    public class ArticleViewModel : NotificationObject
    {
        private int _Id;
        [DataMember]
        public int Id
        {
            get { return _Id; }
            set
            {
                // Each setter raises PropertyChanged only when the value actually changes; for the
                // string properties != compares contents, so assigning an equal string raises
                // nothing.
                if (value != _Id)
                {
                    _Id = value;
                    // The lambda lets Prism take the property name from the expression instead of
                    // a string literal, so renaming the property keeps the notification in step.
                    this.RaisePropertyChanged(() => this.Id);
                }
            }
        }
        private string _Date;
        [DataMember]
        public string Date
        {
            get { return _Date; }
            set
            {
                if (value != _Date)
                {
                    _Date = value;
                    this.RaisePropertyChanged(() => this.Date);
                }
            }
        }
        private string _Title;
        [DataMember]
        public string Title
        {
            get { return _Title; }
            set
            {
                if (value != _Title)
                {
                    _Title = value;
                    this.RaisePropertyChanged(() => this.Title);
                }
            }
        }
        private string _Read;
        [DataMember]
        public string Read
        {
            get { return _Read; }
            set
            {
                if (value != _Read)
                {
                    _Read = value;
                    this.RaisePropertyChanged(() => this.Read);
                }
            }
        }
        private string _Comments;
        [DataMember]
        public string Comments
        {
            get { return _Comments; }
            set
            {
                if (value != _Comments)
                {
                    _Comments = value;
                    this.RaisePropertyChanged(() => this.Comments);
                }
            }
        }
    }

    /// <summary>
    /// Carries no data contract attributes, unlike ArticleViewModel; only Up and Down raise change
    /// notifications, so other properties changed after binding will not refresh the view.
    /// </summary>
    public class Comment : NotificationObject
    {
        public string Id { get; set; }
        public string Time { get; set; }
        public string From { get; set; }
        public string Content { get; set; }
        public string Quote { get; set; }

        private string _up;
        public string Up
        {
            get { return _up; }
            set
            {
                if (_up != value)
                {
                    _up = value;
                    this.RaisePropertyChanged(() => this.Up);
                }
            }
        }

        private string _down;
        public string Down
        {
            get { return _down; }
            set
            {
                if (_down != value)
                {
                    _down = value;
                    this.RaisePropertyChanged(() => this.Down);
                }
            }
        }

        public string Uid { get; set; }

        /// <summary>
        /// These commands are assigned from outside this class and are not invoked here.
        /// </summary>
        public ICommand UpCommand { get; set; }
        public ICommand DownCommand { get; set; }
    }
}
