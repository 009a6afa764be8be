/*
 * Serializable save entry for one bounty: its id, finish level, and whether its gold was received.
 */
using System;

/// <summary>
/// 悬赏布告领取记录。
/// </summary>
[Serializable]
public class WantedRecord
{
    public string wantedId;
    public int finishLevel;
    public bool receiveGold;

    /// <summary>
    /// 无参构造器。
    /// </summary>
    public WantedRecord()
    {
    }

    public WantedRecord(string wantedId, int finishLevel)
    {
        this.wantedId = wantedId;
        this.finishLevel = finishLevel;
        receiveGold = false;
    }
}
