/// <summary>
/// Synchronized random choice among string items, using the base class unchanged.
/// </summary>
public class RandomCombination : RandomSynced<string> {
    
}
