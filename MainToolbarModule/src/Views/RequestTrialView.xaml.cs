using Eldalor.UI;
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
        public RequestTrialView(RequestTrialViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
            DialogResultBinding.CloseWith(this, viewModel, () => viewModel.DialogResult);
        }
    }
}
