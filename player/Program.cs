using System;
using System.Diagnostics;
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

            EngineHost.DataPath = Path.Combine(AppContext.BaseDirectory, "Assets");
            ServerAuthManager.GetAuthPrefsController().ServerURL = args[0];
            Scenes.Register();
            SceneManager.LoadScene(Scenes.SetupSceneName);

            Stopwatch clock = Stopwatch.StartNew();
            double nextFrame = 0.0;
            while (!PageHost.InputEnded)
            {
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
    }
}
