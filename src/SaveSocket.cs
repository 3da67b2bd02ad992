/*
 * Keeps one in-memory SaveData and mirrors three of its parts (settings, finished maps and seen
 * enemies) to separate indented JSON files in the persistent data folder. Load reads each file in
 * turn. A missing or unreadable file is replaced with an empty or default value that is written
 * straight back, and old settings are migrated. After that, Load marks the data as loaded and
 * fires the loaded and settings events. Each ...Only method writes one file and then fires
 * OnGameSaved; the settings one also fires OnSettingsChanged first. Callers edit CurrentSave in
 * place and then call the matching save method.
 */
using System;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public static class SaveSocket
{
    /// <summary>
    /// Settings stored with a version at or below this get headBob reset to its default during
    /// Load; see UpdateCurrentSaveManually.
    /// </summary>
    public const int NO_HEADBOB_VERSION = 16;
    public const int NO_CAMERALEAN_VERSION = 17;
    /// <summary>
    /// Version written after a migration; Load deletes a settings file whose version still differs
    /// from this.
    /// </summary>
    public const int CURRENT_SETTINGS_VERSION = 18;

    public static SaveData CurrentSave => currentSave;
    public static bool SaveDataLoadedOnce { get; private set; } = false;

    private const string settingsFileName = "settings";
    private const string finishedMapsName = "finished";
    private const string enemiesSeenName = "enemiesseen";

    /// <summary>
    /// This object is never replaced, because Load only swaps its fields, so a SaveData reference
    /// taken from CurrentSave stays the same object across loads.
    /// </summary>
    private static readonly SaveData currentSave = new SaveData();

    /// <summary>
    /// Each event is built with SaveDataLoadedOnce as its condition, and the typed ones also get a
    /// getter that returns the live save or settings object.
    /// </summary>
    public static InstantEvent<SaveData> OnSaveDataLoadedForTheFirstTime = new InstantEvent<SaveData>(() => SaveDataLoadedOnce, () => currentSave, false);
    public static InstantEvent<SettingsSave> OnSettingsChanged = new InstantEvent<SettingsSave>(() => SaveDataLoadedOnce, () => currentSave.settings, true);
    public static InstantEvent OnGameSaved = new InstantEvent(() => SaveDataLoadedOnce, true);

    /// <summary>
    /// Builds a full file path, not a directory: "settings" becomes persistentDataPath +
    /// "/settings.json".
    /// </summary>
    private static string GetJSONSaveDirectory(string fileName)
    {
        return Application.persistentDataPath + "/" + fileName + ".json";
    }

    /// <summary>
    /// Writes the settings file first, then notifies settings listeners, then general save
    /// listeners.
    /// </summary>
    public static void SaveSettingsOnly()
    {
        SaveSettings();
        OnSettingsChanged.Invoke();
        OnGameSaved.Invoke();
        Debug.Log("Game data saved!");
    }

    public static void SaveFinishedMapsOnly()
    {
        SaveFinishedMaps();
        OnGameSaved.Invoke();
        Debug.Log("Finished maps saved!");
    }

    public static void SaveEnemiesSeenOnly()
    {
        SaveEnemiesSeen();
        OnGameSaved.Invoke();
        Debug.Log("Enemies seen saved!");
    }

    private static void SaveSettings()
    {
        //the save data turned into json file 
        string jsonSave = JsonConvert.SerializeObject(currentSave.settings, Formatting.Indented);

        string jsonSaveDirectory = GetJSONSaveDirectory(settingsFileName);

        //update current save (in json form) to our save file
        File.WriteAllText(jsonSaveDirectory, jsonSave);
    }

    private static void SaveFinishedMaps()
    {
        string jsonSave = JsonConvert.SerializeObject(currentSave.finishedMaps, Formatting.Indented);
        string jsonSaveDirectory = GetJSONSaveDirectory(finishedMapsName);
        File.WriteAllText(jsonSaveDirectory, jsonSave);
    }

    private static void SaveEnemiesSeen()
    {
        string jsonSave = JsonConvert.SerializeObject(currentSave.enemiesSeen, Formatting.Indented);
        string jsonSaveDirectory = GetJSONSaveDirectory(enemiesSeenName);
        File.WriteAllText(jsonSaveDirectory, jsonSave);
    }

    /// <summary>
    /// Handles the three files independently, so a bad finished-maps or enemies file leaves the
    /// loaded settings untouched.
    /// </summary>
    public static void Load()
    {
        string jsonSaveDirectory = GetJSONSaveDirectory(settingsFileName);

        if (File.Exists(jsonSaveDirectory))
        {
            //the json file turned into save data 
            try
            {
                currentSave.settings = JsonConvert.DeserializeObject<SettingsSave>(File.ReadAllText(jsonSaveDirectory));
                
                // A true result means some fields were filled from defaults, so the file is
                // rewritten at the current version; e.g. a version 16 file gets default headBob,
                // cameraLean and cameraEffects and is saved as 18.
                if (UpdateCurrentSaveManually())
                {
                    currentSave.settings.version = CURRENT_SETTINGS_VERSION;
                    SaveSettings();
                    Debug.LogWarning("Your save data is updated!!!");
                }
            }
            catch
            {
                //if something goes wrong (save file is messed up, probably) this will still run the game
                Debug.LogWarning("Sorry, it looks like your settings save data is corrupted... we have to delete it");
                // Deleting first makes the nested Load take the no-file branch and write defaults.
                // The return stops this call from loading the other files and firing the events a
                // second time after the nested call already did.
                File.Delete(jsonSaveDirectory);
                Load();
                return;
            }
        }
        else
        {
            Debug.LogWarning("No settings found, creating new one!");
            currentSave.settings = SaveData.GetDefaultSettings();
            SaveSettings();
        }

        // After migration, only a version other than the current one that was not migrated reaches
        // here, such as one above 18. The file is deleted and Load restarts from the defaults
        // branch. A failed delete is swallowed and loading goes on with the settings already read.
        if (currentSave.settings.version != CURRENT_SETTINGS_VERSION && File.Exists(jsonSaveDirectory))
        {
            try
            {
                File.Delete(jsonSaveDirectory);
                Debug.Log("Old save file, deleting!");
                Load();
                return;
            }
            catch
            { }
        }

        string finishJsonSaveDirectory = GetJSONSaveDirectory(finishedMapsName);
        if (File.Exists(finishJsonSaveDirectory))
        {
            try
            {
                // The raw text is kept so map names can still be recovered if it does not parse as
                // a set.
                var json = File.ReadAllText(finishJsonSaveDirectory);

                try
                {
                    currentSave.finishedMaps = JsonConvert.DeserializeObject<HashSet<string>>(File.ReadAllText(finishJsonSaveDirectory));
                }
                catch
                {
                    Debug.LogWarning("finished maps could not be deserialized!!! recreating the file!");

                    currentSave.finishedMaps = new HashSet<string>();

                    // Salvages by plain substring search: any App.MAPS name found anywhere in the
                    // broken text counts as finished, and the rebuilt set is written back.
                    foreach (var map in App.MAPS)
                    {
                        if (json.Contains(map))
                            currentSave.finishedMaps.Add(map);
                    }

                    SaveFinishedMaps();
                }
            }
            catch
            {
                // Reached when reading the file fails, or when the salvage or its rewrite throws;
                // the file is deleted and an empty set is saved in its place.
                Debug.LogWarning("Sorry, it looks like your finished maps save data is corrupted... we have to delete it");
                File.Delete(finishJsonSaveDirectory);

                //if something goes wrong (save file is messed up, probably) this will still run the game
                currentSave.finishedMaps = new HashSet<string>();
                SaveFinishedMaps();
            }
        }
        else
        {
            Debug.LogWarning("No finished maps data found, creating new one!");
            currentSave.finishedMaps = new HashSet<string>();
            SaveFinishedMaps();
        }


        string enemiesSeenJsonSaveDirectory = GetJSONSaveDirectory(enemiesSeenName);
        if (File.Exists(enemiesSeenJsonSaveDirectory))
        {
            //the json file turned into save data 
            try
            {
                currentSave.enemiesSeen = JsonConvert.DeserializeObject<HashSet<Enemies>>(File.ReadAllText(enemiesSeenJsonSaveDirectory));
            }
            catch
            {
                //if something goes wrong (save file is messed up, probably) this will still run the game
                Debug.LogWarning("Sorry, it looks like your enemies seen save data is corrupted... we have to delete it");
                File.Delete(enemiesSeenJsonSaveDirectory);

                currentSave.enemiesSeen = new HashSet<Enemies>();

                SaveEnemiesSeen();
            }
        }
        else
        {
            Debug.LogWarning("No enemies seen data found, creating new one!");
            currentSave.enemiesSeen = new HashSet<Enemies>();
            SaveEnemiesSeen();
        }

        Debug.Log("Save data loaded!");
        // Set before invoking, since all three events were built with this flag as their
        // condition.
        SaveDataLoadedOnce = true;
        OnSaveDataLoadedForTheFirstTime.Invoke();
        OnSettingsChanged.Invoke();
    }

    /// <summary>
    /// Applies every step whose threshold the stored version is at or below, so older files get
    /// each later step too. Version 17 only resets camera lean and effects; version 16 also resets
    /// head bob. Returns whether any step ran.
    /// </summary>
    static bool UpdateCurrentSaveManually()
    {
        bool updated = false;

        if (currentSave.settings.version <= NO_HEADBOB_VERSION)
        {
            currentSave.settings.headBob = SaveData.GetDefaultSettings().headBob;
            updated = true;
        }

        if (currentSave.settings.version <= NO_CAMERALEAN_VERSION)
        {
            var defaultSettings = SaveData.GetDefaultSettings();
            currentSave.settings.cameraLean = defaultSettings.cameraLean;
            currentSave.settings.cameraEffects = defaultSettings.cameraEffects;
            updated = true;
        }

        return updated;
    }
}
