/*
 * Keeps a short history of push notification messages in a local SQLite table. Put marks a new
 * message as unread, sets its time and gives it a title chosen by its action type. It then inserts
 * the message and prunes the table so only the newest MAX_MESSAGE_COUNT rows remain.
 * ReadLastMessage returns the newest unread message and marks every unread one as read in the same
 * locked step, so a second call returns false until another message arrives. All access goes
 * through one static lock shared by every instance.
 */
using Mobile.Core.Services;
using Mobile.Core.Services.PushNotification;
using Newtonsoft.Json;
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters;

namespace Mobile.Core.Repositories
{
    public class PushNotificationRepository : IDisposable
    {
        static object locker = new object();
        SQLiteConnection database;
        /// <summary>
        /// Cap on stored messages; on each Put, rows older than the tenth newest are deleted.
        /// </summary>
        const int MAX_MESSAGE_COUNT = 10;

        public PushNotificationRepository(ISqliteService service)
        {
            this.database = service.GetConnection();
            // CreateTable adds the table when it is missing, so every later query can assume it
            // exists.
            this.database.CreateTable<PushNotificationMessage>();
        }

        public List<PushNotificationMessage> GetAll()
        {
            List<PushNotificationMessage> messages = new List<PushNotificationMessage>();
            lock (locker)
            {
                // Newest first, ordered by the CreatedDate that SetDefaults stamped on insert.
                messages = database.Table<PushNotificationMessage>().OrderByDescending(m => m.CreatedDate).ToList();
            }
            return messages;
        }

        public bool ReadLastMessage(out PushNotificationMessage message)
        {
            message = null;
            List<PushNotificationMessage> messages = new List<PushNotificationMessage>();
            lock (locker)
            {
                // A message counts as unread when Read is anything but true. Marking happens
                // inside the same lock as the query, so two callers cannot both receive the same
                // unread message.
                messages = database.Table<PushNotificationMessage>().Where(m => m.Read != true).OrderByDescending(m => m.CreatedDate).ToList();
                if (messages.Any())
                {
                    message = messages.FirstOrDefault();

                    //Read all messages
                    foreach (var m in messages)
                    {
                        m.Read = true;
                        database.Update(m);
                    }
                }
            }
            // True only when at least one unread message existed; message then holds the one with
            // the latest CreatedDate.
            return message != null;
        }
        
        private void SetDefaults(PushNotificationMessage message)
        {
            // Any date or read flag the caller set is replaced here.
            message.CreatedDate = DateTime.Now;
            message.Read = false;

            // Message types can be configured here
            switch(message.MessageActionType)
            {
                case MessageActionType.orderAction:
                    message.Title = Mobile.Core.Resources.Labels.PushNotificationOrderTitle;
                    break;
                default:
                    message.Title = Mobile.Core.Resources.Labels.PushNotificationDefaultTitle;
                    break;
            }
        }

        public void Put(PushNotificationMessage message)
        {
            SetDefaults(message);
            lock (locker)
            {
                database.Insert(message);
                // The list includes the message just inserted. Example: with 10 stored messages,
                // the eleventh insert gives 11 rows; the oldest sits at position 10 and is
                // deleted, leaving 10.
                var items = database.Table<PushNotificationMessage>().OrderByDescending(m => m.CreatedDate).ToList();
                int i = 0;
                foreach(var item in items)
                {
                    // The check uses the value before the increment, so positions 0 to
                    // MAX_MESSAGE_COUNT - 1 are kept and deletion starts at the next one.
                    if(i++ >= MAX_MESSAGE_COUNT)
                    {
                        database.Delete(item);
                    }
                }
            }
        }

        public void Delete(int id)
        {
            lock (locker)
            {
                // An unknown id is ignored without error.
                var item = database.Table<PushNotificationMessage>().FirstOrDefault(c => c.Id == id);
                if (item != null)
                {
                    database.Delete(item);
                }
            }
        }

        public void DeleteAll()
        {
            lock (locker)
            {
                database.DeleteAll<PushNotificationMessage>();
            }
        }


        public virtual string Serialize(object data)
        {
            // Uses the same settings as Deserialize, so the "$type" entries written here let the
            // matching concrete types be rebuilt.
            return JsonConvert.SerializeObject(data, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Objects, TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple });
        }

        public virtual T Deserialize<T>(string data) where T : class
        {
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
