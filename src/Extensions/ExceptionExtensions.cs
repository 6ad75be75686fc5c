using System;
using Mobile.Core.Resources;
using Xamarin.Forms;

namespace Mobile.Core
{
    /// <summary>
    /// Logs an exception through App.Logger and tells the user with an alert on the page. The
    /// alert shows the given message, or the exception's innermost message when none is given.
    /// Both receiver orders are offered: page.LogWithAlert(ex, message) and
    /// ex.LogWithAlert(page, message).
    /// </summary>
    public static class ExceptionExtensions
    {
        public static void LogWithAlert(this Page page, Exception exception, string message)
        {
            if (exception != null)
            {
                try
                {
                    App.Logger?.Error(exception);
                }
                catch (Exception)
                {
                    // Logging must never hide the alert.
                }
            }

            var text = !string.IsNullOrEmpty(message)
                ? message
                : exception?.GetBaseException().Message ?? string.Empty;

            if (page == null)
                return;

            // The alert is shown from the main thread, as the handlers calling this may run on a
            // background continuation.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await page.DisplayAlert(Labels.Alert_GenericErrorTitle, text, Labels.OK);
            });
        }

        public static void LogWithAlert(this Exception exception, Page page, string message)
        {
            LogWithAlert(page, exception, message);
        }
    }
}
