// Stand-in for DG.Tweening.ShakeRandomnessMode: how a shake picks its directions.
namespace DG.Tweening
{
    public enum ShakeRandomnessMode
    {
        Harmonic,
    }
}
