/*
 * Shows a timed sequence of sprites on one renderer and then destroys its own GameObject.
 */
using System.Collections;
using UnityEngine;

public class Bubble : MonoBehaviour
{
    [SerializeField] private SpriteRenderer sprite;
    public void Initialize(BubbleDispenser.BubbleDelay[] bubbles)
    {
        StartCoroutine(Behaviour());
        // Each entry's sprite stays for its stayTime seconds, in array order; an empty array goes
        // straight to the destroy.
        IEnumerator Behaviour()
        {
            for (int i = 0, length = bubbles.Length; i < length; i++)
            {
                BubbleDispenser.BubbleDelay bubble = bubbles[i];
                sprite.sprite = bubble.sprite;
                yield return new WaitForSeconds(bubble.stayTime);
            }
            Destroy(gameObject);
        }
    }
}
