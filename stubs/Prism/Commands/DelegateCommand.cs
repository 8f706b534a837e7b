// Stand-in for Prism: the command that runs a method without a parameter, written from its callers in this tree.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action executeMethod;

        public DelegateCommand(Action executeMethod)
        {
            this.executeMethod = executeMethod;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            executeMethod();
        }
    }
}
