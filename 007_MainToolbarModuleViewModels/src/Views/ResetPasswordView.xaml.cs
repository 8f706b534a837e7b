using System.ComponentModel;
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
        private readonly ResetPasswordViewModel viewModel;

        public ResetPasswordView(ResetPasswordViewModel viewModel)
        {
            InitializeComponent();

            this.viewModel = viewModel;
            DataContext = viewModel;
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ResetPasswordViewModel.DialogResult) && viewModel.DialogResult.HasValue)
            {
                DialogResult = viewModel.DialogResult;
            }
        }
    }
}
