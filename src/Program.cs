/*
 * Entry point that registers a Stop handler on a connector and then starts listening. The handler
 * replies with Stopped and then stops listening.
 */
using ib_connector.messages;

namespace ib_connector
{
    internal class Program
    {
        private static void Main()
        {
            var connector = new IOConnector();
            connector.On<Stop>(msg =>
            {
                connector.Send(new Stopped());
                connector.StopListening();
            });
            connector.StartListening();
        }
    }
}
