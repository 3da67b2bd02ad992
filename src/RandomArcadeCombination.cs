/*
 * Uses the shared generator to pick one child arcade and sets the chosen string as its score.
 */
using UnityEngine;

public class RandomArcadeCombination : RandomSynced<string> {
    public Transform arcadesParent;
    protected override void OnInitialize(System.Random rnd, string result) {
        arcadesParent.GetChild(rnd.Next(arcadesParent.childCount)).GetComponentInChildren<ArcadeBase>().SetJimmysScore(result);
    }
}
