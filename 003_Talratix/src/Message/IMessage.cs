/*
 * A message that carries its own default action.
 */
namespace Talratix.Message
{
    internal interface IMessage
    {
        void DefaultAction();
    }
}
