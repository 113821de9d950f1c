using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace eldalio.ProcessedInput
{
	/// <summary>
	/// An event system input module driven by the processed touches of the InputController: each frame it
	/// raycasts every touch into the scene, selects what a touch goes down on, and keeps the current touches
	/// and what the primary touch hits (now, and when it went down) for others to read.
	/// </summary>
	public abstract class ProcessedTouchInputModule : PointerInputModule
	{
		private ITouch[] touchContainer;

		public ITouch[] CurrentTouches { get; private set; }

		public RaycastResult? PrimaryTouchRaycast { get; private set; }

		public RaycastResult? PrimaryTouchDownRaycast { get; private set; }

		protected override void Awake()
		{
			base.Awake();

			CurrentTouches = new ITouch[0];
		}

		public override void DeactivateModule()
		{
			base.DeactivateModule();

			ClearSelection();
			CurrentTouches = new ITouch[0];
			PrimaryTouchRaycast = null;
			PrimaryTouchDownRaycast = null;
		}

		public override void Process()
		{
			// There is at least one slot even if MaxTouchCount is zero or less. The container is
			// reallocated only when the count changes.
			int maxTouches = Mathf.Max(1, InputController.SharedStatus.MaxTouchCount);
			if (touchContainer == null || touchContainer.Length != maxTouches)
			{
				touchContainer = new ITouch[maxTouches];
			}
			// Touches beyond the container length are not processed this frame. With the default
			// filling, slot order follows ActiveTouches.
			AssignActiveTouches(ref touchContainer);

			List<ITouch> current = new List<ITouch>();
			foreach (ITouch touch in touchContainer)
			{
				if (touch != null)
				{
					ProcessTouch(touch);
					current.Add(CopyOf(touch));
				}
			}
			CurrentTouches = current.ToArray();

			if (ShouldAutoCalcPrimaryTouchRaycast())
			{
				CalculatePrimaryTouchRaycast();
			}

			PostProcessTouchEvents();
		}

		/// <summary>
		/// Whether touches may select the object.
		/// </summary>
		public virtual bool IsInteractable(GameObject go)
		{
			return go != null;
		}

		/// <summary>
		/// Fills the container with the touches to process this frame (null for an empty slot).
		/// </summary>
		protected virtual void AssignActiveTouches(ref ITouch[] toContainer)
		{
			ITouch[] activeTouches = GetActiveTouches();
			for (int i = 0; i < toContainer.Length; ++i)
			{
				toContainer[i] = i < activeTouches.Length ? activeTouches[i] : null;
			}
		}

		/// <summary>
		/// Called once the frame's touches have been processed.
		/// </summary>
		protected virtual void PostProcessTouchEvents()
		{
		}

		protected virtual bool ShouldAutoCalcPrimaryTouchRaycast()
		{
			return true;
		}

		protected ITouch[] GetActiveTouches()
		{
			return InputController.SharedStatus.ActiveTouches;
		}

		protected RaycastResult GetFirstRaycastResult(PointerEventData pointerData)
		{
			// The shared cache is cleared after use, so the next raycast starts empty.
			eventSystem.RaycastAll(pointerData, m_RaycastResultCache);
			RaycastResult result = FindFirstRaycast(m_RaycastResultCache);
			m_RaycastResultCache.Clear();
			return result;
		}

		protected void ProcessTouch(ITouch touch)
		{
			// Only the Down frame presses and selects. Active frames just update the position and
			// raycast.
			bool pressed = touch.CurrentState == TouchState.Down;
			PointerEventData pointerData = GetTouchPointerEventData(touch, pressed);

			if (pressed)
			{
				GameObject pressedObj = pointerData.pointerCurrentRaycast.gameObject;
				pointerData.pressPosition = pointerData.position;
				pointerData.pointerPressRaycast = pointerData.pointerCurrentRaycast;
				// A hit that is not interactable passes a null press on, which also clears the
				// current selection.
				pointerData.pointerPress = IsInteractable(pressedObj) ? pressedObj : null;
				SetSelectedGameObject(pointerData.pointerPress, pointerData);
			}
			else if (touch.CurrentState == TouchState.Up || touch.CurrentState == TouchState.Inactive)
			{
				pointerData.pointerPress = null;
				// Dropping the data means a reused touch id later gets fresh data with a zero
				// delta.
				RemovePointerData(pointerData);
			}
		}

		protected void DeselectCurrentGameObject(BaseEventData eventData)
		{
			eventSystem.SetSelectedGameObject(null, eventData);
		}

		protected void SetSelectedGameObject(GameObject selected, PointerEventData pointerData)
		{
			DeselectIfSelectionChanged(selected, pointerData);
			eventSystem.SetSelectedGameObject(selected, pointerData);
		}

		/// <summary>
		/// The pointer data of the touch, brought up to date and raycast into the scene.
		/// </summary>
		protected PointerEventData GetTouchPointerEventData(ITouch touch, bool pressed)
		{
			PointerEventData pointerData;
			bool created = GetPointerData(touch.TouchID, out pointerData, true);
			AssignTouchPointerEventData(pointerData, touch);
			// The delta is zero on a pointer's first frame and on a press, so a jump to a new
			// position doesn't count as movement.
			if (created || pressed)
			{
				pointerData.delta = Vector2.zero;
			}
			pointerData.pointerCurrentRaycast = GetFirstRaycastResult(pointerData);
			return pointerData;
		}

		protected void AssignTouchPointerEventData(PointerEventData pointerData, ITouch touch)
		{
			pointerData.pointerId = touch.TouchID;
			pointerData.position = touch.CurrentPos;
			pointerData.delta = touch.CurrentDelta;
		}

		private void CalculatePrimaryTouchRaycast()
		{
			if (CurrentTouches.Length == 0)
			{
				PrimaryTouchRaycast = null;
				PrimaryTouchDownRaycast = null;
				return;
			}

			ITouch primary = CurrentTouches[0];
			// A separate event data object, so the primary raycast leaves the touch's pointer data
			// alone.
			PointerEventData probe = new PointerEventData(eventSystem);
			AssignTouchPointerEventData(probe, primary);
			RaycastResult hit = GetFirstRaycastResult(probe);
			// A miss reads as null rather than as an empty result.
			PrimaryTouchRaycast = hit.gameObject != null ? hit : (RaycastResult?)null;
			// The down raycast is kept until the primary touch next goes down or there are no
			// touches left.
			if (primary.CurrentState == TouchState.Down)
			{
				PrimaryTouchDownRaycast = PrimaryTouchRaycast;
			}
		}

		// The module hands out copies, so that what others read stays as it was processed this frame.
		private static ITouch CopyOf(ITouch touch)
		{
			CachedTouch copy = new CachedTouch();
			copy.SetID(touch.TouchID);
			copy.Set(touch.CurrentPosRaw, touch.CurrentState, touch.TapDuration, touch.CurrentDeltaRaw, touch.InitialPosRaw);
			copy.SetProcessingBehaviour(touch.ProcessBehaviour);
			return copy;
		}
	}
}
