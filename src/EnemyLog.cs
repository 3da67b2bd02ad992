/*
 * Shows one log object for each enemy the save lists as seen. The server applies its own save at
 * start and writes the same list into the initial spawn payload. Clients read and apply that list,
 * so they display the server's seen enemies.
 */
using System.Linq;
using Mirror;
using UnityEngine;

public class EnemyLog : NetworkBehaviour
{
    [SerializeField, LabeledArray(typeof(Enemies))]
    private GameObject[] enemyLogs;

    public override void OnStartServer()
    {
        base.OnStartServer();
        SetEnemiesSeen(SaveSocket.CurrentSave.enemiesSeen.Select(x => (int)x).ToArray());
    }

    private void SetEnemiesSeen(int[] enemiesLog)
    {
        for (int i = 0; i < enemyLogs.Length; i++)
        {
            enemyLogs[i].SetActive(false);
        }
        for (int i = 0; i < enemiesLog.Length; i++)
        {
            // Each Enemies value is cast to int and used directly as an index into enemyLogs.
            enemyLogs[enemiesLog[i]].SetActive(true);
        }
    }

    public override void OnSerialize(NetworkWriter writer, bool initialState)
    {

        if (initialState)
        {
            writer.WriteArray(SaveSocket.CurrentSave.enemiesSeen.Select(x => (int)x).ToArray());
        }
        base.OnSerialize(writer, initialState);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            SetEnemiesSeen(reader.ReadArray<int>());
        }
        base.OnDeserialize(reader, initialState);
    }
}
