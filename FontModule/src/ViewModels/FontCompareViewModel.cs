/*
 * Drives the comparison pane, which shows the fonts most recently selected elsewhere with an
 * editable sample text at 48 points. Handlers subscribed in the constructor receive event
 * aggregator messages. They replace the font list on each font selection, clear it when a font set
 * is chosen, and update the color fields. Each handler raises change notifications so bindings
 * refresh.
 */
using static Eldalor.Core.Enums;
using Eldalor.Core.Events;
using Eldalor.Orm;
using Eldalor.Properties;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;


namespace FontModule.ViewModels
{

    public class FontCompareViewModel : FontListViewModelBase
    {
        #region Properties
        public string DisplayText
        {
            get { return this.displayText; }
            set
            {
                this.displayText = value;
                this.OnPropertyChanged(() => this.DisplayText);
            }
        }

        /// <summary>
        /// The default sample is a pangram, so every Latin letter a to z appears in the comparison.
        /// </summary>
        private string displayText = "The quick brown fox jumps over the lazy dog";

        #endregion

        public FontCompareViewModel(IRegionManager regionManager,
                                    IEventAggregator eventAggregator,
                                    ISettingsService service,
                                    IFontService fontService)
        : base(regionManager, eventAggregator, service, fontService)
        {
            // Subscribe without options delivers on the publisher's thread and holds only a weak
            // reference to this view model.
            eventAggregator.GetEvent<FontSelectionChangedEvent>().Subscribe(this.OnFontSelectionChanged);
            eventAggregator.GetEvent<SetSelectionChangedEvent>().Subscribe(this.OnSetSelection);
            eventAggregator.GetEvent<BackgroundColorEvent>().Subscribe(this.OnBackgroundColor);
            eventAggregator.GetEvent<ForegroundColorEvent>().Subscribe(this.OnForegroundColor);

            // Tags this view model as the comparison pane.
            this.PaneType = PaneType.FontCompare;

            // Compare text starts larger than the tile view's 36 points.
            this.PointSize = 48;
        }

        #region methods

        private void OnFontSelectionChanged(List<FaFont> fonts)
        {
            // Copies the published list into a new collection, so later changes to the publisher's
            // list do not show here.
            this.Fonts = new System.Collections.ObjectModel.ObservableCollection<FaFont>(fonts);
        }

        private void OnSetSelection(FaFontSet item)
        {
            // Choosing a font set clears the comparison; Fonts becomes null rather than an empty
            // collection.
            this.Fonts = null;
        }

        private void OnBackgroundColor(Color color)
        {
            this.backgroundColor = color;
            this.OnPropertyChanged(() => this.BackgroundColor);
        }

        private void OnForegroundColor(Color color)
        {
            // Keeps the previous color's text form, such as "#FFFFFFFF" for opaque white, before
            // the field is overwritten.
            this.oldForegroundColor = this.foregroundColor.ToString();
            this.foregroundColor = color;
            this.OnPropertyChanged(() => this.ForegroundColor);
        }
        #endregion
    }
}
