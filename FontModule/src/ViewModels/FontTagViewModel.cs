/*
 * Drives the font tag pane: it holds every known tag and the tags shared by the currently selected
 * fonts, and applies tag and comment edits to those fonts. Each FontSelectionChangedEvent replaces
 * Fonts and rebuilds SelectedTags. The commands then change the fonts and pass them to
 * fontService.UpdateFonts, and OnTagSelectionChanged also writes the tag links to the database.
 * While SelectedTags is rebuilt in code, CanExecute is false, so the tag-selection command cannot
 * run until the rebuild ends.
 */
using Eldalor.Core;
using static Eldalor.Core.Enums;
using Eldalor.Core.Events;
using Eldalor.Orm;
using FontModule.Views;
using Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Text;

namespace FontModule.ViewModels {
  public class FontTagViewModel : FontListViewModelBase {
    public FontTagViewModel(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator, Eldalor.Properties.ISettingsService settingsService, IFontService fontService) : base(regionManager, eventAggregator, settingsService, fontService) {
      this.container = container;
      eventAggregator.GetEvent<FontSelectionChangedEvent>().Subscribe(OnFontSelectionChanged);
      AddTagCommand = new DelegateCommand<string>(OnAddTag);
      AddSuggestedTagCommand = new DelegateCommand(OnAddSuggestedTag);
      ManageTagsCommand = new DelegateCommand(OnManageTags);
      SaveCommentsCommand = new DelegateCommand(OnSaveComments);
      RevertCommentsCommand = new DelegateCommand(OnRevertComments);

      PaneType = PaneType.FontTags;

      CanExecute = true;
      TagSelectionChangedCommand = new DelegateCommand<ObservableCollection<FaTag>>(OnTagSelectionChanged, TagSelectionChangedCanExecute);
      using (var ctx = new EldalorEntityFactory().GetEntities()) {
        Tags = new ObservableCollection<FaTag>(ctx.FaTags.ToList());
      }
    }

    /// <summary>
    /// Gates TagSelectionChangedCommand by CanExecute, so refilling SelectedTags in code is not
    /// taken for a user's tag edit.
    /// </summary>
    private bool TagSelectionChangedCanExecute(ObservableCollection<FaTag> arg) {
      return CanExecute;
    }

    /// <summary>
    /// Refresh Tags List
    /// </summary>
    private void UpdateTags() {
      // Runs after the manage-tags dialog succeeds. It reloads every tag, then refills
      // SelectedTags with instances from the new list so both collections share objects. Single
      // throws if a font still holds a tag that is no longer in the database.
      using (var ctx = new EldalorEntityFactory().GetEntities()) {
        Tags = new ObservableCollection<FaTag>(ctx.FaTags.ToList());
        CanExecute = false;
        SelectedTags.Clear();
        foreach (var font in Fonts) {
          // Only the tags that every selected font has are collected, as in
          // OnFontSelectionChanged.
          foreach (var tag in font.FaTags.ToList()) {
            // Each font repeats the shared tags, and the Any check adds each one once: fonts with
            // tags {1,2} and {2,3} yield only tag 2.
            if (!SelectedTags.Any(t => t.TagId == tag.TagId) && Fonts.All(f => f.FaTags.Any(t => t.TagId == tag.TagId))) {
              var existing = Tags.Single(t => t.TagId == tag.TagId);
              SelectedTags.Add(existing);
            }
          }
        }
        CanExecute = true;
        OnPropertyChanged(() => SelectedTags);
      }
    }

    /// <summary>
    /// Returns an empty string for zero fonts and the name for one font. For three fonts led by
    /// Arial it returns "3 selected fonts | Arial and 2 others". It also sets SelectedFontsLabel.
    /// </summary>
    private string GenerateSelectedFontNames(List<FaFont> fonts) {
      SelectedFontsLabel = fonts.Count <= 1 ? "Selected Font: " : "Selected Fonts: ";
      var sb = new StringBuilder();
      if (fonts != null) {
        if (fonts.Count == 1) {
          sb.Append(fonts.First().Name);
        } else if (fonts.Count > 1) {
          sb.Append(fonts.Count).Append(" selected fonts").Append(" | ");
          sb.Append(fonts.First().Name);
          sb.Append(" and ");
          sb.Append(fonts.Count - 1).Append(" others");
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// Comments come from the first font only, and editing is enabled only when that font is not a
    /// system, Typekit or Sky font. SelectedTags is then refilled with the tags common to all
    /// fonts.
    /// </summary>
    private void OnFontSelectionChanged(List<FaFont> fonts) {
      SelectedFontNames = GenerateSelectedFontNames(fonts);
      Fonts = new ObservableCollection<FaFont>(fonts);
      Comments = Fonts.Any() ? Fonts.First().Comments : string.Empty;
      EnableComments = Fonts.Any() && !Fonts.First().IsSystemFont &&
        !Fonts.First().IsTypekitFont && !Fonts.First().IsSkyFont;
      AssignedTagsText = fonts.Count > 1 ? "Common Tags in Selection" : "Assigned Tags";
      CanExecute = false;
      SelectedTags.Clear();
      if (fonts.Any()) {
        // Intersecting with each font in turn leaves only the tags they all share; the first pass
        // intersects the list with itself.
        var commonTags = fonts.First().FaTags;
        foreach (var font in fonts) {
          commonTags = commonTags.Intersect(font.FaTags, new TagComparer()).ToList();
        }
        foreach (var commonTag in commonTags) {
          // A common tag missing from Tags is appended, so SelectedTags stays a subset of Tags.
          var existing = Tags.SingleOrDefault(t => t.TagId == commonTag.TagId);
          if (existing == null) {
            Tags.Add(commonTag);
            SelectedTags.Add(commonTag);
          } else {
            SelectedTags.Add(existing);
          }
        }
        OnPropertyChanged(() => SelectedTags);
      }
      CanExecute = true;
    }

    /// <summary>
    /// Splits on commas and trims, so "serif, ,bold" gives "serif" and "bold". Names must match an
    /// existing tag exactly, and SingleOrDefault throws if two tags share a name. Only a newly
    /// created tag is attached to the fonts; an existing match is only selected.
    /// </summary>
    private void OnAddTag(string names) {
      if (!string.IsNullOrEmpty(names)) {
        var tagNames = names.Split(',');
        foreach (var tagName in tagNames) {
          if (!string.IsNullOrEmpty(tagName.Trim())) {
            var existing = Tags.SingleOrDefault(t => t.Name == tagName.Trim());
            if (existing == null) {
              var tag = new FaTag {
                Name = tagName.Trim(),
                Gid = Guid.NewGuid().ToString().ToUpper(),
                Created = DateTime.Now,
                Creator = true,
                Shared = false
              };

              foreach (var font in Fonts) {
                font.AddTag(tag);
              }
              Tags.Add(tag);
              SelectedTags.Add(tag);
              SearchText = string.Empty;
            } else {
              SelectedTags.Add(existing);
            }
          }
        }
        // Runs once after all names, even when every name was blank.
        fontService.UpdateFonts(Fonts.ToList());
      }
    }

    /// <summary>
    /// Follows OnAddTag for a single, untrimmed name from SuggestProvider.SearchText, which is
    /// cleared only when a new tag is created.
    /// </summary>
    private void OnAddSuggestedTag() {
      if (!string.IsNullOrEmpty(SuggestProvider.SearchText)) {
        var existing = Tags.SingleOrDefault(t => t.Name == SuggestProvider.SearchText);
        if (existing == null) {
          var tag = new FaTag {
            Name = SuggestProvider.SearchText,
            Gid = Guid.NewGuid().ToString().ToUpper(),
            Created = DateTime.Now,
            Creator = true,
            Shared = false
          };

          foreach (var font in Fonts) {
            font.AddTag(tag);
          }
          Tags.Add(tag);
          SelectedTags.Add(tag);
          SuggestProvider.SearchText = string.Empty;
          OnPropertyChanged(() => SuggestProvider.SearchText);
        } else {
          SelectedTags.Add(existing);
        }
        fontService.UpdateFonts(Fonts.ToList());
      }
    }

    private void OnManageTags() {
      var view = container.Resolve<ManageTagsView>();
      view.Owner = container.Resolve<IShell>() as System.Windows.Controls.ContentControl;
      view.ShowDialog();
      // Tags are reloaded only when the dialog returns true; otherwise Tags and SelectedTags stay
      // as they were.
      if (view.DialogResult == true) {
        UpdateTags();
      }
    }

    /// <summary>
    /// Needs at least one selected font, because First throws on an empty list; only the first font
    /// receives the text.
    /// </summary>
    private void OnSaveComments() {
      Fonts.First().FontComments = comments;
    }

    /// <summary>
    /// Drops unsaved edits by rereading the first font's Comments, or uses an empty string when
    /// nothing is selected.
    /// </summary>
    private void OnRevertComments() {
      Comments = Fonts.Any() ? Fonts.First().Comments : string.Empty;
    }

    /// <summary>
    /// Diffs the new selection against the tags common to all fonts. For example, common {1,2} with
    /// selection {2,3} removes tag 1 and adds tag 3 on each font. Tags held by only some fonts are
    /// untouched, and a null selection or an empty Fonts does nothing.
    /// </summary>
    private void OnTagSelectionChanged(ObservableCollection<FaTag> tags) {
      if (tags != null && Fonts.Any()) {
        var commonTags = Fonts.First().FaTags;
        foreach (var fa in Fonts) {
          commonTags = commonTags.Intersect(fa.FaTags, new TagComparer()).ToList();
        }
        using (var ctx = new EldalorEntityFactory().GetEntities()) {
          var addedTags = tags.Except(commonTags, new TagComparer()).ToList();
          var removedTags = commonTags.Except(tags, new TagComparer()).Select(t => t.TagId).ToList();
          // System, Typekit and Sky fonts are skipped, both in memory and in the database.
          foreach (var font in Fonts.Where(f => !f.IsSystemFont && !f.IsTypekitFont && !f.IsSkyFont)) {
            var dbFont = ctx.FaFonts.Single(f => f.FontId == font.FontId);
            foreach (var tagId in removedTags) {
              var nt = ctx.FaTags.Single(t => t.TagId == tagId);
              dbFont.FaTags.Remove(nt);
              // This Single cannot miss, because removed tags come from the tags every font
              // shares.
              font.FaTags.Remove(font.FaTags.Single(t => t.TagId == tagId));
            }
            foreach (var tag in addedTags) {
              // An added tag must already exist in the database, or Single throws.
              var nt = ctx.FaTags.Single(t => t.TagId == tag.TagId);
              dbFont.FaTags.Add(nt);
              font.FaTags.Add(tag);
            }
          }
          // One save commits the links for all fonts before the in-memory fonts go to fontService.
          ctx.SaveChanges();
          fontService.UpdateFonts(Fonts.ToList());
        }
      }
    }

    #region Bindable Properties
    private ObservableCollection<FaTag> tags = new ObservableCollection<FaTag>();
    public ObservableCollection<FaTag> Tags {
      get {
        return tags;
      }
      set {
        tags = value;
        OnPropertyChanged(() => Tags);
      }
    }

    /// <summary>
    /// Tags shared by all selected fonts; it is cleared and refilled in place rather than replaced.
    /// </summary>
    private ObservableCollection<FaTag> selectedTags = new ObservableCollection<FaTag>();
    public ObservableCollection<FaTag> SelectedTags {
      get {
        return selectedTags;
      }
      set {
        selectedTags = value;
        OnPropertyChanged(() => SelectedTags);
      }
    }

    private string searchText;
    public string SearchText {
      get {
        return searchText;
      }
      set {
        searchText = value;
        OnPropertyChanged(() => SearchText);
      }
    }

    private SuggestProvider suggestProvider;
    public SuggestProvider SuggestProvider {
      get { return suggestProvider; }
      set {
        suggestProvider = value;
        OnPropertyChanged(() => SuggestProvider);
      }
    }

    private string selectedFontNames;
    public string SelectedFontNames {
      get {
        return selectedFontNames;
      }
      set {
        selectedFontNames = value;
        OnPropertyChanged(() => SelectedFontNames);
      }
    }

    private string selectedFontsLabel;
    public string SelectedFontsLabel {
      get {
        return selectedFontsLabel;
      }
      set {
        selectedFontsLabel = value;
        OnPropertyChanged(() => SelectedFontsLabel);
      }
    }

    private string comments;
    public string Comments {
      get {
        return comments;
      }
      set {
        comments = value;
        OnPropertyChanged(() => Comments);
      }
    }

    private string assignedTagsText;
    public string AssignedTagsText {
      get {
        return assignedTagsText;
      }
      set {
        assignedTagsText = value;
        OnPropertyChanged(() => AssignedTagsText);
      }
    }

    private bool enableComments;
    public bool EnableComments {
      get { return enableComments; }
      set {
        enableComments = value;
        OnPropertyChanged(() => EnableComments);
      }
    }
    #endregion

    #region Commands
    public DelegateCommand<string> AddTagCommand { get; private set; }
    public DelegateCommand AddSuggestedTagCommand { get; private set; }
    public DelegateCommand ManageTagsCommand { get; private set; }
    public DelegateCommand<ObservableCollection<FaTag>> TagSelectionChangedCommand { get; private set; }
    public DelegateCommand SaveCommentsCommand { get; private set; }
    public DelegateCommand RevertCommentsCommand { get; private set; }
    #endregion

    protected readonly IUnityContainer container;
    /// <summary>
    /// False only while SelectedTags is refilled in code.
    /// </summary>
    private bool CanExecute { get; set; }
  }
}
