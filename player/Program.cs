using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using belmevel.Internal;
using Coherent.UI.Mobile;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenvoro.Player
{
    /// <summary>
    /// The app as the player of the editor starts it: the two scenes, the content server's address,
    /// scene 0 loaded, and the frame loop at a steady rate until standard input (the page) ends.
    /// </summary>
    public static class Program
    {
        private const double FrameSeconds = 1.0 / 30.0;

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: dotnet run --project player/Player.csproj -- <content server URL>");
                return 2;
            }

            Console.SetIn(new DeviceInput(Console.In));
            EngineHost.DataPath = Path.Combine(AppContext.BaseDirectory, "Assets");
            ServerAuthManager.GetAuthPrefsController().ServerURL = args[0];
            Scenes.Register();
            SceneManager.LoadScene(Scenes.SetupSceneName);

            Stopwatch clock = Stopwatch.StartNew();
            double nextFrame = 0.0;
            while (!PageHost.InputEnded)
            {
                DeviceInput.FeedTap();
                EngineHost.RunFrame();
                nextFrame += FrameSeconds;
                double wait = nextFrame - clock.Elapsed.TotalSeconds;
                if (wait > 0.0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
                else
                {
                    nextFrame = clock.Elapsed.TotalSeconds;
                }
            }
            return 0;
        }

        // The person at the device shares standard input with the page: a line "ClickButton <label>" clicks
        // the on-screen button of that label (the off-device mock dialog's), and a line "Tap <x> <y>" taps the
        // screen at that point (the touch begins in one frame and ends in the next); every other line is the page's.
        private sealed class DeviceInput : TextReader
        {
            private const string Click = "ClickButton ";
            private const string Tap = "Tap";

            // Taps read, fed one at a time on the frame loop's thread; the one whose finger is down.
            private static readonly ConcurrentQueue<Vector2> taps = new ConcurrentQueue<Vector2>();
            private static Vector2? tapDown;

            private readonly TextReader input;

            public DeviceInput(TextReader input)
            {
                this.input = input;
            }

            public override string ReadLine()
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    float x, y;
                    if (line.StartsWith(Click, StringComparison.Ordinal))
                    {
                        EngineHost.ClickButton(line.Substring(Click.Length).Trim().Trim('"'));
                    }
                    else if (words.Length == 3 && words[0] == Tap && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                        && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                    {
                        taps.Enqueue(new Vector2(x, y));
                    }
                    else
                    {
                        return line;
                    }
                }
                return null;
            }

            // Before a frame: lifts the finger of the last tap, else puts one down for the next tap read.
            public static void FeedTap()
            {
                Vector2 position;
                if (tapDown != null)
                {
                    EngineHost.SetTouches(new Touch { position = tapDown.Value, phase = TouchPhase.Ended });
                    tapDown = null;
                }
                else if (taps.TryDequeue(out position))
                {
                    EngineHost.SetTouches(new Touch { position = position, phase = TouchPhase.Began });
                    tapDown = position;
                }
            }
        }
    }
}
