/// <summary>
/// Exposes the FakeParent associated with the implementing object.
/// </summary>
public interface IHasFakeParent
{
    FakeParent FakeParent { get; }
}
