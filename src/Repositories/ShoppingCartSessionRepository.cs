/*
 * Loads, creates, clears and saves one shopping cart session for each combination of signed-in
 * identity, target customer and session type, stored as ShoppingCartSession rows through
 * App.Sqlite. Getting the current session returns the stored one parsed from its Data. When none
 * is stored, the old row is cleared and a new session with a fresh ID is initialized, saved and
 * returned. Saving serializes the session first and always writes it under the base
 * ShoppingCartSession mapping, so every subtype shares one table. Overloads without a customer use
 * the signed-in customer's own ID.
 */
using Mobile.Core.Helpers;
using Mobile.Core.Models;
using SQLite.Net;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Mobile.Core.Repositories
{
    public class ShoppingCartSessionRepository
    {
        public T GetCurrentSession<T>() where T : ShoppingCartSession, new()
        {
            return GetCurrentSession<T>(App.Identity.CustomerID);
        }
        public T GetCurrentSession<T>(int customerID) where T : ShoppingCartSession, new()
        {
            return AsyncHelper.RunSync<T>(() => GetCurrentSessionAsync<T>(customerID));
        }
        public async Task<T> GetCurrentSessionAsync<T>() where T : ShoppingCartSession, new()
        {
            return await this.GetCurrentSessionAsync<T>(App.Identity.CustomerID);
        }
        public async Task<T> GetCurrentSessionAsync<T>(int customerID) where T : ShoppingCartSession, new()
        {
            // A throwaway instance is built only to read the Type its subclass reports, which
            // picks the right row among the customer's sessions.
            var type = new T().Type;
            var session = App.Sqlite.Query<ShoppingCartSession>(db =>
            {
                // The identity filter stops a session made by one signed-in user from being
                // returned to another user acting on the same customer.
                return db.Table<ShoppingCartSession>().FirstOrDefault(c => c.IdentityCustomerID == App.Identity.CustomerID && c.CustomerID == customerID && c.Type == type);
            });

            if (session != null)
            {
                // The stored row is the base type, so the concrete T is rebuilt from its Data text
                // rather than cast.
                return ShoppingCartSession.Parse<T>(session.Data);
            }
            else
            {
                return await this.CreateNewSessionAsync<T>(customerID);
            }
        }

        public T CreateNewSession<T>(int customerID) where T : ShoppingCartSession, new()
        {
            return AsyncHelper.RunSync<T>(() => CreateNewSessionAsync<T>(customerID));
        }
        public async Task<T> CreateNewSessionAsync<T>(int customerID) where T : ShoppingCartSession, new()
        {
            //Clear out what we have
            await this.ClearSessionAsync<T>(customerID);

            // Then create a new session
            var session = new T()
            {
                ShoppingCartSessionID = Guid.NewGuid(),
                IdentityCustomerID = App.Identity.CustomerID,
                CustomerID = customerID
            };
            // Runs before the save, so whatever InitializeAsync sets up is included when
            // SaveSessionAsync serializes the session.
            await session.InitializeAsync();

            // Save it globally
            await this.SaveSessionAsync<T>(session);

            // Finally, return it
            return session;
        }

        public void ClearSession<T>(int customerID) where T : ShoppingCartSession, new()
        {
            AsyncHelper.RunSync(() => ClearSessionAsync<T>(customerID));
        }
        public async Task ClearSessionAsync<T>(int customerID) where T : ShoppingCartSession, new()
        {
            var type = new T().Type;
            App.Sqlite.Execute<ShoppingCartSession>(db =>
            {
                // Removes at most the first matching row; when no session exists nothing happens.
                var session = db.Table<ShoppingCartSession>().FirstOrDefault(c => c.IdentityCustomerID == App.Identity.CustomerID && c.CustomerID == customerID && c.Type == type);
                if (session != null)
                {
                    db.Delete(session);
                }
            });
        }

        public void SaveSession<T>(T session) where T : ShoppingCartSession, new()
        {
            AsyncHelper.RunSync(() => SaveSessionAsync<T>(session));
        }
        public async Task SaveSessionAsync<T>(T session) where T : ShoppingCartSession, new()
        {
            // Before we save, serialize the contents of the session's cart contents
            session.Serialize();

            // Save it
            App.Sqlite.Execute<ShoppingCartSession>(db =>
            {
                // Passing typeof(ShoppingCartSession) maps the row to the base table whatever T
                // is, and InsertOrReplace overwrites any row with the same key.
                db.InsertOrReplace(session, typeof(ShoppingCartSession));
            });
        }
    }
}
