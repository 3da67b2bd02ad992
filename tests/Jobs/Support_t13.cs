using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests
{
    /// Helpers for J65–J72: the game's process-wide statics a fresh start would have, and scene-style
    /// objects whose serialized references are filled as the scene would hold them.
    static class T13
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// TestWorld.Fresh plus the statics of App, LocalizationSystem, FontManager, SaveSocket,
        /// ControllerDetector and the sound manager as a newly started process has them.
        public static void Fresh()
        {
            TestWorld.Fresh();
            SetStatic(typeof(App), "executablePath", null);
            SetStatic(typeof(LocalizationSystem), "currentLocalization", default(Optional<Localization>));
            SetStatic(typeof(LocalizationSystem), "lastFoundLanguageNames", null);
            SetStatic(typeof(LocalizationSystem), "<CurrentLocalizationName>k__BackingField", null);
            SetStatic(typeof(FontManager), "preset", null);
            SetStatic(typeof(FontManager), "current", null);
            SetStatic(typeof(SaveSocket), "<SaveDataLoadedOnce>k__BackingField", false);
            SetStatic(typeof(ControllerDetector), "<IsUsingController>k__BackingField", false);
            ControllerDetector.currentSensitivity = 1f;
            Array.Clear(TelvivanSoundManager.lastPhysicsBodyPlayTime);
            // No subscribers left over from earlier worlds (an object whose OnDestroy failed stays subscribed).
            foreach (Type type in typeof(App).Assembly.GetTypes())
            {
                foreach (EventInfo e in type.GetEvents(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    type.GetField(e.Name, Any)?.SetValue(null, null);
                }
                foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.FieldType.Name.StartsWith("InstantEvent") && !f.FieldType.ContainsGenericParameters && f.GetValue(null) is { } instant)
                    {
                        instant.GetType().GetField("handlers", Any).SetValue(instant, null);
                    }
                }
            }
        }

        /// What the engine logged as errors while act ran.
        public static string Errors(Action act)
        {
            TextWriter old = Console.Error;
            var log = new StringWriter();
            Console.SetError(log);
            try
            {
                act();
            }
            finally
            {
                Console.SetError(old);
            }
            return log.ToString();
        }

        static void SetStatic(Type type, string field, object value) => type.GetField(field, Any).SetValue(null, value);

        /// A serialized field's value, as the scene holds it.
        public static object Field(this object target, string field) => TestWorld.Get(target, field);

        /// Sets a serialized field as the scene or prefab would.
        public static T With<T>(this T target, string field, object value)
        {
            TestWorld.Set(target, field, value);
            return target;
        }

        /// Writes &lt;dataPath&gt;/../lang/&lt;name&gt;.json as the game's language files are laid out.
        public static void Lang(string name, Dictionary<string, string> texts)
        {
            string dir = Path.Combine(Application.dataPath, "..", "lang");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name + ".json"), JsonConvert.SerializeObject(new { lang = texts }));
        }

        /// Kills the host's own player as a lethal hit on a map would (not in the lobby scene, after the spawn
        /// protection, without the backrooms chance).
        public static void KillLocal(HostedGame game)
        {
            Driver.RegisterScene("Map", () => { });
            SceneManager.LoadScene("Map", LoadSceneMode.Additive);
            Driver.RunFor(2f);
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("Map"));
            game.Local.TakeDamagePleaseCmd(new DamageContext { damage = 100, backroomsDeMultiplier = 1f });
            Driver.Step();
        }

        /// A scene object carrying T, its serialized references filled (TestWorld.Fill), with setup done
        /// before it wakes.
        public static T Build<T>(Action<T> setup = null) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.AddComponent<RectTransform>();
            T c = TestWorld.Fill(go.AddComponent<T>(), 2);
            setup?.Invoke(c);
            go.SetActive(true);
            return c;
        }
    }
}
