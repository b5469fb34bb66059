using System;
using System.Windows.Input;

namespace ViewModelLib
{
    /// <summary>
    /// An ICommand that hands Execute to a delegate; it can always execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
