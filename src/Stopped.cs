/*
 * Outgoing message with no fields, sent in reply to Stop.
 */
namespace ib_connector.messages
{
    internal class Stopped : IBOutMsg
    {
    }
}
