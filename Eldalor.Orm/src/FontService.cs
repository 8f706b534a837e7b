using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Eldalor.Orm
{
    #region FontService

    /// <summary>
    /// Keeps the fonts of the library in memory. The fonts are read once with their sets, tags,
    /// files and errors; the batch methods then keep Fonts in step with changes that the callers
    /// have already saved, or that live in memory only, such as third-party fonts.
    /// </summary>
    public class FontService : IFontService
    {
        public ObservableCollection<FaFont> Fonts { get; set; } = new ObservableCollection<FaFont>();

        /// <summary>
        /// Reads the fonts from the database into a new Fonts collection and returns it.
        /// </summary>
        public async Task<ObservableCollection<FaFont>> GetFontsAsync(bool excludeSystemFonts)
        {
            using (var entities = new EldalorEntityFactory().GetEntities())
            {
                var query = entities.FaFonts.AsNoTracking()
                    .Include(f => f.FaFontSets)
                    .Include(f => f.FaTags)
                    .Include(f => f.FaFontFiles)
                    .Include(f => f.FaErrors);
                if (excludeSystemFonts)
                {
                    query = query.Where(f => !f.SystemFont);
                }

                Fonts = new ObservableCollection<FaFont>(await query.ToListAsync());
            }
            return Fonts;
        }

        /// <summary>
        /// The cached fonts that belong to the set; empty when no set has that id.
        /// </summary>
        public List<FaFont> GetFontsForSet(long setId)
        {
            using (var entities = new EldalorEntityFactory().GetEntities())
            {
                var set = entities.FaFontSets.AsNoTracking().SingleOrDefault(s => s.SetId == setId);
                return set == null ? new List<FaFont>() : set.SelectFonts(Fonts);
            }
        }

        public void AddFonts(List<FaFont> fonts)
        {
            foreach (var font in fonts)
            {
                Fonts.Add(Loaded(font));
            }
        }

        /// <summary>
        /// A font read again by the caller passes its sets, tags and activation to the cached font
        /// with the same Gid, the one the panes hold. Fonts that are not cached are left out.
        /// </summary>
        public void UpdateFonts(List<FaFont> inFonts)
        {
            foreach (var font in inFonts)
            {
                var cached = Fonts.FirstOrDefault(f => f.Equals(font));
                if (cached != null && cached != font)
                {
                    Loaded(font);
                    cached.FaFontSets = font.FaFontSets;
                    cached.FaTags = font.FaTags;
                    cached.Active = font.Active;
                    cached.IsAutoActivated |= font.IsAutoActivated;
                }
            }
        }

        /// <summary>
        /// Fonts are matched by Gid.
        /// </summary>
        public void RemoveFonts(List<FaFont> inFonts)
        {
            foreach (var font in inFonts)
            {
                Fonts.Remove(font);
            }
        }

        /// <summary>
        /// Reads the font's collections, which loads them while the caller's context is still
        /// open, so the cached font keeps them after that context is disposed.
        /// </summary>
        private static FaFont Loaded(FaFont font)
        {
            font.FaFontSets.ToList();
            font.FaTags.ToList();
            font.FaFontFiles.ToList();
            font.FaErrors.ToList();
            return font;
        }
    }

    #endregion
}
