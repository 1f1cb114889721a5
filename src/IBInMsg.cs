/*
 * Empty marker interface implemented by incoming message types, such as Stop.
 */
namespace ib_connector.messages
{
    internal interface IBInMsg
    {
    }
}
