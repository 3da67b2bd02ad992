// Stand-in for Steamworks.CallResult<T>: waits for the result of one asynchronous Steam call, delivered on SteamAPI.RunCallbacks.
using System;

namespace Steamworks
{
    public sealed class CallResult<T> : IDisposable
    {
        private readonly Action<T, bool> func;

        internal SteamAPICall_t Handle = SteamAPICall_t.Invalid;

        public CallResult(Action<T, bool> func)
        {
            this.func = func;
        }

        public static CallResult<T> Create(Action<T, bool> func)
        {
            return new CallResult<T>(func);
        }

        /// <summary>Waits for the call's result; an invalid handle (a call Steam refused) waits for nothing.</summary>
        public void Set(SteamAPICall_t hAPICall)
        {
            Handle = hAPICall;
            StandIn.Listeners.Remove(this);
            if (hAPICall.m_SteamAPICall != SteamAPICall_t.Invalid.m_SteamAPICall)
            {
                StandIn.Listeners.Add(this);
            }
        }

        public bool IsActive()
        {
            return Handle.m_SteamAPICall != SteamAPICall_t.Invalid.m_SteamAPICall;
        }

        public void Dispose()
        {
            Set(SteamAPICall_t.Invalid);
        }

        internal void Deliver(T result)
        {
            Set(SteamAPICall_t.Invalid);
            func(result, false);
        }
    }
}
