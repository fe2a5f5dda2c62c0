using System.Net.Mail;

namespace IXSALIA.Utilities.Notifications
{
    /// <summary>
    /// Notification class, by default inherits MailMessage class.
    /// </summary>
    public class Notification : MailMessage
    {

    }
}
