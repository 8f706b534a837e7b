using System.Data.SQLite;

namespace Eldalor.Orm
{
    #region EldalorEntityFactory

    /// <summary>
    /// Opens contexts on the database file named by DatabasePath, which the application sets at
    /// start-up and whenever the database moves.
    /// </summary>
    public class EldalorEntityFactory
    {
        public static string DatabasePath { get; set; }

        /// <summary>
        /// Each call gives a new context that the caller disposes.
        /// </summary>
        public FontAgentProEntities GetEntities()
        {
            return new FontAgentProEntities(new SQLiteConnection(string.Concat("Data Source=", DatabasePath)));
        }
    }

    #endregion
}
