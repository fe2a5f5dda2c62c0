namespace IXSALIA.Utilities.Notifications
{
    /// <summary>
    /// Defines the <see cref="NullNotifier"/> class
    /// It serves as an implementation of INotify, can be used to replace a concrete notifier.
    /// </summary>
    public class NullNotifier : INotify
    {
        /// <summary>
        /// Transmits the specified message.
        /// This class ignores the message.
        /// </summary>
        /// <param name="message">The message<see cref="Notification"/>.</param>
        public void Transmit(Notification message)
        {

        }
    }
}
