/*
 * Drives UI events from a gaze point at the screen centre, either instead of raw touches or with
 * raw touches used only as a tap button. UpdateLookAtLogic raycasts from the centre, keeps track
 * of the interactable object being looked at and the one being pressed, and moves a HoverState
 * machine forward using the idle and selection timers and the first raw touch. AssignActiveTouches
 * turns that state into the phases of one synthetic touch with ID -1 in slot 0, so base touch
 * processing sees a press and release on the looked-at object. After touch events are processed,
 * LookRaycast is refreshed from a separate centre pointer. In Default mode, raw touches pass
 * through unchanged.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using eldalio.ProcessedInput;
using eldalio.Misc;

namespace belmevel.Internal
{
    public class ThreeDInputModule : ProcessedTouchInputModule
    {
        /// <summary>
        /// Gaze selection states. Finished and Cancelled each last for a single update, because
        /// UpdateLookAtLogic then moves them on to FinishedIdling and None.
        /// </summary>
        public enum HoverState
        {
            None,
            Idling,
            Hovering,
            Finished,
            FinishedIdling,
            Cancelled
        }

        /// <summary>
        /// Default forwards raw touches. Each Look mode drives a synthetic centre touch: Hover
        /// selects by dwell time, Tap selects with a raw touch, and TapAndHover allows both.
        /// </summary>
        public enum InteractionMode
        {
            Default,
            LookHover,
            LookTap,
            LookTapAndHover
        }


        [SerializeField]
        InteractionMode inputMethod;

        /// <summary>
        /// Seconds of gaze before hovering starts. With 0, hover modes go straight to Hovering.
        /// </summary>
        public float IdleDuration = 0f;
        /// <summary>
        /// Seconds of hovering before selection. With 0, Idling goes straight to Finished.
        /// </summary>
        public float SelectionDuration = 0f;

        /// <summary>
        /// Object the gaze is currently tracking. It is set only when that object passed
        /// IsInteractable.
        /// </summary>
        private GameObject currentLookedAtObj;
        /// <summary>
        /// Object captured when a raw touch went down, and kept until release. In LookTap mode it
        /// stops a glance away from cancelling a held press.
        /// </summary>
        private GameObject currentPressingObj;
        /// <summary>
        /// Object that last reached Finished. Looking back at it re-adopts it without selecting it
        /// again.
        /// </summary>
        private GameObject lastSelectedLookedAtObj;
        /// <summary>
        /// Start of the current idle or hover phase, in realtimeSinceStartup seconds, so
        /// Time.timeScale does not stretch the timers.
        /// </summary>
        private float lookAtStartTime;
        /// <summary>
        /// The synthetic gaze touch that is reused every update. Its phase is changed in place
        /// rather than a new touch being built.
        /// </summary>
        private CachedTouch pendingLookDirTouch;
        private HoverState hoverState = HoverState.None;

        public HoverState CurrentHoverState { get { return hoverState; } }
        /// <summary>
        /// Fraction of SelectionDuration elapsed while Hovering. It is reset to 0 at the start of
        /// each update, so it reads 0 in every other state.
        /// </summary>
        public float HoverProgress { get; private set; }
        public InteractionMode InputMethod { get { return inputMethod; } }
        public RaycastResult? LookRaycast { get; private set; }

        private bool UseLookDirTouch
        {
            get { return inputMethod == InteractionMode.LookHover || inputMethod == InteractionMode.LookTap || inputMethod == InteractionMode.LookTapAndHover; }
        }

        private Vector2 LookTouchPos
        {
            // Integer division: on a 1081 by 721 screen, this gives (540, 360).
            get { return new Vector2(Screen.width / 2, Screen.height / 2); }
        }
        protected override void Awake()
        {
            base.Awake();

            // Built once here, so the gaze touch keeps the centre position taken from LookTouchPos
            // at Awake.
            pendingLookDirTouch = GenerateLookDirTouch();
        }

        public override void DeactivateModule()
        {
            base.DeactivateModule();

            // Cleared so a deactivated module reports no stale gaze hit.
            LookRaycast = null;
        }

        public override bool IsModuleSupported()
        {
            if (!base.IsModuleSupported())
            {
                return false;
            }

            return true;
        }

        public override bool ShouldActivateModule()
        {
            if (!base.ShouldActivateModule())
            {
                return false;
            }

            return true;
        }

        public override void UpdateModule()
        {
            base.UpdateModule();

            UpdateLookAtLogic();
        }

        public void SetInputMethod(InteractionMode toInputMethod)
        {
            if (inputMethod != toInputMethod)
            {
                // Resets only on a real change, so setting the same mode keeps the current hover
                // progress and selection.
                ResetInputState();
                inputMethod = toInputMethod;
            }
        }

        public override bool IsInteractable(GameObject go)
        {
            // ExecuteEvents.GetEventHandler walks up from go to the nearest ancestor that
            // implements IInteractableChecker. When one is found, its answer replaces the base
            // check entirely.
            var checkerObj = ExecuteEvents.GetEventHandler<IInteractableChecker>(go);
            if (checkerObj != null)
            {
                var checker = checkerObj.GetComponent<IInteractableChecker>();
                if (checker != null)
                {
                    return checker.IsInteractable;
                }
            }

            if (!base.IsInteractable(go))
            {
                return false;
            }

            return true;
        }


        #region Look at logic

        void UpdateLookAtLogic()
        {
            // In Default mode, the state machine and the timers are left untouched.
            if (!UseLookDirTouch)
            {
                return;
            }

            GameObject hoverForObj = null;
            bool isHoverMode = InputMethod == InteractionMode.LookHover || InputMethod == InteractionMode.LookTapAndHover;
            bool isPressMode = InputMethod == InteractionMode.LookTap || InputMethod == InteractionMode.LookTapAndHover;
            bool continueUsingNewHoveringObj = false;
            HoverProgress = 0.0f;

            pendingLookDirTouch.SetProcessingBehaviour(InputController.SharedStatus.ProcessingBehaviour);

            HoverState? newHoverState = null;

            PointerEventData pointerData;
            // ID -1 matches the ID given to the synthetic touch, so the gaze shares that pointer
            // record. Its position is set to the centre only when this call returns true.
            if (GetPointerData(-1, out pointerData, true))
            {
                pointerData.position = LookTouchPos;
            }

            // Prepare hovering object.
            hoverForObj = GetFirstRaycastResult(pointerData).gameObject;
            // Non-interactable hits count as looking at nothing.
            continueUsingNewHoveringObj = IsInteractable(hoverForObj);
            if (!continueUsingNewHoveringObj)
            {
                hoverForObj = null;
            }

            // Check hovering logic.
            if (hoverForObj != currentLookedAtObj)
            {
                if (hoverForObj != lastSelectedLookedAtObj)
                {
                    // From None or Cancelled a fresh look starts: the timer restarts and the state
                    // is chosen by mode. Tap-only mode jumps straight to Finished, which then
                    // settles into FinishedIdling to wait for a tap.
                    if (hoverState == HoverState.None || hoverState == HoverState.Cancelled)
                    {
                        lookAtStartTime = Time.realtimeSinceStartup;
                        currentPressingObj = null;
                        currentLookedAtObj = hoverForObj;
                        lastSelectedLookedAtObj = null;
                        if (hoverForObj != null)
                        {
                            newHoverState = isHoverMode ? (IdleDuration > 0.0f ? HoverState.Idling : HoverState.Hovering) : HoverState.Finished;
                        }
                        else
                        {
                            newHoverState = HoverState.Cancelled;
                        }
                    }
                    else
                    {
                        // In LookTap mode with a press held, looking elsewhere changes nothing
                        // until release.
                        if (!isHoverMode && isPressMode && currentPressingObj != null)
                        {
                            // Do nothing here.
                        }
                        else
                        {
                            newHoverState = HoverState.Cancelled;
                            currentLookedAtObj = null;
                            currentPressingObj = null;
                            lastSelectedLookedAtObj = null;
                        }
                    }
                }
                else
                {
                    // Gaze moved off the current object onto nothing, and nothing had been
                    // selected. Only hover modes cancel here, so tap-only mode keeps its target.
                    if (hoverForObj == null)
                    {
                        if (isHoverMode)
                        {
                            newHoverState = HoverState.Cancelled;
                            currentLookedAtObj = null;
                            currentPressingObj = null;
                            lastSelectedLookedAtObj = null;
                        }
                    }
                    else if (hoverState != HoverState.FinishedIdling)
                    {
                        currentLookedAtObj = hoverForObj;
                        if (hoverState == HoverState.Finished)
                        {
                            newHoverState = HoverState.FinishedIdling;
                        }
                    }
                }
            }
            else if (hoverForObj == lastSelectedLookedAtObj && currentPressingObj == null)
            {
                newHoverState = lastSelectedLookedAtObj == null ? HoverState.None : HoverState.FinishedIdling;
            }

            // Timers advance only when nothing above has already chosen a new state.
            if (currentLookedAtObj != null && newHoverState == null)
            {
                if (hoverState == HoverState.Idling)
                {
                    if (isHoverMode)
                    {
                        if (Time.realtimeSinceStartup - lookAtStartTime > IdleDuration)
                        {
                            lookAtStartTime = Time.realtimeSinceStartup;
                            newHoverState = SelectionDuration > 0.0f ? HoverState.Hovering : HoverState.Finished;
                        }
                    }
                }
                else if (hoverState == HoverState.Hovering)
                {
                    if (SelectionDuration > 0.0f)
                    {
                        if (isHoverMode)
                        {
                            // For example, with SelectionDuration 2 and 0.5 s elapsed, this gives
                            // 0.25. On the finishing frame it can slightly exceed 1, just before
                            // the change to Finished.
                            HoverProgress = (Time.realtimeSinceStartup - lookAtStartTime) / SelectionDuration;
                        }
                    }
                    if (isHoverMode && Time.realtimeSinceStartup - lookAtStartTime > SelectionDuration)
                    {
                        lookAtStartTime = Time.realtimeSinceStartup;
                        newHoverState = HoverState.Finished;
                    }
                }
            }

            // Process press of hovering object (if any).
            if (isPressMode)
            {
                // Raw presses are read only when the gaze logic above left the state unchanged.
                if (newHoverState == null || newHoverState.Value == hoverState)
                {
                    var rawTouches = GetActiveTouches();
                    bool isPressed;
                    bool isFirstPress, isLastPress;
                    if (rawTouches != null && rawTouches.Length > 0 && rawTouches[0] != null)
                    {
                        // Only the Down phase counts as a press, so a touch held in the Active
                        // phase sets neither flag.
                        isPressed = rawTouches[0].CurrentState == TouchState.Down;
                        isFirstPress = isPressed;
                        isLastPress = rawTouches[0].CurrentState == TouchState.Up;
                    }
                    else
                    {
                        isPressed = false;
                        isFirstPress = false;
                        isLastPress = false;
                    }

                    // A release with a captured object completes a selection from Hovering or
                    // FinishedIdling. From Idling it does so only in tap-only mode, so hover modes
                    // keep their dwell timer.
                    if (isLastPress && currentPressingObj != null)
                    {
                        var releasedHoverState = HoverState.Finished;
                        if (hoverState == HoverState.Idling)
                        {
                            if (!isHoverMode)
                            {
                                newHoverState = releasedHoverState;
                            }
                        }
                        else if (hoverState == HoverState.Hovering)
                        {
                            newHoverState = releasedHoverState;
                        }
                        else if (hoverState == HoverState.FinishedIdling)
                        {
                            newHoverState = releasedHoverState;
                        }
                        currentPressingObj = null;
                    }
                    else if (isPressed || isFirstPress)
                    {
                        // The first Down captures whatever is being looked at. If nothing is,
                        // currentPressingObj stays null and the press is ignored.
                        if (isFirstPress && currentPressingObj == null)
                        {
                            currentPressingObj = currentLookedAtObj;
                        }
                        
                        if (currentPressingObj != null)
                        {
                            // A press puts the synthetic touch into Hovering, which emits Down.
                            // From Idling this happens only when dwell is not also in use.
                            if (hoverState == HoverState.Idling)
                            {
                                if (!isHoverMode)
                                {
                                    newHoverState = HoverState.Hovering;
                                }
                            }
                            else if (hoverState == HoverState.FinishedIdling)
                            {
                                newHoverState = HoverState.Hovering;
                            }
                        }
                    }
                   
                }
            }

            // Auto-advance the one-update states: Finished becomes FinishedIdling and Cancelled
            // becomes None.
            if (newHoverState == null || newHoverState.Value == hoverState)
            {
                if (hoverState == HoverState.Finished)
                {
                    newHoverState = HoverState.FinishedIdling;
                }
                else if (hoverState == HoverState.Cancelled)
                {
                    newHoverState = HoverState.None;
                }
            }

            if (newHoverState != null && hoverState != newHoverState.Value)
            {
                switch(newHoverState.Value)
                {
                    case HoverState.None:
                        // Leaving the gaze target in None or Cancelled drops both the event system
                        // selection and the module's own selection.
                        DeselectCurrentGameObject(this.GetBaseEventData());
                        ClearSelection();
                        hoverState = newHoverState.Value;
                        break;
                    case HoverState.Idling:
                        hoverState = newHoverState.Value;
                        break;
                    case HoverState.Hovering:
                        hoverState = newHoverState.Value;
                        break;
                    case HoverState.Finished:
                        // Going from FinishedIdling straight to Finished means the synthetic touch
                        // is Inactive. Processing a Down now lets the Up emitted for Finished in
                        // AssignActiveTouches complete a full press and release.
                        if (hoverState == HoverState.FinishedIdling)
                        {
                            PointerEventData lookTouchData;
                            if (!GetPointerData(pendingLookDirTouch.TouchID, out lookTouchData, false))
                            {
                                RemovePointerData(lookTouchData);
                                lookTouchData = null;
                            }

                            pendingLookDirTouch.SetCurrentState(TouchState.Down);
                            ProcessTouch(pendingLookDirTouch);

                        }
                        hoverState = newHoverState.Value;
                        // Remembered so that gazing at this object again does not select it a
                        // second time.
                        lastSelectedLookedAtObj = currentLookedAtObj;
                        break;
                    case HoverState.FinishedIdling:
                        hoverState = newHoverState.Value;
                        break;
                    case HoverState.Cancelled:
                        DeselectCurrentGameObject(this.GetBaseEventData());
                        ClearSelection();
                        hoverState = newHoverState.Value;
                        break;
                    default:
                        hoverState = newHoverState.Value;
                        break;
                }
            }
            
        }

        /// <summary>
        /// In Look modes, raw touches are never forwarded and every slot after 0 is cleared. Slot 0
        /// carries the synthetic touch only when its phase changed or it is active. In Default
        /// mode, raw touches are copied slot by slot; extra slots get null and extra touches are
        /// dropped.
        /// </summary>
        protected override void AssignActiveTouches(ref ITouch[] toContainer)
        {
            ITouch[] rawTouches = null;
            ITouch lookDirTouch = null;
            if (InputMethod == InteractionMode.LookTap || InputMethod == InteractionMode.LookHover || InputMethod == InteractionMode.LookTapAndHover)
            {
                if (hoverState == HoverState.None || hoverState == HoverState.Cancelled)
                {
                    pendingLookDirTouch.SetCurrentState(TouchState.Inactive);
                }
                else if (hoverState == HoverState.Idling)
                {
                    // Idling only highlights the object as selected. No touch is sent until
                    // Hovering.
                    SetSelectedGameObject(currentLookedAtObj, GetTouchPointerEventData(pendingLookDirTouch, true));
                }
                else if (hoverState == HoverState.Hovering)
                {
                    // The first Hovering update sends Down, and later updates send Active.
                    if (pendingLookDirTouch.CurrentState != TouchState.Down && pendingLookDirTouch.CurrentState != TouchState.Active)
                    {
                        pendingLookDirTouch.SetCurrentState(TouchState.Down);
                    }
                    else
                    {
                        pendingLookDirTouch.SetCurrentState(TouchState.Active);
                    }
                    lookDirTouch = pendingLookDirTouch;
                }
                else if (hoverState == HoverState.Finished)
                {
                    // Finished sends Up once, then Inactive on the next call.
                    if (pendingLookDirTouch.CurrentState != TouchState.Up && pendingLookDirTouch.CurrentState != TouchState.Inactive)
                    {
                        pendingLookDirTouch.SetCurrentState(TouchState.Up);
                    }
                    else if (pendingLookDirTouch.CurrentState == TouchState.Up)
                    {
                        pendingLookDirTouch.SetCurrentState(TouchState.Inactive);
                    }
                    lookDirTouch = pendingLookDirTouch;
                }
                else if (hoverState == HoverState.FinishedIdling)
                {
                    if (pendingLookDirTouch.CurrentState != TouchState.Inactive)
                    {
                        pendingLookDirTouch.SetCurrentState(TouchState.Inactive);
                        lookDirTouch = pendingLookDirTouch;
                    }
                }
                // Any state that produced no touch but left it non-Inactive sends one Inactive
                // touch, so the base processing sees the pointer end.
                if (lookDirTouch == null && pendingLookDirTouch.CurrentState != TouchState.Inactive)
                {
                    pendingLookDirTouch.SetCurrentState(TouchState.Inactive);
                    lookDirTouch = pendingLookDirTouch;
                }
           }
            else
            {
                rawTouches = GetActiveTouches();
            }

            if (lookDirTouch != null && toContainer.Length > 0)
            {
                toContainer[0] = lookDirTouch;
            }

            if (rawTouches != null)
            {
                // If slot 0 holds the gaze touch, copying starts at 1. Otherwise every slot is
                // overwritten.
                for (int i = lookDirTouch == null ? 0 : 1; i < toContainer.Length; ++i)
                {
                    toContainer[i] = i < rawTouches.Length ? rawTouches[i] : null;
                }
            }
            else
            {
                for (int i = lookDirTouch == null ? 0 : 1; i < toContainer.Length; ++i)
                {
                    toContainer[i] = null;
                }
            }
        }

        protected override void PostProcessTouchEvents()
        {
            base.PostProcessTouchEvents();

            UpdateLookRaycast();
        }

        private void UpdateLookRaycast()
        {
            // A separate pointer with its own generated centre touch is created once and reused.
            // It feeds only LookRaycast and does not affect the hover state.
            if (pseudoLookDirEventData == null)
            {
                pseudoLookDirEventData = new PointerEventData(eventSystem);
                ITouch touch = GenerateLookDirTouch();
                AssignTouchPointerEventData(pseudoLookDirEventData, touch);
            }

            var result = GetFirstRaycastResult(pseudoLookDirEventData);
            if (result.gameObject != null)
            {
                // Set only when the first raycast hit has an object, so callers can test HasValue.
                LookRaycast = result;
            }
            else
            {
                LookRaycast = null;
            }
        }

        protected override bool ShouldAutoCalcPrimaryTouchRaycast()
        {
            return base.ShouldAutoCalcPrimaryTouchRaycast();
        }

        void ResetInputState()
        {
            // Clears the selection and every gaze field, so the new mode starts from None with no
            // remembered target.
            DeselectCurrentGameObject(this.GetBaseEventData());
            ClearSelection();

            hoverState = HoverState.None;

            currentLookedAtObj = null;
            currentPressingObj = null;
            lastSelectedLookedAtObj = null;
            HoverProgress = 0f;
        }

        #endregion


        #region Pseudo look direction touch

        private PointerEventData pseudoLookDirEventData;

        CachedTouch GenerateLookDirTouch()
        {
            CachedTouch touch = new CachedTouch();
            // ID -1 is the pointer ID that UpdateLookAtLogic queries with GetPointerData.
            touch.SetID(-1);
            // Starts Inactive at the screen centre with zero time and zero delta.
            touch.Set(LookTouchPos, TouchState.Inactive, 0.0f, Vector2.zero, LookTouchPos);
            return touch;
        }

        #endregion

        string GetGODebugStr(GameObject go)
        {
            // Returns "<NULL>" for a missing object; otherwise returns the transform's full
            // hierarchy name.
            return go == null ? "<NULL>" : go.transform.GetFullHierarchyName();
        }
    }
}
