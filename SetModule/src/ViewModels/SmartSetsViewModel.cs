using Eldalor.Core;
using Eldalor.Core.Events;
using Eldalor.Orm;
using Eldalor.Properties;
using Unity;
using Prism.Events;
using Prism.Regions;
using SetModule.Views;
using SourceModule.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using Telerik.Windows.Data;

namespace SetModule.ViewModels
{
    /// <summary>
    /// Lists the smart sets. A smart set keeps its search criteria as XML in PredicateData; its
    /// fonts are the library's fonts that match them.
    /// </summary>
    public class SmartSetsViewModel : SetListViewModelBase
    {
        protected override EntityEnums.SetType SetType => EntityEnums.SetType.SmartSet;

        public SmartSetsViewModel(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService settingsService, IFontImporterService importService, IFontService fontService)
            : base(container, regionManager, eventAggregator, settingsService, importService, fontService)
        {
            using (var context = new EldalorEntityFactory().GetEntities())
            {
                Sets = new ObservableCollection<FaFontSet>(context.FaFontSets.AsNoTracking().Where(s => s.SetType == (long)EntityEnums.SetType.SmartSet).ToList());
            }

            eventAggregator.GetEvent<NewSetEvent>().Subscribe(OnAddSet, ThreadOption.UIThread, false, e => e == (uint)SetType);
        }

        /// <summary>
        /// The form FontSearchViewModel.Load reads back: a SearchCriteria element with the logical
        /// operator and one SearchCriterion per filter row.
        /// </summary>
        public static string GenerateXml(FilterCompositionLogicalOperator logicalOperator, ObservableCollection<FilterDescriptor> filterDescriptors)
        {
            return new XElement("SearchCriteria", new XAttribute("Logical", logicalOperator.ToString().ToLower()),
                filterDescriptors.Select(d => new XElement("SearchCriterion",
                    new XAttribute("Member", d.Member),
                    new XAttribute("Operator", d.Operator.ToString()),
                    new XAttribute("Value", Convert.ToString(d.Value))))).ToString();
        }

        private void OnAddSet(uint type)
        {
            ShowSearch(null);
        }

        /// <summary>
        /// Editing a smart set opens the search dialog with its saved criteria.
        /// </summary>
        protected override void OnEdit()
        {
            if (SelectedSet != null)
            {
                ShowSearch(SelectedSet);
            }
        }

        /// <summary>
        /// A smart set owns no fonts, so deleting it removes only its row.
        /// </summary>
        protected override void OnDelete()
        {
            if (SelectedSet != null)
            {
                using (var context = new EldalorEntityFactory().GetEntities())
                {
                    context.FaFontSets.Remove(context.FaFontSets.Single(s => s.SetId == SelectedSet.SetId));
                    context.SaveChanges();
                }
                Sets.Remove(SelectedSet);
            }
        }

        private void ShowSearch(FaFontSet set)
        {
            // The criteria are loaded before the view is built, so the view shows them.
            var model = container.Resolve<FontSearchViewModel>();
            model.Set = set;
            model.SetName = set?.SetName;
            var dialog = new FontSearchView(model);
            dialog.Owner = container.Resolve<IShell>() as ContentControl;
            dialog.ShowDialog();

            if (dialog.DialogResult == true)
            {
                Save(set, model);
            }
        }

        /// <summary>
        /// Saves the criteria as the set's predicate.
        /// </summary>
        private void Save(FaFontSet set, FontSearchViewModel model)
        {
            var xml = GenerateXml(model.LogicalOperator, model.FilterDescriptors);
            using (var context = new EldalorEntityFactory().GetEntities())
            {
                var entity = set == null
                    ? context.FaFontSets.Add(new FaFontSet { SetType = (long)SetType, Gid = Guid.NewGuid().ToString().ToUpper(), ParentGuid = string.Empty, Created = DateTime.Now, Owner = true })
                    : context.FaFontSets.Single(s => s.SetId == set.SetId);
                entity.SetName = string.IsNullOrEmpty(model.SetName) ? DateTime.Now.ToString() : model.SetName;
                entity.PredicateData = xml;
                entity.LastModified = DateTime.Now;
                context.SaveChanges();
                entity.RefreshIsActive();

                if (set != null)
                {
                    Sets.Remove(Sets.Single(s => s.SetId == set.SetId));
                }
                Sets.Add(entity);
                Sets = new ObservableCollection<FaFontSet>(Sets.OrderBy(s => s.SetName));
                eventAggregator.GetEvent<SelectSetEvent>().Publish(entity);
            }
        }
    }
}
