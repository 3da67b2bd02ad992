// Stand-in for Steamworks.CGameID: a game's id (64 bits).
namespace Steamworks
{
    public struct CGameID
    {
        public ulong m_GameID;

        public CGameID(ulong GameID)
        {
            m_GameID = GameID;
        }

        public static explicit operator CGameID(ulong value)
        {
            return new CGameID(value);
        }

        public static bool operator ==(CGameID x, CGameID y)
        {
            return x.m_GameID == y.m_GameID;
        }

        public static bool operator !=(CGameID x, CGameID y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return other is CGameID id && id == this;
        }

        public override int GetHashCode()
        {
            return m_GameID.GetHashCode();
        }
    }
}
