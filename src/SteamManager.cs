using UnityEngine;
using System.Reflection;
using System;
using Steamworks;
using System.Text;
using System.Linq;
using Mirror;

#if !(UNITY_STANDALONE_WIN || UNITY_STANDALONE_LINUX || UNITY_STANDALONE_OSX)
#endif

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
	// Our instance
	protected static SteamManager s_instance;
	protected static SteamManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				return new GameObject("SteamManager").AddComponent<SteamManager>();
			}
			else
			{
				return s_instance;
			}
		}
	}

	public static bool Initialized
	{
		get
		{
			return Instance.m_bInitialized;
		}
	}

	// Steam app id
	private const uint APPID = 0u;

	// Game identifier
	public static CGameID APP_ID = (CGameID)(ulong)APPID;
	public static AppId_t APP_ID_T = new AppId_t(APPID);

	// Current lobby
	public static CSteamID? CurrentLobby;

	// Whether or not the Steam Client API has been initialized
	protected static bool s_EverInitialized = false;

	// Whether or not the Steam Client was successfully initialized
	protected bool m_bInitialized = false;

	// The SteamAPIWarningMessageHook_t delegate that the Steamwork library will call when a warning or error occurs.
	// Extra note: There is a known issue in Unity on Linux which causes crashes when a managed callback
	// is called from a thread that's not created by Unity. We work around this issue in the
	// AOT hook function below by detecting whether the callback is triggered from a thread that's
	// created by managed code or not, and decide whether to emit a message or error log accordingly.
	protected SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

	// Hook that is called to Steam to log internal debug messages
	[AOT.MonoPInvokeCallback(typeof(SteamAPIWarningMessageHook_t))]
	protected static void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText)
	{
		Debug.LogWarning(pchDebugText);
	}

	Callback<AvatarImageLoaded_t> e_AvatarImageLoaded_t;

	// Resets the static state when entering play mode.
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
	private static void InitOnPlayMode()
	{
		s_EverInitialized = false;
		s_instance = null;
	}

	// Awake is always called before any Start functions
	// This is the entry point and first line of execution for SteamManager.cs
	// in our Unity process.
	protected virtual void Awake()
	{
		// If there is already an instance in our scene, destroy the current object that is attempting to
		// initialize a new instance.
		if (s_instance != null)
		{
			Destroy(gameObject);
			return;
		}

		// Since Awake is only called once in the lifetime of this instance,
		// s_instance will always be null at this point. Be aware that SteamManager.cs
		// must be actively executing in a scene (not prefabbed, but inside a Unity scene
		// hierarchy) in order to set s_instance.
		s_instance = this;

		if(s_EverInitialized)
		{
			// This is almost always an error.
			// The most common case where this happens is when SteamManager gets destroyed because of Application.Quit(),
			// and then some Steamworks code in some other OnDestroy gets called afterwards, creating a new SteamManager,
			// you will NOT get a Steam Overlay.
			throw new System.Exception("Tried to Initialize the SteamAPI twice in one session!");
		}

		// Initialize the C# Steamworks API
		// If this throws an exception, verify that your system can find the correct "steam_api64.dll" or
		// equivalent library.
		// We do this in Awake, which is the first initialization function called by the Unity engine.
		// https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
		// If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the
		// Steam client and also launches this game again if the User owns it, although this will not happen
		// right after a user first purchases your game. It may take a few hours for Valve's servers to know that the
		// User owns your game, and applications will not be able to run on Steam until then.
		// https://partner.steamgames.com/doc/sdk/api#Initialization_and_Shutdown

		DontDestroyOnLoad(gameObject);

		if (!Packsize.Test())
		{
			Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
		}

		if (!DllCheck.Test())
		{
			Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
		}

		try
		{
			// If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the
			// Steam client and also launches this game again if the User owns it, although this will not happen
			// right after a user first purchases your game. It may take a few hours for Valve's servers to know that the
			// User owns your game, and applications will not be able to run on Steam until then.
			if (SteamAPI.RestartAppIfNecessary(APP_ID_T))
			{
				Application.Quit();
				return;
			}
		}
		catch (System.DllNotFoundException e)
		{ // We catch this exception here, as it will be the first occurrence of it.
			Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

			Application.Quit();
			return;
		}

		// Initializes the Steamworks API.
		// If this returns false then this indicates one of the following conditions:
		// [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
		// [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
		// [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
		// [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
		// [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
		// Valve's documentation for this is located here:
		// https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
		m_bInitialized = SteamAPI.Init();

		if (!m_bInitialized)
		{
			Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
			FontManager.Load();
			GameData.Initialize();

			LocalizationSystem.SetLanguage("english");

			((MultiplayerNetworkManager)NetworkManager.singleton).SetTransport(true);
			InitUI.PopupManager.ShowPopup(AllPopups.SteamNotInitialized,(() => 
			{
				Application.Quit();

				Debug.Log("oyun kapandi");
			}),null,15f);
			return;
		}

		s_EverInitialized = true;

		e_AvatarImageLoaded_t = Callback<AvatarImageLoaded_t>.Create(OnAvatarLoaded);
	}

    private void OnAvatarLoaded(AvatarImageLoaded_t param)
    {
		Debug.Log($"avatar loaded!");
    }

	// This should only ever get called on first load and after an Assembly reload, You should never Disable the Steamworks Manager yourself.
	protected virtual void OnEnable()
	{
		if (s_instance == null)
		{
			s_instance = this;
		}

		if (!m_bInitialized)
		{
			return;
		}

		if (m_SteamAPIWarningMessageHook == null)
		{
			// Set up our callback to recieve warning messages from Steam.
			// You must launch with "-debug_steamapi" in the launch args to recieve warnings.
			m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
			SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
		}
	}

	// OnApplicationQuit gets called too early to shutdown the SteamAPI.
	// Because the SteamManager should be persistent and never disabled or destroyed we can shutdown the SteamAPI here.
	// Thus it is not recommended to perform any Steamworks work in other OnDestroy functions as the order of execution can not be garenteed upon Shutdown. Prefer OnDisable().
	protected virtual void OnDestroy()
	{
		// just to be safe
		if (s_instance != this)
        {
			return;
        }
		// Let's just clean up.
		s_instance = null;

		if (!m_bInitialized)
		{
			return;
		}

		SteamAPI.Shutdown();
		e_AvatarImageLoaded_t.Dispose();
	}


	protected virtual void Update()
	{
		if (!m_bInitialized)
		{
			return;
		}

		// Run Steam client callbacks
		SteamAPI.RunCallbacks();
	}

	public static string SupposedGameLanguage
	{
		get
		{
			var arguments = Environment.GetCommandLineArgs();
			string language = null;
			try {
				for (int i = 0, il = arguments.Length; i < il; i++)
				{
					if (arguments[i].ToLower() == "-lang")
					{
						language = arguments[i + 1]; break;
					}
				}
			}
			catch { }
			return language ?? SteamApps.GetCurrentGameLanguage();
		}
	}
}
