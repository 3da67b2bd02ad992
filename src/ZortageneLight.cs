/*
 * Switches the area's power on or off by changing the emissive color of a set of materials, lens
 * flares, an indirect lighting override, objects and behaviours enabled or disabled with the
 * power, and every registered IPowerCutoffable. The current state is kept in a static property,
 * and original emission colors are cached in Awake so turning power back on restores them.
 * Destroying the component turns power back on.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

public class ZortageneLight : MonoBehaviour
{
    public static readonly int HASH_EMISSION = Shader.PropertyToID("_EmissiveColor");

    [SerializeField]
    private Volume volume;

    [SerializeField]
    private MassActivation activationObjs;
    [SerializeField]
    private MassActivationBehaviour activationBhvrs;
    [SerializeField]
    private MassActivation deactivationObjs;
    [SerializeField]
    private MassActivationBehaviour deactivationBhvrs;

    [SerializeField]
    private Transform environmentTransform;

    [Space, SerializeField]
    private Material[] activationMats;
    [SerializeField]
    private bool[] startStatusForMats;

    /// <summary>
    /// Original emissive colors, one per entry of activationMats, restored when power returns.
    /// </summary>
    private Color[] tempMats;
    private LensFlareComponentSRP[] lensFlares;

    /// <summary>
    /// Static, so any code can read the power state; it is restored to on when this component is
    /// destroyed.
    /// </summary>
    public static bool PowerStatus { get; private set; } = true;
    /// <summary>
    /// Registered objects each receive SetPowerState on every power change.
    /// </summary>
    public static readonly HashSet<IPowerCutoffable> PowerCutoffs = new HashSet<IPowerCutoffable>();

    private void Awake()
    {
        // Colors are cached before the start status is applied, so materials that start dark can
        // still be lit later.
        tempMats = activationMats.Select(x => x.GetColor(HASH_EMISSION)).ToArray();
        lensFlares = environmentTransform.GetComponentsInChildren<LensFlareComponentSRP>(true);

        // Only the first startStatusForMats.Length materials get a start status; unlit ones are
        // set to black.
        for (int i = 0, c = startStatusForMats.Length; i < c; i++)
        {
            activationMats[i].SetColor(HASH_EMISSION, startStatusForMats[i] ? tempMats[i] : Color.black);
        }
    }

    private void OnDestroy()
    {
        // The materials are shared assets, so they are restored along with the static power state.
        SetLightsStatus(true);
    }

    public void SetLightsStatus(bool lightsOn)
    {
        PowerStatus = lightsOn;
        if (lightsOn)
        {
            for (int i = 0, c = activationMats.Length; i < c; i++)
            {
                activationMats[i].SetColor(HASH_EMISSION, tempMats[i]);
            }
        }
        else
        {
            for (int i = 0, c = activationMats.Length; i < c; i++)
            {
                activationMats[i].SetColor(HASH_EMISSION, Color.black);
            }
        }

        for (int i = 0, c = lensFlares.Length; i < c; i++)
        {
            // A per-iteration copy of the index is captured by the lambda.
            int j = i;
            TryUtils.Try(() => lensFlares[j].enabled = lightsOn);
        }

        volume.profile.TryGet(out IndirectLightingController indirectLightingController);
        // The indirect lighting override is active only while the power is off.
        indirectLightingController.active = !lightsOn;

        activationObjs.SetActive(lightsOn);
        activationBhvrs.SetActive(lightsOn);

        deactivationObjs.SetActive(!lightsOn);
        deactivationBhvrs.SetActive(!lightsOn);

        foreach(IPowerCutoffable cutoff in PowerCutoffs)
        {
            cutoff.SetPowerState(lightsOn);
        }
    }
}
