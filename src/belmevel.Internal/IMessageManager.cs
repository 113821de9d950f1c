/*
 * Defines two delegate shapes for messages. Event messages carry a category and an event name,
 * while requests add a content name and a method name; both accept extra parameters. The manager
 * sends content messages and interaction requests, and raises a received event for each, both in
 * the request shape.
 */
namespace belmevel.Internal
{
    public delegate void MessageEventDelegate(
        object callingObject,
        string categoryName,
        string eventName,
        params object[] parameters
    );

    public delegate void MessageRequestDelegate(
        object callingObject,
        string contentName,
        string categoryName,
        string methodName,
        params object[] parameters
    );

    public interface IMessageManager
    {
        event MessageRequestDelegate InteractionRequestReceivedEvent;
        event MessageRequestDelegate ContentMessageReceivedEvent;
        /// <summary>
        /// The parameters array is declared params, so callers can pass arguments inline or pass
        /// none.
        /// </summary>
        void SendContentMessage(
            object callingObject,
            string contentName,
            string categoryName,
            string methodName,
            params object[] parameters
           );
        void SendInteractionRequest(
            object callingObject,
            string contentName,
            string categoryName,
            string methodName,
            params object[] parameters
        );
    }
}
