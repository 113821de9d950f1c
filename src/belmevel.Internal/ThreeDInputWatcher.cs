/*
 * Turns the per-frame state of a ThreeDInputModule into look (gaze) and touch events. Start finds
 * the module on the current EventSystem and allocates one argument object per event kind. Each
 * Update, UpdateInputStatus reads the first current touch and the look raycast, updates the
 * tracked touch state and the looked-at and touched objects, and fills the argument objects. It
 * then raises events in a fixed order: look changed, look updated, touch down, touch, touch up.
 * The argument objects are reused and overwritten every frame, so listeners that need values later
 * must copy them.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using eldalio.ProcessedInput;

namespace belmevel.Internal
{
    /// <summary>
    /// Watches the 3D input module and raises look and touch events for the objects hit.
    /// </summary>
    public class ThreeDInputWatcher : MonoBehaviour
    {
        #region Private / Protected Variables

        /// <summary>
        /// Inputter interface required for updating.
        /// </summary>
        private ThreeDInputModule inputModule;

        /// <summary>
        /// Object hit by the last look raycast, or null; compared each frame to decide whether
        /// LookObjectChangedEvent fires.
        /// </summary>
        private GameObject lookGO;

        /// <summary>
        /// Object under the touch when it went down; null when the down raycast hit nothing or no
        /// touch is active.
        /// </summary>
        private GameObject touchGO_Initial;

        /// <summary>
        /// Object under the touch in the latest frame; cleared when the touches end.
        /// </summary>
        private GameObject touchGO_Current;

        /// <summary>
        /// This and the three touch argument objects below are created once in Start and mutated in
        /// place every frame rather than reallocated.
        /// </summary>
        private LookEventArgsImpl eventArgs_Look;

        private TouchDownEventArgsImpl eventArgs_TouchDown;
        private TouchEventArgsImpl eventArgs_Touch;
        private TouchUpEventArgsImpl eventArgs_TouchUp;

        /// <summary>
        /// State of the first touch as of the last frame, and Inactive when nothing is tracked. A
        /// frame with no touches reads it to tell a completed release (Up) from a touch that
        /// vanished without one.
        /// </summary>
        private TouchState trackingTouchState;

        /// <summary>
        /// Backing delegates for the public events; each is null when nothing is subscribed, which
        /// is why every raise checks for null.
        /// </summary>
        private ThreeDInputWatcherDelegate<LookEventArgs> lookUpdatedEvent;
        private ThreeDInputWatcherDelegate<LookEventArgs> lookChangedEvent;

        private ThreeDInputWatcherDelegate<TouchDownEventArgs> touchDownEvent;
        private ThreeDInputWatcherDelegate<TouchEventArgs> touchEvent;
        private ThreeDInputWatcherDelegate<TouchUpEventArgs> touchUpEvent;

        #endregion

        #region Public / Accessors

        public event ThreeDInputWatcherDelegate<LookEventArgs> LookUpdatedEvent
        {
            add => lookUpdatedEvent += value;
            remove => lookUpdatedEvent -= value;
        }

        public event ThreeDInputWatcherDelegate<LookEventArgs> LookObjectChangedEvent
        {
            add => lookChangedEvent += value;
            remove => lookChangedEvent -= value;
        }

        public event ThreeDInputWatcherDelegate<TouchDownEventArgs> TouchDownEvent
        {
            add => touchDownEvent += value;
            remove => touchDownEvent -= value;
        }

        public event ThreeDInputWatcherDelegate<TouchEventArgs> TouchEvent
        {
            add => touchEvent += value;
            remove => touchEvent -= value;
        }

        public event ThreeDInputWatcherDelegate<TouchUpEventArgs> TouchUpEvent
        {
            add => touchUpEvent += value;
            remove => touchUpEvent -= value;
        }

        /// <summary>
        /// Read-only views of the tracked objects, as of the last Update.
        /// </summary>
        public GameObject CurrentLookGO => lookGO;
        public GameObject InitialTouchGO => touchGO_Initial;
        public GameObject CurrentTouchGO => touchGO_Current;

        public ThreeDInputModule InputModule => inputModule;

        #endregion

        #region Setup / Takedown

        /// <summary>
        /// Use this for initialization
        /// </summary>
        private void Start()
        {
            // Get the current Inputter
            if (UnityEngine.EventSystems.EventSystem.current != null)
            {
                // Looked up only here. If there is no current EventSystem at Start, or it lacks
                // the module, inputModule stays null and UpdateInputStatus returns at once on
                // every frame.
                this.inputModule = UnityEngine.EventSystems.EventSystem.current.GetComponent<ThreeDInputModule>();
            }
            this.eventArgs_Look = new LookEventArgsImpl();
            this.eventArgs_Touch = new TouchEventArgsImpl();
            this.eventArgs_TouchUp = new TouchUpEventArgsImpl();
            this.eventArgs_TouchDown = new TouchDownEventArgsImpl();
        }


        private void Update()
        {
            UpdateInputStatus();
        }

        #endregion

        #region GameLogic and Callbacks

        private void UpdateInputStatus()
        {
            if (inputModule == null)
            {
                return;
            }

            // Read once per frame; the code below assumes a non-null array.
            ITouch[] currTouches = inputModule.CurrentTouches;

            Boolean notify_TouchDown = false;
            Boolean notify_Touch = false;
            Boolean notify_TouchUp = false;

            // With no touches, the state from the previous frame decides what is reported.
            if (currTouches.Length == 0)
            {
                touchGO_Initial = null;
                touchGO_Current = null;

                if (trackingTouchState == TouchState.Up)
                {
                    // An Up was already reported last frame, so the touch just goes idle and all
                    // touch arguments are cleared for the next press.
                    trackingTouchState = TouchState.Inactive;

                    eventArgs_TouchDown.Reset();
                    eventArgs_Touch.Reset();
                    eventArgs_TouchUp.Reset();
                }
                else if (trackingTouchState != TouchState.Inactive)
                {
                    // The touch was still active last frame but disappeared without an Up. A
                    // cancelled touch-up is reported with the initial object and the last hit
                    // position and normal, but no touch and no current object.
                    trackingTouchState = TouchState.Inactive;

                    eventArgs_TouchUp.SetTouch(null);
                    eventArgs_TouchUp.SetObj(null);
                    eventArgs_TouchUp.SetInitialObj(eventArgs_Touch.InitialObj);
                    eventArgs_TouchUp.SetWorldPos(eventArgs_Touch.WorldPos);
                    eventArgs_TouchUp.SetWorldNrm(eventArgs_Touch.WorldNrm);
                    eventArgs_TouchUp.SetCancelled(true);

                    notify_TouchUp = true;
                }
            }
            else
            {
                // Only the first touch is tracked; any further touches are ignored.
                ITouch touch = currTouches[0];

                // The state comes straight from the touch, so the Down, in-between and Up sequence
                // is driven by the input module.
                trackingTouchState = touch.CurrentState;

                if (trackingTouchState == TouchState.Down)
                {
                    // On the down frame the primary down raycast fixes the initial object, which
                    // later Touch and TouchUp arguments carry as InitialObj.
                    RaycastResult? newPTDR = inputModule.PrimaryTouchDownRaycast;

                    if (newPTDR.HasValue)
                    {
                        RaycastResult ptdr = newPTDR.Value;

                        this.touchGO_Initial = ptdr.gameObject;

                        this.eventArgs_TouchDown.SetObj(this.touchGO_Initial);
                        this.eventArgs_TouchDown.SetTouch(touch);
                        this.eventArgs_TouchDown.SetWorldPos(ptdr.worldPosition);
                        this.eventArgs_TouchDown.SetWorldNrm(ptdr.worldNormal);

                        this.eventArgs_Touch.SetInitialObj(this.touchGO_Initial);
                    }
                    else {
                        // No hit: the down arguments are cleared except for the touch itself, so
                        // listeners still get TouchDown with a null object and zero position and
                        // normal.
                        this.touchGO_Initial = null;

                        this.eventArgs_TouchDown.Reset();
                        this.eventArgs_TouchDown.SetTouch(touch);

                        this.eventArgs_Touch.SetInitialObj(null);
                    }
                }

                // Touch arguments are refreshed on every frame that is not Inactive, including the
                // down and up frames.
                if (trackingTouchState != TouchState.Inactive)
                {
                    RaycastResult? newPTR = inputModule.PrimaryTouchRaycast;

                    if (newPTR.HasValue)
                    {
                        RaycastResult ptr = newPTR.Value;
                        // When the raycast exists but hit no object, Obj becomes null while
                        // WorldPos and WorldNrm keep their values from the last frame that hit
                        // something.
                        this.touchGO_Current = ptr.gameObject;

                        // It's up to the caller to do things with this, but since we have the information here, fill it out now
                        if (this.touchGO_Current != null)
                        {
                            this.eventArgs_Touch.SetWorldPos(ptr.worldPosition);
                            this.eventArgs_Touch.SetWorldNrm(ptr.worldNormal);
                        }
                    }
                    else
                    {
                        this.touchGO_Current = null;
                    }

                    this.eventArgs_Touch.SetObj(this.touchGO_Current);
                    this.eventArgs_Touch.SetTouch(touch);
                }

                if (trackingTouchState == TouchState.Up)
                {
                    // The touch-up arguments copy the touch arguments just updated above, so Obj
                    // is the object under the touch at release and Cancelled is false.
                    this.eventArgs_TouchUp.SetTouch(touch);
                    this.eventArgs_TouchUp.SetObj(this.eventArgs_Touch.Obj);
                    this.eventArgs_TouchUp.SetInitialObj(this.eventArgs_Touch.InitialObj);
                    this.eventArgs_TouchUp.SetWorldPos(this.eventArgs_Touch.WorldPos);
                    this.eventArgs_TouchUp.SetWorldNrm(this.eventArgs_Touch.WorldNrm);
                    this.eventArgs_TouchUp.SetCancelled(false);
                }

                // A down frame therefore raises both TouchDown and Touch, and an up frame raises
                // both Touch and TouchUp.
                notify_TouchDown = trackingTouchState == TouchState.Down;
                notify_Touch = trackingTouchState != TouchState.Inactive;
                notify_TouchUp = trackingTouchState == TouchState.Up;
            }

            /* Gaze is trickier.
             * An update is sent whenever something is looked at, or when the looked-at object was just lost.
             * A change is sent when the looked-at object differs from before.
             */

            bool notify_Look;
            Boolean notify_LookObjChanged;
            // Look is evaluated on every frame, whether or not a touch is active.
            RaycastResult? maybe_lookRaycast = inputModule.LookRaycast;

            if (maybe_lookRaycast.HasValue)
            {
                RaycastResult lookRaycast = maybe_lookRaycast.Value;
                // Change is decided by reference against the previous object, while any raycast
                // with a value raises LookUpdatedEvent, even on the same object. Example: looking
                // at one object for three frames gives one change and three updates.
                notify_LookObjChanged = lookGO != lookRaycast.gameObject;
                notify_Look = true;

                lookGO = lookRaycast.gameObject;
                eventArgs_Look.SetObj(lookRaycast.gameObject);
                eventArgs_Look.SetWorldPos(lookRaycast.worldPosition);
                eventArgs_Look.SetWorldNrm(lookRaycast.worldNormal);
            }
            else
            {
                // Losing the object raises both a change and an update once, with reset arguments
                // (null object, zero vectors); after that, frames with no hit raise nothing.
                notify_LookObjChanged = lookGO != null;
                notify_Look = notify_LookObjChanged;

                lookGO = null;
                eventArgs_Look.Reset();
            }

            // All five raises use the shared argument objects filled above, and look is always
            // reported before touch.
            if (notify_LookObjChanged && (lookChangedEvent != null))
            {
                lookChangedEvent(this, eventArgs_Look);
            }

            if (notify_Look && (lookUpdatedEvent != null))
            {
                lookUpdatedEvent(this, eventArgs_Look);
            }

            if (notify_TouchDown && (touchDownEvent != null))
            {
                this.touchDownEvent(this, eventArgs_TouchDown);
            }

            if (notify_Touch && (touchEvent != null))
            {
                this.touchEvent(this, eventArgs_Touch);
            }

            if (notify_TouchUp && touchUpEvent != null)
            {
                this.touchUpEvent(this, eventArgs_TouchUp);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Read-only views handed to listeners. The setters are protected, so only the private
        /// implementations below can change the values.
        /// </summary>
        public abstract class LookEventArgs : EventArgs
        {
            public abstract UnityEngine.GameObject Obj { get; protected set; }
            public abstract UnityEngine.Vector3 WorldPos { get; protected set; }
            public abstract UnityEngine.Vector3 WorldNrm { get; protected set; }

        }

        /// <summary>
        /// On a raised TouchDown, Touch is always set; Obj, WorldPos and WorldNrm are null and zero
        /// when the down raycast hit nothing.
        /// </summary>
        public abstract class TouchDownEventArgs : EventArgs
        {
            public abstract UnityEngine.GameObject Obj { get; protected set; }
            public abstract UnityEngine.Vector3 WorldPos { get; protected set; }
            public abstract UnityEngine.Vector3 WorldNrm { get; protected set; }
            public abstract ITouch Touch { get; protected set; }
        }

        public abstract class TouchEventArgs : EventArgs
        {
            public abstract UnityEngine.GameObject Obj { get; protected set; }
            public abstract UnityEngine.GameObject InitialObj { get; protected set; }
            public abstract UnityEngine.Vector3 WorldPos { get; protected set; }
            public abstract UnityEngine.Vector3 WorldNrm { get; protected set; }
            public abstract ITouch Touch { get; protected set; }
        }

        /// <summary>
        /// Cancelled is true when the touch vanished without an Up state, and in that case Touch
        /// and Obj are null.
        /// </summary>
        public abstract class TouchUpEventArgs : EventArgs
        {
            public abstract UnityEngine.GameObject Obj { get; protected set; }
            public abstract UnityEngine.GameObject InitialObj { get; protected set; }
            public abstract UnityEngine.Vector3 WorldPos { get; protected set; }
            public abstract UnityEngine.Vector3 WorldNrm { get; protected set; }
            public abstract ITouch Touch { get; protected set; }
            public abstract Boolean Cancelled { get; protected set; }
        }

        #endregion

        #region EventsImplementations

        /// <summary>
        /// Mutable implementations filled by UpdateInputStatus through their setters; only this
        /// class can reach them.
        /// </summary>
        private class LookEventArgsImpl : LookEventArgs
        {
            public override UnityEngine.GameObject Obj { get; protected set; }
            public override UnityEngine.Vector3 WorldPos { get; protected set; }
            public override UnityEngine.Vector3 WorldNrm { get; protected set; }


            public void SetObj(UnityEngine.GameObject toVal)
            {
                this.Obj = toVal;
            }

            public void SetWorldPos(UnityEngine.Vector3 toVal)
            {
                this.WorldPos = toVal;
            }

            public void SetWorldNrm(UnityEngine.Vector3 toVal)
            {
                this.WorldNrm = toVal;
            }


            /// <summary>
            /// Called when look is lost, so the final change and update events carry a null object
            /// and zero position and normal.
            /// </summary>
            public void Reset()
            {
                Obj = null;
                this.WorldPos = Vector3.zero;
                this.WorldNrm = Vector3.zero;
            }
        }

        private class TouchDownEventArgsImpl : TouchDownEventArgs
        {
            public override UnityEngine.GameObject Obj { get; protected set; }
            public override UnityEngine.Vector3 WorldPos { get; protected set; }
            public override UnityEngine.Vector3 WorldNrm { get; protected set; }
            public override ITouch Touch { get; protected set; }

            public void SetObj(UnityEngine.GameObject toVal)
            {
                this.Obj = toVal;
            }

            public void SetWorldPos(UnityEngine.Vector3 toVal)
            {
                this.WorldPos = toVal;
            }

            public void SetWorldNrm(UnityEngine.Vector3 toVal)
            {
                this.WorldNrm = toVal;
            }

            public void SetTouch(ITouch toVal)
            {
                this.Touch = toVal;
            }

            public void Reset()
            {
                Obj = null;
                this.WorldPos = Vector3.zero;
                this.WorldNrm = Vector3.zero;
                Touch = null;
            }
        }

        private class TouchEventArgsImpl : TouchEventArgs
        {
            public override UnityEngine.GameObject Obj { get; protected set; }
            public override UnityEngine.GameObject InitialObj { get; protected set; }
            public override UnityEngine.Vector3 WorldPos { get; protected set; }
            public override UnityEngine.Vector3 WorldNrm { get; protected set; }
            public override ITouch Touch { get; protected set; }

            public void SetObj(UnityEngine.GameObject toVal)
            {
                this.Obj = toVal;
            }

            public void SetInitialObj(UnityEngine.GameObject toVal)
            {
                this.InitialObj = toVal;
            }

            public void SetWorldPos(UnityEngine.Vector3 toVal)
            {
                this.WorldPos = toVal;
            }

            public void SetWorldNrm(UnityEngine.Vector3 toVal)
            {
                this.WorldNrm = toVal;
            }

            public void SetTouch(ITouch toVal)
            {
                this.Touch = toVal;
            }

            public void Reset()
            {
                this.Obj = null;
                this.InitialObj = null;
                this.WorldPos = Vector3.zero;
                this.WorldNrm = Vector3.zero;
                this.Touch = null;
            }
        }

        private class TouchUpEventArgsImpl : TouchUpEventArgs
        {
            public override UnityEngine.GameObject Obj { get; protected set; }
            public override UnityEngine.GameObject InitialObj { get; protected set; }
            public override UnityEngine.Vector3 WorldPos { get; protected set; }
            public override UnityEngine.Vector3 WorldNrm { get; protected set; }
            public override ITouch Touch { get; protected set; }
            public override Boolean Cancelled { get; protected set; }

            public void SetObj(UnityEngine.GameObject toVal)
            {
                this.Obj = toVal;
            }

            public void SetInitialObj(UnityEngine.GameObject toVal)
            {
                this.InitialObj = toVal;
            }

            public void SetWorldPos(UnityEngine.Vector3 toVal)
            {
                this.WorldPos = toVal;
            }

            public void SetWorldNrm(UnityEngine.Vector3 toVal)
            {
                this.WorldNrm = toVal;
            }

            public void SetTouch(ITouch toVal)
            {
                this.Touch = toVal;
            }

            public void SetCancelled(Boolean toVal)
            {
                this.Cancelled = toVal;
            }

            /// <summary>
            /// Used when a completed release goes idle, so the next press starts with no stale
            /// objects or Cancelled flag.
            /// </summary>
            public void Reset()
            {
                Obj = null;
                InitialObj = null;
                WorldPos = Vector3.zero;
                WorldNrm = Vector3.zero;
                Touch = null;
                Cancelled = false;
            }
        }

        #endregion
    }
}
