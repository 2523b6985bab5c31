/*
 * Adapts a parameterless Action and an optional Func<bool> to WPF's ICommand; the command
 * parameter is ignored.
 */
using System;
using System.Windows.Input;

namespace BraveTec
{
    public class DelegateCommand : ICommand
    {
        public Action CommandAction { get; set; }
        public Func<bool> CanExecuteFunc { get; set; }


        public bool CanExecute(object parameter)
        {
            // A null CanExecuteFunc means the command can always execute.
            return CanExecuteFunc == null || CanExecuteFunc();
        }


        public void Execute(object parameter)
        {
            CommandAction?.Invoke();
        }

        public event EventHandler CanExecuteChanged;


        /// <summary>
        /// The owner must call this when the condition changes; nothing raises it automatically.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
