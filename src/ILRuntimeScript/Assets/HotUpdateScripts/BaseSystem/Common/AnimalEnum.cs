/// <summary>
/// Animation styles, directions and move or face steps; Direction's order differs from
/// MovementType's.
/// </summary>
public enum AnimType
{
    Flash,//闪烁
    Anim,//动画
}

public enum Direction
{
    Up,
    Left,
    Right,
    Down,
}
public enum MovementType
{ 
    MoveUp,
    MoveDown,
    MoveLeft,
    MoveRight,
    FaceUp,
    FaceDown,
    FaceLeft,
    FaceRight
}
