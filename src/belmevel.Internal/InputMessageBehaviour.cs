/*
 * Forwards ThreeDInputWatcher touch and look events as "InternalInput" content messages through
 * MessageManager, passing the event args as the message parameter. Touch-down records the object
 * the touch began on. Touch messages for that touch are then suppressed when no object was hit and
 * CanSendEmptyTouches is false. Look updates are always forwarded.
 */
using UnityEngine;

namespace belmevel.Internal
{
	public class InputMessageBehaviour : MonoBehaviour 
	{
		public ThreeDInputWatcher InputWatcher;
		public bool CanSendEmptyTouches = true; // Message invalid touch events...
		
		private GameObject touchGO_Initial;
		/// <summary>
		/// Returns false only when the current touch began on no object and empty touches are
		/// disabled. Because touchGO_Initial changes only on touch-down, update and finish messages
		/// follow the decision made when the touch started.
		/// </summary>
		private bool CanSendTouchMessage
		{
			get {
				if(touchGO_Initial == null && !CanSendEmptyTouches) {
					return false;
				}
				
				return true;
			}
		}
		
		// Use this for initialization
		private void Start () 
		{
			// The watcher is looked up in order: the inspector field, then this GameObject, then
			// the whole scene. Failure is only logged.
			if(InputWatcher == null)
			{
				InputWatcher = GetComponent<ThreeDInputWatcher>();
				if(InputWatcher == null)
				{
					InputWatcher = FindObjectOfType<ThreeDInputWatcher>();
				}
			}
			
			if(InputWatcher == null)
			{
				Debug.LogError("TestInputListener: Failed to find input watcher");
			}

			// OnEnable runs before Start, so a watcher found only here would have had no
			// subscriptions without this second registration.
			RegisterListeners();
		}

		private void OnEnable()
		{
			RegisterListeners();
		}

		private void OnDisable()
		{
			UnregisterListeners();
		}
		
		#region Event Handlers
		
		private void HandleTouchDownEvent(ThreeDInputWatcher sender, ThreeDInputWatcher.TouchDownEventArgs args)
		{
			// Stored before the check, so the gate for later update and finish events reflects
			// this touch even when its own start message is suppressed.
			touchGO_Initial = args.Obj;
			if(!CanSendTouchMessage) {
				return;
			}
			MessageManager.SharedInstance.SendContentMessage(null, "InputWatcher", "InternalInput", "TouchStarted", args);
		}
		
		private void HandleTouchEvent(ThreeDInputWatcher sender, ThreeDInputWatcher.TouchEventArgs args)
		{
			if(!CanSendTouchMessage) {
				return;
			}
			MessageManager.SharedInstance.SendContentMessage(null, "InputWatcher", "InternalInput", "TouchUpdated", args);
		}
		
		private void HandleTouchUpEvent(ThreeDInputWatcher sender, ThreeDInputWatcher.TouchUpEventArgs args)
		{
			if(!CanSendTouchMessage) {
				return;
			}
			MessageManager.SharedInstance.SendContentMessage(null, "InputWatcher", "InternalInput", "TouchFinished", args);
		}
		
		private void HandleLookUpdatedEvent(ThreeDInputWatcher sender, ThreeDInputWatcher.LookEventArgs args)
		{
			MessageManager.SharedInstance.SendContentMessage(null, "InputWatcher", "InternalInput", "LookUpdated", args);
		}
		
		#endregion
		
		#region Helper methods
		
		private void RegisterListeners()
		{
			// Unsubscribing first keeps repeated registration from attaching the handlers twice.
			UnregisterListeners();
			
			if(InputWatcher != null)
			{
				InputWatcher.LookUpdatedEvent += HandleLookUpdatedEvent;
				InputWatcher.TouchDownEvent += HandleTouchDownEvent;
				InputWatcher.TouchEvent += HandleTouchEvent;
				InputWatcher.TouchUpEvent += HandleTouchUpEvent;
			}
		}
		
		private void UnregisterListeners()
		{
			if(InputWatcher != null)
			{
				InputWatcher.LookUpdatedEvent -= HandleLookUpdatedEvent;
				InputWatcher.TouchDownEvent -= HandleTouchDownEvent;
				InputWatcher.TouchEvent -= HandleTouchEvent;
				InputWatcher.TouchUpEvent -= HandleTouchUpEvent;
			}
		}
		
		#endregion
	}
}
