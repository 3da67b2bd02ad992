/*
 * While the use button is held, drunkness rises by drunkAddition per second (0.3 over one second
 * by default) before the base update runs.
 */
using UnityEngine;

public class YeniRakiItem : HandItem
{
    [SerializeField] private float drunkAddition = 0.3f;
    private bool isDrinking;

    public override bool UpdateScript(in PlayerInventoryContext context, float deltaTime)
    {
        isDrinking = context.input.useItem;

        if (isDrinking)
            syncer.Drunkness += drunkAddition * deltaTime;

        return base.UpdateScript(context, deltaTime);
    }
}
