/*
 * Keeps each overlapping character's SafeTriggers collection containing this trigger for as long
 * as the character overlaps it. The per-character count lets one character raise several enter
 * events. The trigger is added on the first enter and removed when the count returns to zero. On
 * destroy it removes itself from every character in GameData.AllCharacters.
 */
using System.Collections.Generic;
using UnityEngine;

public class SafeTrigger : MonoBehaviour
{
    [SerializeField]
    private SafeFlags safeFlags;

    private readonly Dictionary<ITelvivanCharacter, int> charactersInside = new();

    public SafeFlags SafeFlags
    {
        get => safeFlags;
        set => safeFlags = value;
    }

    private void Awake()
    {
        Destroy(GetComponent<MeshRenderer>());
        Destroy(GetComponent<MeshFilter>());
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.TryGetComponent(out ITelvivanCharacter character)) return;
        if (!charactersInside.ContainsKey(character))
        {
            charactersInside.Add(character, 1);
            character.SafeTriggers.Add(this);
        }
        else
        {
            charactersInside[character] += 1;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.TryGetComponent(out ITelvivanCharacter character)) return;
        RemoveCharacter(character, true);
    }

    /// <summary>
    /// With removeFromSafeTrigger false, only the count entry is dropped and the character's
    /// collection is left alone. A count of 2 just drops to 1.
    /// </summary>
    public void RemoveCharacter(ITelvivanCharacter character, bool removeFromSafeTrigger)
    {
        if (!charactersInside.ContainsKey(character)) return;
        if (charactersInside[character] == 1)
        {
            if (removeFromSafeTrigger)
                character.SafeTriggers.Remove(this);

            charactersInside.Remove(character);
        }
        else
        {
            charactersInside[character] -= 1;
        }
    }

    private void OnDestroy()
    {
        foreach (ITelvivanCharacter character in GameData.AllCharacters)
            character.SafeTriggers.Remove(this);
    }
}
