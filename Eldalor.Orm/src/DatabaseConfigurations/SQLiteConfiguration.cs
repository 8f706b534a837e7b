using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Reflection;

namespace Eldalor.Orm.DatabaseConfigurations
{
    #region SQLiteConfiguration

    /// <summary>
    /// Registers the SQLite provider with Entity Framework in code, so the application's config
    /// file needs no provider entries.
    /// </summary>
    public class SQLiteConfiguration : DbConfiguration
    {
        public SQLiteConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            // The provider's own services instance, which EF takes from a config-file provider entry.
            SetProviderServices("System.Data.SQLite", (DbProviderServices)typeof(SQLiteProviderFactory).Assembly
                .GetType("System.Data.SQLite.EF6.SQLiteProviderServices")
                .GetField("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
        }
    }

    #endregion
}
