/*
 * Holds serializable request bodies whose only members are public fields and a constructor that
 * assigns them in parameter order. Field names become the JSON keys, so renaming a field changes
 * what the server receives even though the C# still compiles. The field types are chosen by the
 * caller's type arguments; for example, bd<long> built with 5 writes activityId as 5. bb has no
 * fields and so produces an empty object.
 */
using System;

// 请求体载体（混淆名保留）：WorldBossClient 用 Newtonsoft 序列化，SoluChapterClient 经 NetClient 用 JsonUtility 序列化。
// 字段名即 JSON 字段名，服务端按下面的名字读取：
//   bb                         {}                                        索鲁章节状态 op 2601
//   bd<long>                   {activityId}                              WbOp.Activity(0=当前)/Personal/Detail/Solo
//   be<long,int,int>           {activityId,page,pageSize}                WbOp.Rank
//   bf<int,int>                {page,pageSize}                           WbOp.History
//   bg<long,long,long[]>       {activityId,teamId,memberIds}             WbOp.Team
//   bh<string,int,bj[],string> {sessionId,round,hits,source}             WbOp.Damage 伤害上报
//   bj<int,long,long>          {seq,accountId,damage}                    bh.hits 的一项
//   bk<string,int,bool>        {sessionId,round,roundComplete}           WbOp.Damage 回合确认
//   bl<string>                 {sessionId}                               WbOp.Reconnect
//   bn<int,string>             {count,reqId}                             WbOp.Chest
//   bo<int,string,int,int>     {type,targetId,x,y}                       WbOp.Markers 标记

[Serializable]
public sealed class bb
{
}

/// <summary>
/// Single field; the listed usage passes 0 for the current activity.
/// </summary>
[Serializable]
public sealed class bd<T1>
{
    public T1 activityId;

    public bd(T1 activityId)
    {
        this.activityId = activityId;
    }
}

/// <summary>
/// The listed usage sends a paged query that names an activity.
/// </summary>
[Serializable]
public sealed class be<T1, T2, T3>
{
    public T1 activityId;
    public T2 page;
    public T3 pageSize;

    public be(T1 activityId, T2 page, T3 pageSize)
    {
        this.activityId = activityId;
        this.page = page;
        this.pageSize = pageSize;
    }
}

/// <summary>
/// The same paging pair as be, without an activity id.
/// </summary>
[Serializable]
public sealed class bf<T1, T2>
{
    public T1 page;
    public T2 pageSize;

    public bf(T1 page, T2 pageSize)
    {
        this.page = page;
        this.pageSize = pageSize;
    }
}

/// <summary>
/// The third argument carries an array of member ids.
/// </summary>
[Serializable]
public sealed class bg<T1, T2, T3>
{
    public T1 activityId;
    public T2 teamId;
    public T3 memberIds;

    public bg(T1 activityId, T2 teamId, T3 memberIds)
    {
        this.activityId = activityId;
        this.teamId = teamId;
        this.memberIds = memberIds;
    }
}

/// <summary>
/// hits is an array whose entries have the shape of bj.
/// </summary>
[Serializable]
public sealed class bh<T1, T2, T3, T4>
{
    public T1 sessionId;
    public T2 round;
    public T3 hits;
    public T4 source;

    public bh(T1 sessionId, T2 round, T3 hits, T4 source)
    {
        this.sessionId = sessionId;
        this.round = round;
        this.hits = hits;
        this.source = source;
    }
}

/// <summary>
/// One entry of a damage report; seq orders hits within a report.
/// </summary>
[Serializable]
public sealed class bj<T1, T2, T3>
{
    public T1 seq;
    public T2 accountId;
    public T3 damage;

    public bj(T1 seq, T2 accountId, T3 damage)
    {
        this.seq = seq;
        this.accountId = accountId;
        this.damage = damage;
    }
}

/// <summary>
/// Shares the sessionId and round keys with bh, adding a completion flag.
/// </summary>
[Serializable]
public sealed class bk<T1, T2, T3>
{
    public T1 sessionId;
    public T2 round;
    public T3 roundComplete;

    public bk(T1 sessionId, T2 round, T3 roundComplete)
    {
        this.sessionId = sessionId;
        this.round = round;
        this.roundComplete = roundComplete;
    }
}

[Serializable]
public sealed class bl<T1>
{
    public T1 sessionId;

    public bl(T1 sessionId)
    {
        this.sessionId = sessionId;
    }
}

/// <summary>
/// reqId is a string that goes with each chest request.
/// </summary>
[Serializable]
public sealed class bn<T1, T2>
{
    public T1 count;
    public T2 reqId;

    public bn(T1 count, T2 reqId)
    {
        this.count = count;
        this.reqId = reqId;
    }
}

/// <summary>
/// x and y are sent under those exact key names, together with the marker type and target id.
/// </summary>
[Serializable]
public sealed class bo<T1, T2, T3, T4>
{
    public T1 type;
    public T2 targetId;
    public T3 x;
    public T4 y;

    public bo(T1 type, T2 targetId, T3 x, T4 y)
    {
        this.type = type;
        this.targetId = targetId;
        this.x = x;
        this.y = y;
    }
}
