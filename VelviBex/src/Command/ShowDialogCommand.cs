using System;
using System.Windows;
using System.Windows.Input;

namespace WindowCommands
{
    /// <summary>
    /// Opens a modal window sharing the view model of its opener. The command parameter is the
    /// window to show, or its type (created with its parameterless constructor). Setup runs
    /// before the window opens; the dialog result is handed to the result action when it closes.
    /// </summary>
    public class ShowDialogCommand : ICommand
    {
        private readonly Action<bool?> onResult;
        private readonly Action setup;
        private readonly object viewModel;

        public ShowDialogCommand(Action<bool?> onResult, Action setup, object viewModel)
        {
            this.onResult = onResult;
            this.setup = setup;
            this.viewModel = viewModel;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            setup?.Invoke();
            var window = parameter as Window ?? (Window)Activator.CreateInstance((Type)parameter);
            window.DataContext = viewModel;
            if (window.Owner == null && Application.Current?.MainWindow != window)
            {
                window.Owner = Application.Current?.MainWindow;
            }

            onResult?.Invoke(window.ShowDialog());
        }
    }
}
