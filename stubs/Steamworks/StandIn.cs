// Stand-in hooks for the Steamworks stand-in: what the engine driver (UnityEngine.Driver) calls to reset the world and to run a frame.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    internal static class StandIn
    {
        /// <summary>A lobby that lives in this process; the first member is the owner.</summary>
        internal class Lobby
        {
            public ELobbyType Type;
            public int MemberLimit;
            public bool Joinable = true;
            public readonly List<CSteamID> Members = new List<CSteamID>();
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
        }

        /// <summary>Set by a test through SteamStandIn.SetRunning: a Steam client with a logged-in user.</summary>
        internal static bool ClientRunning;
        /// <summary>True between a successful SteamAPI.Init and SteamAPI.Shutdown; every call needs it.</summary>
        internal static bool Initialized;
        internal static CSteamID User;
        internal static string UserName = "";
        internal static string Language = "";

        internal static readonly Dictionary<CSteamID, Lobby> Lobbies = new Dictionary<CSteamID, Lobby>();
        internal static readonly List<CSteamID> LobbyList = new List<CSteamID>();
        internal static readonly HashSet<string> Achievements = new HashSet<string>();
        internal static readonly List<string> Timeline = new List<string>();

        /// <summary>CallResult and Callback objects waiting for deliveries.</summary>
        internal static readonly List<object> Listeners = new List<object>();
        private static readonly List<Action> pending = new List<Action>();
        private static ulong lastCall;
        private static ulong lastLobby;

        /// <summary>Called by UnityEngine.Driver.Reset: forget all state (a fresh world for the next test).</summary>
        internal static void Reset()
        {
            ClientRunning = false;
            Initialized = false;
            User = CSteamID.Nil;
            UserName = "";
            Language = "";
            Lobbies.Clear();
            LobbyList.Clear();
            Achievements.Clear();
            Timeline.Clear();
            Listeners.Clear();
            pending.Clear();
            lastCall = 0;
            lastLobby = 0;
        }

        /// <summary>Called by UnityEngine.Driver once per frame (see Driver for the point in the frame).</summary>
        internal static void Frame()
        {
        }

        /// <summary>Lobby ids are taken from Steam's lobby id range.</summary>
        internal static CSteamID NewLobbyId()
        {
            return new CSteamID(0x0186000000000000UL + ++lastLobby);
        }

        internal static Lobby FindLobby(CSteamID id)
        {
            return Initialized && Lobbies.TryGetValue(id, out var lobby) ? lobby : null;
        }

        /// <summary>Queues the result of a new asynchronous call for the next RunCallbacks and gives the call's handle.</summary>
        internal static SteamAPICall_t PostResult<T>(T result)
        {
            var call = new SteamAPICall_t(++lastCall);
            pending.Add(() =>
            {
                foreach (var listener in Listeners.ToArray())
                {
                    if (listener is CallResult<T> callResult && callResult.Handle.m_SteamAPICall == call.m_SteamAPICall)
                    {
                        callResult.Deliver(result);
                    }
                }
            });
            return call;
        }

        /// <summary>Queues a callback for every Callback of its type, on the next RunCallbacks.</summary>
        internal static void Post<T>(T callback)
        {
            pending.Add(() =>
            {
                foreach (var listener in Listeners.ToArray())
                {
                    if (listener is Callback<T> handler)
                    {
                        handler.Deliver(callback);
                    }
                }
            });
        }

        /// <summary>Delivers what was queued before this call; what the handlers queue waits for the next one.</summary>
        internal static void RunCallbacks()
        {
            var now = pending.ToArray();
            pending.Clear();
            foreach (var deliver in now)
            {
                deliver();
            }
        }
    }
}
