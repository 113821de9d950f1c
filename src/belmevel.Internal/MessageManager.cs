/*
 * Provides one shared message hub with two events: interaction requests and content messages. Each
 * Send method raises its matching event at once with its arguments unchanged, and does nothing
 * when no handler is subscribed. JSMessageBridgeBehaviour sends interaction requests here and
 * listens for content messages.
 */
namespace belmevel.Internal
{
    public class MessageManager
    {
		private static IMessageManager cachedInstance;
		
        public static IMessageManager SharedInstance
        {
            get
            {
	            // The implementation is created on first access and then reused for every later
	            // call.
	            if (cachedInstance == null)
	            {
		            cachedInstance = new MessageManagerImpl();
	            }

	            return cachedInstance;
            }
        }

		private class MessageManagerImpl : IMessageManager
		{
			public event MessageRequestDelegate InteractionRequestReceivedEvent;
			public event MessageRequestDelegate ContentMessageReceivedEvent;

			private void RaiseInteractionRequestReceivedEvent(object callingObject, string contentName, string categoryName, string methodName, params object[] parameters)
			{
				// Without subscribers, the message is simply dropped.
				if (InteractionRequestReceivedEvent != null)
					InteractionRequestReceivedEvent(callingObject, contentName, categoryName, methodName, parameters);
			}

			private void RaiseContentMessageReceivedEvent(object callingObject, string contentName, string categoryName, string methodName, params object[] parameters)
			{
				if (ContentMessageReceivedEvent != null)
					ContentMessageReceivedEvent(callingObject, contentName, categoryName, methodName, parameters);
			}

			public void SendInteractionRequest(object callingObject, string contentName, string categoryName, string methodName, params object[] parameters)
			{
				RaiseInteractionRequestReceivedEvent(callingObject, contentName, categoryName, methodName, parameters);
			}

			public void SendContentMessage(object callingObject, string contentName, string categoryName, string methodName, params object[] parameters)
			{
				RaiseContentMessageReceivedEvent(callingObject, contentName, categoryName, methodName, parameters);
			}
		}
    }
}
