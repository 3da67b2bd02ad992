/*
 * One pressable button on a vending machine. Initialize binds it to an offering index, it shows
 * the item name and cost while looked at, and interacting asks the machine's server command to buy
 * that offering.
 */
using TMPro;
using UnityEngine;

public class VendingMachineButton : MonoBehaviour, IInteractable
{
    private VendingMachine machine;
    private int offeringIndex;
    
    public VendingMachineOffering Offering => machine.GetOffering(offeringIndex);
    public void Initialize(VendingMachine machine, int offeringIndex)
    {
        this.machine = machine;
        this.offeringIndex = offeringIndex;
    }
    public Vector3? ShowAt => null;
    public bool CanInteract(PlayerController player)
    {
        return true;
    }
    public void Interact(PlayerController player)
    {
        // The client always allows the press. Cooldown, index and payment checks all happen in
        // BuySomethingCmd.
        machine.BuySomethingCmd(offeringIndex);
    }

    public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
    {
        return false;
    }

    public void OnStartedLooking(PlayerController player)
    {
        VendingMachineOffering o = Offering;
        string itemName = GameData.FindItem((byte)o.item).itemName.SimpleLocalize();
        StaticInstance<InGameUI>.Instance.ShowInteraction(new LocalizedString("interact_buy", new[] { itemName, o.cost.ToString() }));
        StaticInstance<InGameUI>.Instance.ShowInteractionWithItemIcon(o.item);
    }

    public void OnStoppedLooking()
    {
        StaticInstance<InGameUI>.Instance.StopShowingInteraction();
    }
}
