/*
 * Spawns a bubble that plays one of several configured sprite sequences, picked by index, at this
 * object's position; pressing the 8 key fires the active set.
 */
using UnityEngine;

public class BubbleDispenser : MonoBehaviour
{
    [SerializeField] private BubbleSet[] bubbleSets;
    [field: SerializeField] public int ActiveSet { get; set; }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Alpha8))
        {
            Activate();
        }
    }

    public void Activate()
    {
        Dispense(ActiveSet);
    }

    public void Dispense(int set)
    {
        // set must be a valid index into bubbleSets; localScale.x is passed along to SpawnManager
        // with the sequence.
        SpawnManager.SpawnBubble(transform.position, bubbleSets[set].bubbles, transform.localScale.x);
    }
    [System.Serializable]
    public struct BubbleSet
    {
        public BubbleDelay[] bubbles;
    }

    [System.Serializable]
    public struct BubbleDelay
    {
        public float stayTime;
        public Sprite sprite;
    }
}
