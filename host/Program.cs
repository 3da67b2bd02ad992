using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does the engine's part of running the game and no more. The game reads its own arguments
/// (-nosplash, -lang name) from the command line.
/// </summary>
public static class Program
{
    public static void Main()
    {
        // The data folder is host/data (the executable's folder, where the game keeps its lang files, is host/).
        string data = Path.GetFullPath(Directory.Exists("host") ? Path.Combine("host", "data") : "data");
        Application.dataPath = data;
        Application.persistentDataPath = Path.Combine(data, "persistent");
        Directory.CreateDirectory(Application.persistentDataPath);

        var loaded = new List<string>();
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            Console.WriteLine($"[host] scene loaded: {scene.name} ({mode})");
            loaded.Add(scene.name);
        };

        // A line typed on the console presses that button or key for one frame.
        var typed = new ConcurrentQueue<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                typed.Enqueue(line.Trim());
            }
        }) { IsBackground = true }.Start();

        Boot();

        // At the console the frames keep to real time so that a typed line lands where it is meant; with the input
        // redirected they run as fast as they can.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        int frames = 0;
        int popups = 0;
        while (!Driver.QuitRequested)
        {
            while (typed.TryDequeue(out string line))
            {
                if (line.Length > 0)
                {
                    Driver.Press(line);
                }
            }
            Driver.Step();
            frames++;
            if (!Console.IsInputRedirected)
            {
                Thread.Sleep(Math.Max(0, (int)(frames * Driver.FrameTime * 1000 - clock.ElapsedMilliseconds)));
            }

            foreach (string name in loaded.ToArray())
            {
                if (!SceneManager.GetSceneByName(name).IsValid())
                {
                    Console.WriteLine($"[host] scene unloaded: {name}");
                    loaded.Remove(name);
                }
            }
            if (InitUI.PopupManager.GetPopupCount != popups)
            {
                popups = InitUI.PopupManager.GetPopupCount;
                Console.WriteLine($"[host] popups on screen: {popups}");
            }
        }
        Console.WriteLine($"[host] the game quit after {frames} frames ({Time.time:0.00} s of game time)");
    }

    /// <summary>
    /// Unity's start-up: the first scene (SplashScreen) is asked for, the [RuntimeInitializeOnLoadMethod] methods run
    /// in their order around its load; from then on the caller steps frames.
    /// </summary>
    public static void Boot()
    {
        Scenes.Register();
        SceneManager.LoadScene(App.SCENE_SPLASHSCREEN);
        Driver.RunInitializeOnLoadMethods(typeof(App).Assembly);
        Driver.RunAfterSceneLoad(typeof(App).Assembly);
    }
}
