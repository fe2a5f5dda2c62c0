/*
 * Turns a gateway Message into a Notification by passing it to a new NotificationConverter on each
 * call; the class keeps no state.
 */
namespace IXSALIA.Monitor.NotificationManager.Converter
{
    using IXSALIA.Infrastructure.Gateway;
    using IXSALIA.Utilities.Notifications;
    using IXSALIA.Utilities.Notifications.Converter;

    public static class MessageConverter
    {
        public static Notification Convert(Message message)
        {
            NotificationConverter converter = new NotificationConverter();
            return converter.ConvertMessageToObject(message);
        }
    }
}
