using Eldalor.UI;
using System.Windows;
using MainToolbarModule.ViewModels;
using Telerik.Windows.Controls;

namespace MainToolbarModule.Views
{
    /// <summary>
    /// The sign-in dialog. Callers set Owner and call ShowDialog, then read the view model's
    /// DialogResult; the dialog closes itself once the view model sets it.
    /// </summary>
    public partial class RegisterView : RadWindow
    {
        private readonly RegisterViewModel viewModel;

        public RegisterView(RegisterViewModel viewModel)
        {
            InitializeComponent();

            this.viewModel = viewModel;
            DataContext = viewModel;

            // The password box has no bindable password, so it is filled from the saved password
            // here and every change is handed back in OnPasswordChanged.
            PasswordBox.Password = viewModel.Password;
            DialogResultBinding.CloseWith(this, viewModel, () => viewModel.DialogResult);
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            viewModel.Password = PasswordBox.Password;
        }
    }
}
