/*
 * Wraps delegates as WPF ICommand objects: a generic form that casts the command parameter to T,
 * and a plain form that ignores the parameter. Each instance holds a required execute delegate and
 * an optional can-execute delegate. When no can-execute delegate is given, CanExecute always
 * returns true and CanExecuteChanged subscriptions are silently dropped, so a bound control is
 * never asked to requery. When one is given, handlers are forwarded to
 * CommandManager.RequerySuggested, so WPF re-evaluates CanExecute on its own input-driven
 * requeries rather than on an explicit raise.
 */
using System;
using System.Windows.Input;

namespace VelviBex.Command
{
    public class RelayCommand<T> : ICommand
    {
        readonly Action<T> iExecute;
        readonly Predicate<T> iCanExecute;

        #region ICommand

        public bool CanExecute(object parameter)
        {
            // A parameter of another type counts as executable only when no predicate is set;
            // null is passed to the predicate where T can hold it.
            if (!(parameter is T))
                return iCanExecute == null
                    || (parameter == null && default(T) == null && iCanExecute(default(T)));

            return iCanExecute == null ? true : iCanExecute((T)parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Subscribing only when a predicate exists; with none the answer never changes, so
                // there is nothing to requery.
                if (iCanExecute != null)
                {
                    CommandManager.RequerySuggested += value;
                }
            }

            remove
            {
                // Removal mirrors add: with no predicate nothing was subscribed, so nothing is
                // unsubscribed.
                if (iCanExecute != null)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }

        public void Execute(object parameter)
        {
            // The cast is unchecked: a parameter that is neither a T nor null, or null when T is a
            // non-nullable value type, throws here.
            iExecute((T)parameter);
        }

        #endregion // ICommand
        
        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }
        
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            // Only execute is mandatory; a null canExecute means the command is always enabled.
            if (execute == null)
                throw new ArgumentNullException("execute");

            iExecute = execute;
            iCanExecute = canExecute;
        }
    }

    public class RelayCommand : ICommand
    {
        readonly Action iExecute;
        readonly Func<bool> iCanExecute;

        #region ICommand

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // The parameter is ignored, so the same predicate answers for every binding of this
            // command.
            return iCanExecute == null ? true : iCanExecute();
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (iCanExecute != null)
                {
                    CommandManager.RequerySuggested += value;
                }
            }

            remove
            {
                if (iCanExecute != null)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }

        public void Execute(object parameter)
        {
            iExecute();
        }

        #endregion // ICommand

        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            iExecute = execute;
            iCanExecute = canExecute;
        }
    }
}
