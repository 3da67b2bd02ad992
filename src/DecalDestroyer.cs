using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DecalDestroyer : MonoBehaviour
{
    public float lifeTime = 5f;

    // Start is called before the first frame update
    IEnumerator Start()
    {
        // Removes the whole GameObject lifeTime seconds after Start, in scaled time.
        yield return new WaitForSeconds(lifeTime);
        Destroy(this.gameObject);
    }
}
