// Stand-in for Steamworks.CSteamID: a Steam user or lobby id (64 bits).
using System;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public static readonly CSteamID Nil = new CSteamID();

        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        /// <summary>Every id this stand-in hands out is non-zero; zero is Nil.</summary>
        public bool IsValid()
        {
            // Any non-zero value counts as valid in this stub, while Steamworks.NET's IsValid also
            // rejects ids whose account type, universe or account number is invalid.
            return m_SteamID != 0;
        }

        public static explicit operator CSteamID(ulong value)
        {
            return new CSteamID(value);
        }

        public static explicit operator ulong(CSteamID that)
        {
            return that.m_SteamID;
        }

        public static bool operator ==(CSteamID x, CSteamID y)
        {
            return x.m_SteamID == y.m_SteamID;
        }

        public static bool operator !=(CSteamID x, CSteamID y)
        {
            return !(x == y);
        }

        public bool Equals(CSteamID other)
        {
            return m_SteamID == other.m_SteamID;
        }

        public override bool Equals(object other)
        {
            return other is CSteamID id && Equals(id);
        }

        public override int GetHashCode()
        {
            return m_SteamID.GetHashCode();
        }

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }
}
