/*
 * MonoBehaviour that receives messages by method name. MessageFromNative re-raises each string
 * through NativeMessageReceived and does nothing when no handler is attached.
 */
using UnityEngine;
using System;

namespace Brilarex.Utils
{
	public class NativeMessageReceiverBehaviour : MonoBehaviour
	{
		public NativeMessageReceiverBehaviour ()
		{

		}

		public event Action<string> NativeMessageReceived;

		public void MessageFromNative(string msg)
		{
			if( NativeMessageReceived != null )
			{
				NativeMessageReceived( msg );
			}
		}
	}
}
