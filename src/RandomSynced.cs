/*
 * Keeps a random pick identical on server and clients by sharing a seed instead of the result. The
 * server draws a seed on start, builds a System.Random from it and makes the first pick. The seed
 * is written only in the initial serialization, so each client rebuilds the same generator and
 * repeats that pick. Later Activate calls keep drawing from that generator and stay in step only
 * while every peer makes the same calls in the same order.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Events;

public abstract class RandomSynced<T> : NetworkBehaviour, IActivatable {
    [SerializeField]
    private T[] items;
    [SerializeField]
    private Optional<Transform> useItemsParentInstead;
    [SerializeField] 
    protected bool invokeInStart = true;

    private int seed;

    private System.Random rnd;

    [SerializeField] 
    private UnityEvent<T> selectedCombination;
    [SerializeField] 
    private UnityEvent<int> selectedCombinationIndex;

    public override void OnStartServer() {
        base.OnStartServer();

        seed = Random.Range(0, 10_000);
        rnd = new System.Random(seed);
        Initialize(rnd);
    }

    private void Initialize(System.Random rnd) {
        T result = GetNext(rnd, out int index);
        OnInitialize(rnd, result);
        if (invokeInStart) {
            selectedCombination.Invoke(result);
            selectedCombinationIndex.Invoke(index);
        }
    }

    protected virtual void OnInitialize(System.Random rnd, T result) {
    }

    public override void OnSerialize(NetworkWriter writer, bool initialState) {
	    if (initialState) {
		    writer.Write(seed);
	    }
	    
	    base.OnSerialize(writer, initialState);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) {
	    if (initialState) {
		    rnd = new System.Random(reader.ReadInt());
		    Initialize(rnd);
	    }
	    
	    base.OnDeserialize(reader, initialState);
    }

    public void Activate() {
        T result = GetNext(rnd, out int index);
        selectedCombination.Invoke(result);
        selectedCombinationIndex.Invoke(index);
    }

    /// <summary>
    /// With the parent option enabled, it picks a random child and returns that child's component
    /// of type T, which is null if the child has none.
    /// </summary>
    protected T GetNext(System.Random rnd, out int index) {
        if (useItemsParentInstead.Enabled) {
            index = rnd.Next(useItemsParentInstead.Value.childCount);
            return useItemsParentInstead.Value.GetChild(index).GetComponent<T>();
        }
        index = rnd.Next(items.Length);
        return items[index];
    }
}
