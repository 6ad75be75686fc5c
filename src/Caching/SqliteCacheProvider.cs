/*
 * Stores cached values as JSON text in DataCacheBlob rows reached through App.Sqlite, keyed by the
 * string BlobID. PutAsync serializes with embedded type names and inserts the row or overwrites
 * it, stamping the current time and the TTL. TryGetAsync reads the row back and deserializes it,
 * returning CreatedDate and TTL without checking expiry itself. Only Purge deletes rows past their
 * TTL. The async methods contain no awaits, so they finish their work before returning.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using SQLite.Net;
using Mobile.Core.ViewModels;
using Mobile.Core.Services;
using Mobile.Core.Models;
using Mobile;
using Mobile.Core;


namespace Mobile.Core.Caching
{
    public class SqliteCacheProvider : IDataCacheProvider
    {

        /// <summary>
        /// Purges on start-up, so rows that expired since the last run are gone before any lookup.
        /// </summary>
        public void Initialize()
        {
            this.Purge();
        }

        public void Purge()
        {
            // The TTL > 0 filter runs in the table query, and the AddSeconds expiry test runs in
            // memory after the first ToList.
            App.Sqlite.Execute<DataCacheBlob>(db =>
            {
                // Each blob expires by its own TTL; a TTL of 0 or less never expires.
                var cachedItems = db.Table<DataCacheBlob>().Where(c => c.TTL > 0).ToList().Where(c => c.CreatedDate.AddSeconds(c.TTL) <= DateTime.Now).ToList();

                // Deletes each expired row in turn; for example, a row created at 10:00:00 with
                // TTL 300 goes in any purge at or after 10:05:00.
                cachedItems
                    .ForEach(blob => db.Delete(blob));
            });
        }

        /// <summary>
        /// Removes every cached row whatever its TTL.
        /// </summary>
        public void Clear()
        {
            App.Sqlite.Execute<DataCacheBlob>(db =>
            {
                db.DeleteAll<DataCacheBlob>();
            });
        }

        public async Task<DataCacheResponse<T>> TryGetAsync<T>(string key)
        {
            
            // Starts as a miss, and fields are filled only when a row is found.
            var response = new DataCacheResponse<T>()
            {
                Success = false,
                Data = default(T),
                CreatedDate = DateTime.MinValue,
                ServerDate = DateTime.MinValue,
                TTL = 0
            };

            // Exact key match; FirstOrDefault yields null when no row has this key.
            var blob = App.Sqlite.Query<DataCacheBlob>(db => {
                return db.Table<DataCacheBlob>().FirstOrDefault(c => c.BlobID == key);
            });

            
            if (blob != null)
            {
                
                response.CreatedDate = blob.CreatedDate; 
                // ServerDate is the local clock at read time, not a value stored with the row.
                response.ServerDate = DateTime.Now; 
                response.TTL = blob.TTL;
                
            }
            
            // A row whose Data is null or empty still counts as a miss, though its CreatedDate and
            // TTL were filled in above.
            if (blob != null && !string.IsNullOrEmpty(blob.Data))
            {
                // Uses the same TypeNameHandling.Objects and simple assembly-name settings as
                // PutAsync, so the type names written there are read back here.
                response.Data = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(blob.Data, new Newtonsoft.Json.JsonSerializerSettings() { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Objects, TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple });
                response.Success = true;
            }
            else
            {
                response.Data = default(T);
                response.Success = false;
            }
            
            return response;
        }

        public async Task PutAsync<T>(string key, long secondsToLive, T o)
        {
            // Writes object type names in simple assembly form, and TryGetAsync must read with
            // matching settings.
            var data = Newtonsoft.Json.JsonConvert.SerializeObject(o, new Newtonsoft.Json.JsonSerializerSettings() { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Objects, TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple });

            var blob = App.Sqlite.Query<DataCacheBlob>(db =>
            {
                return db.Table<DataCacheBlob>()
                         .FirstOrDefault(c => c.BlobID == key);
            });

            // Inserts a new row for an unseen key, otherwise overwrites the existing row, so a key
            // is never stored twice by this method.
            if (blob == null)
            {
                blob = new DataCacheBlob()
                {
                    BlobID = key,
                    CreatedDate = DateTime.Now,
                    TTL = secondsToLive,
                    Data = data
                };

                App.Sqlite.Execute<DataCacheBlob>(db => db.Insert(blob));
            }
            else
            {
                blob.Data = data;
                // Rewriting CreatedDate restarts the TTL countdown from this write.
                blob.CreatedDate = DateTime.Now;
                blob.TTL = secondsToLive;
                App.Sqlite.Execute<DataCacheBlob>(db => db.Update(blob));
            }
        }

        public async Task InvalidateAsync(string key)
        {
            var IdentityStatus = App.Identity;
            
            App.Sqlite.Execute<DataCacheBlob>(db =>
            {
                // Deletes only rows whose key equals key exactly, and finding none is not an
                // error.
                var cachedItems =
                    db.Table<DataCacheBlob>()
                      .Where(c => c.BlobID == key)
                      .ToList();

                foreach (var cachedItem in cachedItems)
                    db.Delete(cachedItem);

            });
        }

        public async Task InvalidateMatchingAsync(string key)
        {
            var IdentityStatus = App.Identity;
            App.Sqlite.Execute<DataCacheBlob>(db =>
            {
                // Contains matches key anywhere in BlobID, so invalidating "user" also removes
                // "user:1" and "x-user".
                var cachedItems =
                    db.Table<DataCacheBlob>()
                      .Where(c => c.BlobID.Contains(key))
                      .ToList();

                foreach (var cachedItem in cachedItems)
                    db.Delete(cachedItem);

            });
        }

    }
}
