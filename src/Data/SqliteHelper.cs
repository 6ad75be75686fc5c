/*
 * Wraps every database call in Run, which takes a process-wide lock, opens a connection from the
 * platform ISqliteService, ensures the table for the first type argument exists, and runs the work
 * before disposing the connection. Settings are LocalSetting rows keyed by string, holding
 * booleans as their ToString text and the identity as JSON. The toggle methods write the row and,
 * when someone is signed in, mirror the value into the identity's Configuration and save the
 * identity again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mobile.Core.Models;
using Mobile.Core.Services;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;
using SQLiteConnection = SQLite.Net.SQLiteConnection;

namespace Mobile.Core.Data
{
    /// <summary>
    /// The app's local SQLite store, over the phone's ISqliteService: each call opens a connection,
    /// makes sure the table of T exists, runs and closes. It also keeps the device's settings and the
    /// signed-in identity between runs.
    /// </summary>
    public class SqliteHelper
    {
        private const string IdentityKey = "Identity";
        private const string ActivityLoggingKey = "AllowActivityLogging";
        private const string FirstLaunchKey = "IsFirstLaunch";

        /// <summary>
        /// Static, so calls from any SqliteHelper instance or thread run one at a time.
        /// </summary>
        private static readonly object Gate = new object();

        public void Execute<T>(Action<SQLiteConnection> action)
        {
            // T only picks the table to create; the action's result is discarded.
            Run<T, object>(db => { action(db); return null; });
        }

        public T Query<T>(Func<SQLiteConnection, T> query)
        {
            return Run<T, T>(query);
        }

        public List<T> Query<T>(Func<SQLiteConnection, IEnumerable<T>> query)
        {
            // ToList runs the query inside the lock, before the connection is disposed; returning
            // the deferred sequence would query a closed connection.
            return Run<T, List<T>>(db => query(db).ToList());
        }

        private TResult Run<TTable, TResult>(Func<SQLiteConnection, TResult> work)
        {
            lock (Gate)
            {
                using (var db = DependencyService.Get<ISqliteService>().GetConnection())
                {
                    // Runs on every call, so the first read of a table finds it even on a fresh
                    // database.
                    db.CreateTable<TTable>();
                    return work(db);
                }
            }
        }

        #region Settings

        /// <summary>Whether the member allowed activity logging on this device.</summary>
        public bool AllowActivityLogging
        {
            get { return GetSetting(ActivityLoggingKey, false); }
        }

        /// <summary>True until the first sign-in on this device has finished.</summary>
        public bool IsFirstLaunch
        {
            get { return GetSetting(FirstLaunchKey, true); }
        }

        public void ToggleActivityLogging(bool allow)
        {
            PutSetting(ActivityLoggingKey, allow);
            // Without a signed-in identity only the device row changes.
            if (App.Identity != null)
            {
                App.Identity.Configuration.AllowActivityLogging = allow;
                SaveIdentity(App.Identity);
            }
        }

        public void ToggleFirstLaunch(bool isFirstLaunch)
        {
            PutSetting(FirstLaunchKey, isFirstLaunch);
            if (App.Identity != null)
            {
                App.Identity.Configuration.IsFirstLaunch = isFirstLaunch;
                SaveIdentity(App.Identity);
            }
        }

        public Identity GetIdentity()
        {
            var setting = Query<LocalSetting>(db => db.Find<LocalSetting>(IdentityKey));
            // With no stored row the result is null; otherwise the JSON written by SaveIdentity is
            // read back.
            return setting == null ? null : JsonConvert.DeserializeObject<Identity>(setting.Value);
        }

        public void SaveIdentity(Identity identity)
        {
            Execute<LocalSetting>(db => db.InsertOrReplace(new LocalSetting { Key = IdentityKey, Value = JsonConvert.SerializeObject(identity) }));
        }

        public void ClearIdentity()
        {
            Execute<LocalSetting>(db => db.Delete<LocalSetting>(IdentityKey));
        }

        private bool GetSetting(string key, bool defaultValue)
        {
            var setting = Query<LocalSetting>(db => db.Find<LocalSetting>(key));
            // Values are written as bool.ToString, "True" or "False", which bool.Parse reads back.
            return setting == null ? defaultValue : bool.Parse(setting.Value);
        }

        private void PutSetting(string key, bool value)
        {
            Execute<LocalSetting>(db => db.InsertOrReplace(new LocalSetting { Key = key, Value = value.ToString() }));
        }

        #endregion

        #region Recent report activity

        public IEnumerable<RecentActivityReportRecord> GetRecentReportActivity(int customerID)
        {
            // Rows of one customer, newest first.
            return Query<RecentActivityReportRecord>(db => db.Table<RecentActivityReportRecord>()
                .Where(c => c.CustomerID == customerID)
                .OrderByDescending(c => c.CreatedDate));
        }

        public void InsertRecentReportActivity(int customerID, string name, Type pageType)
        {
            Execute<RecentActivityReportRecord>(db => db.Insert(new RecentActivityReportRecord
            {
                CustomerID = customerID,
                Name = name,
                PageType = pageType.FullName,
                CreatedDate = DateTime.Now
            }));
        }

        #endregion
    }

    /// <summary>One device setting, stored as text under its key.</summary>
    public class LocalSetting
    {
        /// <summary>
        /// As the primary key, Key makes InsertOrReplace overwrite the row for that key instead of
        /// adding a second one, and lets Find and Delete look it up by key.
        /// </summary>
        [PrimaryKey]
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
