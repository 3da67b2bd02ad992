// Stand-in for Steamworks.Callback<T>: receives every callback of type T, delivered on SteamAPI.RunCallbacks.
using System;

namespace Steamworks
{
    public sealed class Callback<T> : IDisposable
    {
        private readonly Action<T> func;

        private Callback(Action<T> func)
        {
            this.func = func;
            StandIn.Listeners.Add(this);
        }

        public static Callback<T> Create(Action<T> func)
        {
            return new Callback<T>(func);
        }

        public void Dispose()
        {
            StandIn.Listeners.Remove(this);
        }

        internal void Deliver(T callback)
        {
            func(callback);
        }
    }
}
