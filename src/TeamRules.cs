/// <summary>
/// CanUseLure is a mutable static flag, true by default, that any code can change at run time.
/// </summary>
public static class TeamRules
{
    public static bool CanUseLure = true;
}
