using System;
using SQLite;

namespace Mobile.Core.Services.PushNotification
{
    /// <summary>
    /// A received push notification, kept in the device inbox (table PushNotificationMessage).
    /// ActionID is the record the action opens, e.g. the order ID of an orderAction.
    /// </summary>
    public class PushNotificationMessage
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool Read { get; set; }
        public MessageActionType MessageActionType { get; set; }
        public int ActionID { get; set; }

        /// <summary>
        /// Only messages with an action get the "View >" indicator in the inbox.
        /// </summary>
        [Ignore]
        public bool showActionIndicator
        {
            get { return MessageActionType != MessageActionType.defaultAction; }
        }
    }
}
