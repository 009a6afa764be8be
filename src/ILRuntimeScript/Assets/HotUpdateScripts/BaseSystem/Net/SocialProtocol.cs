using System;

// 社交/经济协议的数据体（界面在热更 DLL 里，原生侧只有这些类型和它们的 ILRuntime 绑定）。
// 字段名即 JSON 字段名（NetClient 用 JsonUtility 序列化请求，热更层按同名字段读回包/推送）。
// 协议号见 NetProtocol.cs 的 NetOp：邮件 35~38 / 推送 9303，好友 15~17 / 推送 9301，
// 交易行 18~21、34 / 推送 9302，组队 23~28 / 推送 9401，战斗房间推送 9402。

// ===== 邮件 =====
[Serializable]
public class MailDto
{
    public bool claimed;
    public long id;
    public string rewardJson;   // 奖励明细 JSON
    public string title;
    public string rewardText;   // 奖励的展示文字
    public string createdAt;
}

[Serializable] public class MailListReq { public int page; public int size; }                 // op 35
[Serializable] public class MailListResult { public MailDto[] list; public int page; public int pages; public int total; public int unclaimed; }
[Serializable] public class MailOpReq { public long id; }                                        // op 36 领取一封
[Serializable] public class MailClaimAllReq { public int page; public int size; }                 // op 37 一键领取（当前页范围）
[Serializable] public class MailClaimResult { public MailDto[] claimed; }                        // op 36/37 回包：本次领到的邮件
[Serializable] public class MailPushMsg { public string title; public int unclaimed; }           // 推送 9303：新邮件

// ===== 好友 =====
[Serializable]
public class FriendDto
{
    public int type;        // 关系类型（服务端定义）
    public string name;
    public string online;   // 在线状态（服务端给出的文字）
    public long accountId;
}

[Serializable] public class FriendListResult { public FriendDto[] list; }                        // op 16
[Serializable] public class FriendApplyReq { public string targetName; }                         // op 15
[Serializable] public class FriendHandleReq { public int action; public long targetId; }         // op 17
[Serializable] public class FriendPushMsg { public int action; public FriendDto friend; }         // 推送 9301

// ===== 交易行 =====
[Serializable]
public class MarketItemDto
{
    public long id;
    public long price;
    public int currency;
    public string itemJson;     // ItemInstance 的 JSON
    public string itemName;
    public string sellerName;
    public string expireAt;
    public int itemColor;
    public int category;
}

[Serializable] public class MarketListReq { public int category; public int filter; public string keyword; public int page; public int size; }  // op 18

// ===== 组队 =====
[Serializable] public class TeamInviteReq { public string targetName; }                          // op 23
[Serializable] public class TeamRespondReq { public long teamId; public bool accept; }           // op 24
[Serializable] public class TeamPushMsg { public int action; public string text; public long teamId; }  // 推送 9401

[Serializable]
public class TeamMemberDto
{
    public long accountId;
    public int inRange;         // 1 = 在队长的协同范围内
    public string locId;        // 所在地图
    public string name;
    public int isLeader;        // 1 = 队长
    public float distance;
}

[Serializable] public class TeamStateResult { public long teamId; public TeamMemberDto[] members; }  // op 26（teamId 0 = 不在队伍里）

// ===== 战斗房间 =====
[Serializable] public class RoomMemberDto { public long accountId; public string name; }
[Serializable] public class BattlePushMsg { public int action; public long roomId; public RoomMemberDto member; public string text; }  // 推送 9402
