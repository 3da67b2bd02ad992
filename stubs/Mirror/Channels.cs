// Stand-in for Mirror.Channels: the transport channel ids (one in-process link here, so they are only passed along).
namespace Mirror
{
    public static class Channels
    {
        public const int DefaultReliable = 0;
        public const int Unreliable = 1;
    }
}
