using UnityEngine;
using System;
using Brilarex.Utils;
using eldalio.ProcessedInput; //this is here to allow the use of the ProcessedInput toolkit along with Coherent.

/// <summary>
/// This class IS ONLY meant to be used for input with Belmevel / Brilarex.
/// </summary>

namespace belmevel.Internal
{
  /// <summary>
  /// Touch provider for Coherent content. In Default mode it admits a new touch only when Coherent
  /// reports it as Began, and then keeps it by id. In VR mode it synthesises one centre touch from
  /// click messages.
  /// </summary>
  public class BelmevelInputProviderBehaviour : MonoInputProvider
  {
    private enum InputProviderMode
    {
      Default = 0,
      VRMode = 1
    }

    /// <summary>
    /// Stays null when Unity's screen matches the device resolution; the ratio is then 1 and no
    /// scaling is applied.
    /// </summary>
    private float? screenRatioX;
    private float? screenRatioY;

    private InputProviderMode inputMode;

    private IInputProvider defaultInputProvider = new StandardInputProvider();

    private int captureFrame = -1;

    private SimpleTouch[] exportTouches = null;

    /// <summary>
    /// Its size caps the touches exported per frame at five; any extra touches are dropped.
    /// </summary>
    private SimpleTouch[] rawTouches = new SimpleTouch[5];

    private SimpleTouch simulatedVRTouch;

    private Rect vrInputRect;

    public float ScreenRatioX
    {
      get
      {
        return screenRatioX == null ? 1 : screenRatioX.Value;
      }
    }

    public float ScreenRatioY
    {
      get
      {
        return screenRatioY == null ? 1 : screenRatioY.Value;
      }
    }

    private void OnEnable()
    {
      Resolution screenResolution = DeviceInfoBridgeManager.SharedInstance.GetScreenResolution();
      if (screenResolution.width != Screen.width)
      {
        // Example: a device width of 1440 with Screen.width 720 gives 0.5.
        screenRatioX = ((float)Screen.width)/((float)screenResolution.width);
      }
      if (screenResolution.height != Screen.height)
      {
        screenRatioY = ((float)Screen.height)/((float)screenResolution.height);
      }

      vrInputRect = new Rect();
      vrInputRect.width = Screen.width * .75f; //three-quarters of the screen's width
      vrInputRect.height = Screen.height; //full height
      vrInputRect.center = new Vector2(Screen.width/2, Screen.height/2);

      RegisterListeners();
      
    }

    private void OnDisable()
    {
      UnregisterListeners();
    }

    private void RegisterListeners()
    {
      MessageManager.SharedInstance.ContentMessageReceivedEvent += OnContentMessageReceivedEvent;
    }

    private void UnregisterListeners()
    {
      MessageManager.SharedInstance.ContentMessageReceivedEvent -= OnContentMessageReceivedEvent;
    }

    public override SimpleTouch[] GetTouches()
		{
			// The list is rebuilt at most once per frame, and later calls in the same frame return
			// the same array. The array is reused while the count is unchanged, so its contents
			// change on the next frame.
			if (exportTouches == null || captureFrame < Time.frameCount)
			{
				//Since we support multiple touches for overlays,
				//and the coherent touch information is manually negated with
				//global screen capture touch information, we must double check existing touches.
				//We do the latter by manually creating the touch input ourselves.

				SimpleTouch[] standardTouches = GetRawTouches();
				int standardTouchesCount = (standardTouches == null ? 0 : standardTouches.Length);

				//we can have up to five touches from touch screens.

				int exportCount = 0;
				for (int i = 0; i < Mathf.Min(standardTouchesCount, rawTouches.Length); i++)
				{
					SimpleTouch touch = standardTouches[i];

					//if we can track the touch, go ahead and add it. Otherwise move on (ignore it).

					if (!HasTouchForID(touch.touchId))
					{
						//touches without a phase that we don't track shouldn't be added 
						bool duplicateExists = false;
						// Duplicates are checked only for new ids, and only against entries
						// already written this frame.
						for(int j = 0; j < exportCount; j++)
						{
							if (rawTouches[j].touchId == touch.touchId)
							{
								duplicateExists = true;
								break;
							}
						}

						if (duplicateExists)
						{
							continue;
						}

						//make sure we track the touch
						if(!CanTrackTouch(touch))
						{
							continue;
						}

					}

					rawTouches[exportCount] = touch;
					exportCount++;
				}

				captureFrame = Time.frameCount;

				//this is for optimization
				if (exportTouches == null || exportTouches.Length != exportCount)
				{
					exportTouches = new SimpleTouch[exportCount];
				}

				for (int i = 0; i < exportTouches.Length; i++)
				{
					exportTouches[i] = rawTouches[i];
				}
			}

			return exportTouches;
		}

		//returns wether or not we already track this touchID = touch.touchPosition

		private bool HasTouchForID(int id) {

			// This runs before exportTouches is rebuilt, so it sees the previous frame's export.
			for (int i = 0; i < (exportTouches != null ? exportTouches.Length : 0); i++) {

				if(exportTouches[i].touchId == id){
					return true;
				}

			}

			return false;
		}

		//wether or not to track this touch. Attempts to filter out touches native touches outside Coherent's controllers.
		//this is important for SOME touch screens, as they may only give begin and end information for every other function.
		//We ensure that the touch being examined is one that Coherent supports.
		private bool CanTrackTouch(SimpleTouch touch){


			//native game input requires the last phase to also be began
			if (inputMode == InputProviderMode.Default)
			{
				int touchID = touch.touchId;
				bool isCoherentTouch = false;

				for (int j = 0; j < Coherent.UI.Mobile.InputManager.TouchesCount; j++)
                {
                    var coherentTouch = Coherent.UI.Mobile.InputManager.GetTouch(j);
                    if (coherentTouch.fingerId == touchID && coherentTouch.phase == TouchPhase.Began)
                    {
                       isCoherentTouch = true;
                       break; 
                    }
						
                }

                if(!isCoherentTouch){
                	return false;
                }
			}
		
			return true;
		}

        private SimpleTouch[] GetRawTouches()
        {
            SimpleTouch[] coherentTouches = null;
            switch (inputMode)
            {
                case InputProviderMode.VRMode:
                    // Synthetic touch lifecycle: a click sets Began, which is reported for one
                    // frame. Once it has been exported it becomes Ended for one frame. After that
                    // any non-Began phase becomes Canceled and is no longer reported.
                    if (simulatedVRTouch.touchPhase == UnityEngine.TouchPhase.Began)
                    {
                        TouchPhase? touchPhase = null;
                        if (!touchPhase.HasValue && HasTouchForID(simulatedVRTouch.touchId))
                        {
                            touchPhase = UnityEngine.TouchPhase.Ended;
                        }
                        if (touchPhase.HasValue)
                        {
                            simulatedVRTouch.touchPhase = touchPhase.Value;
                        }
                    }
                    else
                    {
                        simulatedVRTouch.touchPhase = UnityEngine.TouchPhase.Canceled;
                    }

                    if (simulatedVRTouch.touchPhase != UnityEngine.TouchPhase.Canceled)
                    {
                        coherentTouches = new SimpleTouch[] { simulatedVRTouch };
                    }
                break;
                case InputProviderMode.Default:
                default:
                    coherentTouches = defaultInputProvider.GetTouches();
                break;
            }

            return coherentTouches;
        }

        private void OnContentMessageReceivedEvent(object callingObject, string contentName, string categoryName, string methodName, object[] parameters)
        {
            if (categoryName == "VRController")
            {
                if (methodName == "VRDeviceClickTriggered")
                {
                    TouchPhase? touchPhase = null;
                    SimpleTouch[] touches = defaultInputProvider.GetTouches();
                    // A click starts the synthetic touch when no finger is down, or when the first
                    // finger is inside vrInputRect. Otherwise the click is ignored.
                    if (touches.Length == 0)
                    {
                       touchPhase = UnityEngine.TouchPhase.Began;
                    }

                    else
                    {
                        if (vrInputRect.Contains(touches[0].touchPos))
                        {
                          touchPhase = UnityEngine.TouchPhase.Began;
                        }
                    }

                    if (touchPhase.HasValue)
                    {
                      simulatedVRTouch.touchPhase = touchPhase.Value;
                    }

                }

                else if (methodName == "StereoModeChanged")
                {
                    bool? paramToggle = null;
                    if (parameters != null && parameters.Length > 0)
                    {
                       // The first parameter must be a boxed bool; any other type throws here.
                       paramToggle = (bool)parameters[0];
                    }

                    if (paramToggle.HasValue)
                    {
                      SwitchInputMode(paramToggle.Value ? InputProviderMode.VRMode : InputProviderMode.Default);
                    }
                }
            }
        }

        /// <summary>
        /// Entering VRMode resets the synthetic touch to id 0 at the screen centre, Canceled.
        /// Switching to Default leaves it untouched.
        /// </summary>
        private void SwitchInputMode(InputProviderMode toMode)
        {
            inputMode = toMode;

            switch (inputMode)
            {
                case InputProviderMode.VRMode:
                simulatedVRTouch = new SimpleTouch()
                {
                    touchId = 0,
                    touchPos = new Vector2(Screen.width / 2, Screen.height / 2),
                    touchDeltaPos = Vector2.zero,
                    touchDeltaTime = 0.0f,
                    touchTapCount = 1,
                    touchPhase = TouchPhase.Canceled
                };
                break;
            }
        }

        /// <summary>
        /// JS positions are scaled first and then flipped, because Unity's y runs bottom-up.
        /// Example: ratios 0.5, Screen.height 1000, (200,100) gives (100,50) and then (100,950).
        /// </summary>
        public Vector2 JSTouchPosToUnityTouchPos(Vector2 touch)
        {
            if (screenRatioX != null)
            {
            touch.x *= screenRatioX.Value;
            }

            if (screenRatioY != null)
            {
            touch.y *= screenRatioY.Value;
            }

            touch.y = Screen.height - touch.y;
            return touch;
          
        }

        /// <summary>
        /// This is the exact inverse, so the flip happens before the division. Example: (100,950)
        /// gives (100,50) and then (200,100).
        /// </summary>
        public Vector2 UnityTouchPosToJSTouchPos(Vector2 touch)
        {
            touch.y = Screen.height - touch.y;
            if (screenRatioX != null)
            {
                touch.x /= screenRatioX.Value;
            }

            if (screenRatioY != null)
            {
                touch.y /= screenRatioY.Value;
            }

            return touch;
        }
  }
}
