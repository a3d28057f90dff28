/*
 * Wraps an action as a WPF command whose enabled state is held in IsEnabled. Changing IsEnabled
 * raises CanExecuteChanged so bound controls ask CanExecute again.
 */
using System;
using System.Windows.Input;

namespace Obrotro.LTSRAssistant.UI.Common
{
    /// <summary>
    /// A command that runs an action while it is enabled.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> mExecute;
        private bool mIsEnabled;

        /// <summary>
        /// The parameterless action is wrapped so that it ignores the command parameter.
        /// </summary>
        public RelayCommand(Action execute, bool isEnabled = true) : this(parameter => execute(), isEnabled)
        {
        }

        public RelayCommand(Action<object> execute, bool isEnabled = true)
        {
            mExecute = execute;
            mIsEnabled = isEnabled;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsEnabled
        {
            get { return mIsEnabled; }
            set
            {
                // The event fires only on a real change, so setting the same value twice does not
                // make controls requery.
                if (value != mIsEnabled)
                {
                    mIsEnabled = value;
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool CanExecute(object parameter) => mIsEnabled;

        /// <summary>
        /// Runs the action whatever IsEnabled holds; callers such as WPF controls consult
        /// CanExecute first.
        /// </summary>
        public void Execute(object parameter) => mExecute(parameter);
    }
}
