using System.ComponentModel;
using MainToolbarModule.ViewModels;
using Telerik.Windows.Controls;

namespace MainToolbarModule.Views
{
    /// <summary>
    /// The trial request form, opened from the sign-in dialog. It closes itself once the view
    /// model sets DialogResult.
    /// </summary>
    public partial class RequestTrialView : RadWindow
    {
        private readonly RequestTrialViewModel viewModel;

        public RequestTrialView(RequestTrialViewModel viewModel)
        {
            InitializeComponent();

            this.viewModel = viewModel;
            DataContext = viewModel;
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RequestTrialViewModel.DialogResult) && viewModel.DialogResult.HasValue)
            {
                // A successful request sets DialogResult a second time, after this window has
                // closed, where Window.DialogResult can no longer be set.
                viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                DialogResult = viewModel.DialogResult;
            }
        }
    }
}
