/*
 * Opens the SQLite file and creates the Organization table on construction.
 */
using Beltetro.Domains.Models;
using SQLite;

namespace Beltetro.Domains.Context
{
    public class DbContext : SQLiteConnection
    {
        /// <summary>
        /// The flag sets how DateTime columns are stored.
        /// </summary>
        public DbContext(string dbPath, bool storeDateTimeAsTicks = false) : base(dbPath, storeDateTimeAsTicks)
        {
            // Create tables
            CreateTable<Organization>();            
        }
    }
}
