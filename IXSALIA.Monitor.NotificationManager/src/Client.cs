/*
 * An empty class whose parameterless constructor does nothing.
 */
namespace IXSALIA.Monitor.NotificationManager
{
    class Client
    {
        public Client()
        {
        }
    }
}
