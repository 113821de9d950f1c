/*
 * Supplies one lazily created coordinator for the process. It relays each string that reaches a
 * hidden NativeMessageReceiverBehaviour to its own NativeMessageReceived event. The implementation
 * creates a GameObject named "SystemMsgReceiver" carrying that component and subscribes to the
 * component's event. Its finaliser unsubscribes and destroys the GameObject.
 */
using UnityEngine;
using System;

namespace Brilarex.Utils
{
	public class NativeMessageCoordinator
	{
		public NativeMessageCoordinator ()
		{
		}


		static INativeMessageCoordinator sharedInstance;
		public static INativeMessageCoordinator SharedInstance 
		{
			get
			{
				if( sharedInstance == null )
				{
					sharedInstance = new NativeMessageCoordinatorImpl();
				}

				return sharedInstance;
			}
		}
	}

	class NativeMessageCoordinatorImpl : INativeMessageCoordinator
	{
		public NativeMessageCoordinatorImpl()
		{
			GameObject go = new GameObject("SystemMsgReceiver", new Type[] { typeof(NativeMessageReceiverBehaviour) } );
			// HideAndDontSave keeps the object out of the hierarchy and out of saved scenes. It is
			// also not destroyed when a new scene loads.
			go.hideFlags = HideFlags.HideAndDontSave;

			receiverBhvr = go.GetComponent<NativeMessageReceiverBehaviour>();

			receiverBhvr.NativeMessageReceived += OnNativeMessageReceived;
		}

		NativeMessageReceiverBehaviour receiverBhvr;

		#region INativeMessageCoordinator implementation
		public event Action<string> NativeMessageReceived;
		#endregion

		~NativeMessageCoordinatorImpl()
		{
			if( receiverBhvr != null )
			{
				receiverBhvr.NativeMessageReceived -= OnNativeMessageReceived;

				GameObject.DestroyImmediate( receiverBhvr.gameObject );
			}
		}


		void OnNativeMessageReceived(string msg)
		{
			if( NativeMessageReceived != null )
			{
				NativeMessageReceived( msg );
			}
		}
	}
}
