using System;
using System.ComponentModel;
using System.Windows;

namespace Eldalor.UI
{
    /// <summary>
    /// Closes a dialog with its view model's answer: once the view model's DialogResult gets a
    /// value, the window takes it, which closes a modal window. A later change, made after the
    /// window has closed and can no longer take a result, is not handed on.
    /// </summary>
    public static class DialogResultBinding
    {
        public static void CloseWith(Window window, INotifyPropertyChanged viewModel, Func<bool?> dialogResult)
        {
            PropertyChangedEventHandler handler = null;
            handler = (sender, e) =>
            {
                if (e.PropertyName == "DialogResult" && dialogResult().HasValue)
                {
                    viewModel.PropertyChanged -= handler;
                    window.DialogResult = dialogResult();
                }
            };
            viewModel.PropertyChanged += handler;
        }
    }
}
