// Stand-in for MvvmFoundation.Wpf's RelayCommand (no package registry serves that library):
// only the members the program calls, written from its callers.
using System;
using System.Windows.Input;

namespace MvvmFoundation.Wpf
{
    /// <summary>A command whose Execute runs the action it was built with.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;

        public RelayCommand(Action execute)
        {
            this._execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            this._execute();
        }
    }

    /// <summary>A command whose Execute runs the action it was built with on the command's parameter.</summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            this._execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            this._execute((T)parameter);
        }
    }
}
