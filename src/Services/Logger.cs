/*
 * Sends identity details, activity events and exceptions to Xamarin Insights. SetIdentity builds a
 * property dictionary from the given or current identity and registers it. Log and the Warn and
 * Error overloads all end in Insights.Track or Insights.Report. Each of those sends is skipped
 * when a signed-in identity's configuration disallows activity logging, but still happens when no
 * one is signed in. ClearIdentity switches reporting back to a placeholder user.
 */
using Mobile.Core.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin;

namespace Mobile.Core.Services
{
    public class Logger
    {
        /// <summary>
        /// Either the argument or App.Identity must be non-null, since identity is dereferenced
        /// without a check.
        /// </summary>
        public void SetIdentity(Identity identity = null)
        {
            // Use the current identity, unless one was provided
            identity = identity ?? App.Identity;

            // Each field falls back to an empty string, so no trait is sent as null.
            var args = new Dictionary<string, string>
            {
                { "CustomerID", identity.CustomerID.ToString() ?? string.Empty },
                { "FirstName", identity.FirstName ?? string.Empty },
                { "LastName", identity.LastName ?? string.Empty },
                { "Company", identity.Company ?? string.Empty },
                { "Country", identity.Country ?? string.Empty },
                { "LoginName", identity.LoginName ?? string.Empty },
                { "WebAlias", identity.WebAlias ?? string.Empty },
                { "LanguageID", identity.LanguageID.ToString() ?? string.Empty },
                { "CurrencyCode", identity.CurrencyCode ?? string.Empty },
                { "Avatar", identity.AvatarUrl ?? string.Empty }
            };
            // The customer ID string becomes the Insights user key, and the dictionary is attached
            // to it as traits.
            Insights.Identify(identity.CustomerID.ToString(), args);
        }
        public void ClearIdentity()
        {
            // The fixed ID "0" groups all signed-out activity under one anonymous user.
            Insights.Identify("0", "Name", "Unauthenticated User");
        }

        public void Log(string action)
        {
            Log(action, null);
        }
        public void Log(string action, Dictionary<string, string> args)
        {
            // The opt-out only applies while someone is signed in, so events with no identity are
            // always tracked.
            if (App.Identity != null && !App.Identity.Configuration.AllowActivityLogging)
                return;

            Insights.Track(action, args);
        }

        public void LogPageRequest(Page page)
        {
            // For example, a page of type LoginPage is logged as "LoginPage Requested".
            Log($"{page.GetType().Name} Requested");
        }

        public void Warn(Exception exception)
        {
            Warn(exception, null);
        }
        public void Warn(Exception exception, Dictionary<string, string> args)
        {
            ReportWithSeverity(exception, Insights.Severity.Warning, args);
        }

        public void Error(Exception exception)
        {
            Error(exception, null);
        }
        public void Error(Exception exception, Dictionary<string, string> args)
        {
            ReportWithSeverity(exception, Insights.Severity.Error, args);
        }

        private void ReportWithSeverity(Exception exception, Insights.Severity severity, Dictionary<string, string> args)
        {
            // This is the same gate as Log, so warnings and errors follow the user's opt-out too.
            if (App.Identity != null && !App.Identity.Configuration.AllowActivityLogging)
                return;

            Insights.Report(exception, args, severity);
        }
    }
}
