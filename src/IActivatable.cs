/// <summary>
/// Contract for anything that can be triggered through a single parameterless Activate call.
/// </summary>
public interface IActivatable
{
    void Activate();
}
