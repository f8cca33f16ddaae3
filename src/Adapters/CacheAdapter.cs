using SQLite;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Wordpress.Helpers;

namespace Wordpress.Adapters;

/// <summary>
/// Key/value cache stored in a SQLite file inside the app data folder. Every entry holds serialized
/// data and a UTC expiry time.
/// </summary>
public static class CacheAdapter
{
    #region -- SQLite Related --
    static SQLiteAsyncConnection _database;

    private static async Task Init()
    {
        // The connection is opened only once and reused after that, and the table is created on
        // first use.
        if (_database != null)
            return;
        _database = new SQLiteAsyncConnection(Path.Combine(FileSystem.AppDataDirectory,
                $"{AppInfo.PackageName}-Cache.db"),
            SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.SharedCache);
        await _database.CreateTableAsync<CacheContent>().ConfigureAwait(false);
    }


    record CacheContent
    {
        [PrimaryKey] [AutoIncrement] public int Id { get; set; }
        public string Key { get; init; }

        public string CacheData { get; init; }

        public DateTime ExpirationDate { get; init; }
    }

    #endregion

    #region Add Item

    /// <summary>
    /// Adds or updates an Cache by its key
    /// </summary>
    /// <param name="key">Identifier for the Item</param>
    /// <param name="data">Item to be inserted</param>
    /// <param name="expireIn">TimeSpan for when the Item should expire</param>
    /// <param name="IsUpdate">to update the items</param>
    public static async void Add<T>(string key, T data, TimeSpan expireIn,int IsUpdate=0)
    {
        try
        {
            if (data == null)
                return;
            await Init();
            var cont = new CacheContent
            {
                Key = key,
                ExpirationDate = GetExpiration(expireIn),
                CacheData = GetJson.SerializeData(data)
            };
            if (IsUpdate == 0)
            {
                // A row left under the key (an expired one) goes first, so Get finds the new value.
                await _database!.Table<CacheContent>().Where(d => d.Key == key).DeleteAsync();
                await _database?.InsertAsync(cont)!;
            }
            else
            {
                cont.Id = (await _database!.Table<CacheContent>().Where(d => d.Key == key).FirstAsync()).Id;
                await _database?.UpdateAsync(cont)!;
            }

            
        }
        catch (Exception)
        {
        }
        
    }

    #endregion

    #region Execution

    /// <summary>
    /// Checks to see if an item exists or not
    /// </summary>
    /// <param name="key">Identifier for the Item</param>
    /// <returns>True if the Item exists in the Cache</returns>
    public static async Task<bool> Exists(string key)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentException("Key can not be null or empty.", nameof(key));
            await Init();
            // Matching here ignores case, while Get and Empty match the key exactly.
            var count = await _database?.Table<CacheContent>().Where(d => d.Key.ToLower() == key.ToLower())
                .CountAsync()!;
            return count > 0;
        }
        catch (Exception)
        {
            return false;
        }
        
    }

    /// <summary>
    /// Gets the item by its key. If the item doesn't exist or is expired, it will return the T default.
    /// </summary>
    /// <typeparam name="T">Type of Item</typeparam>
    /// <param name="key">Identifier for the Item</param>
    /// <returns></returns>
    public static async Task<T> Get<T>(string key)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentException("Key can not be null or empty.", nameof(key));
            T fComp = default;
            await Init();
            var cached = await _database?.Table<CacheContent>().Where(d => d.Key == key).FirstOrDefaultAsync()!;
            // An expired entry stays in the table until EmptyExpired removes it; Get returns
            // default for it.
            if (cached == null || await IsExpired(key))
                return fComp;
            // Entries whose type is not string are deserialized from JSON; string entries return
            // the stored text unchanged.
            if (!IsString(fComp) && cached.CacheData != null)
                return GetJson.DeserializeData<T>(cached.CacheData);
            return (T)(object)cached.CacheData;
        }
        catch (Exception)
        {
            return default;
        }
       
    }

    /// <summary>
    /// Nullable&lt;T&gt; is unwrapped first, but a nullable can never be a string, so in practice
    /// only typeof(string) gives true.
    /// </summary>
    private static bool IsString<T>(T item)
    {
        var t = typeof(T);
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
            t = Nullable.GetUnderlyingType(t);
        return Type.GetTypeCode(t) == TypeCode.String;
    }
    
    /// <summary>
    /// Checj if the Cache Item is expired or not.
    /// </summary>
    /// <param name="key">Identifier for the Item</param>
    /// <returns></returns>
    public static async Task<bool> IsExpired(string key)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentException("Key can not be null or empty.", nameof(key));
            await Init();
            var cached = await _database?.Table<CacheContent>().Where(d => d.Key.ToLower() == key.ToLower())
                .FirstOrDefaultAsync()!;
            if (cached == null)
                return true;
            // The expiry is stored as UTC ticks and read back as Unspecified, so it is compared
            // as it is: converting it would treat it as local time and shift it by the zone offset.
            return DateTime.UtcNow > cached.ExpirationDate;
        }
        catch (Exception)
        {
            return true;
        }
        
    }

    /// <summary>
    /// Clears the Cache of all expired Items.
    /// </summary>
    public static async void EmptyExpired()
    {
        try
        {
            await Init();
            var expired = await _database?.Table<CacheContent>().Where(d => d.ExpirationDate < DateTime.UtcNow)
                .ToListAsync()!;
            foreach (var exp in expired)
                await _database.DeleteAsync<CacheContent>(exp.Id);
        }
        catch (Exception)
        {
        }
       
    }

    /// <summary>
    /// Clears all Cache Items even if it hasn't expired yet.
    /// </summary>
    public static async void EmptyAll()
    {
        try
        {
            await Init();
            await _database?.DeleteAllAsync<CacheContent>()!;
        }
        catch (Exception)
        {
        }
        
    }

    /// <summary>
    /// Clears the specified key item if even it hasn't expired.
    /// </summary>
    /// <param name="key">Identifier for the Item</param>
    public static async void Empty(params string[] key)
    {
        try
        {
            foreach (var k in key)
            {
                if (string.IsNullOrWhiteSpace(k))
                    continue;
                await Init();
               await _database?.Table<CacheContent>().Where(d => d.Key == k).DeleteAsync()!;
                
            }
        }
        catch (Exception)
        {
        }
    }

    #endregion

    #region Helper

    /// <summary>
    /// Adding a span that goes past the DateTime range throws. For example, TimeSpan.MaxValue falls
    /// back to DateTime.MaxValue, so the entry never expires.
    /// </summary>
    private static DateTime GetExpiration(TimeSpan timeSpan)
    {
        DateTime comp;
        
        try
        {
            comp = DateTime.UtcNow;
            comp =  comp.Add(timeSpan);
        }
        catch
        {
            // Only the milliseconds part of the span is tested, so a negative span with whole
            // seconds still ends up as MaxValue.
            if (timeSpan.Milliseconds < 0)
                comp = DateTime.MinValue;
            else
                comp = DateTime.MaxValue;
        }

        return comp;
    }

    #endregion
}
