using System;
using System.Windows.Input;

namespace HealthMonitor
{
    /// <summary>
    /// ICommand that forwards to delegates; a null parameter at execute time falls back to the one
    /// given at construction.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private Action<object> execute;
        private object parameter;
        private Predicate<object> canExecute;

        #region ICommand Members
        private event EventHandler CanExecuteChangedInternal;

        /// <summary>
        /// Constructor overload without pararmeter
        /// </summary>
        /// <param name="execute">Execute statement</param>
        public RelayCommand(Action<object> execute)
            : this(execute, DefaultCanExecute)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="execute">Execute statement</param>
        /// <param name="canExecute">Condition</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Both delegates are required, so Execute and CanExecute never call through a null.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            if (canExecute == null)
            {
                throw new ArgumentNullException("canExecute");
            }

            this.execute = execute;
            this.canExecute = canExecute;

            // Left null here; the three-argument constructor sets it after this one runs.
            this.parameter = null;
        }

        /// <summary>
        /// Constructor overload with parameter
        /// </summary>
        /// <param name="execute">Execute statement</param>
        /// <param name="parameter">Execute parameter</param>
        /// <param name="canExecute">Condition</param>
        public RelayCommand(Action<object> execute, object parameter, Predicate<object> canExecute)
            : this(execute, canExecute)
        {
            this.parameter = parameter;
        }

        /// <summary>
        /// Event to track the state of the condition
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Handlers join both WPF's requery event and the private event, so OnCanExecuteChanged
            // can raise a refresh without waiting for the CommandManager.
            add
            {
                CommandManager.RequerySuggested += value;
                this.CanExecuteChangedInternal += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
                this.CanExecuteChangedInternal -= value;
            }
        }

        /// <summary>
        /// Determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">Condition parameter</param>
        /// <returns>Result</returns>
        public bool CanExecute(object parameter)
        {
            return this.canExecute != null && this.canExecute(parameter);
        }

        /// <summary>
        /// Execute the command
        /// </summary>
        /// <param name="parameter">Execute parameter</param>
        public void Execute(object parameter)
        {
            // A null argument means "use the stored parameter"; a caller cannot pass null through
            // when one was stored.
            if (parameter == null)
            {
                execute(this.parameter);
            }
            else
            {
                execute(parameter);
            }
        }

        /// <summary>
        /// Update the state when a change occured
        /// </summary>
        public void OnCanExecuteChanged()
        {
            // Copied to a local so a handler removed during the check cannot leave a null to
            // invoke.
            EventHandler handler = this.CanExecuteChangedInternal;
            if (handler != null)
            {
                handler.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Destory function for disassemble
        /// </summary>
        public void Destroy()
        {
            // Swaps in no-op delegates rather than nulls, so later calls do nothing instead of
            // throwing.
            this.canExecute = _ => false;
            this.execute = _ => { return; };
        }

        /// <summary>
        /// True condition
        /// </summary>
        /// <param name="parameter">Condition parameter</param>
        /// <returns>Always return true</returns>
        public static bool DefaultCanExecute(object parameter)
        {
            return true;
        }

        #endregion  // ICommand Member
    }
}
