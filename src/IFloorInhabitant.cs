/// <summary>
/// Exposes a settable floor index for objects that belong to a floor.
/// </summary>
public interface IFloorInhabitant
{
    int FloorIndex { get; set; }
}
