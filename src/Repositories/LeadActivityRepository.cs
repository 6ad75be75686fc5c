/*
 * Stores LeadActivity rows in a local SQLite table and reads them back by lead. Each synchronous
 * method runs its Async counterpart through AsyncHelper.RunSync. Every query or write takes a lock
 * shared by all instances of the class, so repository calls reach the connection one at a time.
 * Reads return every activity of one lead, writes stamp the creation time and upsert, and deletes
 * look up a single activity by its own ID. The JSON helpers do not touch the database; they
 * round-trip objects with embedded type names.
 */
using Mobile.Core.Helpers;
using Mobile.Core.Models;
using Mobile.Core.Services;
using Newtonsoft.Json;
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Mobile.Core.Repositories
{
    public class LeadActivityRepository : IRepository, IDisposable
    {
        /// <summary>
        /// Static, so the lock is shared by every instance of this repository, not held per
        /// connection.
        /// </summary>
        static object locker = new object();
        SQLiteConnection database;

        public LeadActivityRepository()
        {
            // The connection comes from the ISqliteService registered with the Xamarin.Forms
            // DependencyService. CreateTable adds the LeadActivity table when it is missing, so
            // later queries can assume it exists.
            this.database = DependencyService.Get<ISqliteService>().GetConnection();
            this.database.CreateTable<LeadActivity>();
        }

        /// <summary>
        /// An exception, whether from a bad key, a query or the cast, reaches the caller, as from
        /// GetAsync.
        /// </summary>
        public T Get<T>(object key) where T : class
        {
            return AsyncHelper.RunSync<T>(() => GetAsync<T>(key));
        }

        /// <summary>
        /// The key is parsed as a lead ID, not an activity ID, and all activities of that lead are
        /// returned. Nothing inside is awaited, so the query runs on the calling thread and the
        /// task comes back already completed.
        /// </summary>
        public async Task<T> GetAsync<T>(object key) where T : class
        {
            var leadId = new Guid();
            var results = new List<LeadActivity>();
            if (!Guid.TryParse(key.ToString(), out leadId))
            {
                throw new Exception("unable to parse Guid for GetAsync<LeadActivity>");
            }

            lock (locker)
            {
                results = database.Table<LeadActivity>().Where(c => c.LeadID == leadId).ToList();
            }

            // T has to be List<LeadActivity>. A List is not IConvertible, so ChangeType returns it
            // unchanged only when it already is the target type, and throws InvalidCastException
            // for any other T.
            return (T)Convert.ChangeType(results, typeof(T));
        }

        public bool Put(object key, object data)
        {
            return AsyncHelper.RunSync<bool>(() => PutAsync(key, data));
        }

        public async Task<bool> PutAsync(object key, object data)
        {
            bool result = false;
            var leadActivity = data as LeadActivity;

            if(leadActivity == null)
            {
                throw new NullReferenceException("Unable to convert object to LeadActivity");
            }

            // CreatedDate is overwritten with local time on every put, including a replace of an
            // existing row.
            leadActivity.CreatedDate = DateTime.Now;

            lock (locker)
            {
                Convert.ToBoolean(database.InsertOrReplace(leadActivity));
                // result becomes true once InsertOrReplace returns; a failure surfaces as an
                // exception rather than as false.
                result = true;
            }

            return await Task.FromResult(result);
        }

        public bool Delete(object key)
        {
            return AsyncHelper.RunSync<bool>(() => DeleteAsync(key));
        }

        /// <summary>
        /// Returns false when no activity has the parsed ID and true after the row is removed; an
        /// unparsable key throws instead.
        /// </summary>
        public async Task<bool> DeleteAsync(object key)
        {
            var leadActivityId = new Guid();
            if(!Guid.TryParse(key.ToString(), out leadActivityId))
            {
                throw new Exception("unable to parse Guid for DeleteAsync<LeadActivity>");
            }

            var result = false;

            lock (locker)
            {
                var activity = database.Table<LeadActivity>().FirstOrDefault(c => c.ID == leadActivityId);
                if (activity != null)
                {
                    Convert.ToBoolean(database.Delete(activity));
                    result = true;
                }
            }

            return await Task.FromResult(result);
        }


        public virtual string Serialize(object data)
        {
            // TypeNameHandling.Objects writes a "$type" entry with the simple assembly name on
            // each object, which Deserialize uses to rebuild the same concrete types.
            return JsonConvert.SerializeObject(data, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Objects, TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple });
        }

        public virtual T Deserialize<T>(string data) where T : class
        {
            // Null or empty input yields null rather than a parse error.
            if (!string.IsNullOrEmpty(data))
            {
                return JsonConvert.DeserializeObject<T>(data, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Objects, TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple });
            }
            return default(T);
        }

        #region IDisposable
        public void Dispose()
        {
            this.database.Close();
            this.database.Dispose();
        }
        #endregion
    }
}
