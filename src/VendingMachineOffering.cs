/*
 * Defines what a vending machine sells and runs the purchase on the server. Start binds each child
 * button under buttonsParent to an offering. A button press reaches BuySomethingCmd, which
 * throttles with a cooldown and charges through WorldServer. On success it spawns the item at the
 * vent after a delay, and either way it reports the outcome to all clients to play feedback.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class VendingMachineOffering
{
    public int cost;
    public AllItems item;
}

public class VendingMachine : NetworkBehaviour
{
    [SerializeField] private Transform ventTransform;
    [SerializeField] private VendingMachineOffering[] offerings;
    [SerializeField] private Transform buttonsParent;

    [SerializeField, Space] private float successDelay = 1f;
    [SerializeField] private float repeatDelay = 1f;
    
    [SerializeField] private AudioClipMultiple successClip, failureClip;
    [SerializeField] private Optional<AudioClip> successExtraClip;
    
    [SerializeField, Space] private UnityEvent OnSuccess;
    
    private Cooldown cooldown;
    /// <summary>
    /// Passed as the data byte of every item this machine spawns; 1 &lt;&lt; 6 is 64.
    /// </summary>
    public const byte VENDING_MACHINE_ITEM_DATA = 1 << 6;
    
    public VendingMachineOffering GetOffering(int index)
    {
        return offerings[index];
    }
    private void Start()
    {
        int i = 0;
        foreach (var offeringTransform in buttonsParent.Children())
        {
            // Buttons map to offerings in child order and wrap around, so 5 buttons with 2
            // offerings get indices 0, 1, 0, 1, 0. offerings must not be empty, or the modulo
            // divides by zero.
            offeringTransform.GetComponent<VendingMachineButton>().Initialize(machine: this, offeringIndex: (i++) % offerings.Length);
        }
    }
    public override void OnStartServer()
    {
        base.OnStartServer();
        // Created only on the server, where BuySomethingCmd runs.
        cooldown = new Cooldown();
    }
    [Command(requiresAuthority = false)]
    public void BuySomethingCmd(int index)
    {
        if (cooldown.InCooldown()) { return; }
        if(index < 0 || index >= offerings.Length) { return; }
        // The cooldown starts before the enabled check, so a request to a disabled machine still
        // blocks the next one for the delay.
        cooldown.SetCooldown(repeatDelay * WorldServer.ChaosValue_1_025);
        if (!enabled) { return; }
        
        var currentOffering = offerings[index];
        bool result = StaticInstanceNetworked<WorldServer>.Instance.TryTransaction(cost: currentOffering.cost);
        if (result)
        {
            // The item appears at the vent only after successDelay seconds, with a random rotation
            // and ventTransform.forward passed as extraData.
            this.InvokeIn(successDelay, () =>
            {
                Vector3 brokenPosition = ventTransform.position;
                Quaternion brokenRotation = UnityEngine.Random.rotation;
                SpawnManager.SpawnDroppedItemWithData(
                    pos: in brokenPosition,
                    rot: in brokenRotation,
                    itemData: new ItemData(itemIndex: (byte)currentOffering.item, data: VENDING_MACHINE_ITEM_DATA),
                    uniqueIndex: int.MaxValue, extraData: ventTransform.forward);
            });
        }
        
        // Noise is made and the result broadcast for both paid and refused purchases.
        var sound = new EnemyHearableSoundData(NoiseSource.ENVIRONMENT, this.transform.position, Vector3.forward, 1.25f, 1.3f, null);
        WorldServer.IMadeSoundOnServer(in sound);
        OfferingResultRpc(result);
    }

    [ClientRpc]
    private void OfferingResultRpc(bool success)
    {
        if(success)
        {
            OnSuccess.Invoke();
        }
        AudioPooling.UseVfx().PlaySound(ventTransform.position, success ? successClip.GetClip() : failureClip.GetClip(), 1f, 1f, 24f);
        if(successExtraClip.Enabled && success)
        {
            AudioPooling.UseVfx().PlaySound(ventTransform.position, successExtraClip.Value, 1f, 1f, 24f);
        }
    }
}
