/*
 * Declares the single send operation for a Notification; NullNotifier implements it by ignoring
 * the message.
 */
namespace IXSALIA.Utilities.Notifications
{
    public interface INotify
    {
        void Transmit(Notification message);
    }
}
