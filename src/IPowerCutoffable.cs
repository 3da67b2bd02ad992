/// <summary>
/// Receives power on or off through one boolean SetPowerState call.
/// </summary>
public interface IPowerCutoffable
{
    void SetPowerState(bool powerOn);
}
