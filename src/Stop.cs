/*
 * Incoming message with no fields; Program answers it with Stopped.
 */
namespace ib_connector.messages
{
    internal class Stop : IBInMsg
    {
    }
}
