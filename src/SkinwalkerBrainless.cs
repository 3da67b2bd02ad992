/// <summary>
/// Skinwalker variant whose normal state only runs the current behaviour, with empty think and
/// update scripts.
/// </summary>
public class SkinwalkerBrainless : SkinwalkerBase {
    protected override void NormalState(ref PlayerInput input) {
        UpdateCurrentBehaviour(ref input);
    }
    
    protected override void ThinkScript() { }
    
    protected override void UpdateScript() { }

    public override bool Weaved() {

        return true;
    }
}
