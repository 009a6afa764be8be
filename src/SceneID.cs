/// <summary>
/// Scene name strings; Game holds lowercase "game", unlike its field name.
/// </summary>
public class SceneID
{
    static internal readonly string Title = "Title";
    static internal readonly string Game = "game";
    static internal readonly string Battle = "Battle";
}
