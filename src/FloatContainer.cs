/// <summary>
/// Wraps one mutable float in a class, so every holder of an instance shares its changes.
/// </summary>
public class FloatContainer
{
    public float Value;

    public FloatContainer(float value)
    {
        Value = value;
    }
}
