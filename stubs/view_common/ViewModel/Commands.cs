// Stand-in for the view_common library, written from its callers in the property editor.
using System;
using System.Windows.Input;

namespace Stingray.ViewModel
{
    public interface IManipulationDelegate
    {
        void OnManipulationStarted();
        void OnManipulationCompleted();
    }

    public class DelegateCommand : ICommand
    {
        public DelegateCommand(Action execute, Func<bool> can_execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _can_execute = can_execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _can_execute == null || _can_execute();

        public void Execute(object parameter) => _execute();

        private readonly Action _execute;
        private readonly Func<bool> _can_execute;
    }
}
