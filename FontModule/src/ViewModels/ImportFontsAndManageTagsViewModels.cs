/*
 * Defines two tag and import dialog view models on FontListViewModelBase: ImportFontsViewModel
 * only forwards its services to the base class. ManageTagsViewModel edits tags in memory and
 * writes the difference to the database on OK. Its constructor loads every tag with its fonts into
 * OriginalTags, which copies them into Tags for the view to edit. OnDelete drops a tag from Tags
 * after the user confirms. OnOk compares Tags with originalTags to find new, removed and renamed
 * tags, saves them in one context, passes the changed fonts to the font service and sets
 * DialogResult.
 */
using Eldalor.Core;
using static Eldalor.Core.Enums;
using Eldalor.Core.Events;
using Eldalor.Orm;
using Eldalor.Properties;
using FontModule.Properties;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Expression = System.Linq.Expressions.Expression;

namespace FontModule.ViewModels {
  public class ImportFontsViewModel : FontListViewModelBase {
    public ImportFontsViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService service, IFontService fontService) : base(regionManager, eventAggregator, service, fontService) {

    }
  }

  public class ManageTagsViewModel : FontListViewModelBase {
    public ObservableCollection<FaTag> Tags { get; set; }

    List<FaTag> originalTags;
    public List<FaTag> OriginalTags {
      get { return originalTags; }
      set {
        // Tags gets the same FaTag instances, so a rename in Tags also changes the object in
        // originalTags.
        originalTags = value;
        Tags = new ObservableCollection<FaTag>(value);
      }
    }

    public ObservableCollection<FaTag> SelectedTags { get; set; } = new ObservableCollection<FaTag>();

    System.Nullable<bool> dialogResult;
    public System.Nullable<bool> DialogResult {
      get { return dialogResult; }
      set {
        dialogResult = value;
        OnPropertyChanged(() => DialogResult);
      }
    }

    public DelegateCommand OkCommand { get; set; }
    public DelegateCommand<FaTag> DeleteCommand { get; set; }

    public ManageTagsViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService settingsService, IFontService fontService) : base(regionManager, eventAggregator, settingsService, fontService) {
      OkCommand = new DelegateCommand(OnOk);
      DeleteCommand = new DelegateCommand<FaTag>(OnDelete);

      using (var entities = new EldalorEntityFactory().GetEntities()) {
        // FaFonts are loaded eagerly because the context is disposed right after, leaving the tags
        // detached.
        OriginalTags = new List<FaTag>(entities.FaTags.Include(t => t.FaFonts).ToList());
      }
    }

    void OnOk() {
      // Tags never saved still have TagId 0.
      var newTags = Tags.Where(t => t.TagId == 0).ToList();
      var removedTags = originalTags.Except(Tags, new TagComparer()).ToList();
      var updatedTags = Tags.Intersect(originalTags, new TagComparer()).ToList();
      var fontsToUpdate = new List<FaFont>();

      using (var entities = new EldalorEntityFactory().GetEntities()) {

        #region Removed Tags
        // Each removed tag is first taken off every font that carries it, and each such font is
        // recorded for update, before the tag row is deleted.
        foreach (var removedTag in removedTags) {
          var entity = entities.FaTags.Single(t => t.TagId == removedTag.TagId);
          var fonts = entities.FaFonts.Include(f => f.FaFontFiles).Include(f => f.FaTags).Where(f => f.FaTags.Any(t => t.TagId == entity.TagId)).ToList();

          foreach (var font in fonts) {
            font.FaTags.Remove(entity);
            fontsToUpdate.Add(font);
          }

          entities.FaTags.Remove(entity);
        }
        #endregion

        foreach (var tag in newTags) {
          // Only the name is taken from the edited tag; the other fields are set fresh, with an
          // upper-case GUID as Gid.
          var entity = new FaTag() {
            Name = tag.Name,
            Gid = Guid.NewGuid().ToString().ToUpper(),
            Created = DateTime.Now,
            Creator = true,
            Shared = false
          };
          entities.FaTags.Add(entity);
        }

        foreach (var updatedTag in updatedTags) {
          var entity = entities.FaTags.Single(t => t.TagId == updatedTag.TagId);

          // The old name has to come from the database entity, because the in-memory originals
          // share objects with Tags and already hold the new name.
          if (entity.Name != updatedTag.Name) {
            entity.Name = updatedTag.Name;
            // These fonts come from the font service, not this context, so their tag names are
            // changed in memory and later passed on through UpdateFonts.
            var fonts = fontService.Fonts.Where(f => f.FaTags.Any(t => t.TagId == entity.TagId)).ToList();
            foreach (var font in fonts) {
              font.FaTags.Single(t => t.TagId == entity.TagId).Name = entity.Name;
              fontsToUpdate.Add(font);
            }
          }
        }

        // A single save covers all deletions, additions and renames; a font with several changed
        // tags appears in fontsToUpdate more than once.
        entities.SaveChanges();

        fontService.UpdateFonts(fontsToUpdate);
      }

      DialogResult = true;
    }

    /// <summary>
    /// The confirmed tag is removed only from Tags; OnOk later finds it missing from Tags and
    /// deletes it from the database.
    /// </summary>
    void OnDelete(FaTag tag) {
      RadWindow.Confirm(new DialogParameters() {
        Header = Resources.FontAgentHeader,
        Content = "The tag will be permanently removed from the database and all associated fonts",
        Closed = (s, e) => {
          if (e.DialogResult == true) {
            using (new EldalorEntityFactory().GetEntities()) {
              Tags.Remove(tag);
            }
          }
        },
        Owner = Application.Current.MainWindow,
        DialogStartupLocation = WindowStartupLocation.CenterOwner
      });
    }
  }
}
