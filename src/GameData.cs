using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Game-wide data: the item assets, mixer groups and default avatar read at boot, the registries
/// of live characters, explodables, sanity adders and loneliness preventers, and the events that
/// characters raise.
/// </summary>
public static class GameData
{
    /// <summary>
    /// (pusher, pushed). Fields rather than events, because the characters raise them.
    /// </summary>
    public static Action<ITelvivanCharacter, ITelvivanCharacter> OnPushed;
    public static Action<ITelvivanCharacter, int> OnStartedEmoting;
    public static Action<ITelvivanCharacter> OnStoppedEmoting;

    /// <summary>
    /// Raised by RemoveCharacter for a character that was registered.
    /// </summary>
    public static event Action<ITelvivanCharacter> OnCharacterRemoved;

    private static readonly HashSet<ITelvivanCharacter> characters = new HashSet<ITelvivanCharacter>();
    private static readonly HashSet<IExplodable> explotanables = new HashSet<IExplodable>();
    private static readonly Dictionary<byte, ItemScriptable> items = new Dictionary<byte, ItemScriptable>();

    public static readonly HashSet<ISanityAdder> SanityAdders = new HashSet<ISanityAdder>();
    public static readonly HashSet<IPreventLoneliness> LonelinessPreventers = new HashSet<IPreventLoneliness>();

    public static IEnumerable<ITelvivanCharacter> AllCharacters => characters;
    public static IEnumerable<IExplodable> AllExplotanables => explotanables;

    public static AudioMixer GameMixer { get; private set; }
    public static AudioMixerGroup MasterGroup { get; private set; }
    public static AudioMixerGroup VoiceChatNormal { get; private set; }
    public static AudioMixerGroup VoiceChatHighPitched { get; private set; }
    public static AudioMixerGroup VoiceChatLowPitched { get; private set; }
    public static Texture2D DefaultAvatar { get; private set; }

    /// <summary>
    /// Reads the game-wide assets held by the Init scene's InitUI; items are found by their AllItems
    /// value.
    /// </summary>
    public static void Initialize()
    {
        var ui = InitUI.Current;

        items.Clear();
        foreach (var item in ui.items)
        {
            items[(byte)item.item] = item;
        }

        GameMixer = ui.gameMixer;
        MasterGroup = ui.masterGroup;
        VoiceChatNormal = ui.voiceChatNormal;
        VoiceChatHighPitched = ui.voiceChatHighPitched;
        VoiceChatLowPitched = ui.voiceChatLowPitched;
        DefaultAvatar = ui.defaultAvatar;
    }

    /// <summary>
    /// The asset of the item with this AllItems value, or null when there is none.
    /// </summary>
    public static ItemScriptable FindItem(byte itemIndex)
    {
        items.TryGetValue(itemIndex, out var item);
        return item;
    }

    /// <summary>
    /// A character is an explodable too, so explosions and mines find it in AllExplotanables.
    /// </summary>
    public static void AddCharacter(ITelvivanCharacter character)
    {
        characters.Add(character);
        explotanables.Add(character);
    }

    public static void RemoveCharacter(ITelvivanCharacter character)
    {
        explotanables.Remove(character);
        if (characters.Remove(character))
        {
            OnCharacterRemoved?.Invoke(character);
        }
    }

    public static void AddExplotanable(IExplodable explodable) => explotanables.Add(explodable);

    public static void RemoveExplotanable(IExplodable explodable) => explotanables.Remove(explodable);
}
