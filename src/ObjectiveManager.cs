/*
 * Keeps the inspector-configured objectives with their activated and completed flags and mirrors
 * every change to the in-game UI. Objective messages registered in Awake are routed by name to
 * ActivateObjective or CompleteObjective. On destroy, the handler is unregistered and the UI is
 * told to abort all objectives. An objective completed before activation stays hidden until it is
 * activated, then appears and shows as completed three seconds later.
 */
using System;
using Mirror;
using UnityEngine;

[Serializable]
public class Objective
{
    public string name;
    public int uiPriority;
    public LocalizedString displayName;
    public bool completed;
    public bool activated;
}

public class ObjectiveManager : StaticInstance<ObjectiveManager>
{
	[SerializeField]
	private Objective[] objectives;

    protected override void Awake()
    {
        base.Awake();
        NetworkClient.RegisterHandler<ObjectiveMessage>(OnObjectiveMessageCame, true);
    }

    private void OnDestroy()
    {
        NetworkClient.UnregisterHandler<ObjectiveMessage>();
        TryUtils.Try(() =>
        {
            StaticInstance<InGameUI>.Instance.AbortAllObjectives();
        });
    }

    private void OnObjectiveMessageCame(ObjectiveMessage message)
    {
        if (message.complete)
        {
            CompleteObjective(message.objectiveName);
        }
        else
        {
            ActivateObjective(message.objectiveName);
        }
    }

    public void ActivateObjective(string objectiveName)
    {
        var obj = GetObjectiveByName(objectiveName);

        if (obj == null)
        {
            Debug.LogError("boyle bir gorev yok ki baslayalim??");
            return;
        }

        else if (obj.activated)
        {
            return;
        }

        obj.activated = true;
        StaticInstance<InGameUI>.Instance.ActivateObjective(obj);

        // CompleteObjective sets completed even on inactive objectives, so completion that arrived
        // early is shown after a 3 s delay.
        if (obj.completed)
        {
            TryUtils.InvokeIn(this, 3f, () => StaticInstance<InGameUI>.Instance.CompleteObjective(obj));
        }
    }

    public void CompleteObjective(string objectiveName)
    {
        var obj = GetObjectiveByName(objectiveName);

        if (obj == null)
        {
            Debug.LogError("boyle bir gorev yok ki bitirelim?? " + objectiveName);
            return;
        }

        // Completion needs no prior activation and is not deduplicated; the UI is notified on
        // every call.
        obj.completed = true;
        StaticInstance<InGameUI>.Instance.CompleteObjective(obj);
    }

    public void CompleteAllObjectives()
    {
        foreach (var item in objectives)
        {
            // Only activated, unfinished objectives are flagged; inactive ones stay uncompleted.
            if (!item.completed && item.activated)
            {
                item.completed = true;
            }
        }

        StaticInstance<InGameUI>.Instance.CompleteAllObjectives();
    }

    /// <summary>
    /// Linear search where the first matching name wins; returns null when no objective has that
    /// name.
    /// </summary>
    private Objective GetObjectiveByName(string objectiveName)
    {
        for (var i = 0; i < objectives.Length; i++)
        {
            if (objectives[i].name == objectiveName)
            {
                return objectives[i];
            }
        }

        return null;
    }
}
