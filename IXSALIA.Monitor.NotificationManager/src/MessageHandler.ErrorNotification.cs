using IXSALIA.Utilities.Logging;

namespace IXSALIA.Monitor.NotificationManager
{
    public partial class MessageHandler
    {
        /// <summary>
        /// The flagged notification is held back: nothing is mailed, and the handler's log is told why.
        /// </summary>
        private void SendErrorNotification(ContentFlag flag)
        {
            Logger.Write(string.Format("A notification was held back, its content is flagged {0}", System.Enum.GetName(typeof(ContentFlag), flag)), LogType.Error);
        }
    }
}
