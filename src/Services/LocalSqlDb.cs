/*
 * Stores liked search results in a SQLite file. Every method first awaits the one-time table
 * creation, then reads, inserts or deletes LikedItems rows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using TelraRo.Models;
using TelraRo.Models.Backend;

namespace TelraRo.Services
{
    /// <summary>
    /// The liked items, kept in a local SQLite file.
    /// </summary>
    public class LocalSqlDb
    {
        readonly SQLiteAsyncConnection database;
        readonly Lazy<Task> created;

        public LocalSqlDb(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            // Lazy runs CreateTableAsync once, on first use, and every later call awaits the same
            // task.
            created = new Lazy<Task>(() => database.CreateTableAsync<LikedItems>());
        }

        public async Task<List<LikedItems>> GetLikedItems()
        {
            await created.Value;
            // Newest first, because Id grows with each insert.
            return await database.Table<LikedItems>().OrderByDescending(a => a.Id).ToListAsync();
        }

        public async Task<int> SaveLikedItemAsync(LikedItems item)
        {
            await created.Value;
            return await database.InsertAsync(item);
        }

        public async Task<int> DeleteLikedItemAsync(ImageSearchResponseResult item)
        {
            await created.Value;
            // Matched on SavedUrl and DestUrl, and only the first matching row is deleted. A null
            // item or metadata, or no match, returns 0 and removes nothing.
            var row = item?.Metadata == null ? null : await Find(item.Metadata.SavedUrl, item.Metadata.DestUrl);
            return row == null ? 0 : await database.DeleteAsync(row);
        }

        Task<LikedItems> Find(string savedUrl, string destUrl) =>
            database.Table<LikedItems>().Where(a => a.SavedUrl == savedUrl && a.DestUrl == destUrl).FirstOrDefaultAsync();
    }
}
