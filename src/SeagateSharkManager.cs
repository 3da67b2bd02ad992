/*
 * Hands out attack commands to a fixed pool of sharks, one character per shark, and decides per
 * character whether the attack is a big one based on distance to the nearest boat.
 */
using UnityEngine;

public class SeagateSharkManager : MonoBehaviour
{
    [SerializeField] private float boatDistanceUnsafeSQR = 2500f;
    [SerializeField] private Shark[] sharks;

    public void Think(float deltaTime)
    {
        int i = 0;
        // Shark i gets the i-th targettable character; extra characters are ignored and extra
        // sharks get no command this call.
        foreach (var character in EntityUtils.TargettableCharacters(TargettableBySharks))
        {
            sharks[i++].Attack(character, ShouldSharksAttackBig(character));

            if (i == sharks.Length) return;
        }
    }

    public bool ShouldSharksAttackBig(ITelvivanCharacter cc)
    {
        // range check!
        bool rangeCheck = SeagateThink.ST.GetClosestBoat(cc.Position, out float sqrDistance) == null || sqrDistance > boatDistanceUnsafeSQR;
        
        return rangeCheck; 
    }

    public static bool TargettableBySharks(ITelvivanCharacter cc)
    {
        // A character counts if targettable and either swimming or not safe.
        return !cc.IsNotTargettable && (cc.Data.isSwimming || !cc.IsSafe);
    }
}
