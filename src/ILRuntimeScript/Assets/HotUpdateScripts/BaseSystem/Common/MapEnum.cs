/// <summary>
/// Axis along which a conveyer runs, with None at 0.
/// </summary>
public enum ConveyerType
{
    None,
    LeftRight,
    UpDown
}
