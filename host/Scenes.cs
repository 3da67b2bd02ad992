/*
 * Builds the contents of the SplashScreen, Init and MainMenu scenes in code, the way their scene
 * files would, so the game's own components find the objects and fields they look up. Register
 * passes one builder per scene to Driver.RegisterScene. Program.Boot calls it before the first
 * LoadScene. Each builder creates GameObjects and components, then fills serialized fields,
 * private ones included, through reflection: Part makes one UI child for a named field and assigns
 * it, Parts does this for several names, and Set writes a value it is given.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Dissonance;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// What the first scenes hold, built the way their scene files would be: only the objects and components the
/// game's code looks up, with the fields it reads. Assets (prefabs, popup data, fonts) are blank placeholders.
/// </summary>
public static class Scenes
{
    /// <summary>Mirror's transports on the NetworkManager object; there are no sockets, so they only mark which is in use.</summary>
    public sealed class SteamTransport : Transport
    {
    }

    /// <summary>
    /// Stored in the manager's telepathyTransport field, as SteamTransport is in fizzyTransport;
    /// neither class adds a member.
    /// </summary>
    public sealed class TcpTransport : Transport
    {
    }

    /// <summary>How long the splash video plays, in seconds.</summary>
    public const double SplashLength = 5;

    /// <summary>Registers SplashScreen, Init and MainMenu with the driver.</summary>
    public static void Register()
    {
        // Program.Boot runs this before LoadScene(App.SCENE_SPLASHSCREEN), so every builder is
        // registered before the first scene is asked for.
        Driver.RegisterScene(App.SCENE_SPLASHSCREEN, SplashScreen);
        Driver.RegisterScene(App.SCENE_INIT, Init);
        Driver.RegisterScene(App.SCENE_MAIN_MENU, MainMenu);
    }

    static void SplashScreen()
    {
        var camera = Camera("Splash Camera");
        var video = camera.gameObject.AddComponent<VideoPlayer>();
        // SplashLength is 5, so the splash plays for 5 seconds; the component added next gets this
        // player in its videoPlayer field.
        video.length = SplashLength;
        Set(camera.gameObject.AddComponent<SplashScreen>(), "videoPlayer", video);
    }

    /// <summary>The persistent objects: InitUI, the NetworkManager, SteamManager (after the two it reads) and the in-game UI.</summary>
    static void Init()
    {
        var ui = new GameObject("InitUI").AddComponent<InitUI>();
        ui.gameObject.AddComponent<RectTransform>();
        ui.blackSeeingCamera = Camera("Black Seeing Camera");
        Parts(ui, "connectingLoadingObject", "waitingForOtherPlayersLoadingObject", "fadeGroup", "loadingObject", "loadingFill",
            "popupParent", "uiSource", "comms");
        // Part hands back a component, so .gameObject reaches the child, which is switched off so
        // the settings start hidden.
        Part(ui, "settingsObject").gameObject.SetActive(false);
        Set(ui, "popupPrefab", PopupPrefab());
        var popups = new List<PopupScriptable>();
        // One entry per AllPopups value, named after it, with empty texts and a yes button; an
        // enum of three values gives an array of three.
        foreach (AllPopups id in Enum.GetValues(typeof(AllPopups)))
        {
            popups.Add(new PopupScriptable { name = id.ToString(), popup = id, titleText = "", descriptionText = "", yesText = "", noText = "", haveYesButton = true });
        }
        Set(ui, "popups", popups.ToArray());
        // GameData.Initialize reads this array and keys each entry by its item value cast to byte.
        ui.items = Array.ConvertAll(Enum.GetValues<AllItems>(), item => new ItemScriptable { item = item, name = item.ToString() });
        // With no fonts in the list, FontManager finds no match for any language and falls back to
        // defaultFont.
        ui.fontsPreset = new GameFontsPresetScriptable { fonts = new GameFont[0], defaultFont = new GameFont() };
        ui.defaultAvatar = new Texture2D(64, 64);
        ui.gameMixer = new AudioMixer();
        ui.masterGroup = new AudioMixerGroup();
        ui.voiceChatNormal = new AudioMixerGroup();
        ui.voiceChatHighPitched = new AudioMixerGroup();
        ui.voiceChatLowPitched = new AudioMixerGroup();

        var network = new GameObject("NetworkManager");
        var manager = network.AddComponent<MultiplayerNetworkManager>();
        manager.authenticator = network.AddComponent<MultiplayerAuthenticator>();
        network.AddComponent<NetworkManagerHUD>();
        Set(manager, "fizzyTransport", network.AddComponent<SteamTransport>());
        Set(manager, "telepathyTransport", network.AddComponent<TcpTransport>());

        new GameObject("SteamManager").AddComponent<SteamManager>();

        var game = new GameObject("InGameUI").AddComponent<InGameUI>();
        game.gameObject.AddComponent<RectTransform>();
        Parts(game, "pauseMenu", "returnToLobbyButton", "ingameObject", "spectateObject", "isDeadObject", "healthCanvas",
            "chatSendIndicatorObject", "chatInformationObject", "voiceRecordObject", "interactionImage", "interactionAnimator",
            "interactionObject", "infoObject", "lookableObject", "waitingForOtherPlayersInGameObject", "interactionHoldCanvas",
            "interactHoldFillImage", "interactionCollectImage", "paranoiaCanvas", "insanityGroup", "insanityVolume", "insanityImage",
            "dexterPresenceGroup", "dexterPresenceVolume", "noteScreen", "noteReadScreen", "noteReadPrompt", "skipGroup", "skipImage",
            "waitingOtherPlayersToSkipObject", "skipPromptImage", "inviteFriendsButton", "chargeSlider", "webbedUi", "drillObject",
            "backroomsSource", "backroomsVolume", "tabMenuAnimator", "hintAnimator", "objectiveGroup", "spectatePlayerObject",
            "spectatePlayerText", "haveBallAnimator", "snowScreenHeadshotAnimator", "snowScreenNormalAnimator", "aboutToDieDueToSanityObject");
        // The listed types go on the child before the field's own type, so the field receives the
        // component added last.
        Part(game, "crosshairAnimator", typeof(CanvasGroup));
        Part(game, "dexterClosingSource", typeof(AudioSource));
        Part(game, "dexterPreseneceVolume", typeof(AudioSource), typeof(VolumeMultiple));
        // One slot per InteractionSprite value, all null.
        Set(game, "interactionSprites", new Sprite[Enum.GetValues(typeof(InteractionSprite)).Length]);
    }

    static void MainMenu()
    {
        var menu = new GameObject("MainMenuManager").AddComponent<MainMenuManager>();
        menu.gameObject.AddComponent<RectTransform>();
        Set(menu, "cam", Camera("Main Menu Camera"));
        Parts(menu, "realVersionText", "feedbackButton", "joinFriendsScroll", "joinFriendsBackButton",
            "joinFriendsParent", "joinPublicScroll", "joinPublicParent", "joinPublicRefreshingObject", "joinFriendsButton",
            "joinPublicButton", "noLobbiesFoundObject", "hostButton",
            "mainMenuSource", "directHostPanel", "directJoinPanel", "directJoinIPField");
        Part(menu, "hostSettingsPanel").gameObject.SetActive(false);
        Part(menu, "joinGamePanel").gameObject.SetActive(false);
        // The cast holds because Part returns the component added last, which is the field's own
        // type.
        var playerCount = (TMP_Dropdown)Part(menu, "hostSettingsPlayerCountDropdown");
        playerCount.options = new List<TMP_Dropdown.OptionData>
        {
            new TMP_Dropdown.OptionData("1"), new TMP_Dropdown.OptionData("2"), new TMP_Dropdown.OptionData("3"), new TMP_Dropdown.OptionData("4")
        };
        // Index 3 selects the fourth option, "4".
        playerCount.value = 3;
        var lobbyType = (TMP_Dropdown)Part(menu, "hostSettingsLobbyTypeDropdown");
        // With a null field, the child is named after its last type ("TMP_Text"), no field is set,
        // and the text is assigned here instead.
        lobbyType.captionText = (TMP_Text)Part(lobbyType, null, typeof(TMP_Text));
        lobbyType.itemText = (TMP_Text)Part(lobbyType, null, typeof(TMP_Text));
        var row = Driver.Prefab("JoinablePublicLobbyUI").AddComponent<JoinablePublicLobbyUI>();
        // The row gets its two text children before it is stored as the list's prefab.
        Parts(row, "nameText", "membersText");
        Set(menu, "joinPublicPrefab", row);
    }

    static Popup PopupPrefab()
    {
        var popup = Driver.Prefab("Popup").AddComponent<Popup>();
        Parts(popup, "titleText", "descriptionText", "yesText", "noText", "yesButton", "noButton", "closeButton");
        return popup;
    }

    /// <summary>A camera object as CameraBasics switches them: a Camera with an AudioListener.</summary>
    static Camera Camera(string name)
    {
        var go = new GameObject(name);
        // The listener is added alongside the camera; the method returns only the Camera.
        go.AddComponent<AudioListener>();
        return go.AddComponent<Camera>();
    }

    static void Parts(Component owner, params string[] fields)
    {
        foreach (string field in fields)
        {
            Part(owner, field);
        }
    }

    /// <summary>
    /// A new UI child of owner holding the given components and then one of the field's type; the named serialized
    /// field (none when null) is set to the child, or to its component of the field's type.
    /// </summary>
    static Component Part(Component owner, string field, params Type[] components)
    {
        // NonPublic lets private serialized fields be found; an unknown name leaves info null, so
        // a child is still made but nothing is assigned.
        FieldInfo info = field == null ? null : owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        var go = new GameObject(field ?? components[^1].Name);
        go.transform.SetParent(owner.transform, false);
        Component last = go.AddComponent<RectTransform>();
        var types = new List<Type>(components);
        // Transform fields are left out because the child already holds a RectTransform, and for
        // them that RectTransform is what gets assigned.
        if (info != null && typeof(Component).IsAssignableFrom(info.FieldType) && !typeof(Transform).IsAssignableFrom(info.FieldType))
        {
            types.Add(info.FieldType);
        }
        foreach (Type type in types)
        {
            // AddComponent<T> is called through reflection because the type is only known at run
            // time.
            last = (Component)typeof(GameObject).GetMethod(nameof(GameObject.AddComponent), Type.EmptyTypes).MakeGenericMethod(type).Invoke(go, null);
        }
        // A GameObject field gets the child itself, any other field gets the last component; for
        // example, a TMP_Dropdown field gets the dropdown added from its own type.
        info?.SetValue(owner, info.FieldType == typeof(GameObject) ? go : last);
        return last;
    }

    static void Set(object owner, string field, object value)
    {
        // GetField returns null for an unknown name, so a misspelled field throws a
        // NullReferenceException here instead of being skipped.
        owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(owner, value);
    }
}
