using System;

// 队伍状态查询（NetOp.TeamState = 26）的回执；字段名与服务端 JSON 一致（见 TeamStateResult_Binding / TeamMemberDto_Binding）。
// 世界BOSS组队挑战前用它确认：本机是否队长、队员数、各队员是否在同图协同范围内。
[Serializable]
public class TeamStateResult
{
    public long teamId;                 // 未组队为 0
    public TeamMemberDto[] members;
}

[Serializable]
public class TeamMemberDto
{
    public long accountId;
    public string name;
    public int isLeader;                // 1 = 队长
    public string locId;                // 所在地图
    public int inRange;                 // 1 = 与队长同图且在协同范围内
    public float distance;              // 与队长的距离（格）
}
