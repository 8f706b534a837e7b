using Eldalor.Core;
using Eldalor.Core.Events;
using Eldalor.Orm;
using Eldalor.Properties;
using Unity;
using Prism.Events;
using Prism.Regions;
using SetModule.Views;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace SetModule.ViewModels
{
    /// <summary>
    /// The import history: one set per import. Imports chosen in the ribbon or dropped as files
    /// run through the import progress dialog, and the set each one makes is added here.
    /// </summary>
    public class ImportSetListViewModel : SetListViewModelBase
    {
        protected override EntityEnums.SetType SetType => EntityEnums.SetType.ImportFontsSet;

        public ImportSetListViewModel(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService settingsService, IFontImporterService importService, IFontService fontService)
            : base(container, regionManager, eventAggregator, settingsService, importService, fontService)
        {
            using (var context = new EldalorEntityFactory().GetEntities())
            {
                Sets = new ObservableCollection<FaFontSet>(context.FaFontSets.AsNoTracking().Where(s => s.SetType == (long)EntityEnums.SetType.ImportFontsSet).ToList());
            }

            eventAggregator.GetEvent<ImportEvent>().Subscribe(OnImport);
            eventAggregator.GetEvent<DragDropEvent>().Subscribe(OnFilesDropped, ThreadOption.UIThread, false, e => e.Source is IEnumerable<string>);
            eventAggregator.GetEvent<ImportSetAddedEvent>().Subscribe(OnImportSetAdded);
        }

        private void OnImport(IEnumerable<string> paths)
        {
            ImportFonts(paths.ToList());
        }

        private void OnFilesDropped(DragDropModel model)
        {
            var imported = ImportFonts(((IEnumerable<string>)model.Source).ToList());
            // Files dropped on a My Set join that set too, as fonts dropped on it do.
            if ((model.Destination as FaFontSet)?.SetType == (long)EntityEnums.SetType.MyFontSet && imported != null && imported.FaFonts.Any())
            {
                eventAggregator.GetEvent<DragDropEvent>().Publish(new DragDropModel { Source = imported.FaFonts.ToList(), Destination = model.Destination, DropPosition = Telerik.Windows.Controls.DropPosition.Inside });
            }
        }

        /// <summary>
        /// The dialog scans, parses and saves the fonts; when it closes after a successful import
        /// its model shows the results report. Returns its ImportedSet, null when nothing ran.
        /// </summary>
        private FaFontSet ImportFonts(List<string> paths)
        {
            var dialog = container.Resolve<ImportProgressDialog>();
            (dialog.DataContext as ImportProgressDialogModel).Paths = paths;
            dialog.Owner = container.Resolve<IShell>() as ContentControl;
            dialog.ShowDialog();
            return (dialog.DataContext as ImportProgressDialogModel).ImportedSet;
        }

        private void OnImportSetAdded(FaFontSet set)
        {
            Sets.Add(set);
        }
    }
}
