/// <summary>
/// Exposes only a read-only float named Scalar.
/// </summary>
public interface ISetFakeParent
{
    float Scalar { get; }
}
