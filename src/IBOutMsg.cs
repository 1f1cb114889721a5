/*
 * Empty marker interface implemented by outgoing message types, such as Stopped.
 */
namespace ib_connector.messages
{
    internal interface IBOutMsg
    {
    }
}
