using Eldalor.UI;
using System.Windows;
using SetModule.ViewModels;
using Telerik.Windows.Controls;

namespace SetModule.Views
{
    /// <summary>
    ///     Отражает результаты импорта.
    /// </summary>
    public partial class ImportResultsView
    {
        #region Construction and Destruction

        /// <summary>
        /// The results model is supplied by the caller. It is assigned after InitializeComponent so
        /// the XAML bindings resolve against it.
        /// </summary>
        public ImportResultsView(ImportResultsViewModel context)
        {
            InitializeComponent();

            DataContext = context;
            // OK and Cancel answer through the model; the window closes with that answer.
            DialogResultBinding.CloseWith(this, context, () => context.DialogResult);
        }

        #endregion
    }
}
