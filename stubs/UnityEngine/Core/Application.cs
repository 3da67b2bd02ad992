// Stand-in for UnityEngine.Application: paths, version, and quitting (which ends the Driver's run).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>Raised by Quit, after the OnApplicationQuit messages.</summary>
        public static event Action quitting;

        /// <summary>Settable here: the start and the tests point it at folders of their own.</summary>
        public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Data");

        /// <summary>Settable here: the start and the tests point it at folders of their own.</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Persistent");

        public static string version { get; set; } = "1.0";

        public static bool isPlaying => true;

        /// <summary>Sends OnApplicationQuit, raises quitting and sets Driver.QuitRequested; the start then stops its loop.</summary>
        public static void Quit()
        {
            if (Driver.QuitRequested)
            {
                return;
            }
            Driver.QuitRequested = true;
            Engine.Broadcast("OnApplicationQuit");
            quitting?.Invoke();
        }

        /// <summary>There is no browser: the address is written to the console.</summary>
        public static void OpenURL(string url) => Console.WriteLine("[OpenURL] " + url);

        internal static void Reset()
        {
            quitting = null;
            Driver.QuitRequested = false;
        }
    }
}
