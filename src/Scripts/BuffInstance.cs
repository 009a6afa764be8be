/// <summary>
/// 战斗中单位身上的一份状态：按 BuffConfig 生成，记剩余回合、强度和附注（remark，数值型 buff 的参数串）。
/// </summary>
public class BuffInstance
{
    public string id;
    public int intensity;
    public int turnLeft;
    public string remark;
    public string animId;
    public BuffRemoveType buffRemoveType;

    public BuffInstance(BuffConfig config, int turnLeft, int intensity)
    {
        // Falls back to the GameObject's name when the config id is null or empty.
        id = !string.IsNullOrEmpty(config.id) ? config.id : config.gameObject.name;
        animId = config.animId;
        buffRemoveType = config.buffRemoveType;
        // Caps only when the config max is above 0: max 3 with a request of 5 gives 3, a request
        // of 2 stays 2. Intensity is capped the same way.
        this.turnLeft = config.maxTurnLeft > 0 && turnLeft > config.maxTurnLeft ? config.maxTurnLeft : turnLeft;
        this.intensity = config.maxIntensity > 0 && intensity > config.maxIntensity ? config.maxIntensity : intensity;
    }
}
