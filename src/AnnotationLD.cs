/*
 * Holds an editable text note on a GameObject and removes itself at runtime.
 */
using UnityEngine;

public class AnnotationLD : MonoBehaviour
{
    [TextArea(40, 60)]
    public string Comment;

    private void Awake()
    {
        // The component is removed on Awake, so the note never exists in play.
        Destroy(this);
    }
}
