// Stand-in for the phone builds of Prism (Microsoft.Practices.Prism) and its Windows Phone navigation
// interface: the command, the property-change base class and the navigation service that view models use.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        readonly Action executeMethod;
        readonly Func<bool> canExecuteMethod;

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// A null canExecuteMethod counts as always executable, whereas Prism's constructor rejects
        /// a null delegate with ArgumentNullException.
        /// </summary>
        public bool CanExecute() => canExecuteMethod == null || canExecuteMethod();

        public void Execute() => executeMethod();

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        bool ICommand.CanExecute(object parameter) => CanExecute();

        void ICommand.Execute(object parameter) => Execute();
    }
}

namespace Microsoft.Practices.Prism.ViewModel
{
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
            => RaisePropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
    }
}

namespace Microsoft.Practices.WindowsPhone
{
    public interface INavigationService
    {
        void Navigate(Uri source);
        void GoBack();
    }
}
