using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;

namespace Beltetro.Data
{
    /// <summary>
    /// The local SQLite store: saved login profiles and server answers kept for offline use.
    /// </summary>
    public class OfflineDatabase
    {
        private readonly SQLiteAsyncConnection database;
        private readonly Task created;

        public OfflineDatabase(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            created = CreateTables();
        }

        private async Task CreateTables()
        {
            await database.CreateTableAsync<ObririoLogin>().ConfigureAwait(false);
            await database.CreateTableAsync<OfflineWebResponse>().ConfigureAwait(false);
        }

        public async Task<List<ObririoLogin>> GetObririoLoginsAsync()
        {
            await created.ConfigureAwait(false);
            return await database.Table<ObririoLogin>().OrderBy(l => l.Server).ThenBy(l => l.Username).ToListAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Saves a profile; a profile for the same server and user name is updated instead of
        /// being added twice.
        /// </summary>
        public async Task SaveObririoLogin(ObririoLogin login)
        {
            await created.ConfigureAwait(false);
            if (login.ID == 0)
            {
                var existing = await database.Table<ObririoLogin>().Where(l => l.Server == login.Server && l.Username == login.Username).FirstOrDefaultAsync().ConfigureAwait(false);
                if (existing != null)
                    login.ID = existing.ID;
            }

            if (login.ID == 0)
                await database.InsertAsync(login).ConfigureAwait(false);
            else
                await database.UpdateAsync(login).ConfigureAwait(false);
        }

        public async Task DeleteObririoLogin(ObririoLogin login)
        {
            await created.ConfigureAwait(false);
            await database.DeleteAsync<ObririoLogin>(login.ID).ConfigureAwait(false);
        }

        public async Task SaveOfflineResponse(OfflineWebResponse response)
        {
            await created.ConfigureAwait(false);
            await database.InsertAsync(response).ConfigureAwait(false);
        }

        /// <summary>
        /// The latest answer stored for the same user, address and parameters, or null.
        /// </summary>
        public async Task<OfflineWebResponse> GetOfflineResponse(string username, string address, string parameters)
        {
            await created.ConfigureAwait(false);
            return await database.Table<OfflineWebResponse>()
                .Where(r => r.Username == username && r.Address == address && r.Parameters == parameters)
                .OrderByDescending(r => r.SavedTime)
                .ThenByDescending(r => r.ID)
                .FirstOrDefaultAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// True when any answer is stored for this user on a server whose addresses start with
        /// the given text.
        /// </summary>
        public async Task<bool> HasOfflineResponses(string username, string addressStart)
        {
            await created.ConfigureAwait(false);
            return await database.Table<OfflineWebResponse>()
                .Where(r => r.Username == username && r.Address.StartsWith(addressStart))
                .CountAsync().ConfigureAwait(false) > 0;
        }

        public async Task<List<OfflineWebResponse>> GetOfflineResponsesAsync()
        {
            await created.ConfigureAwait(false);
            return await database.Table<OfflineWebResponse>().OrderByDescending(r => r.SavedTime).ToListAsync().ConfigureAwait(false);
        }

        public async Task DeleteOfflineResponses()
        {
            await created.ConfigureAwait(false);
            await database.DeleteAllAsync<OfflineWebResponse>().ConfigureAwait(false);
        }
    }
}
