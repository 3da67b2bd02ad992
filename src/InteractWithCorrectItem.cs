/*
 * Lets a player activate this object only while holding a required item, optionally with required
 * data bits set. The client checks its viewing angle in CanInteract, locks its inventory and sends
 * its hotbar slot index to the server. The server checks that slot, sets IsActivated, fires the
 * events and broadcasts the result. Clients lift the lock if they sent the request, and non-server
 * clients replay the events. ResetActivation or resetStateImmediately clears IsActivated so the
 * object can fire again.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Events;

public class InteractWithCorrectItem : NetworkBehaviour, IActivator, IInteractable
{
    [SerializeField] private AllItems requiredItem;

    [SerializeField] private Optional<byte> requiredItemData;

    [SerializeField] private bool spendItem = true;
    [SerializeField] private bool resetStateImmediately;
    [SerializeField] private bool dontCareAboutDotProduct;

    public bool IsActivated { get; private set; }

    public event System.Action OnActivate;

    public UnityEvent OnActivation;
    public UnityEvent OnActivationOnOnlyActivator;

    public Vector3? ShowAt => null;

    public bool CanInteract(PlayerController player)
    {
        // Once activated, no further interaction is offered until IsActivated is cleared.
        if (IsActivated || !enabled) return false;

        if (!dontCareAboutDotProduct)
        {
            // The player must stand in front of the object, within about 72.5 degrees of its
            // forward axis, since acos(0.3) is about 72.5 degrees. The direction is not flattened,
            // so height differences count.
            var dot = Vector3.Dot((player.Position - transform.position).normalized, transform.forward);

            return dot > 0.3f;
        }

        return true;
    }

    public void Interact(PlayerController player)
    {
        if (player.Interaction.CurrentSlot == null) return;
        // An empty hand sends no request, so no lock is taken that would need an answer to release
        // it.
        if (!player.Interaction.CurrentSlot.AsItemData().HasValue) return;

        // The "ii" key must match the one removed in InteractResultRpc, and the lock stays until
        // that RPC arrives.
        player.Interaction.AddInventoryLock("ii");
        TryOpenCmd(player.Interaction.CurrentSlot.index);
    }

    [Command(requiresAuthority = false)] // everyone can do this
    private void TryOpenCmd(int hotbarIndex, NetworkConnectionToClient conn = null)
    {
        // A command called in place on the host gets no sender filled in; the sender is the host's own client.
        conn ??= NetworkServer.localConnection;
        // A late request still gets its answer, so the sender's inventory lock is lifted.
        if (IsActivated)
        {
            InteractResultRpc(conn.identity.netId, false);
            return;
        }

        var item = conn.identity.GetComponent<PlayerController>().Inventory.GetSlot(hotbarIndex);

        if (item.itemIndex == (byte)requiredItem)
        {
            // When requiredItemData is enabled, every bit of its value must be set in the item
            // data. Value 0b0101 with data 0b0111 gives 0b0101 and passes; data 0b0100 gives
            // 0b0100 and fails.
            if (!(requiredItemData.Enabled && (item.data & requiredItemData.Value) != requiredItemData.Value))
            {
                IsActivated = true;
                OnActivate?.Invoke();
                OnActivation.Invoke();

                // The host's own player has its item removed in the RPC branch instead, because
                // the host also runs that RPC.
                if (spendItem && !conn.identity.isLocalPlayer)
                    conn.identity.GetComponent<PlayerController>().Inventory.RemoveItem(hotbarIndex);

                Debug.Log("dogru esya ile tikladin!");
            }
        }

        InteractResultRpc(conn.identity.netId, IsActivated);

        // A dedicated server runs no client RPC, so it resets its own state here.
        if (resetStateImmediately)
            IsActivated = false;
    }

    [ClientRpc]
    private void InteractResultRpc(uint interactor, bool didInteract)
    {
        var lp = PlayerController.PlayerClient.Value;

        if (interactor == lp.netId)
            lp.Interaction.RemoveInventoryLock("ii");

        if (didInteract)
        {
            if (interactor == lp.netId)
            {
                OnActivationOnOnlyActivator.Invoke();

                if (spendItem & didInteract)
                    lp.Inventory.RemoveItem(lp.Interaction.HotbarIndex);
            }

            // The server already fired these events in TryOpenCmd, so skipping them here keeps a
            // host from firing them twice.
            if (!isServer)
            {
                IsActivated = true;
                OnActivate?.Invoke();
                OnActivation.Invoke();
            }
        }

        if (resetStateImmediately)
            IsActivated = false;
    }

    public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
    {
        return false;
    }

    public void OnStartedLooking(PlayerController player)
    {
        StaticInstance<InGameUI>.Instance.ShowInteraction(GameData.FindItem((byte)requiredItem).itemName);
        StaticInstance<InGameUI>.Instance.ShowInteractionWithItemIcon(requiredItem);
    }

    public void OnStoppedLooking()
    {
        StaticInstance<InGameUI>.Instance.StopShowingInteraction();
    }

    public void ResetActivation()
    {
        IsActivated = false;
    }
}
