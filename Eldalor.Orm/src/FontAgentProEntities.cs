using System.Data.Common;
using System.Data.Entity;
using Eldalor.Orm.DatabaseConfigurations;

namespace Eldalor.Orm
{
    #region FontAgentProEntities

    /// <summary>
    /// The Entity Framework context over the SQLite catalogue. The schema belongs to the
    /// application, which creates and upgrades it with SQL, so the context never creates or
    /// checks the database. Lazy loading stays on while the context is open.
    /// </summary>
    [DbConfigurationType(typeof(SQLiteConfiguration))]
    public class FontAgentProEntities : DbContext
    {
        static FontAgentProEntities()
        {
            Database.SetInitializer<FontAgentProEntities>(null);
        }

        /// <summary>
        /// The context owns the connection and closes it when disposed.
        /// </summary>
        public FontAgentProEntities(DbConnection connection)
            : base(connection, true)
        {
        }

        public DbSet<FaFont> FaFonts { get; set; }
        public DbSet<FaFontSet> FaFontSets { get; set; }
        public DbSet<FaFontFile> FaFontFiles { get; set; }
        public DbSet<FaTag> FaTags { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            var font = modelBuilder.Entity<FaFont>();
            font.ToTable("FaFonts").HasKey(f => f.FontId);
            // Members computed from the columns, kept in memory or writing through their own
            // context have no column.
            font.Ignore(f => f.IsActive);
            font.Ignore(f => f.IsShared);
            font.Ignore(f => f.IsSystemFont);
            font.Ignore(f => f.IsTypekitFont);
            font.Ignore(f => f.IsSkyFont);
            font.Ignore(f => f.IsArial);
            font.Ignore(f => f.IsAutoActivated);
            font.Ignore(f => f.IsChecked);
            font.Ignore(f => f.FontComments);
            font.Ignore(f => f.FontRating);
            font.Ignore(f => f.Weight);
            font.Ignore(f => f.FontStyle);
            font.Ignore(f => f.FontStretch);
            font.Ignore(f => f.Typeface);
            font.Ignore(f => f.Glyphs);
            font.Ignore(f => f.TypekitFontFiles);
            font.Ignore(f => f.GlyphDictionary);
            font.Ignore(f => f.GlyphCategories);
            font.HasMany(f => f.FaFontFiles).WithRequired(f => f.FaFont).HasForeignKey(f => f.FontId);
            font.HasMany(f => f.FaErrors).WithRequired(e => e.FaFont).HasForeignKey(e => e.FontId);
            font.HasMany(f => f.FaTags).WithMany(t => t.FaFonts)
                .Map(m => m.ToTable("FaFontTags").MapLeftKey("FontId").MapRightKey("TagId"));

            var set = modelBuilder.Entity<FaFontSet>();
            set.ToTable("FaFontSets").HasKey(s => s.SetId);
            set.Ignore(s => s.Sets);
            set.Ignore(s => s.Name);
            set.Ignore(s => s.IsStartupSet);
            set.Ignore(s => s.IsShared);
            set.Ignore(s => s.IsActive);
            set.HasMany(s => s.FaFonts).WithMany(f => f.FaFontSets)
                .Map(m => m.ToTable("FaFontSetFonts").MapLeftKey("SetId").MapRightKey("FontId"));

            modelBuilder.Entity<FaFontFile>().ToTable("FaFontFiles").HasKey(f => f.FontFileId);
            modelBuilder.Entity<FaError>().ToTable("FaErrors").HasKey(e => e.ErrorId);
            modelBuilder.Entity<FaTag>().ToTable("FaTags").HasKey(t => t.TagId);
            modelBuilder.Entity<FaFontUsage>().ToTable("FaFontUsage").HasKey(u => u.Id);
            modelBuilder.Entity<FaUserAssign>().ToTable("FaUserAssign").HasKey(u => u.Id);
            modelBuilder.Entity<FaClientModel>().ToTable("FaClientModel").HasKey(c => c.ClientModelId);
        }

        /// <summary>
        /// Lazy loading is switched off first, so entities read through this context can still
        /// be used afterwards: their collections then hold what was loaded, and reading them no
        /// longer tries to reach the closed database.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Configuration.LazyLoadingEnabled = false;
            base.Dispose(disposing);
        }
    }

    #endregion
}
