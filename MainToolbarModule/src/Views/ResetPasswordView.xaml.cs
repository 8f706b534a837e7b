using Eldalor.UI;
using MainToolbarModule.ViewModels;
using Telerik.Windows.Controls;

namespace MainToolbarModule.Views
{
    /// <summary>
    /// Tells the user a password reset mail was sent. The DataContext is set here, because the
    /// caller reads the view model from it right after resolving the view to fill WarningText.
    /// </summary>
    public partial class ResetPasswordView : RadWindow
    {
        public ResetPasswordView(ResetPasswordViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
            DialogResultBinding.CloseWith(this, viewModel, () => viewModel.DialogResult);
        }
    }
}
