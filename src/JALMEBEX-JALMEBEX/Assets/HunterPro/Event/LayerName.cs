/// <summary>
/// 层名常量（与 LayerMask.NameToLayer 配合使用）
/// </summary>
public static class LayerName
{
    public const string PLAYER = "Player";
}
