// Part of the stand-in for the Unity engine: Input with its touches, mouse, keys, Gyroscope, Compass and
// LocationService (quiet devices: nothing touched or pressed and no motion unless the host feeds touches, keys
// or the gyroscope through EngineHost; a feed is sampled at the start of the next frame, as a device's input
// is; the mouse, compass and location are never fed and stay still), and LayerMask's layer names.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly Gyroscope gyroscope = new Gyroscope();
        private static readonly Compass compassDevice = new Compass();
        private static readonly LocationService locationService = new LocationService();

        // What the host fed, and the frame it was fed in (seen from the frame after).
        private static Touch[] fedTouches;
        private static int fedTouchesFrame;
        private static readonly List<KeyValuePair<int, bool>> fedButtons = new List<KeyValuePair<int, bool>>();
        private static int fedButtonsFrame;

        // The input of the frame last sampled. Keys are held by KeyCode; mouse button n as -1 - n.
        private static int sampledFrame = -1;
        private static Touch[] frameTouches = new Touch[0];
        private static readonly HashSet<int> heldButtons = new HashSet<int>();
        private static readonly Dictionary<int, int> buttonDownFrames = new Dictionary<int, int>();

        public static Touch[] touches
        {
            get
            {
                Sample();
                return (Touch[])frameTouches.Clone();
            }
        }

        public static int touchCount
        {
            get
            {
                Sample();
                return frameTouches.Length;
            }
        }

        public static Touch GetTouch(int index)
        {
            Sample();
            return frameTouches[index];
        }

        public static bool GetKey(KeyCode key)
        {
            return IsHeld((int)key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return WentDown((int)key);
        }

        public static bool GetMouseButton(int button)
        {
            return IsHeld(-1 - button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return WentDown(-1 - button);
        }

        public static Vector3 mousePosition
        {
            get { return new Vector3(0f, 0f, 0f); }
        }

        public static Gyroscope gyro
        {
            get { return gyroscope; }
        }

        public static Compass compass
        {
            get { return compassDevice; }
        }

        public static LocationService location
        {
            get { return locationService; }
        }

        // ---- Host feeds ----

        // The fingers on the screen from the next frame on: Began and Moved touches stay on as Stationary
        // until the next feed, Ended and Canceled ones go. Deltas are measured from the previous frame.
        internal static void FeedTouches(Touch[] touchesToFeed)
        {
            Sample();
            fedTouches = touchesToFeed == null ? new Touch[0] : (Touch[])touchesToFeed.Clone();
            fedTouchesFrame = PlayerLoop.CurrentFrame;
        }

        internal static void FeedKey(KeyCode key, bool held)
        {
            FeedButton((int)key, held);
        }

        private static void FeedButton(int button, bool held)
        {
            Sample();
            fedButtons.Add(new KeyValuePair<int, bool>(button, held));
            fedButtonsFrame = PlayerLoop.CurrentFrame;
        }

        // ---- Sampling ----

        private static bool IsHeld(int button)
        {
            Sample();
            return heldButtons.Contains(button);
        }

        private static bool WentDown(int button)
        {
            Sample();
            int frame;
            return heldButtons.Contains(button) && buttonDownFrames.TryGetValue(button, out frame) && frame == sampledFrame;
        }

        // Brings the devices to the current frame, once a frame.
        private static void Sample()
        {
            int frame = PlayerLoop.CurrentFrame;
            if (frame == sampledFrame)
            {
                return;
            }
            sampledFrame = frame;

            if (fedTouches != null && frame > fedTouchesFrame)
            {
                frameTouches = Measure(fedTouches, frameTouches);
                fedTouches = null;
            }
            else
            {
                frameTouches = Hold(frameTouches);
            }

            if (fedButtons.Count > 0 && frame > fedButtonsFrame)
            {
                foreach (KeyValuePair<int, bool> change in fedButtons)
                {
                    if (change.Value && heldButtons.Add(change.Key))
                    {
                        buttonDownFrames[change.Key] = fedButtonsFrame + 1;
                    }
                    else if (!change.Value)
                    {
                        heldButtons.Remove(change.Key);
                    }
                }
                fedButtons.Clear();
            }
        }

        private static Touch[] Measure(Touch[] fed, Touch[] previous)
        {
            Touch[] measured = new Touch[fed.Length];
            for (int i = 0; i < fed.Length; i++)
            {
                Touch touch = fed[i];
                touch.deltaPosition = new Vector2(0f, 0f);
                if (touch.phase != TouchPhase.Began)
                {
                    foreach (Touch before in previous)
                    {
                        if (before.fingerId == touch.fingerId)
                        {
                            touch.deltaPosition = touch.position - before.position;
                        }
                    }
                }
                touch.deltaTime = Time.deltaTime;
                if (touch.tapCount == 0)
                {
                    touch.tapCount = 1;
                }
                measured[i] = touch;
            }
            return measured;
        }

        private static Touch[] Hold(Touch[] previous)
        {
            List<Touch> held = new List<Touch>();
            foreach (Touch touch in previous)
            {
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    continue;
                }
                Touch still = touch;
                still.phase = TouchPhase.Stationary;
                still.deltaPosition = new Vector2(0f, 0f);
                held.Add(still);
            }
            return held.ToArray();
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public class Gyroscope
    {
        private Quaternion attitudeValue = Quaternion.identity;
        private Vector3 gravityValue = new Vector3(0f, 0f, 0f);

        internal Gyroscope()
        {
        }

        // Whether the host has fed a gyroscope (SystemInfo.supportsGyroscope).
        internal bool present;

        public bool enabled { get; set; }

        public Quaternion attitude
        {
            get { return attitudeValue; }
        }

        public Vector3 gravity
        {
            get { return gravityValue; }
        }

        internal void Feed(Quaternion attitude, Vector3 gravity)
        {
            present = true;
            attitudeValue = attitude;
            gravityValue = gravity;
        }
    }

    public class Compass
    {
        internal Compass()
        {
        }

        public bool enabled { get; set; }

        public float magneticHeading { get; }

        public float trueHeading { get; }

        public Vector3 rawVector { get; }

        public double timestamp { get; }
    }

    public enum LocationServiceStatus
    {
        Stopped = 0,
        Running = 2
    }

    // There is no location device: the service never runs.
    public class LocationService
    {
        internal LocationService()
        {
        }

        public LocationServiceStatus status
        {
            get { return LocationServiceStatus.Stopped; }
        }
    }

    public struct LayerMask
    {
        // The built-in layers and the one the project defines for its AR background camera (SceneViewer_Vuforia)
        // in its tag manager, which is not in the repository; -1 for any other name.
        private static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 },
            { "ReservedLayer_BG", 8 }
        };

        public static int NameToLayer(string layerName)
        {
            int layer;
            return layerName != null && layers.TryGetValue(layerName, out layer) ? layer : -1;
        }
    }
}
