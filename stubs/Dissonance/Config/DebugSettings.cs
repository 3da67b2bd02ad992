// Stand-in for Dissonance.Config.DebugSettings: the diagnostics switches (held; no recordings are made).
namespace Dissonance.Config
{
    public class DebugSettings
    {
        private static DebugSettings instance;

        public static DebugSettings Instance => instance ??= new DebugSettings();

        public bool EnablePlaybackDiagnostics { get; set; }

        public bool RecordFinalAudio { get; set; }

        internal static void Reset()
        {
            instance = null;
        }
    }
}
