/*
 * A held slider reads and writes the world's normalized chaos value and shows one indicator object
 * per band of that value. Each change is written to WorldServer, then the indicators are
 * refreshed, and a click plays when the band changes. When interaction stops, clients hear a clip
 * only at the lowest or highest band.
 */
using Mirror;
using UnityEngine;

public class ChaosSlider : HoldUpdateInteractable
{
    [SerializeField] GameObject[] chaosIndicatorObjects;
    [SerializeField] AudioClip normalClip;
    [SerializeField] AudioClip chaosClip;
    [SerializeField] AudioClip regularClip;
    /// <summary>
    /// The band shown last, so the click plays only when the band changes.
    /// </summary>
    int lastTi;

    public override float Value 
    { 
        get => WorldServer.ChaosValueNormalized;
        protected set => WorldServer.ChaosValueNormalized = value; 
    }

    protected override void Awake()
    {
        base.Awake();
        OnValueChanged.AddListener(OnValueChangedChaos);
    }

     void OnValueChangedChaos(float value)
     {
        WorldServer.ChaosValueNormalized = value;
        SetChaosDescriptionText();
     }

    [ClientRpc]
    protected override void OnInteractionStoppedRpc()
    {
        // Maps the value to a band: with 4 indicators, 0.6 gives floor(2.4) = 2, and 1.0 is
        // clamped to band 3.
        int ti = Mathf.Clamp(Mathf.FloorToInt(Value * chaosIndicatorObjects.Length), 0, chaosIndicatorObjects.Length - 1);
        AudioClip clip = null;
        if(ti == 0)
        {
            clip = normalClip;
        }
        else if(ti == chaosIndicatorObjects.Length - 1)
        {
            clip = chaosClip;
        }
        if(clip != null) AudioPooling.UseVfx().PlaySound(transform.position, clip);
    }

    void SetChaosDescriptionText()
    {
        int ti = Mathf.Clamp(Mathf.FloorToInt(Value * chaosIndicatorObjects.Length), 0, chaosIndicatorObjects.Length - 1);
        if(ti != lastTi)
        {
            AudioPooling.UseVfx().PlaySound(transform.position, regularClip);
        }
        lastTi = ti;
        for(int i = 0, l = chaosIndicatorObjects.Length;i < l; i++)
        {
            chaosIndicatorObjects[i].SetActive(ti == i);
        }
    }
}
