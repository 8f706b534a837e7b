/*
 * Keeps a font's shown glyphs in step with a chosen glyph category, whose keys have the form "Name
 * - count". When the font selection changes to a list that lacks the current font, the first font
 * becomes current and the category of the same name is kept, else the font's first category is
 * used. The category command rebuilds Font.Glyphs from the current font's matching GlyphDictionary
 * entry. Both paths turn each glyph into an object holding FontPath and Glyph, and the command
 * reads the Font that the selection path sets.
 */
using static Eldalor.Core.Enums;
using Eldalor.Orm;
using Eldalor.Properties;
using Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;


namespace FontModule.ViewModels
{
    public class FontGlyphViewModel : FontViewModel
    {
        private string selectedGlyphCategory;
        public DelegateCommand<string> SelectionGlyphCategoryChangedCommand { get; private set; }
        public string SelectedGlyphCategory
        {
            get
            {
                return selectedGlyphCategory;
            }
            set
            {
                selectedGlyphCategory = value;
                OnPropertyChanged(() => SelectedGlyphCategory);
            }
        }
        public FontGlyphViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService settingsService, IFontService fontService) : base(regionManager, eventAggregator, settingsService, fontService)
        {
            // The command can always run; the handler itself skips a null item.
            SelectionGlyphCategoryChangedCommand = new DelegateCommand<string>(OnSelectionGlyphCategoryChanged, x => { return true; });
            PaneType = PaneType.FontGlyph;
        }

        protected override void OnFontSelectionChanged(List<FaFont> fonts)
        {
            // A null or empty list, or one that still holds the current font anywhere, leaves the
            // font, category and glyphs unchanged.
            if (fonts != null && fonts.Any() && !fonts.Contains(Font))
            {
                if (SelectedGlyphCategory != null)
                {
                    // Category keys are read as "Name - count". The name ends at the last " - ",
                    // so "Latin Extended-B - 52" gives the name "Latin Extended-B".
                    var index = SelectedGlyphCategory.LastIndexOf(" - ");
                    // A key without " - " gives an index of -1, and Substring then throws
                    // ArgumentOutOfRangeException.
                    var category = SelectedGlyphCategory.Substring(0, index);

                    Font = fonts.First();
                    // The key with the same category name is kept, so the same category stays
                    // selected across fonts.
                    var kv = Font.GlyphDictionary.FirstOrDefault(d => d.Key.StartsWith(category + " - "));
                    // An empty or missing key means the new font has no category of that name.
                    if (!string.IsNullOrEmpty(kv.Key))
                    {
                        SelectedGlyphCategory = kv.Key;
                        Font.Glyphs = kv.Value.Select(g => new { FontPath = g.FontUri, Glyph = g.Index }).ToList<object>();

                    }
                    else
                    {
                        // With no match, the new font's first category is taken, so a selected
                        // "Greek - 40" on a font without Greek gives that font's first key.
                        kv = Font.GlyphDictionary.FirstOrDefault();
                        if (!string.IsNullOrEmpty(kv.Key))
                        {
                            SelectedGlyphCategory = kv.Key;
                            Font.Glyphs = kv.Value.Select(g => new { FontPath = g.FontUri, Glyph = g.Index }).ToList<object>();
                        }

                    }

                }
                else
                {
                    // With no category chosen yet, the new font's first category is selected.
                    Font = fonts.First();
                    var kv = Font.GlyphDictionary.FirstOrDefault();
                    if (!string.IsNullOrEmpty(kv.Key))
                    {
                        SelectedGlyphCategory = kv.Key;
                        Font.Glyphs = kv.Value.Select(g => new { FontPath = g.FontUri, Glyph = g.Index }).ToList<object>();
                    }

                }
            }
        }
        private void OnSelectionGlyphCategoryChanged(string item)
        {
            if (item != null)
            {
                // This uses the same "Name - count" parsing as the font change path. First throws
                // if no key of the current font has the name.
                var index = item.LastIndexOf(" - ");
                var category = item.Substring(0, index);
                // Only the name part of item is matched, so a key whose count differs in the
                // current font still matches.
                Font.Glyphs = Font.GlyphDictionary.First(d => d.Key.StartsWith(category + " - ")).Value.Select(g => new { FontPath = g.FontUri, Glyph = g.Index }).ToList<object>();
            }
        }
    }
}
