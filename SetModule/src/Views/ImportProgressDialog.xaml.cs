using System.Windows;
using SetModule.ViewModels;
using Telerik.Windows.Controls;

namespace SetModule.Views
{
    /// <summary>
    ///     Показывает окно прогресса для импорта файлов.
    /// </summary>
    public partial class ImportProgressDialog
    {
        /// <summary>
        /// The dialog takes its view model from the caller and never creates its own.
        /// </summary>
        public ImportProgressDialog(ImportProgressDialogModel model)
        {
            InitializeComponent();

            // Set after InitializeComponent so the XAML progress bar binds to this model.
            DataContext = model;
            // The model starts the scan when the dialog shows, closes it by setting DialogResult,
            // and is told when it has closed.
            Loaded += (s, e) => model.ViewLoadedCommand.Execute(null);
            model.PropertyChanged += (s, e) => { if (e.PropertyName == "DialogResult") Close(); };
            Closed += (s, e) => model.ClosedCommand.Execute(null);
        }
    }
}
