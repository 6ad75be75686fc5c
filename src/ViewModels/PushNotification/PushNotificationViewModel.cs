/*
 * Shows the stored push notification messages on a page and deletes them. Each operation opens its
 * own PushNotificationRepository over the ISqliteService from DependencyService and disposes it
 * when done. LoadMessages replaces Messages with the repository's full list, which raises a
 * property change for bindings. ClearCommand and both DeleteMessage overloads change storage and
 * then send a "Refresh" message through MessagingCenter so the page can reload. They set IsBusy
 * while they work, reset it in finally, and report failures through
 * ExceptionExtensions.LogWithAlert instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Mobile.Core.Repositories;
using Mobile.Core.Resources;
using Mobile.Core.Services;
using Mobile.Core.Services.PushNotification;
using Mobile.Core.Views;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels.PushNotification
{
    public class PushNotificationViewModel : ViewModel
    {
        List<PushNotificationMessage> _messages;
        private ICommand _clearCommand;

        /// <summary>
        /// Setting the same list instance again raises no change notification, so bindings refresh
        /// only when a different list object is assigned.
        /// </summary>
        public List<PushNotificationMessage> Messages
        {
            get
            {
                return _messages;
            }
            set
            {
                if (_messages == value) return;
                _messages = value;
                OnPropertyChanged();
            }
        }
        
        public ICommand ClearCommand
        {
            get
            {
                // The command is created on first get and cached. Its PushNotificationListView
                // parameter is not used by the body. Nothing is deleted unless the user answers
                // Yes in the confirmation alert shown on Page, so Page must be set before the
                // command runs.
                return _clearCommand ?? (_clearCommand = new Command<PushNotificationListView>(async (view) =>
                {
                    if (await Page.DisplayAlert(Labels.Confirmation, Labels.ClearNotificationsConfirm, Labels.Yes, Labels.No))
                    {
                        App.Logger.Log("Cleared notifications");
                        try
                        {
                            using (var repo = new PushNotificationRepository(DependencyService.Get<ISqliteService>()))
                            {
                                // IsBusy is set only after the repository is built, but the
                                // finally still resets it if construction throws.
                                IsBusy = true;
                                repo.DeleteAll();
                                MessagingCenter.Send(this, "Refresh"); // tell the page the data has changed.
                            }
                        }
                        catch (Exception e)
                        {
                            ExceptionExtensions.LogWithAlert(Page, e, Labels.Error_ClearNotifications);
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// A null message throws here, before the try block of the id overload, so that exception
        /// is not caught or shown as an alert.
        /// </summary>
        public void DeleteMessage(PushNotificationMessage message)
        {
            DeleteMessage(message.Id);
        }

        /// <summary>
        /// Runs synchronously on the caller's thread. Any exception is logged and shown as an alert
        /// instead of propagating, so callers cannot tell from a return whether the delete
        /// succeeded.
        /// </summary>
        public void DeleteMessage(int id)
        {
            try
            {
                using (var repo = new PushNotificationRepository(DependencyService.Get<ISqliteService>()))
                {
                    IsBusy = true;
                    repo.Delete(id);
                    MessagingCenter.Send(this, "Refresh"); // tell the page the data has changed.
                }
            }
            catch (Exception e)
            {
                ExceptionExtensions.LogWithAlert(Page, e, Labels.Error_ClearNotifications);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Unlike the delete paths, this has no try/catch and leaves IsBusy alone, so repository
        /// exceptions reach the caller.
        /// </summary>
        public void LoadMessages()
        {
            using (var repo = new PushNotificationRepository(DependencyService.Get<ISqliteService>()))
            {
                Messages = repo.GetAll();
            }
        }
    }
}
