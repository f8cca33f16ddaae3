/*
 * Stores favorite posts in a local SQLite database under the app data directory, using one lazily
 * opened async connection that every static method shares. Each public method first creates the
 * Favorites table if it is missing, then inserts, queries or deletes rows, so callers need no
 * setup call. Rows are looked up by post id or title, compared case-insensitively, and deletion
 * goes by the integer key those lookups return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SQLite;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.Maui.Storage;

namespace Wordpress.Helpers
{
    public class Database
    {
        const string DbName = "com.braritor.lanroza.db";
        static SQLiteAsyncConnection _connection;

        /// <summary>
        /// One row per saved post; SQLite assigns Id on insert, so new items can leave it at 0.
        /// </summary>
        public class Favorites
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public string Title { get; set; }
            public string Image { get; set; }
            public string Content { get; set; }
            public string Author { get; set; }
            public string AuthorPic { get; set; }
            public string Category { get; set; }
            public string CategoryId { get; set; }
            public string PostId { get; set; }
            public DateTime Published { get; set; }
        }

        static string DbPath => Path.Combine(FileSystem.AppDataDirectory, DbName);

        /// <summary>
        /// Opened on first use and reused afterwards; the Create flag makes the database file when
        /// it does not exist yet.
        /// </summary>
        static SQLiteAsyncConnection _database => _connection ?? (_connection = new SQLiteAsyncConnection(DbPath, 
        (SQLite.SQLiteOpenFlags.ReadWrite | SQLite.SQLiteOpenFlags.Create | SQLite.SQLiteOpenFlags.SharedCache)));

        static async Task CreateTableIfNotExists<TTable>() where TTable : class, new()
        {
            await _database.CreateTableAsync<TTable>();
        }

        /// <summary>
        /// Only the Favorites table is ensured before the insert, and the result is true when the
        /// insert reports at least one row written.
        /// </summary>
        public static async Task<bool> AddFavorite<TTable>(TTable item) where TTable : class, new()
        {
            await CreateTableIfNotExists<Favorites>();
            return await _database?.InsertAsync(item) > 0;
        }

        public static async Task<List<Favorites>> GetAll()
        {
            await CreateTableIfNotExists<Favorites>();
            return await _database?.Table<Favorites>().ToListAsync();
        }

        public static async Task<int> GetKeyByPostID(string postId)
        {
            await CreateTableIfNotExists<Favorites>();
            // Both sides are lowered, so a stored "ABC" matches "abc"; when several rows match,
            // the first one found is used.
            var favorite = await _database?.Table<Favorites>().Where(d => d.PostId.ToLower() == postId.ToLower()).FirstOrDefaultAsync();
            // No match returns key 0, which no row has, so deleting it removes nothing.
            return favorite?.Id ?? 0;
        }
        public static async Task<int> GetKeyByTitle(string title)
        {
            await CreateTableIfNotExists<Favorites>();
            var favorite = await _database?.Table<Favorites>().Where(d => d.Title.ToLower() == title.ToLower()).FirstOrDefaultAsync();
            return favorite?.Id ?? 0;
        }

        public static async Task<int> CheckExist(string postId)
        {
            await CreateTableIfNotExists<Favorites>();
            // A count, not a row, so any result above 0 means the post is already saved, and a
            // post saved twice gives 2.
            return await _database?.Table<Favorites>().Where(d => d.PostId.ToLower() == postId.ToLower()).CountAsync();
        }


        public static async Task DeleteOne(int key)
        {
            await CreateTableIfNotExists<Favorites>();
           await _database?.DeleteAsync<Favorites>(key);
        }
        public static async Task DeleteAll()
        {
            await CreateTableIfNotExists<Favorites>();
            // Removes every favorite row but keeps the table itself.
            await _database?.DeleteAllAsync<Favorites>();
        }

    }
}
