/*
 * Activating the note sends a command that any client may call, guarded so each instance sends it
 * once. The RPC adds the target enemy to each client's own save; only a client for which the enemy
 * is new shows the info text and saves.
 */
using Mirror;
using UnityEngine;

public class EnemyLogNote : NetworkBehaviour, IActivatable
{
    [SerializeField]
    private Enemies targetEnemy;
    private bool isActivated;

    public void Activate()
    {
        if (isActivated)
            return;

        isActivated = true;
        ActivateCmd();
    }
    [Command(requiresAuthority = false)]
    private void ActivateCmd()
    {
        ActivateRpc();
    }
    [ClientRpc]
    private void ActivateRpc()
    {
        isActivated = true;

        if (SaveSocket.CurrentSave.enemiesSeen.Add(targetEnemy))
        {
            StaticInstance<InGameUI>.Instance.ShowInfoText("interact_enemylogupdated");
            SaveSocket.SaveEnemiesSeenOnly();
        }
    }
}
